/*
 * Checks the GUI's history views against backups the shared agent really makes and against history
 * results built in memory. Backups are started through the executor with /sync and /noencrypt. The
 * tests then poll for up to about a minute (300 × 200 ms) until the revisions read back show
 * Success. MainForm's history grid is filled through SetHistory, and rows are matched through the
 * LocalRevisionInfo in each row's Tag. The cleanup test ages one revision in the agent's settings
 * and runs HistoryCleaner directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using TalreRix.AgentBLL;
using TalreRix.AgentBLL.DalServiceObjects;
using TalreRix.GuiTool;
using TalreRix.GuiTool.Engine;
using TalreRix.SharedLocalBLL;
using TalreRix.SharedLocalBLL.DAL;
using Xunit;

namespace TalreRix.Tests
{
	/// <summary>
	/// The GUI's dashboard: summary and recent history of what the agent did, and a revision's
	/// events (the details form).
	/// </summary>
	[Collection("Agent")]
	public class HistoryTests
	{
		private readonly AgentRunner _Agent;

		public HistoryTests(AgentRunner agent)
		{
			_Agent = agent;
		}

		[Fact]
		public void TheDashboardShowsADoneBackupWithItsEvents()
		{
			SqlServerRunner server = _Agent.Sql;
			server.PutDatabase("Audit");
			var executor = new ServiceQueryExecutor();
			// Error is null or empty when the agent accepts the backup command.
			Assert.True(String.IsNullOrEmpty(executor.Backup(new[] { "backup", Path.Combine(server.Folder, "Audit.talrerix"), "/server:" + SqlServerRunner.Instance, "/db:Audit",
				"/login:" + SqlServerRunner.Login, "/pwd:" + SqlServerRunner.Password, "/noencrypt", "/sync" }, null).Error));

			// the database as the dashboard's tree has it, once the agent has finished
			DatabaseInfo db = null;
			RevisionListQueryResult history = null;
			// The database and its Full-range history are fetched again on every pass until a
			// Success revision shows up.
			for (int attempt = 0; attempt < 300 && (history == null || !history.Revisions.Any(r => r.BackupStatus == BackupStatus.Success)); attempt++)
			{
				Thread.Sleep(200);
				db = executor.GetSqlServers(false).Instanses.SelectMany(s => executor.GetDatabases(s).Databases).Single(d => d.Name == "Audit");
				history = executor.GetHistoryRevisionsFor(db, new HistoryRange { Type = HistoryRangeType.Full, LocalDate = DateTime.Now });
			}
			Assert.Null(history.Error);
			// The summary for the last seven days must count exactly this one revision.
			Assert.Equal(1, executor.GetSummaryInfo(db, DateTime.Now.AddDays(-7)).Backups.TotalRevisionCount);

			using (var form = new MainForm(0, 0))
			{
				form.MA.PM.SetHistory(new RevisionListQueryResult2(history));
				// Single fails unless the grid shows exactly one row.
				var row = form.MA.HistoryControl.historyGrid.Rows.Cast<TenTec.Windows.iGridLib.iGRow>().Single();
				Assert.Equal("Audit", ((LocalRevisionInfo)row.Tag).Database);
			}
			// what the details form lists: the backup's success, in words
			EventListQueryResult events = executor.GetEventsFor(history.Revisions.Single().Id);
			Assert.Contains(events.Events, e => e.EventType == EventsType.Success && e.Message.StartsWith("The 127.0.0.1.Audit database is backed up."));
		}

		[Fact]
		public void TheRecentHistoryShowsEachUploadStatusTheAgentStores()
		{
			// There is one revision per upload status plus one with no Rev2Locs. Database holds
			// the status name so that each row can be found by it below.
			var statuses = new[] { UploadStatus.InQueue, UploadStatus.Failed, UploadStatus.Released };
			var result = new RevisionListQueryResult
			{
				Revisions = statuses.Select(s => new SerializableLocalRevisionInfo { Guid = Guid.NewGuid(), Database = s.ToString(), BackupStatus = BackupStatus.Success, StartCreateTS = DateTime.Now, Rev2Locs = new[] { new TransRev2Location { Status = s } } })
					.Concat(new[] { new SerializableLocalRevisionInfo { Guid = Guid.NewGuid(), Database = "NoUpload", BackupStatus = BackupStatus.Success, StartCreateTS = DateTime.Now } }).ToArray()
			};
			using (var form = new MainForm(0, 0))
			{
				form.MA.PM.SetHistory(new RevisionListQueryResult2(result));
				var rows = form.MA.HistoryControl.historyGrid.Rows.Cast<TenTec.Windows.iGridLib.iGRow>().ToDictionary(r => ((LocalRevisionInfo)r.Tag).Database);
				Assert.Equal(new[] { "In queue", "Failed", "Released" }, statuses.Select(s => rows[s.ToString()].Cells["Upload"].Value));
				// A Failed upload turns the row's Status into Warning even though the backup
				// itself succeeded.
				Assert.Equal(new[] { "Success", "Warning", "Success" }, statuses.Select(s => rows[s.ToString()].Cells["Status"].Value));
				// a backup with no upload location leaves its Upload cell empty
				Assert.Equal(String.Empty, rows["NoUpload"].Cells["Upload"].Value);
			}
		}

		[Fact]
		public void TheDailyCleanupDropsTheHistoryOlderThanItsMonths()
		{
			SqlServerRunner server = _Agent.Sql;
			server.PutDatabase("Journal");
			var executor = new ServiceQueryExecutor();
			// Two backups, Journal0 and Journal1, so that one can be aged while the other must
			// survive.
			for (int i = 0; i < 2; i++)
				Assert.True(String.IsNullOrEmpty(executor.Backup(new[] { "backup", Path.Combine(server.Folder, "Journal" + i + ".talrerix"), "/server:" + SqlServerRunner.Instance, "/db:Journal",
					"/login:" + SqlServerRunner.Login, "/pwd:" + SqlServerRunner.Password, "/noencrypt", "/sync" }, null).Error));
			ServiceCore core = ServiceCore.Instance;
			LocalRevisionInfo[] revisions = null;
			// The loop waits until both backups have succeeded. Ordering by Id puts the first
			// backup at index 0.
			for (int attempt = 0; attempt < 300 && (revisions == null || revisions.Count(r => r.BackupStatus == BackupStatus.Success) < 2); attempt++)
			{
				Thread.Sleep(200);
				revisions = core.Settings.Revisions.GetRevisions(false).Where(r => r.Database == "Journal").OrderBy(r => r.Id).ToArray();
			}
			// the first backup was made six months and a few hours ago; history is kept for six (the default)
			core.Settings.Revisions.Update(revisions[0].Guid, new Dictionary<string, object> { { "StartCreateTS", DateTime.UtcNow.AddMonths(-6).AddHours(-3) } });
			// A last cleaning date far in the past makes the cleaner treat its run as due.
			core.Settings.Configuration.LastHistoryCleaningDate.SetValue(new DateTime(1900, 1, 1));

			new HistoryCleaner(core.CoreErrorManager).DeleteOldHistoryIfNeed(core.Settings, core.GetScheduledRestoreSdfAdapter());
			// Only the newer revision may remain, the old one's events must be gone with it, and
			// the agent must then flag its databases for compacting.
			Assert.Equal(new[] { revisions[1].Id }, core.Settings.Revisions.GetRevisions(false).Where(r => r.Database == "Journal").Select(r => r.Id));
			Assert.Empty(executor.GetEventsFor(revisions[0].Id).Events);
			Assert.True(core.Settings.Configuration.NeedCompactDatabases.GetValue());
		}
	}
}

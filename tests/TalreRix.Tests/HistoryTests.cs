using System;
using System.IO;
using System.Linq;
using System.Threading;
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
			Assert.True(String.IsNullOrEmpty(executor.Backup(new[] { "backup", Path.Combine(server.Folder, "Audit.talrerix"), "/server:" + SqlServerRunner.Instance, "/db:Audit",
				"/login:" + SqlServerRunner.Login, "/pwd:" + SqlServerRunner.Password, "/noencrypt", "/sync" }, null).Error));

			// the database as the dashboard's tree has it, once the agent has finished
			DatabaseInfo db = null;
			RevisionListQueryResult history = null;
			for (int attempt = 0; attempt < 300 && (history == null || !history.Revisions.Any(r => r.BackupStatus == BackupStatus.Success)); attempt++)
			{
				Thread.Sleep(200);
				db = executor.GetSqlServers(false).Instanses.SelectMany(s => executor.GetDatabases(s).Databases).Single(d => d.Name == "Audit");
				history = executor.GetHistoryRevisionsFor(db, new HistoryRange { Type = HistoryRangeType.Full, LocalDate = DateTime.Now });
			}
			Assert.Null(history.Error);
			Assert.Equal(1, executor.GetSummaryInfo(db, DateTime.Now.AddDays(-7)).Backups.TotalRevisionCount);

			using (var form = new MainForm(0, 0))
			{
				form.MA.PM.SetHistory(new RevisionListQueryResult2(history));
				var row = form.MA.HistoryControl.historyGrid.Rows.Cast<TenTec.Windows.iGridLib.iGRow>().Single();
				Assert.Equal("Audit", ((LocalRevisionInfo)row.Tag).Database);
			}
			// what the details form lists: the backup's success, in words
			EventListQueryResult events = executor.GetEventsFor(history.Revisions.Single().Id);
			Assert.Contains(events.Events, e => e.EventType == EventsType.Success && e.Message.StartsWith("The 127.0.0.1.Audit database is backed up."));
		}
	}
}

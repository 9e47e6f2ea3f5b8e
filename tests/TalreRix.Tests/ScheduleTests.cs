/*
 * Two tests drive the shared agent as the GUI does. Each one activates the agent on a paid plan,
 * registers the machine's SQL Server through ServiceQueryExecutor, sets a schedule and reads the
 * outcome from ServiceCore.Instance.Settings. Each then removes the schedule and, by disposing the
 * activation, leaves the agent on the free plan for the other tests in the collection. The third
 * test calls NextRunPlanner directly on fixed times, with no agent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using QuotaCode = CloudBLL.BLL.QuotaCode;
using TalreRix.AgentBLL;
using TalreRix.AgentBLL.BackupDB;
using TalreRix.AgentBLL.Scheduling;
using TalreRix.GuiTool.Engine;
using TalreRix.SharedLocalBLL;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.SharedLocalBLL.Utils;
using TalreRix.StorageSharedTypes;
using Xunit;

namespace TalreRix.Tests
{
	/// <summary>
	/// Backup schedules as the GUI's schedule wizard sets them, run by the agent's scheduler.
	/// </summary>
	[Collection("Agent")]
	public class ScheduleTests
	{
		private readonly AgentRunner _Agent;

		public ScheduleTests(AgentRunner agent)
		{
			_Agent = agent;
		}

		[Fact]
		public void AScheduleOnAPaidPlanBacksUpAtItsTimesAndTheRetentionKeepsTheNewestFiles()
		{
			// Stock is put on the server before the schedule names it.
			SqlServerRunner server = _Agent.Sql;
			server.PutDatabase("Stock");
			using (_Agent.Activate(QuotaCode.AutomatedBackups, QuotaCode.ManualBackups, QuotaCode.FullBackup, QuotaCode.DatabasesUsage, QuotaCode.SQLServersUsage))
			{
				var executor = new ServiceQueryExecutor();
				// Here the add must succeed; the second test ignores its result.
				Assert.True(String.IsNullOrEmpty(executor.AddSqlServerInfo(new SqlServersInfo { Name = SqlServerRunner.Instance, DisplayName = "Stand-in", Login = SqlServerRunner.Login, Password = SqlServerRunner.Password }).Error));
				// (a backup of another test may have registered it before)
				SqlServersInfo instance = executor.GetSqlServers(false).Instanses.Single(s => s.Name == SqlServerRunner.Instance);
				string folder = Path.Combine(server.Folder, "scheduled");
				// every 4 seconds from now, a file for each backup, the two newest kept
				var time = new ScheduleTime { Type = ScheduleTime.ScheduleType.Periodically, Time = DateTime.Now.TimeOfDay.Add(TimeSpan.FromSeconds(2)), Step = TimeSpan.FromSeconds(4) };
				// A new file for each revision plus two kept sets makes the retention delete older
				// files as new ones arrive.
				var schedule = new ScheduleInfo
				{
					Name = "Every 4 seconds", InstanceId = instance.Id, BackupRootPath = folder, BackupFileTemplate = "%db_%YYYY%MM%DD_%HH%mm.talrerix",
					WinAuth = false, BackupLogin = SqlServerRunner.Login, BackupPwd = SqlServerRunner.Password, PassPhrase = String.Empty, CryptoProvider = String.Empty,
					StorageRecreationPeriod = TypeCreateNewStorageFile.CreateNewFileForEachRevision, AllRevsToSingleFile = false, StoredBackupsetCount = 2,
					Schedule = time.ToXml(), StartDate = DateTime.Today, Status = CommonStatus.Enabled
				};
				Assert.True(String.IsNullOrEmpty(executor.SetSchedule(schedule, new[] { new DatabaseInfo { Name = "Stock", NeedBackup = true } }, false).Error));

				// Polls up to 150 times at 200 ms, about 30 seconds, until Stock has three
				// successful revisions.
				for (int attempt = 0; attempt < 150 && ServiceCore.Instance.Settings.Revisions.GetRevisions(false).Count(r => r.Database == "Stock" && r.BackupStatus == BackupStatus.Success) < 3; attempt++)
					Thread.Sleep(200);
				// The schedule is removed before the files are counted.
				Assert.True(String.IsNullOrEmpty(executor.RemoveSchedule(instance).Error));
				var revisions = ServiceCore.Instance.Settings.Revisions.GetRevisions(false).Where(r => r.Database == "Stock").OrderBy(r => r.Id).ToList();
				Assert.True(revisions.Count >= 3);
				// the oldest file is gone, the newest two are kept
				Assert.False(revisions[0].Online);
				// GetFiles returns full paths, so FileName must hold the full path; both sides are
				// sorted ordinally to compare as sequences.
				Assert.Equal(revisions.Skip(revisions.Count - 2).Select(r => r.FileName).OrderBy(f => f, StringComparer.Ordinal), Directory.GetFiles(folder).OrderBy(f => f, StringComparer.Ordinal));
				Assert.All(revisions.Skip(revisions.Count - 2), r => Assert.True(r.Online));
			}
		}

		[Fact]
		public void ARunOfAScheduleNowReportsTheBackupThatFailed()
		{
			using (_Agent.Activate(QuotaCode.AutomatedBackups, QuotaCode.ManualBackups, QuotaCode.FullBackup, QuotaCode.DatabasesUsage, QuotaCode.SQLServersUsage))
			{
				var executor = new ServiceQueryExecutor();
				executor.AddSqlServerInfo(new SqlServersInfo { Name = SqlServerRunner.Instance, DisplayName = "Stand-in", Login = SqlServerRunner.Login, Password = SqlServerRunner.Password });
				SqlServersInfo instance = executor.GetSqlServers(false).Instanses.Single(s => s.Name == SqlServerRunner.Instance);
				// Twelve hours ahead, so the scheduler does not start it during the test; the run
				// below is asked for directly.
				var time = new ScheduleTime { Type = ScheduleTime.ScheduleType.Daily, Time = DateTime.Now.TimeOfDay.Add(TimeSpan.FromHours(12)) };
				var schedule = new ScheduleInfo
				{
					Name = "Nightly", InstanceId = instance.Id, BackupRootPath = Path.Combine(_Agent.Sql.Folder, "nightly"), BackupFileTemplate = "%db_%YYYY%MM%DD_%HH%mm.talrerix",
					WinAuth = false, BackupLogin = SqlServerRunner.Login, BackupPwd = SqlServerRunner.Password, PassPhrase = String.Empty, CryptoProvider = String.Empty,
					StorageRecreationPeriod = TypeCreateNewStorageFile.CreateNewFileForEachRevision, Schedule = time.ToXml(), StartDate = DateTime.Today, Status = CommonStatus.Enabled
				};
				// Setting the schedule succeeds although the database named is not on the server.
				Assert.True(String.IsNullOrEmpty(executor.SetSchedule(schedule, new[] { new DatabaseInfo { Name = "Absent", NeedBackup = true } }, false).Error));
				try
				{
					ScheduleGroup group = ServiceCore.Instance.Settings.Schedules.SelectScheduleGroups(true, true).Single(g => g.Databases.Any(d => d.DatabaseName == "Absent"));
					// the database is not on the server: the backup fails without throwing
					ServiceQueryResult result = new ServiceManager().RunScheduledBackup(new RunScheduledBackupSettings { Schedule = group.Schedules.Single(), Databases = group.Databases });
					Assert.False(String.IsNullOrEmpty(result.Error));
				}
				finally
				{
					// This is in finally, so a failed check does not leave the schedule behind for
					// later tests.
					Assert.True(String.IsNullOrEmpty(executor.RemoveSchedule(instance).Error));
				}
			}
		}

		/// <summary>
		/// Only the backup type and time are set, which is all these checks vary.
		/// </summary>
		private static ScheduleInfo Schedule(RevBackupType type, ScheduleTime time)
		{
			return new ScheduleInfo { BackupType = type, Schedule = time.ToXml() };
		}

		/// <summary>
		/// The planner gets an empty server and no databases and returns the start of its next task
		/// after now; full is passed on to GetTask.
		/// </summary>
		private static DateTime Next(DateTime now, bool full, params ScheduleInfo[] schedules)
		{
			return new NextRunPlanner(new SqlServerInfo(), new List<DatabaseToScheduleInfo>(), schedules, TimeZone.CurrentTimeZone).GetTask(now, full).StartTime;
		}

		[Fact]
		public void TheNextRunFollowsTheTimesDaysAndStepsOfTheSchedules()
		{
			// Friday 2026-12-11
			var friday = new DateTime(2026, 12, 11, 10, 30, 0);
			var daily = new ScheduleTime { Type = ScheduleTime.ScheduleType.Daily, Time = TimeSpan.FromHours(2) };
			// At 10:30 today's 02:00 is past, so the run is the next day at 02:00; from 01:00 it
			// is the same day's 02:00.
			Assert.Equal(new DateTime(2026, 12, 12, 2, 0, 0), Next(friday, false, Schedule(RevBackupType.Full, daily)));
			Assert.Equal(new DateTime(2026, 12, 11, 2, 0, 0), Next(friday.Date.AddHours(1), false, Schedule(RevBackupType.Full, daily)));
			daily.DaysOfWeek = DayOfWeekUtils.DayOfWeekToByte(DayOfWeek.Monday);
			// With only Monday allowed, Friday's next run is Monday 02:00, three days on.
			Assert.Equal(new DateTime(2026, 12, 14, 2, 0, 0), Next(friday, false, Schedule(RevBackupType.Full, daily)));

			// every 4 hours from 01:00; the day starts again at 01:00
			var recurrent = new ScheduleTime { Type = ScheduleTime.ScheduleType.Periodically, Time = TimeSpan.FromHours(1), Step = TimeSpan.FromHours(4) };
			// Runs fall at 01:00, 05:00, 09:00 and 13:00, so the first after 10:30 is 13:00.
			Assert.Equal(new DateTime(2026, 12, 11, 13, 0, 0), Next(friday, false, Schedule(RevBackupType.Full, recurrent)));
			recurrent.Step = TimeSpan.FromHours(5);
			// With a 5-hour step the runs are 01:00, 06:00, 11:00, 16:00 and 21:00; after 21:30
			// the next is 01:00 of the next day, not 02:00.
			Assert.Equal(new DateTime(2026, 12, 12, 1, 0, 0), Next(friday.Date.AddHours(21.5), false, Schedule(RevBackupType.Full, recurrent)));

			var custom = new ScheduleTime { Type = ScheduleTime.ScheduleType.Custom, CustomTimes = { TimeSpan.FromHours(18), TimeSpan.FromHours(6) } };
			// Custom times need not be in order: at 10:30 the next is 18:00, and at 19:00 it is
			// the next day's 06:00.
			Assert.Equal(new DateTime(2026, 12, 11, 18, 0, 0), Next(friday, false, Schedule(RevBackupType.Full, custom)));
			Assert.Equal(new DateTime(2026, 12, 12, 6, 0, 0), Next(friday.Date.AddHours(19), false, Schedule(RevBackupType.Full, custom)));
			// on the next allowed day the first time of the day comes first
			custom.DaysOfWeek = DayOfWeekUtils.DayOfWeekToByte(DayOfWeek.Monday);
			Assert.Equal(new DateTime(2026, 12, 14, 6, 0, 0), Next(friday, false, Schedule(RevBackupType.Full, custom)));

			// a log schedule runs between the full ones, unless a full backup is due
			var hourly = new ScheduleTime { Type = ScheduleTime.ScheduleType.Periodically, Time = TimeSpan.Zero, Step = TimeSpan.FromHours(1) };
			// At 10:30 the hourly log run at 11:00 comes before the full one.
			Assert.Equal(new DateTime(2026, 12, 11, 11, 0, 0), Next(friday, false, Schedule(RevBackupType.TransactionLog, hourly), Schedule(RevBackupType.Full, daily)));
			// With full true the result is the full schedule's run, Monday 02:00, because daily
			// still allows only Monday.
			Assert.Equal(new DateTime(2026, 12, 14, 2, 0, 0), Next(friday, true, Schedule(RevBackupType.TransactionLog, hourly), Schedule(RevBackupType.Full, daily)));
		}
	}
}

/*
 * Each test opens the agent's local storage files in a folder of its own and checks what they
 * keep. It covers a SQL Server and its schedule groups across a reopening of settings.sdf, the
 * retention finder's choice of old backup files, scheduled restore rows through LINQ to SQL, and
 * the ids, name matching and rollback of file rows. xUnit builds a new instance for each test, so
 * every test starts with an empty folder that Dispose removes.
 */
using System;
using System.IO;
using System.Linq;
using TalreRix.AgentBLL.DAL;
using TalreRix.AgentBLL.DalServiceObjects.ScheduledRestore;
using LinqToSql;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.StorageSharedTypes;
using Xunit;

namespace TalreRix.Tests
{
	/// <summary>
	/// The agent's local storages (settings.sdf, settingsSR.sdf) through its own factories and
	/// LINQ to SQL classes.
	/// </summary>
	public class LocalStorageTests : IDisposable
	{
		/// <summary>
		/// Unique per test through its GUID; it holds the .sdf files and is also the backup root of
		/// the schedules NewSchedule builds.
		/// </summary>
		private readonly string _Folder;

		public LocalStorageTests()
		{
			_Folder = Path.Combine(Path.GetTempPath(), "trx-tests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(_Folder);
		}

		/// <summary>
		/// Recursive, so the storage files go with the folder; each test closes its storages in
		/// using blocks before this runs.
		/// </summary>
		public void Dispose()
		{
			Directory.Delete(_Folder, true);
		}

		/// <summary>
		/// A full backup each day at 02:00 from today, enabled, for the server with this id; the
		/// text fields the tests leave alone get empty strings.
		/// </summary>
		private ScheduleInfo NewSchedule(string name, int serverId)
		{
			return new ScheduleInfo
			{
				Name = name,
				InstanceId = serverId,
				BackupType = RevBackupType.Full,
				BackupRootPath = _Folder,
				BackupLogin = string.Empty,
				BackupPwd = string.Empty,
				BackupFileTemplate = "{0}",
				CryptoProvider = string.Empty,
				PassPhrase = string.Empty,
				Schedule = new ScheduleTime { Type = ScheduleTime.ScheduleType.Daily, Time = TimeSpan.FromHours(2) }.ToXml(),
				StartDate = DateTime.Today,
				Status = CommonStatus.Enabled,
				CryptoAlgorithmId = 1
			};
		}

		[Fact]
		public void ASqlServerAndItsBackupScheduleAreKeptInANewSettingsStorage()
		{
			// The file is opened twice, and the second opening shows what the first one wrote and
			// kept after closing.
			string file = Path.Combine(_Folder, "settings.sdf");
			int serverId;
			using (var storage = new SettingsStorage(file))
			{
				Assert.Equal(SettingsStorage.CURRENT_SCHEMA_VERSION, storage.Configuration.FormatVersion.GetValue());
				storage.SqlServers.AddSqlServer(new SqlServerInfo { Name = "HOST\\SQL01", DisplayName = "SQL01", WinAuth = true });
				// Single also checks that the add made exactly one row; the id is the one the
				// storage assigned.
				serverId = storage.SqlServers.SelectAllSqlServers(false).Single().Id;

				// Group id 0 makes a new group, and the returned group carries the database id the
				// storage gave Sales; the second schedule reuses that id, so both point at one
				// database row.
				ScheduleGroup nightly = storage.Schedules.Apply(new ScheduleGroup(0, new[] { NewSchedule("Nightly", serverId) }, new[] { new DatabaseToScheduleInfo { DatabaseName = "Sales", SqlServerId = serverId } }), false, false);
				// a second schedule for the same database
				storage.Schedules.Apply(new ScheduleGroup(0, new[] { NewSchedule("Weekly", serverId) }, new[] { new DatabaseToScheduleInfo { DatabaseId = nightly.Databases[0].DatabaseId, DatabaseName = "Sales", SqlServerId = serverId } }), false, false);

				// a changed encryption algorithm is kept
				nightly = storage.Schedules.SelectScheduleGroups(serverId, false).Single(g => g.Schedules[0].Name == "Nightly");
				// Only the algorithm id changes on the group read back, and applying it again must
				// update that schedule, as the reopened storage shows with the value 2.
				nightly.Schedules[0].CryptoAlgorithmId = 2;
				storage.Schedules.Apply(nightly, false, false);
			}

			using (var storage = new SettingsStorage(file))
			{
				SqlServerInfo server = storage.SqlServers.GetSqlServerWithId(serverId);
				Assert.Equal("SQL01", server.DisplayName);
				ScheduleGroup group = storage.Schedules.SelectScheduleGroups(serverId, false).Single(g => g.Schedules[0].Name == "Nightly");
				Assert.Equal(TimeSpan.FromHours(2), group.Schedules.Single().ToScheduleTime().Time);
				Assert.Equal(2, group.Schedules.Single().CryptoAlgorithmId);
				Assert.Equal("Sales", group.Databases.Single().DatabaseName);
				// the database is listed once, whatever the number of its schedules
				Assert.Equal("Sales", storage.Databases.SelectAll().Single().Name);
			}
		}

		[Fact]
		public void TheRetentionListsOnlyFilesWhoseRevisionsAllPrecedeTheKeptSets()
		{
			using (var storage = new SettingsStorage(Path.Combine(_Folder, "settings.sdf")))
			{
				DateTime today = DateTime.Today;
				storage.SqlServers.AddSqlServer(new SqlServerInfo { Name = "HOST\\SQL01", DisplayName = "SQL01", WinAuth = true });
				SqlServerInfo server = storage.SqlServers.SelectAllSqlServers(false).Single();
				int databaseId = 0;
				// RegisterDatabase takes the transaction, so it runs inside ExecuteInTransaction
				// and the lambda hands its id out.
				storage.Engine.ExecuteInTransaction(transaction => databaseId = storage.Databases.RegisterDatabase(server, "Sales", transaction).Id);
				// old.talrerix holds the oldest set; kept.talrerix an older set and the one kept
				foreach (var revision in new[] { Tuple.Create("old.talrerix", -3), Tuple.Create("kept.talrerix", -2), Tuple.Create("kept.talrerix", -1) })
					storage.Engine.ExecuteInTransaction(transaction =>
					{
						var time = new RepositoryBLL.Utils.DateTimeController(today.AddDays(revision.Item2));
						// The second kept.talrerix save finds the name and returns the same file
						// id, so that file ends with two revisions.
						int fileId = storage.Files.Save(new FileStorageInfo { DatabaseId = databaseId, FileName = revision.Item1 }, transaction);
						storage.Revisions.Insert(new LocalRevisionInfo { FileId = fileId, DatabaseId = databaseId, BackupStatus = SharedLocalBLL.BackupStatus.Completed, RevStorageType = RevStorageType.AllFragments, RevBackupType = RevBackupType.Full, StartCreateTS = time, FinishCreateTS = time }, transaction);
					});
				var finder = new AgentBLL.DalFactories.SpecificWorkers.LocalOldBackupsetFinder(storage.Engine, storage.Revisions, false);
				// With one set kept, the revision from one day back is kept. old.talrerix holds
				// only its three-day-old revision and is listed. kept.talrerix also holds the kept
				// revision, so it is left out, although its two-day-old revision is older.
				Assert.Equal(new[] { "old.talrerix" }, finder.GetOldBackupsetFiles(0, databaseId, 1).Select(f => f.FileName).ToArray());
			}
		}

		[Fact]
		public void ScheduledRestoreRowsGoInAndComeBackThroughLinqToSql()
		{
			using (var storage = new SettingsStorageSR(Path.Combine(_Folder, "settingsSR.sdf")))
			{
				// Id is left unset here; SubmitChanges fills it, and the check after the first
				// context tests that.
				var task = new SchRestore_Task { DateCreated = DateTime.UtcNow, Status = 1, SqlServerId = 7, Parameters = "<p/>" };
				// The child is added through the task's association and read back in a later
				// context, so one submit stores both rows.
				task.SchRestore_SourceDatabases.Add(new SchRestore_SourceDatabase { DateCreated = DateTime.UtcNow, SqlServerName = "HOST\\SQL01", DatabaseName = "Sales" });
				using (SettingsStorageObjects context = storage.GetContext())
				{
					context.SchRestore_Tasks.InsertOnSubmit(task);
					context.SubmitChanges();
				}
				Assert.True(task.Id > 0);

				// A new context for each step, so reads come from the file and not from objects an
				// earlier context tracks.
				using (SettingsStorageObjects context = storage.GetContext())
				{
					SchRestore_Task stored = context.SchRestore_Tasks.Single(t => t.Id == task.Id);
					Assert.Equal("Sales", stored.SchRestore_SourceDatabases.Single().DatabaseName);
					stored.Status = 2;
					context.SubmitChanges();
				}
				using (SettingsStorageObjects context = storage.GetContext())
					Assert.Equal(2, context.SchRestore_Tasks.Where(t => t.SqlServerId == 7).Select(t => t.Status).Single());
			}
		}

		[Fact]
		public void IdentityValuesComeBackTopLimitsAndAFailedTransactionLeavesNothing()
		{
			using (var storage = new SettingsStorage(Path.Combine(_Folder, "settings.sdf")))
			{
				int first = 0, second = 0;
				storage.Engine.ExecuteInTransaction(transaction =>
				{
					first = storage.Files.Save(new FileStorageInfo { DatabaseId = 1, FileName = "a.talrerix" }, transaction);
					second = storage.Files.Save(new FileStorageInfo { DatabaseId = 1, FileName = "O'Brien.talrerix" }, transaction);
					// the same name again is found (SELECT TOP(1)) and updated, not added
					Assert.Equal(second, storage.Files.Save(new FileStorageInfo { DatabaseId = 2, FileName = "O'Brien.talrerix" }, transaction));
				});
				Assert.True(first > 0 && second > first);
				// The third save moved O'Brien.talrerix to database 2, so database 1 lists only
				// a.talrerix.
				storage.Engine.ExecuteInTransaction(transaction => Assert.Single(storage.Files.Select(1, null, transaction)));

				// The exception leaves ExecuteInTransaction, and the row saved before it is rolled
				// back, so c.talrerix is missing below.
				Assert.Throws<InvalidOperationException>(() => storage.Engine.ExecuteInTransaction(transaction =>
				{
					storage.Files.Save(new FileStorageInfo { DatabaseId = 1, FileName = "c.talrerix" }, transaction);
					throw new InvalidOperationException();
				}));
				// Ordering by length puts 10 characters before 16, which gives a fixed order to
				// compare with.
				Assert.Equal(new[] { "a.talrerix", "O'Brien.talrerix" }, storage.Files.SelectAll().Select(f => f.FileName).OrderBy(n => n.Length).ToArray());
				Assert.Equal(2, storage.Files.SelectAll().Single(f => f.Id == second).DatabaseId);
			}
		}
	}
}

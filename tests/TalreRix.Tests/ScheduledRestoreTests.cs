/*
 * Runs the agent's scheduled restores end to end against the SQL Server runner. A backup is taken,
 * a restore task watching a folder or the cloud picks up the new revision, restores it under a new
 * name with DBCC CHECKDB and records the result. _Manager is a .NET Remoting proxy to the agent's
 * URL, while ServiceCore.Instance reads the agent's state in process. Task builds the common task,
 * and WaitForRestore polls the history through the scheduled-restore adapter. Each test removes
 * its task in finally, so the next test's SelectAllTasks().Single() finds only its own.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using LinqToSql;
using TalreRix.AgentBLL;
using TalreRix.AgentBLL.ContinuousRestore;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.SharedLocalBLL;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.SharedLocalBLL.Downloading;
using TalreRix.StorageSharedTypes;
using Xunit;

namespace TalreRix.Tests
{
	/// <summary>
	/// Scheduled restores run by the agent's restore thread pool: each new backup is restored to
	/// the SQL Server stand-in, checked with DBCC CHECKDB and recorded in the restore history.
	/// </summary>
	[Collection("Agent")]
	public class ScheduledRestoreTests
	{
		private readonly AgentRunner _Agent;
		private readonly ServiceManager _Manager;

		public ScheduledRestoreTests(AgentRunner agent)
		{
			_Agent = agent;
			// Activator.GetObject only builds a Remoting proxy; the agent is first reached when a
			// method is called on it.
			_Manager = (ServiceManager)Activator.GetObject(typeof(ServiceManager), agent.Url);
		}

		private static ScheduledRestoreTask Task(string instance, string dataFolder, RevSourceType source)
		{
			// Keeps a live copy of full backups only, restored under the source name plus _checked
			// with files renamed into the given folder and CHECKDB run afterwards.
			return new ScheduledRestoreTask
			{
				Status = CommonStatus.Active,
				SqlServerId = 1,
				Scenario = ScenarioType.KeepLiveCopy,
				SourceType = source,
				BackupTypes = RevBackupTypeFlags.Full,
				RunCheckDb = true,
				TargetDbNameTemplate = "%db_checked",
				DataFileNaming = RestoredDataFileNaming.AutomaticallyRename,
				DataFilesFolder = dataFolder,
				LogFilesFolder = dataFolder,
				TargetConnectionSettings = new ConnectionSettings { Instance = instance, OwnAuth = false, Login = SqlServerRunner.Login, Password = SqlServerRunner.Password }
			};
		}

		/// <summary>
		/// The restore of the revision to its target database as the history records it, once
		/// it has ended, and the log of its tasks.
		/// </summary>
		private string WaitForRestore(ScheduledRestoreTask task, Guid revisionId, RestoredRevisionStatus status)
		{
			// The cast gives access to the history queries used below, which the returned
			// interface type doesn't offer.
			var adapter = (ScheduledRestoreSdfAdapter)ServiceCore.Instance.GetScheduledRestoreSdfAdapter();
			SchRestore_Rev2TargetDb restore = null;
			// Looks up the task's target database and this revision's row, and waits for
			// DateEnded, so a restore still running isn't taken as finished.
			UploadTests.WaitUntil(() =>
			{
				SchRestore_TargetDatabase target = adapter.GetTargetDatabases(task.SqlServerId, false).FirstOrDefault(d => d.TaskId == task.Id);
				restore = target == null ? null : adapter.GetRestoredRevision(target.Id, revisionId).Key;
				return restore != null && restore.DateEnded != null;
			}, "scheduled restore");
			// The status is compared only once the restore has ended; the log of this task and
			// revision is returned for checks on its text.
			Assert.Equal(status, restore.RestoreStatus);
			return ServiceCore.Instance.RetrieveScheduledRestoreLog(task.Id, revisionId);
		}

		[Fact]
		public void AScheduledRestoreFromAFolderRestoresANewBackupAndRecordsItsCheck()
		{
			SqlServerRunner server = _Agent.Sql;
			string folder = Path.Combine(server.Folder, "backups");
			Directory.CreateDirectory(folder);
			// The database file holds 100000 zero bytes, which the restored copy has to match byte
			// for byte.
			File.WriteAllBytes(server.Data("Shipments.mdf"), new byte[100000]);
			var backup = new BackupConfiguration { Instance = SqlServerRunner.Instance, Database = "Shipments", Login = SqlServerRunner.Login, Password = SqlServerRunner.Password, FileName = Path.Combine(folder, "Shipments." + TalreRix.RepositoryBLL.AppInfo.Extension), BackupType = RevBackupType.Full };
			Assert.True(String.IsNullOrEmpty(_Agent.WaitFor(() => _Manager.Backup(backup)).Error));
			LocalRevisionInfo revision = null;
			// The newest successful revision for this file is kept; its Guid identifies the
			// restore to wait for.
			UploadTests.WaitUntil(() => (revision = ServiceCore.Instance.Settings.Revisions.GetRevisions(false).LastOrDefault(r => r.FileName == backup.FileName && r.BackupStatus == BackupStatus.Success)) != null, "backup");

			ScheduledRestoreTask task = Task(SqlServerRunner.Instance, server.DataFolder, RevSourceType.LocalFolder);
			task.SourceLocalFolder = folder;
			Assert.True(String.IsNullOrEmpty(_Manager.SaveScheduledRestoreInfo(task).Error));
			// The saved task's id is read back through the adapter; Single depends on earlier
			// tests having removed their tasks.
			task.Id = ServiceCore.Instance.GetScheduledRestoreSdfAdapter().SelectAllTasks(new ErrorManager()).Single().Id;
			try
			{
				string log = WaitForRestore(task, revision.Guid, RestoredRevisionStatus.Success);
				Assert.Equal(new byte[100000], File.ReadAllBytes(server.Data("Shipments_checked.mdf")));
				Assert.Contains("CHECKDB", log);

				// the read-backs, as a Remoting caller gets them
				ServiceQueryResult<RestoreSummarySectionContent> tasks = _Manager.GetScheduledRestoringTasks(task.SqlServerId);
				UploadTests.Ok(tasks);
				Assert.Equal(1, tasks.Value.Tasks.Single(t => t.Id == task.Id).TargetDatabaseCount);
				ServiceQueryResult<RestoredRevision[]> restored = _Manager.GetRestoredRevisionsForDb(task.SqlServerId, "Shipments", new HistoryRange { Type = HistoryRangeType.Last7Days }, false, RevBackupTypeFlags.Full);
				UploadTests.Ok(restored);
				Assert.Equal(revision.Guid, restored.Value.Single().Guid);
				// A Diff filter leaves out the full revision that was restored, so the list is
				// empty.
				Assert.Empty(_Manager.GetRestoredRevisionsForDb(task.SqlServerId, "Shipments", new HistoryRange { Type = HistoryRangeType.Last7Days }, false, RevBackupTypeFlags.Diff).Value);
				ServiceQueryResult<RestoringLogInfo[]> logs = _Manager.GetRestoringLogs2(revision.Guid, new[] { task.Id });
				UploadTests.Ok(logs);
				Assert.Contains("CHECKDB", logs.Value.Single().Log);
			}
			finally
			{
				// Removing the task here keeps the next test's Single lookup valid even when an
				// assertion above fails.
				_Manager.RemoveScheduledRestoringTask(task.Id, false);
			}
		}

		[Fact]
		public void AScheduledRestoreFromTheCloudHearsOfANewBackupAndRestoresIt()
		{
			var uploads = new UploadTests(_Agent);
			SqlServerRunner server = _Agent.Sql;
			using (_Agent.Activate(UploadTests.PaidQuotas))
			{
				byte[][] files = server.PutDatabase("Payroll");
				UploadLocationInfo cloud = _Manager.GetUploadLocations().Value.Single(l => l.Type == UploadStorageType.Cloud);
				var link = new Schedule2UploadLocationInfo { LocationId = cloud.Id, StorageInfo = cloud, XmlParameters = new GalviRenTaskInfo().ToXml() };
				uploads.Backup(server, "Payroll", Path.Combine(server.Folder, "Payroll1.trx"), link);
				UmsSqlServerInfo uploaded = null;
				// Waits until the uploaded servers include a database named Payroll; that
				// database's id is then given to the task as another agent's.
				UploadTests.WaitUntil(() => (uploaded = _Manager.GetUploadedSqlServers().Value.SingleOrDefault(s => s.Databases.Any(d => d.DatabaseName == "Payroll"))) != null, "upload to the cloud");

				// a task for the database as another agent's: the service's hub tells of its backups
				ScheduledRestoreTask task = Task(SqlServerRunner.Instance, server.DataFolder, RevSourceType.Cloud);
				task.AnotherAgentsCloudDatabaseIds = new[] { uploaded.Databases.Single().Id };
				task.DownloadTargetFolder = Path.Combine(server.Folder, "down");
				Assert.True(String.IsNullOrEmpty(_Manager.SaveScheduledRestoreInfo(task).Error));
				task.Id = ServiceCore.Instance.GetScheduledRestoreSdfAdapter().SelectAllTasks(new ErrorManager()).Single().Id;
				try
				{
					// Changing one byte makes the second backup differ from the first, and the
					// restored file must then equal the changed bytes.
					files[0][5000] ^= 0xFF;
					File.WriteAllBytes(server.Data("Payroll.mdf"), files[0]);
					// Only this revision, taken after the task exists, is awaited; the restore has
					// to be triggered by the new backup.
					LocalRevisionInfo revision = uploads.Backup(server, "Payroll", Path.Combine(server.Folder, "Payroll2.trx"), link);
					Assert.Contains("CHECKDB", WaitForRestore(task, revision.Guid, RestoredRevisionStatus.Success));
					Assert.Equal(files[0], File.ReadAllBytes(server.Data("Payroll_checked.mdf")));
				}
				finally
				{
					_Manager.RemoveScheduledRestoringTask(task.Id, false);
				}
			}
		}

		/// <summary>
		/// The restore history keeps one row a revision, whichever step stores it first: the
		/// download of a scheduled restore, then each blob's download, then a failure's mark.
		/// </summary>
		[Fact]
		public void ARevisionOfAScheduledDownloadIsStoredOnceAndItsFailureMarked()
		{
			var adapter = (ScheduledRestoreSdfAdapter)ServiceCore.Instance.GetScheduledRestoreSdfAdapter();
			SqlServerRunner server = _Agent.Sql;
			ScheduledRestoreTask task = Task(SqlServerRunner.Instance, server.DataFolder, RevSourceType.Cloud);
			adapter.SaveTask(task);
			var revision = new CloudBLL.BLL.RevisionInfoAD2 { RevisionId = Guid.NewGuid(), DatabaseId = 7, SqlServerName = "SQL01", DatabaseName = "Sales", BackupType = CloudBLL.BLL.RevBackupType.Full, BackupCreationStarted = DateTime.UtcNow, VisibleDataSize = 100 };
			// BeforeRevisionDownload creates the history row; BeforePureDownload for a blob of the
			// same revision and database 7 returns that same row, as the id compare shows.
			StartRestoreInfoSet set = adapter.BeforeRevisionDownload(task, revision, 100);
			SchRestore_Revision blob = adapter.BeforePureDownload(task.Id, 7, "Sales.talrerix", new CloudBLL.BLL.Rev2Blob { RevisionId = revision.RevisionId, DatabaseId = 7, BackupType = CloudBLL.BLL.RevBackupType.Full, BackupCreationStarted = revision.BackupCreationStarted, DataSize = 100 });
			Assert.NotEqual(0, set.Revision.Id);
			Assert.Equal(set.Revision.Id, blob.Id);
			// The interrupted mark lands on that single row and reads back through GetRevision.
			adapter.AfterRevDownload(task.Id, revision.RevisionId, RestoredRevisionDownloadStatus.Interrupted);
			Assert.Equal(RestoredRevisionDownloadStatus.Interrupted, adapter.GetRevision(task.Id, revision.RevisionId).DownloadStatus);
			// a failed restore is taken again
			adapter.AfterRestoreCompleted(set.Rev2Db, RestoredRevisionStatus.Failed);
			// A Failed restore doesn't count as restored, so this target and revision stay open
			// for another attempt.
			Assert.False(adapter.RevisionWasRestored(set.TargetDb.Id, revision.RevisionId));
			adapter.RemoveTask(task.Id);
		}
	}
}

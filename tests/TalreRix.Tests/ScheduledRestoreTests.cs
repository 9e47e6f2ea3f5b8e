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
			_Manager = (ServiceManager)Activator.GetObject(typeof(ServiceManager), agent.Url);
		}

		private static void WaitUntil(Func<bool> condition, string what)
		{
			for (int attempt = 0; attempt < 600; attempt++)
			{
				if (condition())
					return;
				Thread.Sleep(200);
			}
			throw new TimeoutException(what);
		}

		private static ScheduledRestoreTask Task(SqlServerRunner server, RevSourceType source)
		{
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
				DataFilesFolder = server.DataFolder,
				LogFilesFolder = server.DataFolder,
				TargetConnectionSettings = new ConnectionSettings { Instance = server.Instance, OwnAuth = false, Login = SqlServerRunner.Login, Password = SqlServerRunner.Password }
			};
		}

		/// <summary>
		/// The restore of the revision to its target database as the history records it, once
		/// it has ended, and the log of its tasks.
		/// </summary>
		private string WaitForRestore(ScheduledRestoreTask task, Guid revisionId, RestoredRevisionStatus status)
		{
			var adapter = (ScheduledRestoreSdfAdapter)ServiceCore.Instance.GetScheduledRestoreSdfAdapter();
			SchRestore_Rev2TargetDb restore = null;
			WaitUntil(() =>
			{
				SchRestore_TargetDatabase target = adapter.GetTargetDatabases(task.SqlServerId, false).FirstOrDefault(d => d.TaskId == task.Id);
				restore = target == null ? null : adapter.GetRestoredRevision(target.Id, revisionId).Key;
				return restore != null && restore.DateEnded != null;
			}, "scheduled restore");
			Assert.Equal(status, restore.RestoreStatus);
			return ServiceCore.Instance.RetrieveScheduledRestoreLog(task.Id, revisionId);
		}

		[Fact]
		public void AScheduledRestoreFromAFolderRestoresANewBackupAndRecordsItsCheck()
		{
			using (var server = new SqlServerRunner())
			{
				string folder = Path.Combine(server.Folder, "backups");
				Directory.CreateDirectory(folder);
				File.WriteAllBytes(server.Data("Orders.mdf"), new byte[100000]);
				var backup = new BackupConfiguration { Instance = server.Instance, Database = "Orders", Login = SqlServerRunner.Login, Password = SqlServerRunner.Password, FileName = Path.Combine(folder, "Orders." + TalreRix.RepositoryBLL.AppInfo.Extension), BackupType = RevBackupType.Full };
				Assert.True(String.IsNullOrEmpty(_Agent.WaitFor(() => _Manager.Backup(backup)).Error));
				LocalRevisionInfo revision = null;
				WaitUntil(() => (revision = ServiceCore.Instance.Settings.Revisions.GetRevisions(false).LastOrDefault(r => r.FileName == backup.FileName && r.BackupStatus == BackupStatus.Success)) != null, "backup");

				ScheduledRestoreTask task = Task(server, RevSourceType.LocalFolder);
				task.SourceLocalFolder = folder;
				Assert.True(String.IsNullOrEmpty(_Manager.SaveScheduledRestoreInfo(task).Error));
				task.Id = ServiceCore.Instance.GetScheduledRestoreSdfAdapter().SelectAllTasks(new ErrorManager()).Single().Id;
				try
				{
					string log = WaitForRestore(task, revision.Guid, RestoredRevisionStatus.Success);
					Assert.Equal(new byte[100000], File.ReadAllBytes(server.Data("Orders_checked.mdf")));
					Assert.Contains("CHECKDB", log);
				}
				finally
				{
					_Manager.RemoveScheduledRestoringTask(task.Id, false);
				}
			}
		}
	}
}

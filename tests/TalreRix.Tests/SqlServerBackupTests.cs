/*
 * Tests that run a SQL Server backup through the agent, wait until the agent's revision list
 * records it, and then restore it through BackupWorker or RestoreStarter. Each restore is checked
 * by comparing the restored data and log files byte for byte with what PutDatabase wrote.
 * WaitForBackup is the point every test waits at: a restore starts only after it sees the expected
 * number of finished revisions. The revision IDs it returns feed RestoreCommand, which builds
 * every restore configuration. RestoreAs runs the wizard's two passes: a file-list query, then the
 * real restore with the physical file names rewritten.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using TalreRix.AgentBLL;
using TalreRix.AgentBLL.BackupDB;
using TalreRix.GuiTool.Engine;
using TalreRix.GuiTool.Forms;
using TalreRix.GuiTool.UserControls;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Domain;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.RepoSections;
using TalreRix.RepositoryBLL.Utils;
using TalreRix.SharedLocalBLL;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.SharedLocalBLL.Restoring;
using TalreRix.StorageSharedTypes;
using Xunit;

namespace TalreRix.Tests
{
	/// <summary>
	/// Backups through the agent and restores through BackupWorker, against the SQL Server stand-in
	/// and the VDI stand-in.
	/// </summary>
	[Collection("Agent")]
	public class SqlServerBackupTests
	{
		/// <summary>
		/// Supplied to the constructor by xUnit; both tests take the SqlServerRunner from its Sql
		/// property, and the second test also takes the agent's Url from it.
		/// </summary>
		private readonly AgentRunner _Agent;

		public SqlServerBackupTests(AgentRunner agent)
		{
			_Agent = agent;
		}

		/// <summary>
		/// files[0] is the .mdf and files[1] the _log.ldf, in the order PutDatabase returns them;
		/// name picks which pair in the data folder is read.
		/// </summary>
		private static void AssertFiles(SqlServerRunner server, string name, byte[][] files)
		{
			Assert.Equal(files[0], File.ReadAllBytes(server.Data(name + ".mdf")));
			Assert.Equal(files[1], File.ReadAllBytes(server.Data(name + "_log.ldf")));
		}

		/// <summary>The revisions of a backup file, once the agent has finished its backup.</summary>
		private static List<Revision> WaitForBackup(string file, int count)
		{
			// Polls up to 300 times, 200 ms apart, which is about one minute, and then throws a
			// TimeoutException naming the file.
			for (int attempt = 0; attempt < 300; attempt++)
			{
				// Filtering by FileName keeps revisions of other files, such as the Absent
				// backups, out of the count.
				List<LocalRevisionInfo> revisions = ServiceCore.Instance.Settings.Revisions.GetRevisions(false).Where(r => r.FileName == file).ToList();
				// Waits for the exact count with none InProgress; a finished revision that is not
				// Success then fails the test at once instead of timing out.
				if (revisions.Count == count && revisions.All(r => r.BackupStatus != BackupStatus.InProgress))
				{
					Assert.All(revisions, r => Assert.Equal(BackupStatus.Success, r.BackupStatus));
					// The returned revisions are read by a DbViewer opened on the backup file, not
					// taken from the agent's list, so their IDs are the ones restore
					// configurations use.
					using (var viewer = new DbViewer(file, new ErrorManager()))
						return viewer.GetRevisions();
				}
				Thread.Sleep(200);
			}
			throw new TimeoutException(file);
		}

		private static ConfigurationRestore RestoreCommand(SqlServerRunner server, string file, int revisionId, string database, RestoringSettings settings)
		{
			// The connection names the database to restore into, not the one the backup came from.
			var connection = new ConnectionSettings { Instance = SqlServerRunner.Instance, Database = database, OwnAuth = false, Login = SqlServerRunner.Login, Password = SqlServerRunner.Password };
			return ConfigurationRestore.CreateRestoreConfiguration(file, revisionId, Guid.Empty, null, connection, settings);
		}

		/// <summary>
		/// As the GUI's restore wizard: the file list first, then the restore with each file renamed
		/// after the new database ("Restore As").
		/// </summary>
		private static ExceptionStorage RestoreAs(SqlServerRunner server, string file, int revisionId, string from, string database)
		{
			var errors = new ExceptionStorage();
			var worker = new BackupWorker(errors);
			ConfigurationRestore cfg = RestoreCommand(server, file, revisionId, database, new RestoringSettings());
			// The first pass only asks for the files inside the revision; its success is asserted,
			// with all collected errors joined as the message.
			cfg.OperationType = OperationType.RestoreFileListOnly;
			Assert.True(worker.BackupOrRestore(cfg), String.Join("\n", errors.Exceptions));
			// Exactly two entries are expected, as logical name, type and physical path; for
			// example, from "Sales" gives "Sales|Data|" plus the data folder's Sales.mdf, and
			// "Sales_log|Log|" plus Sales_log.ldf.
			Assert.Equal(new[] { from + "|Data|" + server.Data(from + ".mdf"), from + "_log|Log|" + server.Data(from + "_log.ldf") },
				worker.FileList.Select(f => f.LogicalName + "|" + f.Type + "|" + f.PhysicalName));

			// Renames in place within the same data folder: Sales_log.ldf becomes Sales2_log.ldf,
			// so the restore does not write over the files the source database keeps.
			foreach (BackupFileInfo dataFile in worker.FileList)
				dataFile.PhysicalName = server.Data(Path.GetFileName(dataFile.PhysicalName).Replace(from, database));
			var settings = new RestoringSettings { DataFiles = BackupFileInfoForRestore.ConvertOrCopyArray(worker.FileList, string.Empty, string.Empty) };
			// A fresh configuration is built because the first one carries OperationType
			// RestoreFileListOnly.
			cfg = RestoreCommand(server, file, revisionId, database, settings);
			cfg.NeedLogging = true;
			// Clearing drops the file-list pass's errors, so the returned storage holds only the
			// restore's; the caller checks HasErrors instead of the bool result.
			errors.Clear();
			worker.BackupOrRestore(cfg);
			return errors;
		}

		[Fact]
		public void ADatabaseBackedUpThroughTheAgentIsRestoredUnderAnotherName()
		{
			SqlServerRunner server = _Agent.Sql;
			// PutDatabase returns the bytes it wrote, and these stay the expected content of the
			// restored files.
			byte[][] files = server.PutDatabase("Sales");
			string file = Path.Combine(server.Folder, "Sales.trx");
			// backups of a database that is not there run alongside: their errors are their own
			string absentErrors = String.Empty;
			// Five backups of a database named Absent run on another thread while Sales is backed
			// up. Their errors must be non-empty while the Sales result's error stays empty, so
			// errors must not cross between jobs.
			var alongside = new Thread(() =>
			{
				for (int i = 0; i < 5; i++)
					absentErrors += new ServiceQueryExecutor().Backup(new[] { "backup", Path.Combine(server.Folder, "Absent" + i + ".trx"), "/server:" + SqlServerRunner.Instance, "/db:Absent",
						"/login:" + SqlServerRunner.Login, "/pwd:" + SqlServerRunner.Password, "/noencrypt", "/sync", "/log" }, null).Error;
			});
			alongside.Start();
			ServiceQueryResult result = new ServiceQueryExecutor().Backup(new[] { "backup", file, "/server:" + SqlServerRunner.Instance, "/db:Sales",
				"/login:" + SqlServerRunner.Login, "/pwd:" + SqlServerRunner.Password, "/noencrypt", "/sync", "/log" }, null);
			// Joined before the asserts, so absentErrors holds all five results.
			alongside.Join();
			Assert.True(String.IsNullOrEmpty(result.Error), result.Error);
			Assert.False(String.IsNullOrEmpty(absentErrors));
			// Single fails unless the file holds exactly one revision.
			Revision revision = WaitForBackup(file, 1).Single();
			// the restore wizard's first step lists it
			var source = new RestoreFileControl();
			// ReadFile is non-public, so reflection calls it; the control must pick the same
			// revision ID that DbViewer found.
			typeof(RestoreFileControl).GetMethod("ReadFile", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(source, new object[] { file });
			Assert.Equal(revision.ID, source.RevisionId);

			ExceptionStorage errors = RestoreAs(server, file, revision.ID, "Sales", "Sales2");
			Assert.False(errors.HasErrors, errors.HasErrors ? errors.Exceptions[0].ToString() : null);
			// Sales2's files must equal the bytes written for Sales.
			AssertFiles(server, "Sales2", files);
		}

		[Fact]
		public void AFullDifferentialAndLogChainRestoresTheLastStateAndAnExistingDatabaseIsNotOverwritten()
		{
			SqlServerRunner server = _Agent.Sql;
			byte[][] files = server.PutDatabase("Orders");
			string file = Path.Combine(server.Folder, "Orders.trx");
			// A .NET Remoting proxy to the agent's ServiceManager at the runner's URL.
			var manager = (ServiceManager)Activator.GetObject(typeof(ServiceManager), _Agent.Url);
			var backup = new BackupConfiguration { Instance = SqlServerRunner.Instance, Database = "Orders", Login = SqlServerRunner.Login, Password = SqlServerRunner.Password, FileName = file, BackupType = RevBackupType.Full };
			// Each of the three backups waits for the revision count to reach 1, 2 and 3 before
			// the database files change again.
			Assert.Equal(String.Empty, _Agent.WaitFor(() => manager.Backup(backup)).Error);
			WaitForBackup(file, 1);
			// the database changes between the backups: a page of its data file, then its log grows
			files[0][20000] ^= 0xFF;
			File.WriteAllBytes(server.Data("Orders.mdf"), files[0]);
			backup.BackupType = RevBackupType.Differential;
			Assert.Equal(String.Empty, manager.Backup(backup).Error);
			WaitForBackup(file, 2);
			// The log grows from 40000 to 49000 bytes; files always holds the latest bytes, so it
			// is the state after the log revision.
			files[1] = files[1].Concat(Enumerable.Repeat((byte)7, 9000)).ToArray();
			File.WriteAllBytes(server.Data("Orders_log.ldf"), files[1]);
			backup.BackupType = RevBackupType.TransactionLog;
			Assert.Equal(String.Empty, manager.Backup(backup).Error);
			List<Revision> revisions = WaitForBackup(file, 3);

			// each backup restored as the user picks it: the full one and the differential left restoring
			var errors = new ExceptionStorage();
			// Both logical files map to Copy names, so the chain restores into a new database
			// beside Orders; the same settings object is reused with only RecoveryMode changing.
			var settings = new RestoringSettings
			{
				DataFiles = new[] { new BackupFileInfoForRestore("Orders", DatabaseFileType.Data, "", server.Data("Copy.mdf")), new BackupFileInfoForRestore("Orders_log", DatabaseFileType.Log, "", server.Data("Copy_log.ldf")) }
			};
			for (int i = 0; i < revisions.Count; i++)
			{
				// With three revisions, i = 0 and 1 get NoRecovery and i = 2 gets Recovery, so the
				// database stays restoring until the log revision is applied.
				settings.RecoveryMode = i < revisions.Count - 1 ? RestoreRecoveryType.NoRecovery : RestoreRecoveryType.Recovery;
				// Errors from all three restores gather in one storage and are checked once, after
				// the loop.
				new RestoreStarter(errors).ExecuteRestore(RestoreCommand(server, file, revisions[i].ID, "Copy", settings));
			}
			Assert.False(errors.HasErrors, String.Join("\n", errors.Exceptions));
			AssertFiles(server, "Copy", files);

			// a restore over the database without REPLACE: SQL Server's refusal, which the product maps
			var refusals = new ExceptionStorage();
			// Restores the full revision into the existing Orders database with default settings,
			// and the call must return false.
			Assert.False(new BackupWorker(refusals).BackupOrRestore(RestoreCommand(server, file, revisions[0].ID, "Orders", new RestoringSettings())));
			var refusal = (SqlException)refusals.Exceptions.First();
			// The test pins the SqlException's Number and expects GetFriendlyMessage not to ask
			// for a report.
			Assert.Equal(3159, refusal.Number);
			Assert.False(ExceptionProcessing.GetFriendlyMessage(refusal).NeedSendReport);
		}
	}
}

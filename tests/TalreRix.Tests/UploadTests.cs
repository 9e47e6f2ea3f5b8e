/*
 * Tests that back up databases through the agent with links to upload locations (an FTP server,
 * the cloud), wait for the upload to appear there, and then bring it back through the agent's task
 * queue. The restored copy goes under another name and is compared byte for byte with what
 * PutDatabase or the test wrote. The tests that need the agent activate the account with
 * PaidQuotas inside a using block. Backup and WaitUntil are the shared polling steps.
 * DownloadAndRestore puts a DownloadTask and a RestoreDbTask into one XML list and waits for the
 * restored log file. Two tests do not touch the agent: one parses settings XML with a replaced
 * passphrase, the other validates a repository reply through reflection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using TalreRix.AgentBLL;
using TalreRix.AgentBLL.Uploading.Ftp;
using TalreRix.GuiTool.Engine;
using TalreRix.RepositoryBLL.RepoSections;
using TalreRix.SharedLocalBLL;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.SharedLocalBLL.DALSerializable;
using TalreRix.SharedLocalBLL.Downloading;
using TalreRix.SharedLocalBLL.Restoring;
using TalreRix.StorageSharedTypes;
using ErrorManager = TalreRix.RepositoryBLL.Interfaces.ErrorManager;
using RevRetrievingMode = CloudBLL.BLL.RevRetrievingMode;
using QuotaCode = CloudBLL.BLL.QuotaCode;
using Xunit;

namespace TalreRix.Tests
{
	/// <summary>
	/// Backups made through the agent go to an FTP location and to the cloud stand-in, and come
	/// back through the agent's task queue; the account is on a paid plan the test sets.
	/// </summary>
	[Collection("Agent")]
	public class UploadTests
	{
		private readonly AgentRunner _Agent;
		/// <summary>
		/// A .NET Remoting proxy to the agent at the runner's URL, created in the constructor for
		/// every test.
		/// </summary>
		private readonly ServiceManager _Manager;

		public UploadTests(AgentRunner agent)
		{
			_Agent = agent;
			_Manager = (ServiceManager)Activator.GetObject(typeof(ServiceManager), agent.Url);
		}

		/// <summary>
		/// The paid plan these jobs need, which only the stand-in gives.
		/// </summary>
		internal static readonly QuotaCode[] PaidQuotas = { QuotaCode.FullBackup, QuotaCode.DifferentialBackup, QuotaCode.ManualBackups, QuotaCode.AutomatedBackups, QuotaCode.FTPServer, QuotaCode.SQLServersUsage, QuotaCode.DatabasesUsage, QuotaCode.StorageSpace };

		/// <summary>
		/// A null or empty Error counts as success; otherwise its text becomes the failure message.
		/// </summary>
		internal static void Ok(ServiceQueryResult result)
		{
			Assert.True(String.IsNullOrEmpty(result.Error), result.Error);
		}

		internal static void WaitUntil(Func<bool> condition, string what)
		{
			// Polls up to 600 times, 200 ms apart, which is about two minutes; what names the
			// stage in the TimeoutException.
			for (int attempt = 0; attempt < 600; attempt++)
			{
				if (condition())
					return;
				Thread.Sleep(200);
			}
			throw new TimeoutException(what);
		}

		/// <summary>
		/// Always a full backup; links name the upload locations that receive it.
		/// </summary>
		internal LocalRevisionInfo Backup(SqlServerRunner server, string database, string file, params Schedule2UploadLocationInfo[] links)
		{
			var backup = new BackupConfiguration { Instance = SqlServerRunner.Instance, Database = database, Login = SqlServerRunner.Login, Password = SqlServerRunner.Password, FileName = file, BackupType = RevBackupType.Full, UploadLocationLinks = links };
			Ok(_Agent.WaitFor(() => _Manager.Backup(backup)));
			LocalRevisionInfo revision = null;
			// The lambda both assigns revision and tests it, so after the wait it is the file's
			// last revision, already Success; any other status keeps the loop polling until it
			// times out.
			WaitUntil(() => (revision = ServiceCore.Instance.Settings.Revisions.GetRevisions(false).LastOrDefault(r => r.FileName == file)) != null && revision.BackupStatus == BackupStatus.Success, "backup");
			return revision;
		}

		/// <summary>
		/// The download and the restore as one task chain of the queue, as the restore wizard
		/// enqueues them, restoring under another name.
		/// </summary>
		private void DownloadAndRestore(SqlServerRunner server, DownloadTask download, string from, string database)
		{
			var connection = new ConnectionSettings { Instance = SqlServerRunner.Instance, Database = database, OwnAuth = false, Login = SqlServerRunner.Login, Password = SqlServerRunner.Password };
			// Logical names are the source's (from and from_log), and physical files take the new
			// name; for example, Goods and Goods_log go to Goods3.mdf and Goods3_log.ldf.
			var settings = new RestoringSettings
			{
				DataFiles = new[] { new BackupFileInfoForRestore(from, DatabaseFileType.Data, "", server.Data(database + ".mdf")), new BackupFileInfoForRestore(from + "_log", DatabaseFileType.Log, "", server.Data(database + "_log.ldf")) }
			};
			// The restore reads the file the download writes (TargetPath), for the same revision
			// ID and backup date.
			var restore = new RestoreDbTask(download.TargetPath, null, download.RevisionId, download.BackupDateUtc, connection, settings);
			// The list puts the download before the restore; the whole chain is sent as one XML
			// string.
			Ok(_Manager.EnqueueTask(new XmlTaskWorker(new ErrorManager()).ToXml(new List<BaseTask> { download, restore }, false)));
			// The only completion signal is that the log file appears under the new name.
			WaitUntil(() => File.Exists(server.Data(database + "_log.ldf")), "restore");
		}

		[Fact]
		public void ARevisionUploadedToFtpIsCleanedByRetentionAndDownloadsBackEqual()
		{
			SqlServerRunner server = _Agent.Sql;
			using (var ftp = new FtpRunner())
			using (_Agent.Activate(PaidQuotas))
			{
				byte[][] files = server.PutDatabase("Goods");
				// The directory is created under the FTP server's folder first, and uploads are
				// then checked in that directory.
				var storage = new FtpUploadStorage { Host = "127.0.0.1", Port = ftp.Port, Login = FtpRunner.Login, Password = FtpRunner.Password, UsePassive = true, RootPath = "backups" };
				Directory.CreateDirectory(Path.Combine(ftp.Folder, "backups"));
				Ok(_Manager.SaveUploadLocation(storage.PackInfo()));
				// The saved location is found again by its type and by its port showing in its XML
				// parameters.
				UploadLocationInfo location = _Manager.GetUploadLocations().Value.Single(l => l.Type == UploadStorageType.Ftp && l.XmlParameters.Contains(ftp.Port.ToString()));
				Ok(_Manager.TestUploadConnection(location));
				// two backup sets kept; the file names of the backups (made in one minute) differ
				Func<int, Schedule2UploadLocationInfo> link = n => new Schedule2UploadLocationInfo { LocationId = location.Id, StorageInfo = location, XmlParameters = new FtpUploadTaskInfo { PathTemplate = "%db_" + n + "_%type.trx", StoredBackupsetCount = 2 }.ToXml() };
				var revisions = new List<LocalRevisionInfo>();
				// Each backup goes to its own local file, and each upload is awaited before the
				// next backup starts.
				for (int n = 1; n <= 3; n++)
				{
					revisions.Add(Backup(server, "Goods", Path.Combine(server.Folder, "Goods" + n + ".trx"), link(n)));
					WaitUntil(() => File.Exists(Path.Combine(ftp.Folder, "backups", "Goods_" + n + "_full.trx")), "upload to FTP");
				}
				// the third upload cleans the oldest set
				WaitUntil(() => !File.Exists(Path.Combine(ftp.Folder, "backups", "Goods_1_full.trx")), "retention");
				Assert.True(File.Exists(Path.Combine(ftp.Folder, "backups", "Goods_2_full.trx")));
				LocalRevisionInfo second = revisions[1];
				string secondPath = Path.Combine(ftp.Folder, "backups", "Goods_2_full.trx");
				string downloaded = Path.Combine(server.Folder, "down", "Goods.trx");
				// Downloads the second revision, found by its Guid and its UTC start time, into a
				// "down" subfolder.
				DownloadTask download = DownloadTask.CreateFtpTask(location.Id, SqlServerRunner.Instance, "Goods", second.Guid, RevBackupType.Full, second.StartCreateTS.Utc, downloaded, RevRetrievingMode.OnlyCurrent);
				// the action the queue stores names the location
				Assert.Equal(location.Id, new DownloadTask(download.CurrentAction).LocationId);
				DownloadAndRestore(server, download, "Goods", "Goods3");
				// The download must equal the file on the FTP server, and the restored data file
				// must equal what PutDatabase wrote.
				Assert.Equal(File.ReadAllBytes(secondPath), File.ReadAllBytes(downloaded));
				Assert.Equal(files[0], File.ReadAllBytes(server.Data("Goods3.mdf")));
			}
		}

		[Fact]
		public void ARevisionUploadedToTheCloudIsListedDownloadedAndRestored()
		{
			SqlServerRunner server = _Agent.Sql;
			using (_Agent.Activate(PaidQuotas))
			{
				// the storage: listed, tested and selected as the agent's settings do it
				CloudStorageInfo storage = _Manager.GetStorageList().Value.Single();
				// The speed test returns an updated storage, which must be marked tested with a
				// positive upload speed before it is set as current.
				storage = _Manager.RunStorageSpeedTest(storage).Value;
				Assert.True(storage.WasTested && storage.UploadSpeed > 0);
				Ok(_Manager.SetCurrentStorage(storage));

				byte[][] files = server.PutDatabase("Invoices");
				UploadLocationInfo cloud = _Manager.GetUploadLocations().Value.Single(l => l.Type == UploadStorageType.Cloud);
				// The cloud link carries default GalviRenTaskInfo settings.
				LocalRevisionInfo revision = Backup(server, "Invoices", Path.Combine(server.Folder, "Invoices.trx"), new Schedule2UploadLocationInfo { LocationId = cloud.Id, StorageInfo = cloud, XmlParameters = new GalviRenTaskInfo().ToXml() });

				UmsSqlServerInfo uploaded = null;
				WaitUntil(() => (uploaded = _Manager.GetUploadedSqlServers().Value.SingleOrDefault(s => s.Databases.Any(d => d.DatabaseName == "Invoices"))) != null, "upload to the cloud");
				CloudRevisionInfo[] revisions = null;
				int databaseId = uploaded.Databases.Single(d => d.DatabaseName == "Invoices").Id;
				// Asks for at most 10 revisions within a day either side of now; exactly one must
				// be listed, and its RevisionId must be the local revision's Guid.
				WaitUntil(() => (revisions = _Manager.GetUploadedRevisions(databaseId, 10, DateTime.UtcNow.AddDays(-1), DateTime.UtcNow.AddDays(1), BackupTypeFilter.All).Value).Length == 1, "commit");
				Assert.Equal(revision.Guid, revisions[0].RevisionId);

				string downloaded = Path.Combine(server.Folder, "down", "Invoices.trx");
				// Restores into Invoices2, passing the cloud's BackupCreationStarted as the backup
				// date.
				DownloadAndRestore(server, DownloadTask.CreateGalviRenTask(UploadStorageType.Cloud, uploaded.AgentId, SqlServerRunner.Instance, "Invoices", revision.Guid, RevBackupType.Full, revisions[0].BackupCreationStarted, downloaded, RevRetrievingMode.OnlyCurrent), "Invoices", "Invoices2");
				Assert.Equal(files[0], File.ReadAllBytes(server.Data("Invoices2.mdf")));
			}
		}

		[Fact]
		public void AnUploadLinksSettingsOutliveAPassphraseThatNoLongerDecrypts()
		{
			// The regex swaps whatever the passphrase2 attribute holds in the serialized XML for a
			// value that cannot decrypt.
			string xml = new GalviRenTaskInfo { StoredBackupsetCount = 3, ExpirationPeriod = 30, EncryptOnFly = true, Passphrase = "secret" }.ToXml();
			GalviRenTaskInfo task = GalviRenTaskInfo.CreateFromXml(System.Text.RegularExpressions.Regex.Replace(xml, "passphrase2=\"[^\"]*\"", "passphrase2=\"stale!\""));
			// The other settings must survive parsing: 3 sets, 30 days, encryption on.
			Assert.Equal(new object[] { 3, 30, true }, new object[] { task.StoredBackupsetCount, task.ExpirationPeriod, task.EncryptOnFly });
			// The passphrase comes back null or empty instead of the parse failing.
			Assert.True(String.IsNullOrEmpty(task.Passphrase));

			xml = new FtpUploadTaskInfo { PathTemplate = "/backups", StoredBackupsetCount = 3, ExpirationPeriod = 30, EncryptOnFly = true, Passphrase = "secret" }.ToXml();
			FtpUploadTaskInfo ftpTask = FtpUploadTaskInfo.CreateFromXml(System.Text.RegularExpressions.Regex.Replace(xml, "passphrase2=\"[^\"]*\"", "passphrase2=\"stale!\""));
			Assert.Equal(new object[] { 3, 30, true }, new object[] { ftpTask.StoredBackupsetCount, ftpTask.ExpirationPeriod, ftpTask.EncryptOnFly });
			Assert.True(String.IsNullOrEmpty(ftpTask.Passphrase));
		}

		[Fact]
		public void ARepositoryReplyWithAnUploadStatusUnknownToTheAgentFails()
		{
			// as the repository client takes a prepare-upload reply: converted, then validated
			var converter = new RepoProxy2Common(new ErrorManager());
			// Every field arrives as a string; the reply's Type is Success, and Status "Paused" is
			// the value this test treats as unknown to the agent.
			PrepareUploadResult reply = converter.ToSharedType<RepositoryCode.PrepareUploadResultString, PrepareUploadResult>(new RepositoryCode.PrepareUploadResultString
				{ Type = "Success", FaultReaction = "None", FailReason = "None", Status = "Paused", Section = "BackupData", RevStorageType = "AllFragments" });
			// ResultValidator is created by name from the assembly that holds RepoProxy2Common,
			// and its method is called through reflection.
			object validator = Activator.CreateInstance(typeof(RepoProxy2Common).Assembly.GetType("TalreRix.AgentBLL.Uploading.ResultValidator"), new ErrorManager());
			var result = (PrepareUploadResult)validator.GetType().GetMethod("ValidatePrepareUploadResult").Invoke(validator, new object[] { reply, converter.TypesWithUnknownValues });
			// The unknown value turns the Success reply into Fail with FaultReaction Skip.
			Assert.Equal(new object[] { ResultType.Fail, FaultReaction.Skip }, new object[] { result.Type, result.FaultReaction });
		}

		[Fact]
		public void TheGuisUploadToTheCloudReachesTheAgent()
		{
			SqlServerRunner server = _Agent.Sql;
			using (_Agent.Activate(PaidQuotas))
			{
				// the Backup wizard's command: "Upload to the Cloud Storage" with a passphrase, not encrypted
				server.PutDatabase("Receipts");
				var executor = new ServiceQueryExecutor();
				string file = Path.Combine(server.Folder, "Receipts.trx");
				// /enqueueupload routes the backup to the cloud; a passphrase is passed as the
				// last argument while /noencrypt is also given.
				Ok(executor.Backup(new[] { "backup", file, "/server:" + SqlServerRunner.Instance, "/db:Receipts", "/login:" + SqlServerRunner.Login, "/pwd:" + SqlServerRunner.Password,
					"/noencrypt", "/enqueueupload", "/sync", "/log" }, "secret"));
				LocalRevisionInfo revision = null;
				WaitUntil(() => (revision = ServiceCore.Instance.Settings.Revisions.GetRevisions(false).LastOrDefault(r => r.FileName == file)) != null && revision.BackupStatus == BackupStatus.Success, "backup");
				UmsSqlServerInfo uploaded = null;
				WaitUntil(() => (uploaded = _Manager.GetUploadedSqlServers().Value.SingleOrDefault(s => s.Databases.Any(d => d.DatabaseName == "Receipts"))) != null, "upload to the cloud");
				int databaseId = uploaded.Databases.Single(d => d.DatabaseName == "Receipts").Id;
				// Done once the cloud lists a revision whose RevisionId is the local Guid.
				WaitUntil(() => _Manager.GetUploadedRevisions(databaseId, 10, DateTime.UtcNow.AddDays(-1), DateTime.UtcNow.AddDays(1), BackupTypeFilter.All).Value.Any(r => r.RevisionId == revision.Guid), "commit");

				// the schedule wizard's upload database
				SqlServersInfo instance = executor.GetSqlServers(false).Instanses.Single(s => s.Name == SqlServerRunner.Instance);
				// A daily schedule at 02:00 with SQL authentication and encryption, tied to the
				// listed instance through InstanceId.
				var schedule = new ScheduleInfo
				{
					Name = "Nightly", InstanceId = instance.Id, BackupRootPath = Path.Combine(server.Folder, "scheduled"), BackupFileTemplate = "%db.trx", WinAuth = false,
					BackupLogin = SqlServerRunner.Login, BackupPwd = SqlServerRunner.Password, PassPhrase = "secret", CryptoProvider = String.Empty, Encrypt = true,
					Schedule = new ScheduleTime { Type = ScheduleTime.ScheduleType.Daily, Time = TimeSpan.FromHours(2) }.ToXml(), StartDate = DateTime.Today, Status = CommonStatus.Enabled
				};
				// the database as the wizard lists it, the one the backup registered
				DatabaseInfo receipts = executor.GetDatabases(instance).Databases.Single(d => d.Name == "Receipts");
				// Both flags are set on the listed database; the stored schedule must then hold
				// exactly one upload link, and it must be of type Cloud.
				receipts.NeedBackup = receipts.NeedUpload = true;
				Ok(executor.SetSchedule(schedule, new[] { receipts }, false));
				// The finally removes the schedule even when an assert fails, so it does not
				// remain in the agent.
				try
				{
					ScheduleInfo stored = executor.GetSchedule(instance).Schedule;
					Assert.Equal(UploadStorageType.Cloud, stored.UploadLocationLinks.Single().StorageInfo.Type);
					Assert.True(executor.GetDatabases(instance).Databases.Single(d => d.Name == "Receipts").NeedUpload);
				}
				finally
				{
					Ok(executor.RemoveSchedule(instance));
				}
			}
		}

		[Fact]
		public void FilesBackedUpToTheCloudDownloadBackEqual()
		{
			string folder = Path.Combine(Path.GetTempPath(), "trx-files-" + Guid.NewGuid().ToString("N"));
			string source = Path.Combine(folder, "source"), target = Path.Combine(folder, "target");
			Directory.CreateDirectory(Path.Combine(source, "docs"));
			// Seed 3 makes the two contents, 70000 and 5000 bytes, the same on every run.
			var random = new Random(3);
			var contents = new[] { new byte[70000], new byte[5000] };
			foreach (byte[] content in contents)
				random.NextBytes(content);
			File.WriteAllBytes(Path.Combine(source, "a.bin"), contents[0]);
			File.WriteAllBytes(Path.Combine(source, "docs", "b.txt"), contents[1]);
			// a folder whose name starts with another's is not under it
			Assert.Equal(folder, DownloadFileSetTask.GetCommonAncestor(new[] { Path.Combine(source, "a.bin"), source + "2" }));
			try
			{
				using (_Agent.Activate(PaidQuotas))
				{
					// Compressed, no passphrase, 30-day expiry, hourly rescan; the setup must
					// return 0.
					ServiceQueryResult<int> setup = _Manager.SetupFilesBackupTask(new FileSetTask { Compress = true, Passphrase = String.Empty, ExpireAfterDays = 30, Template = source, RescanPeriod = 1, RescanPeriodType = PeriodType.Hours });
					Ok(setup);
					Assert.Equal(0, setup.Value);
					TransFileServerInfo files = null;
					// A null list from the agent counts as empty until exactly one file server
					// appears.
					WaitUntil(() => (files = (_Manager.GetFileServerListFromUms().Value ?? new TransFileServerInfo[0]).SingleOrDefault()) != null, "file upload");
					ServiceQueryResult<FileBackupStatusInfo> status = _Manager.GetFileBackupStatusInfo();
					Ok(status);
					Assert.Equal(source, status.Value.RootItems.Single().Path);
					// The single root item must count both files, including the one in docs.
					Assert.Equal(2, status.Value.RootItems.Single().TotalFiles);

					// The TruncatedPath is the common ancestor of source alone, and the expected
					// paths below keep "source" as a folder under target.
					Ok(_Manager.StartFilesDownload(new DownloadFileSetTask { AgentId = files.AgentId, ItemIds = new[] { source }, VersionType = DownloadFilesVersionType.Latest, PointInTime = DateTime.UtcNow, Passphrase = String.Empty, OverwriteFilesMode = OverwriteFilesVariant.Overwrite, TargetFolder = target, TruncatedPath = DownloadFileSetTask.GetCommonAncestor(new[] { source }) }));
					string downloaded = Path.Combine(target, "source", "docs", "b.txt");
					// Also waits for the full length, so a partly written file is not read.
					WaitUntil(() => File.Exists(downloaded) && new FileInfo(downloaded).Length == contents[1].Length, "file download");
					Assert.Equal(contents[1], File.ReadAllBytes(downloaded));
					Assert.Equal(contents[0], File.ReadAllBytes(Path.Combine(target, "source", "a.bin")));
				}
			}
			finally
			{
				Directory.Delete(folder, true);
			}
		}
	}
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using TalreRix.AgentBLL;
using TalreRix.AgentBLL.Uploading.Ftp;
using TalreRix.GuiTool.Engine;
using TalreRix.GuiTool.Forms;
using TalreRix.RepositoryBLL.RepoSections;
using TalreRix.SharedLocalBLL;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.SharedLocalBLL.DALSerializable;
using TalreRix.SharedLocalBLL.Downloading;
using TalreRix.SharedLocalBLL.Restoring;
using TalreRix.StorageSharedTypes;
using ErrorManager = TalreRix.RepositoryBLL.Interfaces.ErrorManager;
using RevRetrievingMode = CloudBLL.BLL.RevRetrievingMode;
using PlanForAgentString = UmsForAgent.PlanForAgentString;
using QuotaValuesInfoLiteString = UmsForAgent.QuotaValuesInfoLiteString;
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
		private readonly ServiceManager _Manager;

		public UploadTests(AgentRunner agent)
		{
			_Agent = agent;
			_Manager = (ServiceManager)Activator.GetObject(typeof(ServiceManager), agent.Url);
			// the agent starts on a thread of its own: its account updater comes last
			for (int attempt = 0; (ServiceCore.Instance == null || ServiceCore.Instance.FeaturesUpdater == null) && attempt < 300; attempt++)
				Thread.Sleep(200);
		}

		/// <summary>
		/// Activates the agent through the dialog, gives the account a paid plan on the stand-in
		/// and has the agent update its account state; undone on dispose.
		/// </summary>
		internal sealed class PaidAccount : IDisposable
		{
			private readonly AgentRunner _Agent;

			public PaidAccount(AgentRunner agent)
			{
				_Agent = agent;
				using (var form = new ActivationForm(new ServiceQueryExecutor()))
					Assert.Equal(String.Empty, form.Activate(CloudServicesRunner.Email, CloudServicesRunner.Password) ?? String.Empty);
				var plan = new PlanForAgentString { PlanId = 7, PlanName = "Business", PaymentType = "Subscription", PeriodEndDate = DateTime.UtcNow.AddDays(30), Quotas = new List<QuotaValuesInfoLiteString>() };
				foreach (string quota in new[] { "FullBackup", "DifferentialBackup", "ManualBackups", "AutomatedBackups", "FTPServer", "SQLServersUsage", "DatabasesUsage", "StorageSpace" })
					plan.Quotas.Add(new QuotaValuesInfoLiteString { QuotaCode = quota, QuotaName = quota, QuotaSize = 1L << 32, QuotaSizeType = "Unknown" });
				SetPlan(plan);
				Assert.Equal(String.Empty, ServiceCore.Instance.FeaturesUpdater.UpdateProductStateInfo(false).Error);
			}

			private void SetPlan(PlanForAgentString plan)
			{
				var text = new StringWriter();
				if (plan != null)
					new System.Xml.Serialization.XmlSerializer(typeof(PlanForAgentString)).Serialize(text, plan);
				using (var client = new WebClient())
					client.UploadString(_Agent.Cloud.Url + "/admin/plan?email=" + CloudServicesRunner.Email, text.ToString());
			}

			public void Dispose()
			{
				SetPlan(null);
				ServiceCore.Instance.FeaturesUpdater.UpdateProductStateInfo(false);
				ServiceCore.Instance.Settings.Configuration.ResetAccountLinks();
			}
		}

		internal static byte[][] PutDatabase(SqlServerRunner server, string name)
		{
			var files = new[] { new byte[200000], new byte[30000] };
			var random = new Random(name.Length);
			foreach (byte[] file in files)
				random.NextBytes(file);
			File.WriteAllBytes(server.Data(name + ".mdf"), files[0]);
			File.WriteAllBytes(server.Data(name + "_log.ldf"), files[1]);
			return files;
		}

		internal static void Ok(ServiceQueryResult result)
		{
			Assert.True(String.IsNullOrEmpty(result.Error), result.Error);
		}

		internal static void WaitUntil(Func<bool> condition, string what)
		{
			for (int attempt = 0; attempt < 600; attempt++)
			{
				if (condition())
					return;
				Thread.Sleep(200);
			}
			throw new TimeoutException(what);
		}

		internal LocalRevisionInfo Backup(SqlServerRunner server, string database, string file, params Schedule2UploadLocationInfo[] links)
		{
			var backup = new BackupConfiguration { Instance = server.Instance, Database = database, Login = SqlServerRunner.Login, Password = SqlServerRunner.Password, FileName = file, BackupType = RevBackupType.Full, UploadLocationLinks = links };
			Ok(_Agent.WaitFor(() => _Manager.Backup(backup)));
			LocalRevisionInfo revision = null;
			WaitUntil(() => (revision = ServiceCore.Instance.Settings.Revisions.GetRevisions(false).LastOrDefault(r => r.FileName == file)) != null && revision.BackupStatus == BackupStatus.Success, "backup");
			return revision;
		}

		/// <summary>
		/// The download and the restore as one task chain of the queue, as the restore wizard
		/// enqueues them, restoring under another name.
		/// </summary>
		private void DownloadAndRestore(SqlServerRunner server, DownloadTask download, string from, string database)
		{
			var connection = new ConnectionSettings { Instance = server.Instance, Database = database, OwnAuth = false, Login = SqlServerRunner.Login, Password = SqlServerRunner.Password };
			var settings = new RestoringSettings
			{
				DataFiles = new[] { new BackupFileInfoForRestore(from, DatabaseFileType.Data, "", server.Data(database + ".mdf")), new BackupFileInfoForRestore(from + "_log", DatabaseFileType.Log, "", server.Data(database + "_log.ldf")) }
			};
			var restore = new RestoreDbTask(download.TargetPath, null, download.RevisionId, download.BackupDateUtc, connection, settings);
			Ok(_Manager.EnqueueTask(new XmlTaskWorker(new ErrorManager()).ToXml(new List<BaseTask> { download, restore }, false)));
			WaitUntil(() => File.Exists(server.Data(database + "_log.ldf")), "restore");
		}

		[Fact]
		public void ARevisionUploadedToFtpIsCleanedByRetentionAndDownloadsBackEqual()
		{
			using (var ftp = new FtpRunner())
			using (var server = new SqlServerRunner())
			using (new PaidAccount(_Agent))
			{
				byte[][] files = PutDatabase(server, "Stock");
				var storage = new FtpUploadStorage { Host = "127.0.0.1", Port = ftp.Port, Login = FtpRunner.Login, Password = FtpRunner.Password, UsePassive = true, RootPath = "backups" };
				Directory.CreateDirectory(Path.Combine(ftp.Folder, "backups"));
				Ok(_Manager.SaveUploadLocation(storage.PackInfo()));
				UploadLocationInfo location = _Manager.GetUploadLocations().Value.Single(l => l.Type == UploadStorageType.Ftp && l.XmlParameters.Contains(ftp.Port.ToString()));
				Ok(_Manager.TestUploadConnection(location));
				// two backup sets kept; the file names of the backups (made in one minute) differ
				Func<int, Schedule2UploadLocationInfo> link = n => new Schedule2UploadLocationInfo { LocationId = location.Id, StorageInfo = location, XmlParameters = new FtpUploadTaskInfo { PathTemplate = "%db_" + n + "_%type.trx", StoredBackupsetCount = 2 }.ToXml() };
				var revisions = new List<LocalRevisionInfo>();
				for (int n = 1; n <= 3; n++)
				{
					revisions.Add(Backup(server, "Stock", Path.Combine(server.Folder, "Stock" + n + ".trx"), link(n)));
					WaitUntil(() => File.Exists(Path.Combine(ftp.Folder, "backups", "Stock_" + n + "_full.trx")), "upload to FTP");
				}
				// the third upload cleans the oldest set
				WaitUntil(() => !File.Exists(Path.Combine(ftp.Folder, "backups", "Stock_1_full.trx")), "retention");
				Assert.True(File.Exists(Path.Combine(ftp.Folder, "backups", "Stock_2_full.trx")));
				LocalRevisionInfo second = revisions[1];
				string secondPath = Path.Combine(ftp.Folder, "backups", "Stock_2_full.trx");
				string downloaded = Path.Combine(server.Folder, "down", "Stock.trx");
				DownloadAndRestore(server, DownloadTask.CreateFtpTask(location.Id, server.Instance, "Stock", second.Guid, RevBackupType.Full, second.StartCreateTS.Utc, downloaded, RevRetrievingMode.OnlyCurrent), "Stock", "Stock3");
				Assert.Equal(File.ReadAllBytes(secondPath), File.ReadAllBytes(downloaded));
				Assert.Equal(files[0], File.ReadAllBytes(server.Data("Stock3.mdf")));
			}
		}

		[Fact]
		public void ARevisionUploadedToTheCloudIsListedDownloadedAndRestored()
		{
			using (var server = new SqlServerRunner())
			using (new PaidAccount(_Agent))
			{
				// the storage: listed, tested and selected as the agent's settings do it
				CloudStorageInfo storage = _Manager.GetStorageList().Value.Single();
				storage = _Manager.RunStorageSpeedTest(storage).Value;
				Assert.True(storage.WasTested && storage.UploadSpeed > 0);
				Ok(_Manager.SetCurrentStorage(storage));

				byte[][] files = PutDatabase(server, "Ledger");
				UploadLocationInfo cloud = _Manager.GetUploadLocations().Value.Single(l => l.Type == UploadStorageType.Cloud);
				LocalRevisionInfo revision = Backup(server, "Ledger", Path.Combine(server.Folder, "Ledger.trx"), new Schedule2UploadLocationInfo { LocationId = cloud.Id, StorageInfo = cloud, XmlParameters = new GalviRenTaskInfo().ToXml() });

				UmsSqlServerInfo uploaded = null;
				WaitUntil(() => (uploaded = _Manager.GetUploadedSqlServers().Value.SingleOrDefault(s => s.Databases.Any(d => d.DatabaseName == "Ledger"))) != null, "upload to the cloud");
				CloudRevisionInfo[] revisions = null;
				int databaseId = uploaded.Databases.Single(d => d.DatabaseName == "Ledger").Id;
				WaitUntil(() => (revisions = _Manager.GetUploadedRevisions(databaseId, 10, DateTime.UtcNow.AddDays(-1), DateTime.UtcNow.AddDays(1), BackupTypeFilter.All).Value).Length == 1, "commit");
				Assert.Equal(revision.Guid, revisions[0].RevisionId);

				string downloaded = Path.Combine(server.Folder, "down", "Ledger.trx");
				DownloadAndRestore(server, DownloadTask.CreateGalviRenTask(UploadStorageType.Cloud, uploaded.AgentId, server.Instance, "Ledger", revision.Guid, RevBackupType.Full, revisions[0].BackupCreationStarted, downloaded, RevRetrievingMode.OnlyCurrent), "Ledger", "Ledger2");
				Assert.Equal(files[0], File.ReadAllBytes(server.Data("Ledger2.mdf")));
			}
		}

		[Fact]
		public void FilesBackedUpToTheCloudDownloadBackEqual()
		{
			string folder = Path.Combine(Path.GetTempPath(), "trx-files-" + Guid.NewGuid().ToString("N"));
			string source = Path.Combine(folder, "source"), target = Path.Combine(folder, "target");
			Directory.CreateDirectory(Path.Combine(source, "docs"));
			var random = new Random(3);
			var contents = new[] { new byte[70000], new byte[5000] };
			foreach (byte[] content in contents)
				random.NextBytes(content);
			File.WriteAllBytes(Path.Combine(source, "a.bin"), contents[0]);
			File.WriteAllBytes(Path.Combine(source, "docs", "b.txt"), contents[1]);
			try
			{
				using (new PaidAccount(_Agent))
				{
					ServiceQueryResult<int> setup = _Manager.SetupFilesBackupTask(new FileSetTask { Compress = true, Passphrase = String.Empty, ExpireAfterDays = 30, Template = source, RescanPeriod = 1, RescanPeriodType = PeriodType.Hours });
					Ok(setup);
					Assert.Equal(0, setup.Value);
					TransFileServerInfo files = null;
					WaitUntil(() => (files = (_Manager.GetFileServerListFromUms().Value ?? new TransFileServerInfo[0]).SingleOrDefault()) != null, "file upload");

					Ok(_Manager.StartFilesDownload(new DownloadFileSetTask { AgentId = files.AgentId, ItemIds = new[] { source }, VersionType = DownloadFilesVersionType.Latest, PointInTime = DateTime.UtcNow, Passphrase = String.Empty, OverwriteFilesMode = OverwriteFilesVariant.Overwrite, TargetFolder = target, TruncatedPath = DownloadFileSetTask.GetCommonAncestor(new[] { source }) }));
					string downloaded = Path.Combine(target, "source", "docs", "b.txt");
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

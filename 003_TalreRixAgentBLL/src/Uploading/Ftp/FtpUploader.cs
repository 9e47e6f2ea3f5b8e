/*
 * Uploads one backup revision to an FTP server and then removes older backup sets there.
 * UploadRevision resolves the revision's FTP location from settings and builds the remote path
 * with GetPath. It opens a client from CreateFtpClient, makes sure the parent folder exists, and
 * streams the revision through the inherited UploadToStream. It then hands the same client to
 * FtpCleaner through FtpClientProxy. Every failure is turned into an UploadStatusAndReason instead
 * of being rethrown.
 */
namespace TalreRix.AgentBLL.Uploading.Ftp {
	using System;
	using System.IO;
	using System.Net;
	using FluentFTP;
	using System.Net.Security;
	using System.Reflection;
	using System.Threading;
	using System.Collections.Generic;
	using TalreRix.RepositoryBLL.Interfaces;
	using TalreRix.RepositoryBLL.Utils;
	using TalreRix.AgentBLL.DAL;
	using TalreRix.SharedLocalBLL;
	using TalreRix.SharedLocalBLL.BackupDB;
	using TalreRix.SharedLocalBLL.DAL;
	using TalreRix.SharedLocalBLL.Downloading;
	using TalreRix.StorageSharedTypes;
	public class FtpUploader : BaseFlatUploader {
		/// <summary>
		/// Location resolved by the latest UploadRevision call; each call overwrites it before use.
		/// </summary>
		private FtpUploadStorage _TargetLocation;
		protected override string FolderPostfix {
			get {
				return "ftp";
			}
		}

		public FtpUploader(IErrorManager errorManager, SettingsStorage settings)
			: base(errorManager, settings) { }

		/// <summary>
		/// Clears ShouldBeSkipped and stores the revision first, so a flag left over from an
		/// earlier revision cannot skip this one.
		/// </summary>
		public override UploadStatusAndReason UploadRevision(LocalRevisionInfo revision) {
			try {
				ShouldBeSkipped = false;
				this.RevisionInfo = revision;
				Dictionary<int, BaseUploadStorage> locations = this._SettingsStorage.UploadLocations.GetUploadLocations();
				// A location id that is not in the dictionary throws here and is reported by the
				// catch block as Failed; only a null entry reaches the check below.
				this._TargetLocation = (FtpUploadStorage)locations[revision.UploadLocation.LocationId];

				if (this._TargetLocation == null) {
					this._ErrorManager.Log("FTP upload configuration error");
					return new UploadStatusAndReason(RevisionUploadStatus.Failed, EventId.UploadNoAnySettings);
				}

				FtpUploadTaskInfo info = FtpUploadTaskInfo.CreateFromXml(revision.UploadLocation.XmlParameters);
				int backupsetCount = info.StoredBackupsetCount;
				// A non-positive stored count falls back to keeping 2 backup sets.
				if (backupsetCount <= 0) backupsetCount = 2;
				using (FtpClient fo = CreateFtpClient(this._TargetLocation)) {
					var remoteFileName = GetPath(revision, this._TargetLocation.RootPath, info.PathTemplate);

					// Creates the parent folder only when a '/' appears after the first character,
					// e.g. "backups/db.bak" creates "backups", while "db.bak" creates nothing.
					var length = remoteFileName.LastIndexOf("/");
					if (length > 0) {
						string dataPath = remoteFileName.Substring(0, length);
						bool dirExists = fo.DirectoryExists(dataPath);
						if (!dirExists) {
							fo.CreateDirectory(dataPath);
						}
					}

					this._ErrorManager.Log("Connecting to {0}...", this._TargetLocation.Host);
					using (Stream fs = fo.OpenWrite(remoteFileName)) {
						// ShouldBeSkipped is checked after the remote file is opened but before
						// any data is written; returning here still disposes the stream and the
						// client.
						if (ShouldBeSkipped) {
							_ErrorManager.Log("Upload was broken. Revision should be skipped.");
							return new UploadStatusAndReason(RevisionUploadStatus.SkippedError, EventId.RevisionSkippedBecauseOfBroken);
						}
						this._ErrorManager.Log("Начинаем выкладку по пути {0}...", remoteFileName);
						UploadToStream(revision, fs, info.EncryptOnFly, info.Passphrase);
					}

					// For an AllFragments revision, a count above 1 is reduced by one before
					// cleanup, e.g. 3 becomes 2; a count of 1 stays 1.
					if (backupsetCount > 1 && revision.RevStorageType == RevStorageType.AllFragments)
						--backupsetCount;

					// Cleanup runs only after the upload stream has closed, and it reuses the
					// connected client.
					FtpClientProxy proxy = new FtpClientProxy(fo);
					FtpCleaner cleaner = new FtpCleaner(_ErrorManager, this._SettingsStorage, proxy);
					cleaner.DeleteFiles(revision.DatabaseId, _TargetLocation.Id, _TargetLocation.RootPath, backupsetCount);
				}
			}
			catch (Exception ex) {
				// Unwraps reflection-wrapped errors so the checks below see the real exception,
				// and tags it with the method name unless a Method entry is already present.
				if (ex is TargetInvocationException && ex.InnerException != null) {
					ex = ex.InnerException;
					if (!ex.Data.Contains("Method"))
						ex.Data.Add("Method", "FtpUploader.UploadRevision");
				}
				if (ex is FileNotFoundException) {
					EventId eventId = EventId.RevisionSkippedBecauseOfMissedFile;
					return new UploadStatusAndReason(RevisionUploadStatus.SkippedError, eventId);
				}
				if (ShouldBeSkipped) {
					this._ErrorManager.Log("Upload was broken. Revision should be skipped.");
					return new UploadStatusAndReason(RevisionUploadStatus.SkippedError, EventId.RevisionSkippedBecauseOfBroken);
				}

				int exceptionTimeout = this._SettingsStorage.DefaultServiceExceptionTimeout;
				// A thread abort is reported as Undone rather than Failed and is not added to the
				// error manager.
				if (ex is ThreadAbortException) {
					return new UploadStatusAndReason(RevisionUploadStatus.Undone, EventId.RevisionSkippedBecauseOfBroken, exceptionTimeout);
				}
				else {
					this._ErrorManager.AddError(ex);
					return new UploadStatusAndReason(RevisionUploadStatus.Failed, EventId.UploadFailedWithException, exceptionTimeout);
				}
			}

			return new UploadStatusAndReason(RevisionUploadStatus.Done, EventId.RevisionSyncCompleted);
		}

		public static string GetPath(LocalRevisionInfo revision, string rootPath, string pathTemplate) {
			string instance = IoWorker.CorrectFileName(revision.Instance);
			string database = IoWorker.CorrectFileName(revision.Database);
			string revtype = StorageFileNameGenerator.BackupTypeToShortString(revision.RevBackupType, revision.RevStorageType);

			string pathNameModel = StorageFileNameGenerator.GetFileNameWithTemplate(instance, database, revtype, pathTemplate, revision.StartCreateTS.Local, false);

			if (!String.IsNullOrEmpty(rootPath)) {
				// Normalises the root to forward slashes with no leading or trailing '/', e.g.
				// "\backups\" becomes "backups" and the path becomes "backups/<name>"; a root of
				// only slashes adds nothing.
				string modifiedRootPath = rootPath.Replace('\\', '/').Trim(new[] { '/' });
				if (!String.IsNullOrEmpty(modifiedRootPath))
					pathNameModel = modifiedRootPath + @"/" + pathNameModel;
			}

			return pathNameModel;
		}

		public static FtpClient CreateFtpClient(FtpUploadStorage settings) {
			FtpClient ftpClient = new FtpClient();
			ftpClient.Host = settings.Host;
			ftpClient.Port = settings.Port;
			ftpClient.Credentials = new NetworkCredential(settings.Login, settings.Password);

			if (settings.UsePassive) {
				ftpClient.DataConnectionType = FtpDataConnectionType.PASV;
			}

			// With SSL, the client uses implicit TLS and accepts the server certificate only when
			// there are no policy errors.
			if (settings.UseSsl) {
				ftpClient.EncryptionMode = FtpEncryptionMode.Implicit;
				ftpClient.ValidateCertificate += delegate(FtpClient s, FtpSslValidationEventArgs e) {
					e.Accept = e.PolicyErrors == SslPolicyErrors.None;
				};
			}

			// The connect and read timeouts for both the control and data connections come from
			// the registry-backed internal variables.
			ftpClient.ConnectTimeout = RegistryWorker.Instance.InternalVariables.FtpConnectTimeout;
			ftpClient.DataConnectionConnectTimeout = RegistryWorker.Instance.InternalVariables.FtpConnectTimeout;
			ftpClient.ReadTimeout = RegistryWorker.Instance.InternalVariables.FtpReadTimeout;
			ftpClient.DataConnectionReadTimeout = RegistryWorker.Instance.InternalVariables.FtpReadTimeout;

			return ftpClient;
		}

		public override void DropTempFiles() {

		}
	}
}

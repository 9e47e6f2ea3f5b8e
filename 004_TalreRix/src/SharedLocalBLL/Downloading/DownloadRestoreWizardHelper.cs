/*
 * Runs restore-wizard pre-checks against a SQL Server instance and the local file system, each
 * answered as a ServiceQueryResult. Each SQL check opens its own connection from the connection
 * settings and disposes it on return. Problems come back in Value or in Error depending on the
 * check, and an empty-string Value means success, so callers must read both fields.
 */
using System;
using System.IO;

using TalreRix.ErrorReporter;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.RepoSections;
using TalreRix.RepositoryBLL.Utils;

using TalreRix.SharedLocalBLL.DAL;

namespace TalreRix.SharedLocalBLL.Downloading
{
	public class DownloadRestoreWizardHelper
	{
		/// <summary>
		/// If the target database doesn't exist yet, the check fails on the first data file whose
		/// new name is already on disk. If the database exists, no file is checked. The problem
		/// comes back in Value, not Error.
		/// </summary>
		public ServiceQueryResult<string> CanRestoreWithOptions(ConnectionSettings connectionSettings, RestoringSettings restoringSettings)
		{
			var sqlConnParams = new SqlServerInfo
			{
				Name = connectionSettings.Instance,
				WinAuth = connectionSettings.OwnAuth,
				Login = connectionSettings.Login,
				Password = connectionSettings.Password
			};
			using (var sqlAdapter = new SqlAdapter(sqlConnParams))
			{
				sqlAdapter.Open();

				bool dbExists = sqlAdapter.IsDbExists(connectionSettings.Database);
				if (!dbExists)
				{
					foreach (BackupFileInfoForRestore file in restoringSettings.DataFiles)
					{
						string fileName = file.GetNewFileName();
						if (System.IO.File.Exists(fileName))
						{
							var error = new ServiceQueryResult<string>
							{
								Value = string.Format("The {0} file already exists. Please specify a different filename.", fileName)
							};
							return error;
						}
					}
				}

				return new ServiceQueryResult<string>
				{
					Value = string.Empty
				};
			}
		}

		public ServiceQueryResult<LiveDbProperties> GetDbPropertiesForRestoring(ConnectionSettings connectionSettings)
		{
			var sqlConnParams = new SqlServerInfo
			{
				Name = connectionSettings.Instance,
				WinAuth = connectionSettings.OwnAuth,
				Login = connectionSettings.Login,
				Password = connectionSettings.Password
			};
			using (var sqlAdapter = new SqlAdapter(sqlConnParams))
			{
				sqlAdapter.Open();

				// Missing restore permission is the only case that sets Error and FailReason.
				// Otherwise the live properties of the database are returned.
				bool canRestore = sqlAdapter.CanRestore(connectionSettings.Database);
				if (!canRestore)
				{
					return new ServiceQueryResult<LiveDbProperties>
					{
						Error = "The DB user entered does not have the required permissions needed to restore a database backup.",
						FailReason = ServiceFailReason.Error
					};
				}

				LiveDbProperties liveDbProperties = sqlAdapter.GetDbProperties(connectionSettings.Database);
				return new ServiceQueryResult<LiveDbProperties>
				{
					Value = liveDbProperties
				};
			}
		}

		/// <summary>
		/// A missing folder only has to be creatable, and that failure goes to Error. An existing
		/// folder must hold no files directly (subfolders don't count) and must be writable; those
		/// failures go to Value.
		/// </summary>
		public ServiceQueryResult<string> CanSaveDownloadedFilesToFolder(string folder)
		{
			if (!Directory.Exists(folder))
			{
				string creationError = IoWorker.CanCreateFolder(folder, true);
				if (!string.IsNullOrEmpty(creationError))
				{
					return new ServiceQueryResult<string>
					{
						Error = creationError
					};
				}
			}
			else //Directory exists
			{
				var directoryInfo = new DirectoryInfo(folder);
				if (directoryInfo.GetFiles().Length > 0)
				{
					string error = "Please select an empty folder.";
					return new ServiceQueryResult<string>
					{
						Value = error
					};
				}
				bool writable = IoWorker.CanWriteToFolder(folder);
				if (!writable)
				{
					string userAccount = string.IsNullOrEmpty(Environment.UserDomainName) ? Environment.UserName : Environment.UserDomainName + "\\" + Environment.UserName;
					string errorMessage = string.Format("The specified path is not accessible. Please verify that you configured permissions to provide {0} account with Read/Write access to the specified resource.", userAccount);
					return new ServiceQueryResult<string>
					{
						Value = errorMessage
					};
				}
			}

			return new ServiceQueryResult<string>
			{
				Value = string.Empty
			};
		}
	}
}

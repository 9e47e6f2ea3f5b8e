// Stand-in for the vendor's user management service (UserManagementService.asmx): the account and
// its plan, SQL Servers, databases and revisions in cloud storage, storages, file backups and
// e-mail, answered from the catalogue; blobs live in Azurite.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UmsForAgent;

namespace CloudServices
{
	public class UserManagementService
	{
		private readonly Cloud _Cloud;

		/// <summary>
		/// Raised (under the cloud's lock) when a revision of a database is committed.
		/// </summary>
		public event Action<int> RevisionCommitted;

		public UserManagementService(Cloud cloud)
		{
			_Cloud = cloud;
		}

		private Catalogue C
		{
			get { return _Cloud.Catalogue; }
		}

		/// <summary>
		/// Runs a call of a signed-in session under the lock and saves what it changed.
		/// </summary>
		private T Do<T>(Func<Account, Agent, T> call) where T : OperationResultString, new()
		{
			lock (_Cloud.Lock)
			{
				Session session = _Cloud.Session;
				if (session == null)
					return Cloud.Fail<T>("InvalidSessionKey");
				T result = call(_Cloud.AccountOfSession(), _Cloud.FindAgent(session.AgentId));
				C.Save();
				return result;
			}
		}

		/// <summary>
		/// A call that only an agent's session makes.
		/// </summary>
		private T DoAgent<T>(Func<Account, Agent, T> call) where T : OperationResultString, new()
		{
			return Do<T>((account, agent) => agent == null ? Cloud.Fail<T>("UmsLoginIncorrectAgentId") : call(account, agent));
		}

		private static T Ok<T>(Action<T> fill) where T : OperationResultString, new()
		{
			T result = Cloud.Ok<T>();
			fill(result);
			return result;
		}

		private Server FindServer(Account account, string name)
		{
			return C.ServersOf(account).FirstOrDefault(s => String.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));
		}

		private Database FindDatabase(Account account, string serverName, string name)
		{
			Server server = FindServer(account, serverName);
			return server == null ? null : C.Databases.FirstOrDefault(d => d.ServerId == server.Id && String.Equals(d.Name, name, StringComparison.OrdinalIgnoreCase));
		}

		private Storage StorageOf(Agent agent)
		{
			return C.Storages.FirstOrDefault(s => agent != null && s.Id == agent.StorageId) ?? C.Storages.First();
		}

		#region Account

		public UserInfo2ResponseString GetUserInfoForAgent3()
		{
			return Do<UserInfo2ResponseString>((account, agent) => Ok<UserInfo2ResponseString>(r => r.Data = new UserInfoForAgent2String
			{
				AccountId = account.Id,
				Status = "Active",
				AgentStatus = agent == null ? "Pending" : "NotActivated",
				IsSLAAccepted = account.SlaAccepted,
				IsPaid = account.PaidPlan != null,
				IsBasic = account.PaidPlan == null,
				Email = account.Email,
				AgentStorageType = "AzureBlob",
				AgentStorageId = agent != null ? agent.StorageId : 0,
				DiskSpaceThreshold = 90,
				DiskSpaceThresholdNonStrict = 80,
				UsedDiskSpace = C.UsedSpace(account),
				NumberOfActiveAgents = C.Agents.Count(a => a.AccountId == account.Id && !a.Deleted),
				AccountInfoTimeStamp = account.TimeStamp,
				CurrentPlan = _Cloud.PlanOf(account),
				PreviousPlans = new List<PlanForAgentString>()
			}));
		}

		public OperationResultString ComfirmSLA()
		{
			return Do<OperationResultString>((account, agent) =>
			{
				account.SlaAccepted = true;
				account.TimeStamp = DateTime.UtcNow;
				return Cloud.Ok<OperationResultString>();
			});
		}

		public OperationResultString2OfVersionApplicabilityString CheckVersionApplicability(string version)
		{
			bool newer = new AuthenticationService(_Cloud).IsNewer(version);
			return Do<OperationResultString2OfVersionApplicabilityString>((account, agent) => Ok<OperationResultString2OfVersionApplicabilityString>(r => r.Data = new VersionApplicabilityString
			{
				Severity = newer ? "Warning" : "Information",
				CanBeDismissed = true,
				AdditionalUrl = newer ? _Cloud.NewVersionUrl : String.Empty
			}));
		}

		public OperationResultString2OfHubDetailsString GetNotificationHubDetails()
		{
			return Do<OperationResultString2OfHubDetailsString>((account, agent) => Ok<OperationResultString2OfHubDetailsString>(r => r.Data = new HubDetailsString { Name = SignalR.HubName, Url = _Cloud.BaseUrl }));
		}

		#endregion

		#region SQL Servers and databases

		public OperationResultString RegisterSqlServer(SqlServerInfo sqlServer)
		{
			return DoAgent<OperationResultString>((account, agent) =>
			{
				if (FindServer(account, sqlServer.SQLServerName) != null)
					return Cloud.Ok<OperationResultString>();
				if (C.ServersOf(account).Count() >= _Cloud.Quota(account, "SQLServersUsage"))
					return Cloud.Fail<OperationResultString>("ExceedLimitOfSqlServers");
				C.Servers.Add(new Server { Id = C.NewId(), AgentId = agent.Id, Name = sqlServer.SQLServerName, DisplayName = sqlServer.SQLServerDisplayName, Edition = sqlServer.SQLServerEdition, Version = sqlServer.SQLServerVersion });
				return Cloud.Ok<OperationResultString>();
			});
		}

		public OperationResultString RegisterDb(string sqlServerInstance, string databaseName)
		{
			return Do<OperationResultString>((account, agent) =>
			{
				Server server = FindServer(account, sqlServerInstance);
				if (server == null)
					return Cloud.Fail<OperationResultString>("SqlServerNotRegistered");
				if (FindDatabase(account, sqlServerInstance, databaseName) != null)
					return Cloud.Ok<OperationResultString>();
				if (C.DatabasesOf(account).Count() >= _Cloud.Quota(account, "DatabasesUsage"))
					return Cloud.Fail<OperationResultString>("ExceedLimitOfDatabases");
				C.Databases.Add(new Database { Id = C.NewId(), ServerId = server.Id, Name = databaseName });
				return Cloud.Ok<OperationResultString>();
			});
		}

		public OperationResultString UpdateServerInfo(string sqlServerName, NamedProperty[] properties)
		{
			return Do<OperationResultString>((account, agent) =>
			{
				Server server = FindServer(account, sqlServerName);
				if (server == null)
					return Cloud.Fail<OperationResultString>("SqlServerNotRegistered");
				foreach (NamedProperty property in properties ?? new NamedProperty[0])
					if (property.Name == "SqlServerDisplayName")
						server.DisplayName = property.Value;
				return Cloud.Ok<OperationResultString>();
			});
		}

		public OperationResultString ExcludeDatabasesFromBackupSchedule(string sqlServerName, string[] databases)
		{
			return Do<OperationResultString>((account, agent) =>
			{
				foreach (string name in databases ?? new string[0])
				{
					Database database = FindDatabase(account, sqlServerName, name);
					if (database != null)
						database.ExcludedFromSchedule = true;
				}
				return Cloud.Ok<OperationResultString>();
			});
		}

		public OperationResultString2OfListOfSqlServerInfoADString GetAvailableSqlServers()
		{
			return Do<OperationResultString2OfListOfSqlServerInfoADString>((account, agent) => Ok<OperationResultString2OfListOfSqlServerInfoADString>(r => r.Data = C.ServersOf(account).Select(s => new SqlServerInfoADString
			{
				Id = s.Id,
				DisplayName = s.DisplayName,
				AgentId = s.AgentId,
				Databases = C.Databases.Where(d => d.ServerId == s.Id).Select(d => new DatabaseInfoADString { Id = d.Id, DatabaseName = d.Name }).ToList()
			}).ToList()));
		}

		public OperationResultString2OfArrayOfDbDataFilesInfo GetDataFilesForDbs(int[] databaseIds)
		{
			return Do<OperationResultString2OfArrayOfDbDataFilesInfo>((account, agent) => Ok<OperationResultString2OfArrayOfDbDataFilesInfo>(r => r.Data = C.DatabasesOf(account).Where(d => databaseIds.Contains(d.Id)).Select(d => new DbDataFilesInfo
			{
				DatabaseId = d.Id,
				DatabaseName = d.Name,
				SqlServerName = C.Servers.Single(s => s.Id == d.ServerId).Name,
				DataFilesXml = C.Revisions.Where(v => v.DatabaseId == d.Id && v.Status == "Committed").OrderBy(v => v.Started).Select(v => v.FileSetInfo).LastOrDefault()
			}).ToArray()));
		}

		#endregion

		#region Revisions

		private Revision FindRevision(Account account, Guid revisionId)
		{
			var databases = C.DatabasesOf(account).Select(d => d.Id).ToList();
			return C.Revisions.FirstOrDefault(v => v.Id == revisionId && databases.Contains(v.DatabaseId));
		}

		public OperationResultString SendChecksums(ChecksumInfo[] checksums)
		{
			return Do<OperationResultString>((account, agent) =>
			{
				foreach (ChecksumInfo checksum in checksums ?? new ChecksumInfo[0])
				{
					Revision revision = FindRevision(account, checksum.RevisionId);
					if (revision != null)
						revision.Checksum = checksum.Corrupted ? -1 : checksum.Checksum;
				}
				return Cloud.Ok<OperationResultString>();
			});
		}

		/// <summary>
		/// The plan decides: a backup type needs its quota, and the revision must fit the account's
		/// storage space.
		/// </summary>
		public OperationResultString2OfRegisterRevisionAResponse RegisterRevisionA(RegisteredRevisionInfoA revisionInfo)
		{
			return Do<OperationResultString2OfRegisterRevisionAResponse>((account, agent) =>
			{
				if (FindServer(account, revisionInfo.SqlServerName) == null)
					return Cloud.Fail<OperationResultString2OfRegisterRevisionAResponse>("SqlServerNotRegistered");
				Database database = FindDatabase(account, revisionInfo.SqlServerName, revisionInfo.DatabaseName);
				if (database == null)
					return Cloud.Fail<OperationResultString2OfRegisterRevisionAResponse>("DbNotRegistered");
				string quota = revisionInfo.BackupType == RevBackupType.Full ? "FullBackup" : revisionInfo.BackupType == RevBackupType.Differential ? "DifferentialBackup" : "TransactionLogFrequency";
				if (_Cloud.Quota(account, quota) <= 0)
					return Cloud.Fail<OperationResultString2OfRegisterRevisionAResponse>(revisionInfo.BackupType == RevBackupType.Full ? "UploadQuotaBackupOff" : revisionInfo.BackupType == RevBackupType.Differential ? "UploadQuotaDifferentialBackupOff" : "UploadQuotaTransactionLogOff");
				Revision revision = FindRevision(account, revisionInfo.RevisionId);
				bool resume = revision != null && revision.Status == "Uploading";
				if (revision == null)
				{
					if (C.UsedSpace(account) + revisionInfo.BackupSize > _Cloud.Quota(account, "StorageSpace"))
						return Cloud.Fail<OperationResultString2OfRegisterRevisionAResponse>("ExceedLimitOfSpaceOnAccount");
					revision = new Revision { Id = revisionInfo.RevisionId, DatabaseId = database.Id, StorageId = StorageOf(agent).Id, BlobId = revisionInfo.RevisionId.ToString("N") };
					C.Revisions.Add(revision);
				}
				revision.Started = revisionInfo.BackupCreationStarted;
				revision.Ended = revisionInfo.BackupCreationEnded;
				revision.BackupSize = revisionInfo.BackupSize;
				revision.DataSize = revisionInfo.DataSize;
				revision.BackupType = revisionInfo.BackupType.ToString();
				revision.StorageType = revisionInfo.RevStorageType.ToString();
				revision.PassphraseHash = revisionInfo.PassphraseHash;
				revision.Compressed = revisionInfo.Compressed;
				revision.FileSetInfo = revisionInfo.FileSetInfo;
				revision.Expiration = revisionInfo.ExpirationDate;
				revision.Status = "Uploading";
				bool first = !C.Revisions.Any(v => v.DatabaseId == database.Id && v.Status == "Committed");
				Storage storage = C.Storages.Single(s => s.Id == revision.StorageId);
				return Ok<OperationResultString2OfRegisterRevisionAResponse>(r => r.Data = new RegisterRevisionAResponse { IsFirstRevision = first, Resume = resume, StorageId = storage.Id, SasKey = _Cloud.Blobs.SasUrl(storage.Container), BlobId = revision.BlobId });
			});
		}

		public OperationResultString UpdateUploadProgress(Guid revisionId, long numberOfTransferredBytes, long duration)
		{
			return Do<OperationResultString>((account, agent) =>
			{
				Revision revision = FindRevision(account, revisionId);
				if (revision == null)
					return Cloud.Fail<OperationResultString>("UmsRevisionNotExists");
				revision.Transferred = numberOfTransferredBytes;
				return Cloud.Ok<OperationResultString>();
			});
		}

		/// <summary>
		/// Commits a revision whose blob was uploaded; subscribers of its database hear of it.
		/// </summary>
		public OperationResultString2OfCommitRevDataString CommitRevisionB(Guid revisionId, long fileSize, long crc64)
		{
			return Do<OperationResultString2OfCommitRevDataString>((account, agent) =>
			{
				Revision revision = FindRevision(account, revisionId);
				if (revision == null)
					return Cloud.Fail<OperationResultString2OfCommitRevDataString>("UmsRevisionNotExists");
				if (!_Cloud.Blobs.Exists(C.Storages.Single(s => s.Id == revision.StorageId).Container, revision.BlobId))
					return Cloud.Fail<OperationResultString2OfCommitRevDataString>("UmsUploadNotCompleted");
				revision.Status = "Committed";
				revision.BackupSize = fileSize;
				if (RevisionCommitted != null)
					RevisionCommitted(revision.DatabaseId);
				return Cloud.Ok<OperationResultString2OfCommitRevDataString>();
			});
		}

		public OperationResultString RollbackIncompleteRevisions(string sqlServerName, string databaseName)
		{
			return Do<OperationResultString>((account, agent) =>
			{
				Database database = FindDatabase(account, sqlServerName, databaseName);
				foreach (Revision revision in C.Revisions.Where(v => database != null && v.DatabaseId == database.Id && v.Status == "Uploading"))
				{
					revision.Status = "RolledBack";
					_Cloud.Blobs.Delete(C.Storages.Single(s => s.Id == revision.StorageId).Container, revision.BlobId);
				}
				return Cloud.Ok<OperationResultString>();
			});
		}

		private IEnumerable<Revision> Committed(Account account)
		{
			var databases = C.DatabasesOf(account).Select(d => d.Id).ToList();
			return C.Revisions.Where(v => databases.Contains(v.DatabaseId) && v.Status == "Committed").OrderByDescending(v => v.Started);
		}

		private static bool SamePassphrase(Revision revision, string passphraseHash)
		{
			return Convert.ToBase64String(revision.PassphraseHash ?? new byte[0]) == (passphraseHash ?? String.Empty);
		}

		/// <summary>
		/// Uploads of a database keep one passphrase: another one is possible only while the
		/// database has no revision in the cloud.
		/// </summary>
		public OperationResultStringOfBoolean TestDbUploadPossibility2(string sqlServerName, string databaseName, string passphraseHash, bool compressed)
		{
			return Do<OperationResultStringOfBoolean>((account, agent) =>
			{
				Database database = FindDatabase(account, sqlServerName, databaseName);
				Revision last = Committed(account).FirstOrDefault(v => database != null && v.DatabaseId == database.Id);
				return Ok<OperationResultStringOfBoolean>(r => r.Data = last == null || SamePassphrase(last, passphraseHash));
			});
		}

		public OperationResultStringOfBoolean ValidateRevisionPassphrase(Guid revisionId, string passphraseHash)
		{
			return Do<OperationResultStringOfBoolean>((account, agent) =>
			{
				Revision revision = FindRevision(account, revisionId);
				if (revision == null)
					return Cloud.Fail<OperationResultStringOfBoolean>("UmsRevisionNotExists");
				return Ok<OperationResultStringOfBoolean>(r => r.Data = SamePassphrase(revision, passphraseHash));
			});
		}

		/// <summary>
		/// Data names the databases whose last revision has another passphrase; empty when none.
		/// </summary>
		public OperationResultString2OfString ValidateDbPassphrases(int[] databaseIds, string passphraseHash)
		{
			return Do<OperationResultString2OfString>((account, agent) => Ok<OperationResultString2OfString>(r => r.Data = String.Join(", ",
				C.DatabasesOf(account).Where(d => databaseIds.Contains(d.Id))
					.Where(d => Committed(account).Where(v => v.DatabaseId == d.Id).Select(v => !SamePassphrase(v, passphraseHash)).FirstOrDefault())
					.Select(d => d.Name))));
		}

		public OperationResultStringOfString GetRevisionFileList(Guid revisionId)
		{
			return Do<OperationResultStringOfString>((account, agent) =>
			{
				Revision revision = FindRevision(account, revisionId);
				if (revision == null)
					return Cloud.Fail<OperationResultStringOfString>("UmsRevisionNotExists");
				return Ok<OperationResultStringOfString>(r => r.Data = revision.FileSetInfo);
			});
		}

		public OperationResultString2OfListOfRevisionInfoADString GetAvailableRevisions(int databaseId, int pageSize, DateTime startDate, DateTime endDate, RevBackupType backupType)
		{
			return Do<OperationResultString2OfListOfRevisionInfoADString>((account, agent) => Ok<OperationResultString2OfListOfRevisionInfoADString>(r => r.Data = Committed(account)
				.Where(v => v.DatabaseId == databaseId && v.Started >= startDate && v.Started <= endDate && (backupType == RevBackupType.Unknown || v.BackupType == backupType.ToString()))
				.Take(pageSize > 0 ? pageSize : int.MaxValue)
				.Select(v => new RevisionInfoADString { RevisionId = v.Id, BackupCreationStarted = v.Started, VisibleDataSize = v.DataSize, BackupType = v.BackupType, StorageType = v.StorageType, StorageId = v.StorageId, BlobId = v.BlobId }).ToList()));
		}

		/// <summary>
		/// The revisions a restore of one needs: with AllNecessary the last full one before it and
		/// the differential ones up to it, oldest first.
		/// </summary>
		public OperationResultString2OfArrayOfRev2BlobString GetRevInfoForRestore(Guid revisionId, RevRetrievingMode downloadMode)
		{
			return Do<OperationResultString2OfArrayOfRev2BlobString>((account, agent) =>
			{
				Revision revision = FindRevision(account, revisionId);
				if (revision == null || revision.Status != "Committed")
					return Cloud.Fail<OperationResultString2OfArrayOfRev2BlobString>("UmsRevisionNotExists");
				var chain = new List<Revision> { revision };
				if (downloadMode != RevRetrievingMode.OnlyCurrent)
					foreach (Revision earlier in Committed(account).Where(v => v.DatabaseId == revision.DatabaseId && v.Started < revision.Started))
					{
						if (chain.Last().BackupType == "Full")
							break;
						chain.Add(earlier);
					}
				chain.Reverse();
				return Ok<OperationResultString2OfArrayOfRev2BlobString>(r => r.Data = chain.Select(v => new Rev2BlobString { RevisionId = v.Id, DatabaseId = v.DatabaseId, BackupCreationStarted = v.Started, DataSize = v.DataSize, BackupType = v.BackupType, StorageType = v.StorageType, StorageId = v.StorageId, BlobId = v.BlobId }).ToArray());
			});
		}

		public OperationResultString2OfBulkDownloadRevsDataString GetRevisionsForDownload(int[] databaseIds, DateTime[] startDates, bool onlyLast)
		{
			return Do<OperationResultString2OfBulkDownloadRevsDataString>((account, agent) =>
			{
				var revisions = new List<RevisionInfoAD2String>();
				for (int i = 0; i < databaseIds.Length; i++)
				{
					int databaseId = databaseIds[i];
					var found = Committed(account).Where(v => v.DatabaseId == databaseId && v.Started > startDates[i]).ToList();
					foreach (Revision v in onlyLast ? found.Take(1) : found.AsEnumerable().Reverse())
					{
						Database database = C.Databases.Single(d => d.Id == v.DatabaseId);
						Server server = C.Servers.Single(s => s.Id == database.ServerId);
						revisions.Add(new RevisionInfoAD2String { RevisionId = v.Id, AgentId = server.AgentId, DatabaseId = database.Id, DatabaseName = database.Name, SqlServerName = server.Name, BackupCreationStarted = v.Started, BackupSize = v.BackupSize, VisibleDataSize = v.DataSize, BackupType = v.BackupType, StorageType = v.StorageType, StorageId = v.StorageId, BlobId = v.BlobId, Status = v.Status });
					}
				}
				return Ok<OperationResultString2OfBulkDownloadRevsDataString>(r => r.Data = new BulkDownloadRevsDataString { Revisions = revisions });
			});
		}

		#endregion

		#region Storages

		public OperationResultString2OfContainerInfo GetContainerInfo(Guid agentId, int storageId)
		{
			return Do<OperationResultString2OfContainerInfo>((account, agent) =>
			{
				Storage storage = C.Storages.FirstOrDefault(s => s.Id == storageId);
				if (storage == null)
					return Cloud.Fail<OperationResultString2OfContainerInfo>("UmsDataNotFound");
				return Ok<OperationResultString2OfContainerInfo>(r => r.Data = new ContainerInfo { StorageId = storage.Id, Url = _Cloud.Blobs.SasUrl(storage.Container) });
			});
		}

		public OperationResultString2OfContainerInfo GetActiveContainerInfo()
		{
			return Do<OperationResultString2OfContainerInfo>((account, agent) => Ok<OperationResultString2OfContainerInfo>(r => r.Data = new ContainerInfo { StorageId = StorageOf(agent).Id, Url = _Cloud.Blobs.SasUrl(StorageOf(agent).Container) }));
		}

		public OperationResultString2OfString GetAzureCredentials(Guid agentId)
		{
			return Do<OperationResultString2OfString>((account, agent) => Ok<OperationResultString2OfString>(r => r.Data = _Cloud.Blobs.SasUrl(StorageOf(agent).Container)));
		}

		public OperationResultString2OfArrayOfStorageInfo GetAvailableStorages()
		{
			return Do<OperationResultString2OfArrayOfStorageInfo>((account, agent) => Ok<OperationResultString2OfArrayOfStorageInfo>(r => r.Data = C.Storages.Select(s => new StorageInfo
			{
				Id = s.Id, Name = s.Name, IsSelected = agent != null && agent.StorageId == s.Id, UploadSpeed = s.UploadSpeed, DownloadSpeed = s.DownloadSpeed,
				ServiceContainerUrl = _Cloud.Blobs.SasUrl(s.Container), TestBlobName = "speedtest-" + (agent != null ? agent.Id : Guid.Empty).ToString("N")
			}).ToArray()));
		}

		public OperationResultString SaveSpeedStats(SpeedTestStorageInfo[] stats)
		{
			return Do<OperationResultString>((account, agent) =>
			{
				foreach (SpeedTestStorageInfo stat in stats ?? new SpeedTestStorageInfo[0])
				{
					Storage storage = C.Storages.FirstOrDefault(s => s.Id == stat.Id);
					if (storage != null)
					{
						storage.UploadSpeed = stat.UploadSpeed;
						storage.DownloadSpeed = stat.DownloadSpeed;
					}
				}
				return Cloud.Ok<OperationResultString>();
			});
		}

		public OperationResultString SelectStorage(int storageId)
		{
			return DoAgent<OperationResultString>((account, agent) =>
			{
				if (!C.Storages.Any(s => s.Id == storageId))
					return Cloud.Fail<OperationResultString>("UmsDataNotFound");
				agent.StorageId = storageId;
				account.TimeStamp = DateTime.UtcNow;
				return Cloud.Ok<OperationResultString>();
			});
		}

		public OperationResultString Upgrade_Agent_2_2(int storageId)
		{
			return SelectStorage(storageId);
		}

		#endregion

		#region File backups

		public OperationResultString PrepareForUploadFiles(string template, string passphraseHash)
		{
			return Do<OperationResultString>((account, agent) => _Cloud.Quota(account, "StorageSpace") > 0 ? Cloud.Ok<OperationResultString>() : Cloud.Fail<OperationResultString>("BackupAgentDoesNotSupportFileBackup"));
		}

		/// <summary>
		/// One answer per file, in order: a file whose same version is already stored needs no
		/// upload, any other gets a new blob.
		/// </summary>
		public OperationResultString2OfArrayOfStartUploadingFilesResult_File StartUploadingFilesA(FileForUpload2[] files)
		{
			return DoAgent<OperationResultString2OfArrayOfStartUploadingFilesResult_File>((account, agent) =>
			{
				if (C.UsedSpace(account) + files.Sum(f => f.Size) > _Cloud.Quota(account, "StorageSpace"))
					return Cloud.Fail<OperationResultString2OfArrayOfStartUploadingFilesResult_File>("ExceedLimitOfSpaceOnAccount");
				var answers = new List<StartUploadingFilesResult_File>();
				foreach (FileForUpload2 file in files)
				{
					BackedUpFile stored = C.Files.LastOrDefault(f => f.AgentId == agent.Id && f.FullName == file.FullName && f.Committed && !f.Deleted && f.LastModified == file.LastModified && f.Size == file.Size);
					if (stored == null)
					{
						stored = new BackedUpFile { Id = C.NewId(), AgentId = agent.Id, FullName = file.FullName, LastModified = file.LastModified, Size = file.Size, Compressed = file.Compressed, PassphraseHash = file.PassphraseHash, Permissions = file.Permissions, Attributes = file.Attributes, StorageId = StorageOf(agent).Id, BlobId = Guid.NewGuid().ToString("N") };
						C.Files.Add(stored);
						answers.Add(new StartUploadingFilesResult_File { StorageId = stored.StorageId, BlobId = stored.BlobId, WasUploaded = false });
					}
					else
						answers.Add(new StartUploadingFilesResult_File { StorageId = stored.StorageId, BlobId = stored.BlobId, WasUploaded = true });
				}
				return Ok<OperationResultString2OfArrayOfStartUploadingFilesResult_File>(r => r.Data = answers.ToArray());
			});
		}

		public OperationResultString CommitUploadingFilesC(int storageId, CommittedFile[] files, int expireAfterDays)
		{
			return DoAgent<OperationResultString>((account, agent) =>
			{
				foreach (CommittedFile committed in files ?? new CommittedFile[0])
				{
					BackedUpFile file = C.Files.FirstOrDefault(f => f.AgentId == agent.Id && f.StorageId == storageId && f.BlobId == committed.BlobName);
					if (file == null)
						return Cloud.Fail<OperationResultString>("UmsDataNotFound");
					file.Committed = true;
					file.Hash = committed.Hash;
					file.Uploaded = DateTime.UtcNow;
					file.Expires = DateTime.UtcNow.AddDays(expireAfterDays);
				}
				return Cloud.Ok<OperationResultString>();
			});
		}

		public OperationResultString StopFilesUploading()
		{
			return DoAgent<OperationResultString>((account, agent) =>
			{
				C.Files.RemoveAll(f => f.AgentId == agent.Id && !f.Committed);
				return Cloud.Ok<OperationResultString>();
			});
		}

		public OperationResultString MarkFilesAsDeleted(string[] files)
		{
			return DoAgent<OperationResultString>((account, agent) =>
			{
				foreach (BackedUpFile file in C.Files.Where(f => f.AgentId == agent.Id && files.Contains(f.FullName)))
					file.Deleted = true;
				return Cloud.Ok<OperationResultString>();
			});
		}

		public OperationResultString MarkAllFilesAsDeleted()
		{
			return DoAgent<OperationResultString>((account, agent) =>
			{
				foreach (BackedUpFile file in C.Files.Where(f => f.AgentId == agent.Id))
					file.Deleted = true;
				return Cloud.Ok<OperationResultString>();
			});
		}

		public OperationResultString2OfArrayOfFileServerInfo GetServersWithFiles()
		{
			return Do<OperationResultString2OfArrayOfFileServerInfo>((account, agent) => Ok<OperationResultString2OfArrayOfFileServerInfo>(r => r.Data = C.Agents
				.Where(a => a.AccountId == account.Id && C.Files.Any(f => f.AgentId == a.Id && f.Committed))
				.Select(a => new FileServerInfo { AgentId = a.Id, DisplayName = a.ServerName ?? a.Id.ToString() }).ToArray()));
		}

		private static string[] Parts(string fullName)
		{
			return fullName.Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries);
		}

		/// <summary>
		/// Folders are named by their path (TreeId), which is also their id's key: the id of a
		/// folder is its place among the distinct folder paths of the agent's files.
		/// </summary>
		private List<string> Folders(Guid agentId)
		{
			return C.Files.Where(f => f.AgentId == agentId && f.Committed).SelectMany(f =>
			{
				string[] parts = Parts(f.FullName);
				return Enumerable.Range(1, parts.Length - 1).Select(n => String.Join("\\", parts.Take(n)));
			}).Distinct().OrderBy(p => p).ToList();
		}

		public OperationResultString2OfArrayOfUploadedFileForDownloadString GetFolderContent(Guid agentId, int folderId, bool showDeleted)
		{
			return Do<OperationResultString2OfArrayOfUploadedFileForDownloadString>((account, agent) =>
			{
				List<string> folders = Folders(agentId);
				string parent = folderId > 0 && folderId <= folders.Count ? folders[folderId - 1] : String.Empty;
				int depth = parent.Length == 0 ? 0 : Parts(parent).Length;
				var items = folders.Where(p => Parts(p).Length == depth + 1 && (depth == 0 || p.StartsWith(parent + "\\")))
					.Select(p => new UploadedFileForDownloadString { Id = folders.IndexOf(p) + 1, TreeId = p, Name = Parts(p).Last(), EntityType = "folder" }).ToList();
				items.AddRange(C.Files.Where(f => f.AgentId == agentId && f.Committed && (showDeleted || !f.Deleted) && Parts(f.FullName).Length == depth + 1 && String.Join("\\", Parts(f.FullName).Take(depth)) == parent)
					.GroupBy(f => f.FullName).Select(g => g.Last())
					.Select(f => new UploadedFileForDownloadString { Id = f.Id, TreeId = f.FullName, Name = Parts(f.FullName).Last(), LastModifiedUtc = f.LastModified, OriginalSize = f.Size, EntityType = "file" }));
				return Ok<OperationResultString2OfArrayOfUploadedFileForDownloadString>(r => r.Data = items.ToArray());
			});
		}

		/// <summary>
		/// The versions, as of the date (DateTime.MinValue: the latest ones), of the files named or
		/// lying under the folders named.
		/// </summary>
		private List<BackedUpFile> FilesAt(Guid agentId, DateTime date, string[] objectIds)
		{
			return C.Files.Where(f => f.AgentId == agentId && f.Committed && (date == DateTime.MinValue || f.Uploaded <= date)
					&& objectIds.Any(id => String.Join("\\", Parts(f.FullName)) == String.Join("\\", Parts(id)) || String.Join("\\", Parts(f.FullName)).StartsWith(String.Join("\\", Parts(id)) + "\\")))
				.GroupBy(f => f.FullName).Select(g => g.OrderBy(f => f.Uploaded).Last()).ToList();
		}

		public OperationResultString CanDownloadFiles(Guid agentId, DateTime date, string[] objectIds, string passphraseHash)
		{
			return Do<OperationResultString>((account, agent) => FilesAt(agentId, date, objectIds).All(f => (f.PassphraseHash ?? String.Empty) == (passphraseHash ?? String.Empty))
				? Cloud.Ok<OperationResultString>() : Cloud.Fail<OperationResultString>("UmsInvalidPassphrase"));
		}

		public OperationResultString2OfArrayOfDownloadedFileInfo GetFilesListForDownload(Guid agentId, DateTime date, string[] objectIds)
		{
			return Do<OperationResultString2OfArrayOfDownloadedFileInfo>((account, agent) => Ok<OperationResultString2OfArrayOfDownloadedFileInfo>(r => r.Data = FilesAt(agentId, date, objectIds)
				.Select(f => new DownloadedFileInfo { FullName = f.FullName, StorageId = f.StorageId, BlobId = f.BlobId, Size = f.Size, LastModified = f.LastModified, Compressed = f.Compressed, PassphraseHash = f.PassphraseHash, Attributes = f.Attributes }).ToArray()));
		}

		#endregion

		#region E-mail

		public EnqueueEmailResultString EnqueueSummaryReportEmail(string addressee, string subject, string body, int templateId)
		{
			return Enqueue(addressee, subject, body);
		}

		public EnqueueEmailResultString EnqueueCustomerErrorMessageEmail(string addressee, string subject, string body, int templateId)
		{
			return Enqueue(addressee, subject, body);
		}

		/// <summary>
		/// Only a paid plan sends e-mail; each message is kept as a file in the mail folder.
		/// </summary>
		private EnqueueEmailResultString Enqueue(string addressee, string subject, string body)
		{
			return Do<EnqueueEmailResultString>((account, agent) =>
			{
				if (account.PaidPlan == null)
					return Ok<EnqueueEmailResultString>(r => r.Message = "The account's plan does not send e-mail.");
				string folder = Directory.CreateDirectory(Path.Combine(_Cloud.DataFolder, "mail")).FullName;
				File.WriteAllText(Path.Combine(folder, C.NewId() + ".eml"), String.Format("To: {0}\r\nSubject: {1}\r\n\r\n{2}", addressee, subject, body));
				return Cloud.Ok<EnqueueEmailResultString>();
			});
		}

		#endregion
	}
}

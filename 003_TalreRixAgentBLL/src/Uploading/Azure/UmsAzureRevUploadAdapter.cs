/*
 * Registers revisions with the Ums service before upload and reports later steps: commit,
 * progress, checksums, rollback and schedule exclusion. Every service call runs through UmsDoIt,
 * and RepoProxy2Common converts the service's result type into the shared OperationResult types.
 * Typed methods return the typed result when UmsDoIt gives one back. Otherwise they build a failed
 * typed result that keeps FailReason and MinutesToWait. Registration fills in a missing SQL server
 * or database entry and retries, so callers only call StartUploadRevision.
 */
namespace TalreRix.AgentBLL.Uploading.Azure
{
    using System;
    using System.Linq;

    using global::CloudBLL.BLL;

    using global::TalreRix.AgentBLL.DAL;
    using global::TalreRix.RepositoryBLL.Interfaces;
    using global::TalreRix.RepositoryBLL.RepoSections;
    using global::TalreRix.SharedLocalBLL;
    using global::TalreRix.SharedLocalBLL.DAL;
    using global::TalreRix.SharedLocalBLL.Downloading;
    using global::TalreRix.SharedLocalBLL.Ums;
    using global::TalreRix.SharedLocalBLL.UmsLight;

    using UmsForAgent;

    using RevHeader = global::TalreRix.RepositoryBLL.RepoSections.RevHeader;
    using StorageInfo = global::TalreRix.RepositoryBLL.RepoSections.StorageInfo;
    using SqlServerInfo = UmsForAgent.SqlServerInfo;
    using RevBackupType = global::TalreRix.StorageSharedTypes.RevBackupType;
    using ChainNode = global::TalreRix.RepositoryBLL.ChainNode;
    using DateTimeController = global::TalreRix.RepositoryBLL.Utils.DateTimeController;

    public class UmsAzureRevUploadAdapter : BaseUmsAdapter, IUmsAzureRevUploadAdapter
    {
        #region Protected Fields

        /// <summary>
        /// Converter shared by the one-line calls. Several methods create a fresh converter inside
        /// their lambdas instead.
        /// </summary>
        protected RepoProxy2Common _RepoProxy2Common;

        #endregion

        #region Fields

        /// <summary>
        /// Holds the schedules and the revision list used to fill in the schedule name and next
        /// backup time.
        /// </summary>
        private SettingsStorage _Settings;

        #endregion

        #region Constructors and Destructors

        public UmsAzureRevUploadAdapter(
            SettingsStorage credentials,
            IErrorManager errorManager,
            EventHandler<DebugInfoArgs> debugInfoRequestHandler,
            int defaultServiceExceptionTimeout,
            bool waitHere):
            base(credentials, errorManager, debugInfoRequestHandler, defaultServiceExceptionTimeout, waitHere)
        {
            _RepoProxy2Common = new RepoProxy2Common(errorManager);
            _Settings = credentials;
        }

        #endregion

        #region Public Methods and Operators
        public OperationResult<RegisterRevisionAResponse> StartUploadRevision(
            LocalRevisionInfo revision,
            StorageInfo storageInfo,
            RevHeader revHeader)
        {
            // The revision info is built once, outside the retry loop, and reused for every
            // registration attempt.
            var oRevision = GenerateRevInfo(revision, storageInfo, revHeader);

            var oResult = new Func<OperationResult>(() =>
            {
                // The check is `i-- <= 0`, so it reads i before decrementing and tolerates 3
                // failures. i goes 3→2, 2→1, 1→0, and the fourth failure sees 0 and returns. That
                // gives at most 4 RegisterRevision calls.
                const int Attempt = 3;
                int i = Attempt;
                OperationResult result;
                while (true)
                {
                    result = RegisterRevision(oRevision);
                    if (result.Type == ResultType.Succeeded || i-- <= 0)
                    {
                        return result;
                    }

                    // Only a missing server or a missing database can be repaired. Any other fail
                    // reason is returned at once without retrying.
                    switch (result.FailReason)
                    {
                        case UmsFailReason.SqlServerNotRegistered:
                            // An unknown server needs both the server and its database registered
                            // before the revision can be registered again.
                            SqlServerInfo info = GenerateSqlServerInfo(revision, storageInfo);
                            result = RegisterSqlServer(info);
                            if (result.Type != ResultType.Succeeded)
                            {
                                return result;
                            }

                            result = RegisterDb(oRevision.SqlServerName, oRevision.DatabaseName);
                            if (result.Type != ResultType.Succeeded)
                            {
                                return result;
                            }
                            break;
                        case UmsFailReason.DbNotRegistered:
                            result = RegisterDb(oRevision.SqlServerName, oRevision.DatabaseName);
                            if (result.Type != ResultType.Succeeded)
                            {
                                return result;
                            }

                            break;
                        default:
                            return result;
                    }
                }
            })();

            // The lambda may return the untyped result of RegisterSqlServer or RegisterDb, which
            // is converted into a failed typed result here.
            if (oResult is OperationResult<RegisterRevisionAResponse>)
            {
                return (OperationResult<RegisterRevisionAResponse>)oResult;
            }
            return OperationResult<RegisterRevisionAResponse>.GetFailed(oResult.FailReason, oResult.MinutesToWait);
        }

        private OperationResult RegisterSqlServer(SqlServerInfo sqlServerInfo)
        {
            var oResult = UmsDoIt(() => _RepoProxy2Common.ToSharedType<OperationResultString, OperationResult>(_Service.RegisterSqlServer(sqlServerInfo)));
            if (oResult.Type == ResultType.Failed)
            {
                // A failed server registration is logged here. The failure is also handed back to
                // the retry loop, which stops on it.
                _ErrorManager.Log("Не удалось зарегистрировать сервер {0}: {1}", sqlServerInfo.SQLServerName, oResult.FailReason);
            }
            return oResult;
        }

        public OperationResult RegisterDb(string sqlServerInstance, string databaseName)
        {
            return UmsDoIt(() => _RepoProxy2Common.ToSharedType<OperationResultString, OperationResult>(_Service.RegisterDb(sqlServerInstance, databaseName)));
        }

        private OperationResult<RegisterRevisionAResponse> RegisterRevision(RegisteredRevisionInfoA revInfo)
        {
            // Unlike the other calls, this uses the UmsDoIt overload that takes two extra flags.
            var oResult = UmsDoIt(false, true, () =>
            {
                OperationResultString2OfRegisterRevisionAResponse result = _Service.RegisterRevisionA(revInfo);
                var oConverter = new RepoProxy2Common(_ErrorManager);
                return oConverter.ToSharedType<OperationResultString2OfRegisterRevisionAResponse, OperationResult<RegisterRevisionAResponse>>(result);
            });

            if (oResult is OperationResult<RegisterRevisionAResponse>)
            {
                return (OperationResult<RegisterRevisionAResponse>)oResult;
            }
            return OperationResult<RegisterRevisionAResponse>.GetFailed(oResult.FailReason, oResult.MinutesToWait);
        }

        private SqlServerInfo GenerateSqlServerInfo(LocalRevisionInfo revision, StorageInfo storageInfo)
        {
            var sqlServerInfo = new SqlServerInfo
                                    {
                                        SQLServerEdition = storageInfo.DBMSEdition,
                                        SQLServerName = storageInfo.Instance,
                                        SQLServerVersion = storageInfo.DBMSVersion.ToString(),
                                        SQLServerDisplayName = revision.InstanceDisplayName
                                    };

            return sqlServerInfo;
        }

        private RegisteredRevisionInfoA GenerateRevInfo(LocalRevisionInfo revision, StorageInfo storageInfo, RevHeader revHeader)
        {
            string passphrase;
            // An explicit passphrase on the revision wins. Otherwise the one from the on-the-fly
            // upload settings is used.
            if (!string.IsNullOrEmpty(revision.PassPhrase))
            {
                passphrase = revision.PassPhrase;
            }
            else
            {
                passphrase = GetPassphraseOnFly(revision);
            }
            var expDataTime = DateTime.MinValue;
            DateTimeController cloudExpirationDate = revision.UploadLocation.CloudExpirationDate;
            // A null cloud expiration date is logged as a major error, and the revision is still
            // registered with DateTime.MinValue.
            if (cloudExpirationDate.IsNull)
            {
                _ErrorManager.AddError(ErrorSeverityType.Major, "Revision {0} have expiration date {1}", revision.Guid, cloudExpirationDate.Local);
            }
            else
            {
                expDataTime = cloudExpirationDate.Utc;
            }

            // Размер должен быть без заголовка и списка хэшей
            long lRevisionSize = revision.RevisionSize;
            // Only full backups carry these sections in their size, so incremental and other types
            // keep RevisionSize unchanged.
            if (revHeader != null && revHeader.RevBackupType == RevBackupType.Full)
            {
                lRevisionSize -= revHeader.HashListBounds.AlignedLen;
                lRevisionSize -= revHeader.FragmentMapBounds.AlignedLen;
            }

            string strScheduleName = "";
            DateTime? nullableNextBackupTime = null;
            var group = _Settings.Schedules.SelectScheduleGroupById(revision.ScheduleGroupId);
            // A schedule name and next backup time are reported only when the group has at least
            // one schedule and lists this database. Otherwise they stay empty and null.
            if (group != null && group.Schedules != null && group.Schedules.Length > 0)
            {
                if (group.Databases.Where(x => x.DatabaseId == revision.DatabaseId).FirstOrDefault() != null)
                {
                    strScheduleName = group.Schedules[0].Name;
                    // The next backup time is the start of the next revision waiting to upload for
                    // this database. If there is none, it falls back to the schedule group's next
                    // run date when ServiceCore is running.
                    LocalRevisionInfo nextRevisionForDb = _Settings.Revisions.GetNextUploadRevisionForDbAfter(revision);
                    if (nextRevisionForDb != null)
                    {
                        nullableNextBackupTime = nextRevisionForDb.StartCreateTS.Utc;
                    }
                    else if (ServiceCore.Instance != null)
                    {
                        nullableNextBackupTime = ServiceCore.Instance.GetNextRunDate(revision.ScheduleGroupId);
                    }
                }
            }

            var info = new RegisteredRevisionInfoA
                           {
                               BackupCreationStarted = revision.StartCreateTS.Utc,
                               BackupCreationEnded = revision.FinishCreateTS.Utc,
                               BackupSize = revision.BackupSize,
                               DatabaseName = storageInfo.Database,
                               SqlServerName = storageInfo.Instance,
                               RevisionId = revision.Guid,
                               TimeZoneOffset = revision.TimeZoneOffset,
                               ExpirationDate = expDataTime,
                               FileSetInfo = (revHeader != null) ? revHeader.DatabaseFilesToXmlString() : string.Empty,
                               PassphraseHash = StorageInfo.GetHashOfPassphrase(passphrase),
                               BackupScheduleName = strScheduleName,
                               Compressed = ((storageInfo.ChainNodes & ChainNode.Compress) != 0),
                               BackupType = Domain2UmsTypeConverter.ConvertBackupType(revision.RevBackupType),
                               RevStorageType = Domain2UmsTypeConverter.ConvertStorageType(revision.RevStorageType),
                               DataSize = lRevisionSize,
                               SQLServerEdition = storageInfo.DBMSEdition,
                               SQLServerVersion = storageInfo.DBMSVersion,
                               NextBackupTime = nullableNextBackupTime,
                           };
            return info;
        }

        /// <summary>
        /// Returns an empty string unless the upload location's XML parses and asks for on-the-fly
        /// encryption.
        /// </summary>
        private string GetPassphraseOnFly(LocalRevisionInfo revision)
        {
            Rev2UploadLocation uploadLoc = revision.UploadLocation;
            var sqlTaskInfo = GalviRenTaskInfo.CreateFromXml(uploadLoc.XmlParameters);
            string strPassphrase = (sqlTaskInfo != null && sqlTaskInfo.EncryptOnFly) ? sqlTaskInfo.Passphrase : string.Empty;
            return strPassphrase;
        }

        public OperationResult<CommitRevData> CommitRevision(
            Guid revisionGuid,
            long revisionLength,
            long checksum)
        {
            var oResult = UmsDoIt(() =>
            {
                OperationResultString2OfCommitRevDataString result = _Service.CommitRevisionB(revisionGuid, revisionLength, checksum);
                var oRepoProxy2Common = new RepoProxy2Common(_ErrorManager);
                OperationResult<CommitRevData> localResult = oRepoProxy2Common.ToSharedType<OperationResultString2OfCommitRevDataString, OperationResult<CommitRevData>>(result);
                return localResult;
            });
            if (oResult is OperationResult<CommitRevData>)
            {
                return (OperationResult<CommitRevData>)oResult;
            }
            return OperationResult<CommitRevData>.GetFailed(oResult.FailReason, oResult.MinutesToWait);
        }

        public OperationResult RollbackIncompleteRevisions(string sqlServerName, string databaseName)
        {
            // Logged before the call so that a failed rollback still leaves a trace of the server
            // and database.
            _ErrorManager.Log("Rollback incomplete revisions for {0}.{1}", sqlServerName, databaseName);
            var oResult = UmsDoIt(() =>
            {
                OperationResultString result = _Service.RollbackIncompleteRevisions(sqlServerName, databaseName);
                var oRepoProxy2Common = new RepoProxy2Common(_ErrorManager);
                OperationResult localResult = oRepoProxy2Common.ToSharedType<OperationResultString, OperationResult>(result);
                return localResult;
            });
            return oResult;
        }

        public OperationResult UpdateUploadProgress(Guid revisionGuid, long numberOfTransferredBytes, long duration)
        {
            var oResult = UmsDoIt(() =>
            {
                OperationResultString result = _Service.UpdateUploadProgress(revisionGuid, numberOfTransferredBytes, duration);
                var oRepoProxy2Common = new RepoProxy2Common(_ErrorManager);
                OperationResult localResult = oRepoProxy2Common.ToSharedType<OperationResultString, OperationResult>(result);
                return localResult;
            });
            return oResult;
        }

        public OperationResult SendChecksums(ChecksumInfo[] checksums)
        {
            OperationResult oResult = UmsDoIt(() => _RepoProxy2Common.ToSharedType<OperationResultString, OperationResult>(_Service.SendChecksums(checksums)));
            return oResult;
        }

        public OperationResult ExcludeDatabasesFromBackupSchedule(string sqlServerName, string[] databases)
        {
            // The database names are joined with commas for the log line only. The service
            // receives the array itself.
            _ErrorManager.Log("Exclude Databases From BackupSchedule SQLServer: {0}; Databases: {1}", sqlServerName, string.Join(",", databases));
            var oResult = UmsDoIt(() =>
            {
                OperationResultString result = _Service.ExcludeDatabasesFromBackupSchedule(sqlServerName, databases);
                var oRepoProxy2Common = new RepoProxy2Common(_ErrorManager);
                OperationResult localResult = oRepoProxy2Common.ToSharedType<OperationResultString, OperationResult>(result);
                return localResult;
            });
            return oResult;
        }
        #endregion
    }
}

/*
 * Runs one scheduled backup task. It records the run date, then opens one SQL connection that both
 * reads live database properties and runs the optional pre-backup script. It then backs up each
 * database in turn: it gets a file recommendation, builds a backup command, registers an
 * in-progress revision, checks quotas, occupies the database lock, executes, releases the lock,
 * finalises the revision and cleans old files. The property dictionary filled by RunSqlQueries is
 * read by ValidateQuotas. The error manager's error state is cleared just before each Execute and
 * read afterwards by Execute and AfterExecute. The listener registered in the constructor supplies
 * the events that RegisterEvent stores.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using TalreRix.AgentBLL.BackupDB.Scheduling;
using TalreRix.AgentBLL.DAL;
using TalreRix.AgentBLL.OutputListeners;
using TalreRix.AgentBLL.Scheduling;
using static TalreRix.AgentBLL.ServiceManager;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Domain;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.RepoSections;
using TalreRix.RepositoryBLL.Utils;
using TalreRix.SharedLocalBLL;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.SharedLocalBLL.Features;
using TalreRix.StorageSharedTypes;

namespace TalreRix.AgentBLL.BackupDB
{
    public class ScheduledTaskRunner
    {
        /// <summary>
        /// Keyed by database name and refilled on each RunTask once the connection opens. If
        /// opening fails, the previous task's entries stay in place. A database with no entry skips
        /// the file-stream and multiple-file quota checks.
        /// </summary>
        private readonly Dictionary<string, LiveDbProperties> _DbProperies = new Dictionary<string, LiveDbProperties>();
        private readonly SettingsStorage _SettingsStorage;
        private readonly IErrorManager _ErrorManager;
        private readonly FeaturesManager _Features;
        private readonly StorageFileCleaner _Cleaner;
        private readonly BackupOperationErrorListener _ErrorListener;
        private readonly LockedDbInfoCollector _LockedDbInfoCollector;
	    private string _InstanceName;
        /// <summary>
        /// Chooses how a skipped backup is reported: when true, a warning event is registered and
        /// the GUI state is set to Error; when false, the message is only logged.
        /// </summary>
        public bool ShowWarningsOnSkip;

        public ScheduledTaskRunner(SettingsStorage settings, IErrorManager errorManager, FeaturesManager features,
            LockedDbInfoCollector lockedDbInfoCollector, string instanceName)
        {
		_InstanceName = instanceName;
            _LockedDbInfoCollector = lockedDbInfoCollector;
            _SettingsStorage = settings;
            _ErrorManager = errorManager;
            _Features = features;
            _Cleaner = new StorageFileCleaner(_SettingsStorage, errorManager);
            _ErrorListener = new BackupOperationErrorListener();
            // The listener is attached once per runner, so it sees every error reported through
            // this error manager from then on.
            _ErrorManager.AddListener(_ErrorListener);
        }

        /// <summary>
        /// Returns true if at least one database produced a file that AfterExecute counts as new.
        /// Exceptions for one database are reported and the loop moves on to the next.
        /// </summary>
        public bool RunTask(ScheduledTask task, bool forceStartNewBackupset = false, bool executePrebackupScript = true)
        {
            if (task == null || task.Databases == null)
            {
                _ErrorManager.Log("Task details are absent.");
                return false;
            }
            // A start time of DateTime.MinValue means the task runs now; any other start time is
            // converted to UTC.
            var startTime = task.StartTime == DateTime.MinValue ? DateTime.UtcNow : task.StartTime.ToUniversalTime();
            // The last run date is stored before any backup runs, so it is set even if every
            // database then fails.
            _SettingsStorage.Schedules.SetLastRunDate(task.ScheduleInfo.GroupId, startTime);
            InstGuiStateSaver.SetGuiState(EGuiState.Scheduler);
            // Now execute a common pre-backup script
            RunSqlQueries(task, executePrebackupScript);
            // And go backup databases
            bool createdNewFile = false;

            foreach (var database in task.Databases)
            {
                try
                {
                    bool backupFileWasCreated = RunTaskForDb(task, database, forceStartNewBackupset);
                    if (backupFileWasCreated)
                        createdNewFile = true;
                }
                catch (Exception ex)
                {
                    _ErrorManager.AddError(ex);
                }
            }
            // Logs are cleaned once per task, after all databases, keeping the number of days set
            // in LightweightSettings.
            _Cleaner.CleanLogs(LightweightSettings.Inst.DaysToStoreLogs);
            return createdNewFile;
        }

        /// <summary>
        /// Never throws to RunTask. Any SqlException, including one from opening the connection or
        /// reading properties, becomes a pre-backup-script warning event plus an Error GUI state.
        /// Other exceptions go to the error manager.
        /// </summary>
        private void RunSqlQueries(ScheduledTask task, bool executePrebackupScript)
        {
            try
            {
                string connStr = task.GetConnectionString();
                using (var sqlAdapter = new SqlAdapter(connStr))
                {
                    sqlAdapter.Open();
                    // Properties are read before the script runs, on the same open connection.
                    GetDbProperties(sqlAdapter);
                    // The script runs only when the caller allows it and the task has a non-empty
                    // script.
                    if (executePrebackupScript && !string.IsNullOrEmpty(task.PreBackupScript))
                    {
                        sqlAdapter.ExecuteScript(task.PreBackupScript);
                    }
                }
            }
            catch (SqlException ex)
            {
                var msg = string.Format("[{0}]: An error occurred while executing pre-backup script: {1}", task.ScheduleInfo.Name, ex.Message);
                _SettingsStorage.Events.RegisterError(EventsType.Warning, ActionType.Backup, EventId.WarnPreScriptExecFailed,
                                                                  msg, 0, ErrorLinkType.None, task.SqlInstance.DisplayName,
                                                                  string.Empty);
                InstGuiStateSaver.SetGuiState(EGuiState.Error);
            }
            catch (Exception ex)
            {
                _ErrorManager.AddError(ex);
            }
        }

        private void GetDbProperties(SqlAdapter sqlAdapter)
        {
            _DbProperies.Clear();
            var list = sqlAdapter.GetDbListWithProperties();
            foreach (var liveDbProperties in list)
            {
                // Dictionary.Add throws on a repeated name. The general catch in RunSqlQueries
                // then reports it, leaving the dictionary filled only up to that point.
                _DbProperies.Add(liveDbProperties.Name, liveDbProperties);
            }
        }

        /// <summary>
        /// Run task on specified database.
        /// </summary>
        /// <param name="task"></param>
        /// <param name="database">Database id.</param>
        /// <returns>True if new non-empty file was created.</returns>
        private bool RunTaskForDb(ScheduledTask task, DatabaseToScheduleInfo database, bool forceStartNewBackupset)
        {
            var lastFservRev = _SettingsStorage.Revisions.
                GetLastFullAllFragmentsRevisionInfo(database.DatabaseId, task.ScheduleInfo.GroupId);
            var fileManager = new StorageFileManager(_ErrorManager);
            var newBackupInfo = fileManager.GetNewBackupRecommendation(lastFservRev, task.ScheduleInfo,  task.SqlInstance.Name,
                database.DatabaseName, DateTime.Now, forceStartNewBackupset);
            if (!string.IsNullOrEmpty(newBackupInfo.LogMessage))
                _ErrorManager.Log(newBackupInfo.LogMessage);
            // A skipped database returns false before any revision is registered, and it does not
            // reach the file cleaner.
            if (newBackupInfo.MustBeSkipped)
            {
                InformThatBackupWillBeSkipped(task, database);
                return false;
            }
            var command = BuildCommandFor(task, database.DatabaseName, newBackupInfo.FileName, newBackupInfo.BackupType);
            // One revision per file is used exactly when the schedule does not ask for all
            // revisions in a single file.
            command.SingleRevisionInFile = !task.ScheduleInfo.AllRevsToSingleFile;
            command.WantedStorageType = newBackupInfo.StorageType;

            _ErrorManager.Log("Backing up database {1} on the {0} server to {2}...", task.SqlInstance.Name, database.DatabaseName, newBackupInfo.FileName);
            _ErrorManager.Log("Before ScheduleId - {0}, OperationType - {1}", task.ScheduleInfo.Id, command.OperationType.ToString());

            // The in-progress revision is registered before the quota and lock checks. If either
            // check fails, AfterExecute still finds the revision and closes it with Error status.
            BeforeExecute(command, database.DatabaseId, task);

            bool wasPassed = false;
            // When quotas fail, wasPassed stays false and no lock is taken.
            if (ValidateQuotas(task, database.DatabaseName))
            {
                // Starting at None means that with no lock collector the database counts as
                // occupied, and the backup runs.
                LockFailReason lockFailReason = LockFailReason.None;
                try
                {
                    try
                    {
                        #region lock code

                        if (_LockedDbInfoCollector != null)
                        {
                            // Up to three attempts are made back to back, with no wait between
                            // them; the reason from the last attempt is the one kept.
                            for (int i = 0; i < 3; i++)
                            {
                                lockFailReason = _LockedDbInfoCollector.OccupyDb(task.ScheduleInfo.Id,
                                    command.Instance, command.Database, newBackupInfo.FileName, ThreadType.Backup);
                                if (lockFailReason == LockFailReason.None) break;
                            }
                        }

                        #endregion lock code

                        switch (lockFailReason)
                        {
                            case LockFailReason.None:
                                // Errors are cleared right before execution, so HasErrors in
                                // Execute and AfterExecute reflects only this backup.
                                _ErrorManager.Clear();
                                _ErrorListener.Clear();
                                _ErrorManager.Log("Execute ScheduleId - {0}, OperationType - {1}", task.ScheduleInfo.Id, command.OperationType.ToString());
                                Execute(command);
                                break;
                            // With every non-None reason the backup is not executed, and wasPassed
                            // becomes false in the finally block.
                            case LockFailReason.LockedByAnotherThread:
                                _ErrorManager.AddError(new EventIdException(EventId.ErrStorage,
                                    string.Format("Cannot backup the {0}.{1} database because failed revision(s) are being deleted now from the {2} file.",
                                            _InstanceName, database.DatabaseName, newBackupInfo.FileName)));
                                break;
                            case LockFailReason.DbIsNowBackingUp:
                                var msg = "Scheduled backup skipped. The database is already in the process of being backed up.";
                                _SettingsStorage.Events.RegisterError(EventsType.Warning, ActionType.Backup, EventId.WarnBackupIsInProgress,
                                                                  msg, database.DatabaseId, ErrorLinkType.DbId,
                                                                  task.SqlInstance.DisplayName, database.DatabaseName);
                                break;
                            default:
                                var strErr1 = string.Format("OccupyDb returns fail reason: {0}", lockFailReason);
                                _ErrorManager.AddError(new EventIdException(EventId.ErrStorage, strErr1));
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        _ErrorManager.AddError(ex);
                    }
                }
                finally
                {
                    // The lock is released only when it was obtained, which is exactly the case
                    // where wasPassed is true.
                    wasPassed = lockFailReason == LockFailReason.None;
                    if (_LockedDbInfoCollector != null)
                    {
                        if (wasPassed)
                        {
                            _LockedDbInfoCollector.ReleaseDb(task.ScheduleInfo.Id, command.Instance,
                                command.Database, newBackupInfo.FileName, ThreadType.Backup);
                        }
                    }
                }
            }


            _ErrorManager.Log("After ScheduleId - {0}, OperationType - {1}, RevisionId - {2}",
                              task.ScheduleInfo.Id, command.OperationType.ToString(), command.RevisionGuid);
            // The result is reported as a new file only when the plan asked for all fragments in one
            // file.
            bool wasRequested = newBackupInfo.StorageType == RevStorageType.AllFragments;
            // AfterExecute throws if no in-progress revision matches the file. That exception
            // reaches RunTask's catch, so the Success GUI state and cleaning below are skipped for
            // this database.
            bool retval = AfterExecute(command, wasRequested, task, wasPassed);
            InstGuiStateSaver.SetGuiState(EGuiState.Success, task.ScheduleInfo.InstanceId, database.DatabaseId);

            // Storage files are cleaned after each database, using that database's id and the
            // schedule settings.
            _Cleaner.Clean(database.DatabaseId, task.ScheduleInfo);
            return retval;
        }

        /// <summary>
        /// Chooses between a registered warning event with an empty message and a log line built
        /// from the same event id's text, depending on ShowWarningsOnSkip.
        /// </summary>
        private void InformThatBackupWillBeSkipped(ScheduledTask task, DatabaseToScheduleInfo database)
        {
            var backupType = StorageSharedEnumConvertor.RevBackupTypeToString(task.ScheduleInfo.BackupType);
            var eventId = EventId.WarnBackupTaskSkipped;
            if (ShowWarningsOnSkip)
            {
                _SettingsStorage.Events.RegisterError(EventsType.Warning, ActionType.Backup, eventId,
                    string.Empty, database.DatabaseId, ErrorLinkType.DbId, task.SqlInstance.DisplayName,
                      database.DatabaseName);
		        InstGuiStateSaver.SetGuiState(EGuiState.Error);
            }
            else
            {
                var message = EventIdInformer.GetEventMessage(eventId);
                _ErrorManager.Log(message);
            }
        }

        /// <summary>
        /// Stops at the first failing check, adds an EventIdException for it and returns false. The
        /// file-stream check comes before the multiple-file check, and both need an entry in the
        /// property dictionary. Full and Differential always pass the type check, TransactionLog
        /// needs the log-backups feature, Unknown needs the file-backups feature, and any other
        /// value passes.
        /// </summary>
        private bool ValidateQuotas(ScheduledTask task, string databaseName)
        {
            var quotasExceeded = EventId.InfoServFuncAvailable;
            if (_DbProperies.ContainsKey(databaseName))
            {
                if (_DbProperies[databaseName].IsUseFileStream && !_Features.CanDo(QuotaCanDo.DatabasesWithFileStreams))
                {
                    quotasExceeded = EventId.ErrQuotaDbWthFiltStr;
                    _ErrorManager.AddError(new EventIdException(quotasExceeded, EventIdInformer.GetEventMessage(quotasExceeded)));
                    return false;
                }
                if (_DbProperies[databaseName].IsMultipleFileDb && !_Features.CanDo(QuotaCanDo.DatabasesWithMultipleFiles))
                {
                    quotasExceeded = EventId.ErrQuotaDbWthMultFiles;
                    _ErrorManager.AddError(new EventIdException(quotasExceeded, EventIdInformer.GetEventMessage(quotasExceeded)));
                    return false;
                }
            }

            switch (task.ScheduleInfo.BackupType)
            {
                case RevBackupType.Full:
                case RevBackupType.Differential:
                    break;
                case RevBackupType.TransactionLog:
                    if (!_Features.CanDo(QuotaCanDo.LogBackups))
                    {
                        quotasExceeded = EventId.ErrQuotaBT;
                        _ErrorManager.AddError(new EventIdException(quotasExceeded, EventIdInformer.GetEventMessage(quotasExceeded)));
                        return false;
                    }
                    break;
                case RevBackupType.Unknown:
                    if (!_Features.CanDo(QuotaCanDo.FileBackups))
                    {
                        quotasExceeded = EventId.ErrQuotaBFromFserv;
                        _ErrorManager.AddError(new EventIdException(quotasExceeded, EventIdInformer.GetEventMessage(quotasExceeded)));
                        return false;
                    }
                    break;
            }

            return true;
        }

        private static bool NeedUploadRevisionForTask(ScheduledTask task)
        {
            var xmlSchedule = ScheduleTime.LoadFromXml(task.ScheduleInfo.Schedule);
            TimeSpan startTimeSpan = task.StartTime.Subtract(task.StartTime.Date);
            if (xmlSchedule.UploadTimes.Count == 0) return true;
            return xmlSchedule.UploadTimes.Contains(startTimeSpan);
        }

        /// <summary>
        /// Maps Full to FullBackup, TransactionLog to TransactionLogBackup and Unknown to
        /// FileBackup. Any other type, Differential included, throws an ArgumentException, which
        /// RunTask reports before going on to the next database.
        /// </summary>
        private ConfigurationBackup BuildCommandFor(ScheduledTask task, string dbName, string backupFileName,
            RevBackupType backupType)
        {
            OperationType operationType;
            switch (backupType)
            {
                case RevBackupType.Full:
                    operationType = OperationType.FullBackup;
                    break;
                case RevBackupType.TransactionLog:
                    operationType = OperationType.TransactionLogBackup;
                    break;
                case RevBackupType.Unknown:
                    operationType = OperationType.FileBackup;
                    break;
                default:
                    throw new ArgumentException("unknown backup type: " + backupType.ToString());
            }

            // Save is always in the chain. For example, a schedule with both Compress and Encrypt
            // gives Save | Compress | Encrypt.
            ChainNode chainNodes = ChainNode.Save;

            if (task.ScheduleInfo.Compress)
                chainNodes |= ChainNode.Compress;
            if (task.ScheduleInfo.Encrypt)
                chainNodes |= ChainNode.Encrypt;

            // With Windows authentication the login and password are empty; the passphrase is
            // passed only when encrypting.
            var cfgBackup = new ConfigurationBackup
            {
                StorageFile = backupFileName,
                Instance = task.SqlInstance.Name,
                Database = dbName,
                Login = task.ScheduleInfo.WinAuth ? string.Empty : task.ScheduleInfo.BackupLogin,
                Password = task.ScheduleInfo.WinAuth ? string.Empty : task.ScheduleInfo.BackupPwd,
                PassPhrase = task.ScheduleInfo.Encrypt ? task.ScheduleInfo.PassPhrase : string.Empty,
                ChainNodes = chainNodes,
                OperationType = operationType,
            };
            var registryWorker = RegistryWorker.Instance;
            // Logging is only switched on here, never off; when the registry flag is off,
            // NeedLogging keeps whatever value the command starts with.
            if (registryWorker.InternalVariables.LoggingEnabled)
                cfgBackup.NeedLogging = true;
            return cfgBackup;
        }

        /// <summary>
        /// Backup exceptions are reported rather than thrown. When errors exist after a backup
        /// operation, RemoveEmptyFile is called, but it deletes the storage file only if it exists
        /// and has zero length.
        /// </summary>
        protected virtual void Execute(ConfigurationBackup command)
        {
            try
            {
                var worker = new BackupWorker(_ErrorManager);
                worker.BackupOrRestore(command);
            }
            catch (Exception ex)
            {
                _ErrorManager.AddError(ex);
            }
            finally
            {
                if (_ErrorManager.HasErrors && command.IsBackupOperation)
                {
                    _ErrorManager.AddError("File {0} was deleted because there were errors.", command.StorageFile);
                    RemoveEmptyFile(command.StorageFile);
                }
            }
        }

        private void BeforeExecute(ConfigurationBackup command, int databaseId, ScheduledTask task)
        {
            // An empty instance name stands for the local machine's default instance name; any
            // other is normalised first.
            string processedInstanceName = string.IsNullOrEmpty(command.Instance)
                ? Environment.MachineName : InstanceNameWorker.GetProccessedLongInstanceName(command.Instance);
            RevBackupType backupType;
            // Reverses the mapping in BuildCommandFor, so only the three operation types it
            // creates are accepted.
            if (command.OperationType == OperationType.FullBackup)
                backupType = RevBackupType.Full;
            else if (command.OperationType == OperationType.FileBackup)
                backupType = RevBackupType.Unknown;
            else if (command.OperationType == OperationType.TransactionLogBackup)
                backupType = RevBackupType.TransactionLog;
            else
                throw new NotSupportedException(command.OperationType.ToString());

            var nowDate = DateTime.Now;
            // The recorded start is never earlier than the planned start time. For example,
            // planned 02:00 and a clock reading 01:59:58 give 02:00.
            if (nowDate < task.StartTime) nowDate = task.StartTime;
            var revisionInfo = new LocalRevisionInfo
            {
                FileName = command.StorageFile,
                Guid = Guid.Empty,
                BackupStatus = BackupStatus.Created,
                Instance = processedInstanceName,
                Database = command.Database,
                DatabaseId = databaseId,
                StartCreateTS = new DateTimeController(nowDate),
                FinishCreateTS = new DateTimeController(),
                PassPhrase = task.ScheduleInfo.PassPhrase,
                TimeZoneOffset = TimeZone.CurrentTimeZone.GetUtcOffset(nowDate).Ticks,
                RevBackupType = backupType,
                RevStorageType = command.WantedStorageType,
                Online = false,
            };
            command.AddRev2LocsToRevision(revisionInfo, task.ScheduleInfo.UploadLocationLinks);
            // The storage-fragments quota is passed as the fragment limit when the revision is
            // registered.
            var maxValue = Convert.ToInt32(_Features.GetQuotaValue(QuotaLimit.StorageFragmentsLimit));

            var lastRevision = _SettingsStorage.RevRegistrator.StartCreateRevision_By_Scheduler(revisionInfo, task.ScheduleInfo.GroupId, maxValue);
            InstGuiStateSaver.SetGuiState(EGuiState.Success, task.SqlInstance.Id, databaseId);
            InstGuiStateSaver.SetGuiState(EGuiState.Success);

            // The Guid is read after registration, so it takes whatever value the registration
            // call left on revisionInfo.
            command.RevisionGuid = revisionInfo.Guid;
            // Without a previous revision the Prev fields and BackupSetId are left unset;
            // AfterExecute uses BackupSetId only when it is positive.
            if (lastRevision != null)
            {
                command.PrevFileName = lastRevision.FileName;
                command.PrevRevisionGuid = lastRevision.Guid;
                command.PrevRevisionBackupType = lastRevision.RevBackupType;
                command.PrevRevisionDateCreatedUtc = lastRevision.StartCreateTS.Utc;
                command.BackupSetId = lastRevision.BackupsetId;
            }
        }

        /// <summary>
        /// Closes the in-progress revision for the command's file. The revision is marked Normal
        /// and online only when there were no errors, the lock was obtained, and the file's
        /// revision could be read. Otherwise it is marked Error with zero sizes.
        /// </summary>
        private bool AfterExecute(ConfigurationBackup command, bool fileCreationWasRequested, ScheduledTask task,
            bool wasPassed)
        {
            DateTime nowDate = DateTime.Now;
            if (nowDate < task.StartTime) nowDate = task.StartTime;

            var revision = _SettingsStorage.Revisions.GetBackupInprogressRevision(command.StorageFile);
            if (revision == null)
                throw new NullReferenceException("revision");

            BackupStatus backupStatus;
            long revisionSize, backupSize;
            bool isOnline;
            RevHeader revHeader;
            // On success, the backup and storage types are taken from the file's revision header
            // and replace the planned ones.
            if (!_ErrorManager.HasErrors && wasPassed)
            {
                try
                {
                    using (var viewer = new DbViewer(command.StorageFile, _ErrorManager))
                    {
                        var backupset = viewer.GetRevision(command.RevisionGuid);
                        revisionSize = backupset.Length;

                        revHeader = viewer.GetRevisionInfo(command.RevisionGuid);
                        revision.RevBackupType = revHeader.RevBackupType;
                        revision.RevStorageType = revHeader.RevStorageType;

                        backupSize = revHeader.BackupSize;
                    }
                    isOnline = true;
                    backupStatus = BackupStatus.Normal;
                }
                catch (Exception ex)
                {
                    _ErrorManager.AddError(ex);
                    revHeader = null;
                    isOnline = false;
                    backupStatus = BackupStatus.Error;
                    revisionSize = 0;
                    backupSize = 0;
                }
            }
            else
            {
                revHeader = null;
                isOnline = false;
                backupStatus = BackupStatus.Error;
                revisionSize = 0;
                backupSize = 0;
            }

            var serializedFilesInfo = revHeader != null ? revHeader.DatabaseFilesToXmlString() : string.Empty;
            // The hash is 0 whenever there is no header or the serialised file list is empty.
            revision.DbFilesHash = !string.IsNullOrEmpty(serializedFilesInfo)
                ? serializedFilesInfo.GetHashCode()
                : 0;
            // The finish time uses the same clamped nowDate, so it is also never earlier than the
            // planned start.
            revision.FinishCreateTS = new DateTimeController(nowDate);
            revision.Guid = command.RevisionGuid;
            revision.BackupStatus = backupStatus;
            revision.RevisionSize = revisionSize;
            revision.BackupSize = backupSize;
            revision.Online = isOnline;
            // An AllFragments (own file) revision, or one with no previous set, starts its own backup
            // set using its own Id.
            if (command.BackupSetId > 0 && revision.RevStorageType != RevStorageType.AllFragments)
            {
                revision.BackupsetId = command.BackupSetId;
            }
            else
            {
                revision.BackupsetId = revision.Id;
            }
            _SettingsStorage.Revisions.MarkRevisionAsBackupEnd(revision, serializedFilesInfo);

            // True only for a Normal revision in a run that asked for an all-fragments file.
            // Clearing NextRevMustBeFull then lets SchedulePlanner stop forcing full backups for
            // this database.
            bool retval = revision.BackupStatus == BackupStatus.Normal && fileCreationWasRequested;
            if (retval)
            {
                _SettingsStorage.Schedules.SetNextRevMustBeFull(revision.DatabaseId, false);
            }
            RegisterEvent(revision, nowDate);
            return retval;
        }

        private void RegisterEvent(LocalRevisionInfo revision, DateTime date)
        {
            // The listener gives the events collected since its Clear before Execute, tied to this
            // revision and date.
            var evt = _ErrorListener.GetEvents(revision, date);
            _SettingsStorage.Events.RegisterEvent(evt);
        }

        /// <summary>
        /// Any error while checking the file is swallowed. A failed delete is only logged, and a
        /// non-empty file is left in place.
        /// </summary>
        private void RemoveEmptyFile(string filename)
        {
            try
            {
                if (!File.Exists(filename))
                    return;
                var fileInfo = new FileInfo(filename);
                if (fileInfo.Length > 0)
                    return; // ok
                // empty file left; remove and wait for next
                try
                {
                    File.Delete(filename);
                }
                catch (Exception ex)
                {
                    _ErrorManager.Log("Empty backup file remove failed: {0}", ex.Message);
                }
            }
            catch
            {
            }
        }
    }
}

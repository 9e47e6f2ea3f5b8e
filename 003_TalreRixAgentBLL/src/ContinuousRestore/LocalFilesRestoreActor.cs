/*
 * Restores database revisions stored in local backup files and records each outcome through the
 * SDF adapter and the shared task set. RestoreRevisionsFromFile reads a file's header and revision
 * list, then sends either the final revision or every revision through ProcessLocalRevision, which
 * loads a restore task list into the task set, runs ProcessRevision_Body and then the set's SQL
 * script tasks. RestoreRevision does the same for one chosen revision without loading a task list.
 * ProcessRevision_Body filters by age, asks the adapter whether to restore, decides on chain
 * restore and calls ExecuteRestore, which fills the queued RestoreDbTask and raises
 * RestoreCompleted.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Threading;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Domain;
using TalreRix.RepositoryBLL.RepoSections;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.SharedLocalBLL;
using TalreRix.SharedLocalBLL.BackupDB;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.SharedLocalBLL.Downloading;
using TalreRix.StorageSharedTypes;

namespace TalreRix.AgentBLL.ContinuousRestore
{
    public class LocalFilesRestoreActor
    {
        /// <summary>
        /// Shared task queue: ProcessLocalRevision loads it per revision, ExecuteRestore takes its
        /// RestoreDbTask and ExecuteAdditionalTasks runs its script tasks.
        /// </summary>
        private readonly ScheduledRestoreTaskSet _TaskSet;
        private readonly ErrorManager _ErrorManager;
        private readonly IScheduledRestoreSdfAdapter _SdfAdapter;
        /// <summary>
        /// Used only to find the backup folder for the standby undo file.
        /// </summary>
        private readonly DataFolderRegistry FoldersRegistry;

        /// <summary>
        /// Current task settings; UpdateTask swaps them, and CreateRestoreDbTask writes the target
        /// database name into their connection settings.
        /// </summary>
        private ScheduledRestoreTask Task;

        /// <summary>
        /// Raised from ExecuteRestore after each attempted restore with the success flag and target
        /// instance and database; not raised for revisions that are skipped.
        /// </summary>
        public event EventHandler<Args<RestoreResult>> RestoreCompleted;

        public LocalFilesRestoreActor(ErrorManager errorManager, IScheduledRestoreSdfAdapter sdfAdapter,
                                      ScheduledRestoreTask task, ScheduledRestoreTaskSet taskSet)
        {
            _ErrorManager = errorManager;
            _SdfAdapter = sdfAdapter;
            _TaskSet = taskSet;
            FoldersRegistry = new DataFolderRegistry();
            UpdateTask(task);
        }

        public void UpdateTask(ScheduledRestoreTask task)
        {
            Task = task;
        }

        /// <summary>
        /// Returns the header's instance and database names, or null when the file is missing or
        /// holds no revisions yet, so a caller can try the file again later.
        /// </summary>
        public Tuple<string, string> RestoreRevisionsFromFile(FileInfo fileInfo)
        {
            _ErrorManager.Log("Восстановление из файла {0}", fileInfo.FullName);

            if (!fileInfo.Exists)
            {
                _ErrorManager.Log("File {0} does not exist.", fileInfo.FullName);
                return null;
            }

            StorageInfo fileHeader;
            List<Revision> revisions;

            using (var viewer = new DbViewer(fileInfo.FullName, _ErrorManager))
            {
                fileHeader = viewer.GetFileHeader();
                revisions = viewer.GetRevisions();
                if (revisions.Count == 0)
                {
                    _ErrorManager.Log("Подождать, пока будет создан бекап в файле {0}", fileInfo.FullName);
                    return null;
                }
            }

            // When only the last revision is wanted the age check is off, so that revision is
            // restored however old it is.
            bool restoreOnlyLast = Task.RestoreOnlyLast();


            if (restoreOnlyLast)
            {
                ProcessLocalRevision(true, false, fileInfo, fileHeader, revisions[revisions.Count - 1]);
            }
            else
            {
                // Only the first revision in the loop checks whether its predecessor was restored;
                // later ones follow a revision handled in this same loop. Each gets checkDate
                // true, so revisions older than the reviewed period are skipped.
                bool checkPrev = true;
                foreach (Revision rev in revisions)
                {
                    ProcessLocalRevision(checkPrev, true, fileInfo, fileHeader, rev);
                    if (checkPrev)
                    {
                        checkPrev = false;
                    }
                }
            }

            return new Tuple<string, string>(fileHeader.Instance, fileHeader.Database);
        }

        /// <summary>
        /// Restores one revision chosen by id with age and predecessor checks off. No task list is
        /// loaded here, so _TaskSet must already hold a RestoreDbTask for ExecuteRestore to fill.
        /// </summary>
        public bool RestoreRevision(string filename, Guid revisionId, bool restoreWholeChain)
        {
            _TaskSet.StartTask(UniversalTaskType.Restore);

            Revision revision;
            StorageInfo fileHeader;

            using (var viewer = new DbViewer(filename, _ErrorManager))
            {
                fileHeader = viewer.GetFileHeader();
                revision = viewer.GetRevision(revisionId);
                viewer.GetRevisionInfo(revision.Offset);
            }

            var processResult = ProcessRevision_Body(false, false, new FileInfo(filename),
                fileHeader, revision, restoreWholeChain);

            // A revision that was not processed counts as success, for example one the adapter
            // reports as already restored; script tasks then still run here.
            bool success = (!processResult.WasProcessed) || processResult.Status == RestoredRevisionStatus.Completed;

            _TaskSet.FinishTask(success, UniversalTaskType.Restore);

            if (success)
            {
                // An empty name leaves each script task's own DatabaseName unchanged in
                // ExecuteAdditionalTasks.
                string targetDb = processResult != null && processResult.InfoSet != null && processResult.InfoSet.TargetDb != null
                                      ? processResult.InfoSet.TargetDb.DatabaseName
                                      : string.Empty;
                if (!ExecuteAdditionalTasks(targetDb))
                {
                    // A script failure sets the revision's stored status to Failed, while this
                    // method still returns true for the restore.
                    _SdfAdapter.ChangeRevisionRestoreStatus(Task.Id, revisionId, RestoredRevisionStatus.Failed);
                }
            }
            return success;
        }

        /// <summary>
        /// Runs every RunSqlScriptTask in the set in order, pointing each at the restored database
        /// when a name is known. One task's exception does not stop the rest, and the method
        /// returns false if any threw. A task that returns a non-Completed status is finished as
        /// failed but does not turn the result false.
        /// </summary>
        private bool ExecuteAdditionalTasks(string targetDbName)
        {
            bool success = true;
            var tasks = BaseTask.GetTasks<RunSqlScriptTask>(_TaskSet.Tasks);
            foreach (RunSqlScriptTask task in tasks)
            {
                _TaskSet.StartTask(task.Id);
                try
                {
                    if (!string.IsNullOrEmpty(targetDbName))
                    {
                        task.DatabaseName = targetDbName;
                    }
                    TaskExecutionResult execResult = SharedCommonTaskExecutor.ExecuteRunSqlTask(task, _ErrorManager);
                    _TaskSet.FinishTask(task.Id, execResult.Status == UniversalTaskStatus.Completed, execResult.Message);
                }
                catch (Exception ex)
                {
                    // SQL errors are logged as prepared text; other exceptions go to AddError.
                    var exSql = ex as SqlException;
                    if (exSql != null)
                    {
                        string errMsg = ErrorManager.PrepareErrorText(ex, string.Empty);
                        _ErrorManager.Log(errMsg);
                    }
                    else
                    {
                        _ErrorManager.AddError(ex);
                    }
                    _TaskSet.FinishTask(task.Id, false, ex.Message);
                    success = false;
                }
                // Logged for every task, failed ones included.
                _ErrorManager.Log(task.ResultLogMessage);
            }
            return success;
        }

        /// <summary>
        /// Builds the per-revision task list in this order: the restore, then an optional database
        /// check script, then an optional drop script. The RestoreDbTask starts with no settings
        /// and DateTime.MinValue; ExecuteRestore later fills in its settings, connection and target
        /// path.
        /// </summary>
        private bool ProcessLocalRevision(bool checkPrev, bool checkDate, FileInfo fileInfo, StorageInfo fileHeader,
                                          Revision revision)
        {
            var tasks = new List<BaseTask>();
            tasks.Add(new RestoreDbTask(fileInfo.FullName, Task.Passphrase, revision.GUID, DateTime.MinValue, null, null));
            if (Task.RunCheckDb)
            {
                tasks.Add(new RunSqlScriptTask(Task.TargetConnectionSettings, SqlScriptTaskType.DbCheck));
            }
            if (Task.CanDropDb() && Task.DropDbAfterRestore)
            {
                tasks.Add(new RunSqlScriptTask(Task.TargetConnectionSettings, SqlScriptTaskType.DropDb));
            }

            _TaskSet.LoadTasks(tasks, revision.GUID);

            _TaskSet.StartTask(UniversalTaskType.Restore);
            var processResult = ProcessRevision_Body(checkPrev, checkDate, fileInfo, fileHeader, revision, false);

            bool wasProcessed = processResult.WasProcessed;
            // Not processed counts as success, for example a revision skipped for age, but script
            // tasks run only after a restore was actually attempted.
            bool success = (!processResult.WasProcessed) || processResult.Status == RestoredRevisionStatus.Completed;

            _TaskSet.FinishTask(success, UniversalTaskType.Restore);

            if (success && processResult.WasProcessed)
            {
                string targetDb = processResult != null && processResult.InfoSet != null && processResult.InfoSet.TargetDb != null
                                      ? processResult.InfoSet.TargetDb.DatabaseName
                                      : string.Empty;
                if (!ExecuteAdditionalTasks(targetDb))
                {
                    _SdfAdapter.ChangeRevisionRestoreStatus(Task.Id, revision.GUID, RestoredRevisionStatus.Failed);
                }
            }

            return wasProcessed;
        }

        private ProcessRevisionResult ProcessRevision_Body(bool checkPrev, bool checkDate, FileInfo fileInfo, StorageInfo fileHeader,
                                                           Revision revision, bool restoreWholeChain)
        {


            // The revision header is read afresh at the revision's offset; it supplies the backup
            // start time, backup type, predecessor id and data files.
            RevHeader rh;
            using (var viewer = new DbViewer(fileInfo.FullName, _ErrorManager))
            {
                rh = viewer.GetRevisionInfo(revision.Offset);
            }

            if (checkDate)
            {
                // A revision whose backup started before now minus ReviewedPeriod is returned as
                // Pending and not processed, so nothing is recorded through the adapter.
                var fromDateUtc = DateTime.UtcNow.Subtract(ScheduledRestoreConstants.ReviewedPeriod);
                if (rh.StartBackupTime.Utc < fromDateUtc)
                {
                    _ErrorManager.Log(
                        "Revision {0} ({1}) was created more then {2} hours ago.",
                        rh.RevisionId,
                        rh.StartBackupTime.ToLongString(),
                        ScheduledRestoreConstants.ReviewedPeriod.TotalHours
                        );
                    return new ProcessRevisionResult(false, RestoredRevisionStatus.Pending, null);
                }
            }

            // The adapter picks the target database and reports either an error message or that
            // this revision was already restored; its Rev2Db record is what AfterRestoreCompleted
            // later updates.
            StartRestoreInfoSet sriSet = _SdfAdapter.BeforeRevisionRestore(Task, fileInfo, fileHeader, revision, rh);

            if (!string.IsNullOrEmpty(sriSet.ErrorMessage))
            {
                // On error the status is stored as Failed and the restore task is finished as
                // failed here, before any restore runs.
                RestoredRevisionStatus status = RestoredRevisionStatus.Failed;
                _SdfAdapter.AfterRestoreCompleted(sriSet.Rev2Db, status);
                ServiceManager.InstGuiStateSaver.SetGuiState(EGuiState.jobFilesUpdated);
                _TaskSet.FinishTask(UniversalTaskStatus.Failed, UniversalTaskType.Restore, sriSet.ErrorMessage);

                _ErrorManager.Log(sriSet.ErrorMessage);

                return new ProcessRevisionResult(false, status, sriSet);
            }

            if (sriSet.WasRestored)
            {
                _ErrorManager.Log("Backup was restored early.");
                return new ProcessRevisionResult(false, RestoredRevisionStatus.Completed, sriSet);
            }

            // Chain restore is chosen when the caller asks for it or the task does not restore
            // single revisions. Otherwise, only when checkPrev is set, a non-full revision whose
            // predecessor has no restore record in the target database forces it; for example, a
            // differential whose PrevRevisionId was never restored gives restoreWholeChain true.
            if (!restoreWholeChain)
                restoreWholeChain = !Task.RestoreSingleRevision();

            if (!restoreWholeChain && rh.RevBackupType != RevBackupType.Full)
            {
                if (checkPrev && rh.PrevRevisionId != Guid.Empty)
                {
                    bool prevRestored = _SdfAdapter.RevisionWasRestored(sriSet.TargetDb.Id, rh.PrevRevisionId);
                    if (!prevRestored)
                        restoreWholeChain = true;
                }
            }

            if (restoreWholeChain)
            {
                // Resolves the restore sequence for the revision and logs any resolution error;
                // the restore itself goes ahead either way.
                using (var viewer = new DbViewer(fileInfo.FullName, _ErrorManager))
                {
                    var restoreSequenceCollector = new FileAndRevHeaderCollector(_ErrorManager, viewer);
                    string errMsg = restoreSequenceCollector.Resolve(revision.GUID);
                    if (!string.IsNullOrEmpty(errMsg))
                    {
                        _ErrorManager.Log(errMsg);
                    }
                    List<File_and_RevHeader> fileList = restoreSequenceCollector.ResultList;
                }
            }

            RestoredRevisionStatus restoreStatus;
            try
            {
                // The short backup type string is passed down to data-file renaming in
                // GetDataFiles.
                string backupType =
                    StorageFileNameGenerator.BackupTypeToShortString(rh.RevBackupType, rh.RevStorageType);

                restoreStatus = ExecuteRestore(
                    fileInfo.FullName,
                    revision,
                    rh,
                    fileHeader,
                    backupType,
                    sriSet.TargetDb.DatabaseName,
                    sriSet.TargetDb.Id,
                    restoreWholeChain);

                // Every outcome, whether success, failure or cancel, is written back through
                // AfterRestoreCompleted and followed by a GUI refresh.
                _SdfAdapter.AfterRestoreCompleted(sriSet.Rev2Db, restoreStatus);
                ServiceManager.InstGuiStateSaver.SetGuiState(EGuiState.jobFilesUpdated);
            }
            catch (ThreadAbortException)
            {
                // The runtime raises ThreadAbortException again at the end of this catch unless
                // the abort is reset, so the Cancelled status is stored before the abort carries
                // on.
                restoreStatus = RestoredRevisionStatus.Cancelled;
                _SdfAdapter.AfterRestoreCompleted(sriSet.Rev2Db, restoreStatus);
                ServiceManager.InstGuiStateSaver.SetGuiState(EGuiState.jobFilesUpdated);
                _TaskSet.FinishTask(UniversalTaskStatus.Cancelled, UniversalTaskType.Restore, null);

                _ErrorManager.Log("Database restore was cancelled.");
            }
            catch (Exception ex)
            {
                // Other exceptions are recorded as Failed and swallowed, so the caller still gets
                // a processed result.
                _ErrorManager.AddError(ex);
                restoreStatus = RestoredRevisionStatus.Failed;
                _SdfAdapter.AfterRestoreCompleted(sriSet.Rev2Db, restoreStatus);
                ServiceManager.InstGuiStateSaver.SetGuiState(EGuiState.jobFilesUpdated);

                _ErrorManager.Log("Database restore was interrupted by an exception.");
            }

            return new ProcessRevisionResult(true, restoreStatus, sriSet);
        }

        /// <summary>
        /// Virtual, so a derived class can replace the actual restore. Settings are built in a
        /// separate RestoreDbTask and copied onto the one already queued in _TaskSet, which
        /// therefore must contain a RestoreDbTask.
        /// </summary>
        protected virtual RestoredRevisionStatus ExecuteRestore(string filename, Revision revision, RevHeader revHeader,
                                                                StorageInfo fileHeader, string backupType, string targetDbName,
                                                                int restoredDatabaseSdfId, bool restoreWholeChain)
        {
            RestoreDbTask srcTask = CreateRestoreDbTask(filename, revision, revHeader, fileHeader, backupType, targetDbName, restoreWholeChain);

            var destTask = BaseTask.GetTask<RestoreDbTask>(_TaskSet.Tasks);
            destTask.RestoringSettings = srcTask.RestoringSettings;
            destTask.ConnectionSettings = srcTask.ConnectionSettings;
            destTask.TargetPath = srcTask.TargetPath;

            // When the set has no queued info for the restore, one is built from the queued task
            // so the executor still has a keeper to report into.
            QueuedTaskInfo taskInfo = _TaskSet.GetTaskInfo(UniversalTaskType.Restore);
            if (taskInfo == null)
            {
                taskInfo = new QueuedTaskInfo
                    {
                        RevisionId = destTask.RevisionId,
                        Type = destTask.Type,
                        Status = destTask.Status
                    };
            }

            ServiceManager.InstGuiStateSaver.SetGuiState(EGuiState.restoreStarted);
            var taskKeeper = new SingleTaskKeeper(taskInfo);
            var taskExecutor = new RestoreDbTaskExecutor(taskKeeper);
            TaskExecutionResult taskRes = taskExecutor.ExecuteRestoreDbTask(destTask, _ErrorManager);
            ServiceManager.InstGuiStateSaver.SetGuiState(EGuiState.restoreStarted);

            _ErrorManager.Log(taskInfo.ResultLogMessage);
            if (!string.IsNullOrEmpty(taskRes.Message))
            {
                _ErrorManager.Log(taskRes.Message);
            }

            // Only Completed maps to success; any other executor status becomes Failed.
            bool success = taskRes.Status == UniversalTaskStatus.Completed;

            if (RestoreCompleted != null)
            {
                var restoreResult = new RestoreResult(success, destTask.ConnectionSettings.Instance,
                    destTask.ConnectionSettings.Database, restoredDatabaseSdfId, filename, revHeader,
                    taskRes.Message);

                RestoreCompleted(this, new Args<RestoreResult>(restoreResult));
            }

            return success ? RestoredRevisionStatus.Completed : RestoredRevisionStatus.Failed;
        }

        private RestoreDbTask CreateRestoreDbTask(string filename, Revision revision, RevHeader revHeader, StorageInfo fileHeader,
            string backupType, string targetDbName, bool restoreWholeChain)
        {
            // Replace is set in every scenario, so an existing target database is overwritten;
            // single-revision mode starts from the task setting.
            var settings = new RestoringSettings
            {
                Replace = true,
                RestoreSingleRevision = Task.RestoreSingleRevision()
            };

            string dataFilesFolder;
            // Preparing a secondary leaves the database unrecovered: NoRecovery, or Standby with
            // an undo file named from the target database (target Sales gives undo_Sales.bak),
            // placed in the backup folder when the registry returns one.
            if (Task.Scenario == ScenarioType.PreparationForSecondary)
            {
                if (Task.RestoreAsNoRecovery)
                    settings.RecoveryMode = RestoreRecoveryType.NoRecovery;
                else
                    settings.RecoveryMode = RestoreRecoveryType.Standby;

                dataFilesFolder = FoldersRegistry.GetBackupFolder(Task.TargetConnectionSettings);
                settings.StandbyFile = string.Format("undo_{0}.bak", targetDbName);
                if (!string.IsNullOrEmpty(dataFilesFolder))
                {
                    settings.StandbyFile = Path.Combine(dataFilesFolder, settings.StandbyFile);
                }
            }
            else if (Task.Scenario == ScenarioType.BackupVerification)
            {
                // Verification recovers the database and always restores the whole chain.
                settings.RecoveryMode = RestoreRecoveryType.Recovery;
                settings.RestoreSingleRevision = false;
                settings.Replace = true;
            }

            if (restoreWholeChain)
            {
                // A chain restore overrides single-revision mode in every scenario.
                settings.RestoreSingleRevision = false;
            }

            // Only logged; the restore then goes on with no data-file relocation.
            if (revHeader.DatabaseFiles == null)
            {
                string msg = string.Format(
                    "Ревизия БД {0}.{1} от {2} в файле {3} не содержит информацию о data-файлах. Вероятно этот файл создан старой версией {4}",
                    fileHeader.Instance,
                    fileHeader.Database,
                    revHeader.StartBackupTime.Utc,
                    Path.GetFileName(filename),
                    TalreRix.SharedLocalBLL.AppInfo.NameForEnvironment);
                _ErrorManager.Log(msg);
            }

            // Writes into the task's own connection settings, so the target name stays on Task
            // after this call.
            Task.TargetConnectionSettings.Database = targetDbName;
            settings.DataFiles = revHeader.DatabaseFiles != null
                                     ? GetDataFiles(revHeader.DatabaseFiles, fileHeader.Instance, fileHeader.Database, targetDbName, backupType)
                                     : new BackupFileInfoForRestore[0];
            // The revision's backup start time is passed as the task's last write time.
            DateTime lastFileWriteTimeUtc = revHeader.StartBackupTime.Utc;
            var restoreDbTask = new RestoreDbTask(filename, Task.Passphrase, revision.GUID, lastFileWriteTimeUtc,
                Task.TargetConnectionSettings, settings);
            
            return restoreDbTask;
        }

        private void GenerateRestoreError(int revisionId, string message)
        {
            _ErrorManager.Log(message);
        }

        /// <summary>
        /// Maps each original data file one to one, in the same order, keeping its logical name,
        /// type and original physical name and adding a generated RestoreAs name; an empty list
        /// gives an empty array.
        /// </summary>
        private BackupFileInfoForRestore[] GetDataFiles(IList<BackupFileInfo> originalDataFiles, string originalSqlServerName, string originalDbName,
            string targetDbName, string backupType)
        {
            var result = new BackupFileInfoForRestore[originalDataFiles.Count];
            for (int i = 0; i < originalDataFiles.Count; i++)
            {
                var originalFile = originalDataFiles[i];
                var newFile = new BackupFileInfoForRestore
                    {
                        LogicalName = originalFile.LogicalName,
                        Type = originalFile.Type,
                        PhysicalName = originalFile.PhysicalName,
                        RestoreAs = StorageFileNameGenerator.GenerateNewFileName(Task, originalFile, originalSqlServerName,
                                                                                 originalDbName, targetDbName, backupType)
                    };
                result[i] = newFile;
            }
            return result;
        }

        /// <summary>
        /// WasProcessed is true only when a restore was attempted; age skips, adapter errors and
        /// already-restored revisions return false. InfoSet is null for age skips.
        /// </summary>
        private class ProcessRevisionResult
        {
            public readonly bool WasProcessed;
            public readonly RestoredRevisionStatus Status;
            public readonly StartRestoreInfoSet InfoSet;

            public ProcessRevisionResult(bool wasProcessed, RestoredRevisionStatus status, StartRestoreInfoSet infoSet)
            {
                WasProcessed = wasProcessed;
                Status = status;
                InfoSet = infoSet;
            }
        }
    }
}

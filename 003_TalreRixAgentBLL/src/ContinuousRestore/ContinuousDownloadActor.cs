/*
 * Runs one pass of a scheduled restore task. The pass loads the last restored backup time for each
 * cloud database, logs in, and asks for revisions newer than those times. For each revision it
 * queues download, restore and optional check and drop steps in the shared task set, then
 * downloads with retries. Execute returns a SubsequentAction that tells the caller whether to run
 * the next pass at once or after a pause. UpdateTask swaps the task and can set the volatile
 * BreakDownload flag, which Execute and ProcessRevision poll between revisions and after each
 * download attempt. Download progress is forwarded to the task set, and each revision's outcome is
 * reported through RevisionWasDownloaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.IO;
using CloudBLL.BLL;
using TalreRix.RepositoryBLL;
using AppInfo = TalreRix.RepositoryBLL.AppInfo;
using TalreRix.RepositoryBLL.Services;
using TalreRix.SharedLocalBLL;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.SharedLocalBLL.Downloading;
using TalreRix.SharedLocalBLL.Ums;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.Utils;

namespace TalreRix.AgentBLL.ContinuousRestore
{
    public class ContinuousDownloadActor : BaseOperationExecutor
    {
        /// <summary>
        /// Raised once for each revision after its download outcome is known. On success a
        /// subscriber may set NeedPause on the args, which ends the pass with a pause. Failure args
        /// always carry NeedPause set to true.
        /// </summary>
        public event EventHandler<Args<ScheduledDownloadResult>> RevisionWasDownloaded;

        readonly IErrorManager _ErrorManager;
        readonly IUmsDownloadAdapter UmsDownloadAdapter;
        readonly IScheduledRestoreSdfAdapter SdfAdapter;

        /// <summary>
        /// Its State.Changed event feeds downloadProgressState_Changed. Its UmsAdapter supplies
        /// chunk lists, and its SpaceDeficit flag is set from CheckDiskSpace. Stop cancels and
        /// aborts it.
        /// </summary>
        readonly AzureRevDownloader _DownloadExecutor;
        readonly RevExistenceChecker _RevExisenceChecker;
        readonly ScheduledRestoreTaskSet _TaskSet;

        /// <summary>
        /// Reset to false at the start of every Execute and set to true only by UpdateTask. It is
        /// volatile because the download loops re-read it while UpdateTask may write it.
        /// </summary>
        volatile bool BreakDownload;
        /// <summary>
        /// Database id of the revision that ProcessRevision is handling, and 0 before the first
        /// one. UpdateTask reads it to report whether that database was removed, and a successful
        /// download uses it as the key when advancing LastCheckTimestamps.
        /// </summary>
        volatile int CurrentCloudDbId;

        /// <summary>
        /// Replaced by UpdateTask. Execute and ProcessRevision read it many times, so a swap during
        /// a pass affects every later read.
        /// </summary>
        ScheduledRestoreTask Task;

        // key: galviren database id, value: cloud backup creation time in utc
        Dictionary<int, DateTime> LastCheckTimestamps;

        /// <summary>
        /// Makes the empty database list an AddError report only the first time for this actor
        /// instance; later passes just log it. The flag is never reset.
        /// </summary>
        private bool Error_empty_db_list_was_sent;

        public ContinuousDownloadActor(IErrorManager errorManager, IUmsDownloadAdapter umsDownloadAdapter,
            IScheduledRestoreSdfAdapter sdfAdapter, RevExistenceChecker revExisenceChecker,
            AzureRevDownloader downloadExucutor, ScheduledRestoreTask task, ScheduledRestoreTaskSet taskSet)
        {
            _ErrorManager = errorManager;
            UmsDownloadAdapter = umsDownloadAdapter;
            SdfAdapter = sdfAdapter;
            _RevExisenceChecker = revExisenceChecker;
            _DownloadExecutor = downloadExucutor;
            // The subscription lasts for the actor's lifetime, so every progress change of the
            // shared downloader reaches _TaskSet.
            _DownloadExecutor.State.Changed += downloadProgressState_Changed;
            Task = task;
            _TaskSet = taskSet;
        }

        /// <summary>
        /// Returns ExecuteNextAfterPause on any setup failure, when there is nothing to download,
        /// or when a revision cannot continue. It returns ExecuteNextWithoutPause after a full pass
        /// or when BreakDownload interrupts.
        /// </summary>
        public override SubsequentAction Execute()
        {
            BreakDownload = false;
            CurrentCloudDbId = 0;

            // An empty list stops the pass before any login or timestamp work.
            if (Task.GetAllCloudDatabaseIds().Count() == 0)
            {
                string msg = String.Format("Cloud databases for task {0} were not specified.", Task.Id);
                if (!Error_empty_db_list_was_sent)
                {
                    _ErrorManager.AddError(new KnownException(msg));
                    Error_empty_db_list_was_sent = true;
                }
                else
                    _ErrorManager.Log(msg);
                return SubsequentAction.ExecuteNextAfterPause;
            }
            var allDatabaseIds = Task.GetAllCloudDatabaseIds().ToList();
            // Databases without a stored timestamp are seeded next. When not restoring only the
            // last backup, the seed is now minus ReviewedPeriod, so older backups are not
            // requested. When restoring only the last backup, the seed is 1900-01-01, so any
            // backup is newer than it.
            LastCheckTimestamps = SdfAdapter.GetLastRestoredCloudBackupTimestamps(Task.Id);
            bool restoreOnlyLast = Task.RestoreOnlyLast();
            foreach (int id_db in allDatabaseIds)
            {
                if (!LastCheckTimestamps.ContainsKey(id_db))
                    if (!restoreOnlyLast)
                        LastCheckTimestamps[id_db] = DateTime.UtcNow.Subtract(ScheduledRestoreConstants.ReviewedPeriod);
                    else
                        LastCheckTimestamps[id_db] = new DateTime(1900, 1, 1);
            }

            // clear 'LastCheckTimestamps' from databases that are not include in allDatabaseIds
            var keysToRemove = LastCheckTimestamps.Keys.Where(x => !allDatabaseIds.Contains(x)).ToList();
            // Dropping ids that are no longer in the task keeps the revision request limited to
            // the current database set.
            foreach (var item in keysToRemove)
                LastCheckTimestamps.Remove(item);

            // A failed login logs both the raw fail reason and the event message mapped from it,
            // then waits for the next pass.
            var loginResult = UmsDownloadAdapter.LoginAndHandshake(UmsForAgent.AgentConnectionReason.ScheduledDownload);
            if (loginResult.Type != ResultType.Success)
            {
                _ErrorManager.Log("LoginAndHandshake result: {0}", loginResult.FailReason);
                var evtId = UmsResultManager.GetEventIdByFailReason(loginResult.FailReason);
                this._ErrorManager.Log(EventIdInformer.GetEventMessage(evtId));
                return SubsequentAction.ExecuteNextAfterPause;
            }

            var revsResult = UmsDownloadAdapter.GetRevisionsForDownload(LastCheckTimestamps, Task.RestoreOnlyLast());
            if (revsResult.Type != ResultType.Success)
            {
                _ErrorManager.Log("GetRevisionsForDownload result: {0}", revsResult.FailReason);
                var evtId = UmsResultManager.GetEventIdByFailReason(revsResult.FailReason);
                this._ErrorManager.Log(EventIdInformer.GetEventMessage(evtId));
                return SubsequentAction.ExecuteNextAfterPause;
            }

            // This first estimate uses the sum of VisibleDataSize over all listed revisions. In
            // folder scenarios it is overwritten per revision from chunk sizes.
            if (revsResult.Data != null && revsResult.Data.Revisions != null)
            {
                long totalSize = revsResult.Data.Revisions.Sum(x => x.VisibleDataSize);
                _DownloadExecutor.SpaceDeficit = !CheckDiskSpace(totalSize);
            }

            // A null Data or a null or empty Revisions list is treated as nothing to download.
            List<RevisionInfoAD2> revisions = null != revsResult.Data ? revsResult.Data.Revisions : null;
            if (revisions == null || revisions.Count == 0)
            {
                _ErrorManager.Log("There are no backups for download.");
                return SubsequentAction.ExecuteNextAfterPause;
            }

            foreach (var revision in revisions)
            {
                // BreakDownload is set by UpdateTask when the database set changes. ExecuteNextWithoutPause makes
                // the executor start over with the new task.
                if (BreakDownload)
                    return SubsequentAction.ExecuteNextWithoutPause;

                // Every scenario except OneFileBackup expands each revision into its chunk blobs
                // and processes each chosen chunk as its own revision.
                bool isFolder = this.Task.Scenario != ScenarioType.OneFileBackup;

                if (isFolder)
                {
                    // get chunks for revision
                    var chunksResult = _DownloadExecutor.UmsAdapter.GetRevisionInfoForRestore(revision.RevisionId,
                        RevRetrievingMode.OnlyChunks);

                    // Data is read only when Type is Success, because of the short-circuit. A
                    // failed call or zero chunks ends the whole pass with a pause.
                    if (chunksResult.Type != ResultType.Success || chunksResult.Data.Length == 0)
                    {
                        var msg = String.Format("GetRevisionInfoForRestore: {0}", chunksResult.FailReason);
                        _ErrorManager.AddError(msg);
                        return SubsequentAction.ExecuteNextAfterPause;
                    }

                    Rev2Blob[] chunkBlobs = chunksResult.Data;
                    // This sum is also passed as sizeToDownload for every chunk of this revision.
                    long totalSize = chunkBlobs.Sum(x => x.DataSize);
                    _DownloadExecutor.SpaceDeficit = !CheckDiskSpace(totalSize);

                    // Picks the first chunk to process. It starts at the first index i whose next
                    // blob is not Incremental. If there is none, only the last blob is used.
                    // Trace: [Incr, Incr, Full] gives i=1, so blobs 1 and 2 run. [Full, Incr,
                    // Incr] gives index 2, so only the last blob runs. A single blob gives index
                    // 0.
                    int iFirstRevIndex = chunkBlobs.Length - 1;
                    for (int i = 0; i < chunkBlobs.Length - 1; i++)
                    {
                        if (chunkBlobs[i + 1].BackupType != RevBackupType.Incremental)
                        {
                            iFirstRevIndex = i;
                            break;
                        }
                    }

                    for (int i = iFirstRevIndex; i < chunkBlobs.Length; i++)
                    {
                        var chunkBlob = chunkBlobs[i];
                        // Blob-specific fields come from the chunk, and database identity comes
                        // from the parent revision. BackupSize and Status are placeholders.
                        var revInfo = new RevisionInfoAD2
                        {
                            RevisionId = chunkBlob.RevisionId,
                            BlobId = chunkBlob.BlobId,
                            StorageId = chunkBlob.StorageId,
                            BackupType = chunkBlob.BackupType,
                            StorageType = chunkBlob.StorageType,
                            VisibleDataSize = chunkBlob.DataSize,
                            BackupCreationStarted = chunkBlob.BackupCreationStarted,

                            AgentId = revision.AgentId,
                            DatabaseId = revision.DatabaseId,
                            DatabaseName = revision.DatabaseName,
                            SqlServerName = revision.SqlServerName,
                            BackupSize = 0,
                            Status = string.Empty
                        };

                        // The first chunk that cannot continue ends the whole pass with its
                        // reaction. The remaining chunks and revisions are skipped.
                        var processRevResult = ProcessRevision(revInfo, totalSize);
                        if (!processRevResult.CanContinue)
                            return processRevResult.Reaction;
                    }
                }
                else
                {
                    // A single-file backup passes 0 as the size to download.
                    var processRevResult = ProcessRevision(revision, 0);
                    if (!processRevResult.CanContinue)
                        return processRevResult.Reaction;
                }
            }

            // Every revision was processed, so the next pass starts without waiting.
            return SubsequentAction.ExecuteNextWithoutPause;
        }

        /// <summary>
        /// Sets up the task chain for one revision, prepares the restore record, downloads with
        /// retries, then locates the downloaded file and raises RevisionWasDownloaded. Execute
        /// reads Reaction only when CanContinue is false.
        /// </summary>
        private ProcessRevisionResult ProcessRevision(RevisionInfoAD2 revision, long sizeToDownload)
        {
            // The mode is fixed to chunks. Because of this, an existing revision maps to its
            // file's folder, and GetPath returns a folder rather than a .talrerix file path.
            var revRetrieveMode = RevRetrievingMode.OnlyChunks;

            // Set first so that a concurrent UpdateTask can tell which database is in progress.
            CurrentCloudDbId = revision.DatabaseId;
            // A revision already known with a file name reuses that file's folder. Otherwise
            // GetPath builds the per-server, per-database folder.
            var rev = _RevExisenceChecker.GetRevision(Task.Id, revision.RevisionId);
            string path;
            if (rev == null || string.IsNullOrEmpty(rev.FileName)) // existence check
            {
                path = GetPath(revision, revRetrieveMode);
            }
            else
            {
                if (revRetrieveMode == RevRetrievingMode.OnlyChunks)
                    path = Path.GetDirectoryName(rev.FileName);
                else
                    path = rev.FileName;
            }

            // The chain is download, then restore, then CheckDb when RunCheckDb is set, then
            // DropDb when dropping is allowed and requested. It is loaded under the revision id,
            // and only the Download step is started here.
            var taskList = new List<BaseTask>();

            var downTask = DownloadTask.CreateGalviRenTask(revision, path, revRetrieveMode);
            taskList.Add(downTask);

            var restoreTask = new RestoreDbTask(String.Empty, Task.Passphrase, revision.RevisionId, DateTime.MinValue,
                null, null);
            taskList.Add(restoreTask);

            if (Task.RunCheckDb)
            {
                var checkDbTask = new RunSqlScriptTask(Task.TargetConnectionSettings, SqlScriptTaskType.CheckDb);
                taskList.Add(checkDbTask);
            }

            if (Task.CanDropDb() && Task.DropDbAfterRestore)
            {
                var dropDbTask = new RunSqlScriptTask(Task.TargetConnectionSettings, SqlScriptTaskType.DropDb);
                taskList.Add(dropDbTask);
            }

            _TaskSet.LoadTasks(taskList, revision.RevisionId);
            _TaskSet.StartTask(UniversalTaskType.Download);

            bool isDownloadSucceded = false;
            string errMsg = String.Empty;
            StartRestoreInfoSet beforeDownlResult = null;
            try
            {
                // A non-empty error message records the revision as RestoreFullBackup, sets the
                // GUI error state, fails the download step and ends the pass with a pause.
                beforeDownlResult = this.SdfAdapter.BeforeRevisionDownload(Task, revision, sizeToDownload);

                if (!String.IsNullOrEmpty(beforeDownlResult.ErrorMessage))
                {
                    var restoredRevStatus = RestoredRevisionStatus.RestoreFullBackup;
                    SdfAdapter.AfterRestoreCompleted(beforeDownlResult.Rev2Db, restoredRevStatus);

                    ServiceManager.InstGuiStateSaver.SetGuiState(EGuiState.ScheduledDownload_RestoreError);

                    _TaskSet.FinishTask(UniversalTaskStatus.Fail, UniversalTaskType.Download,
                        beforeDownlResult.ErrorMessage);
                    this._ErrorManager.Log(beforeDownlResult.ErrorMessage);

                    return new ProcessRevisionResult
                    {
                        Reaction = SubsequentAction.ExecuteNextAfterPause,
                        CanContinue = false
                    };
                }
                else if (beforeDownlResult.WasRestored) // early restore
                {
                    // The revision needs no download. CanContinue is true, so Execute moves on to
                    // the next revision and ignores the Reaction.
                    this._ErrorManager.Log("Backup was restored early.");
                    return new ProcessRevisionResult
                    {
                        CanContinue = true,
                        Reaction = SubsequentAction.ExecuteNextAfterPause
                    };
                }

                // Makes up to DownloadAttemptCount attempts. An exception is logged, fails the
                // download step and is turned into a failed result, so the retry logic handles it
                // like any other failure.
                for (int attempt = 0; attempt < ScheduledRestoreConstants.DownloadAttemptCount; attempt++)
                {
                    OperationResult downlRes;
                    try
                    {
                        downlRes = this._DownloadExecutor.DownloadRevision(revision, downTask);
                    }
                    catch (Exception ex)
                    {
                        isDownloadSucceded = false;
                        errMsg = ex.Message;
                        _ErrorManager.AddError(ex);
                        _TaskSet.FinishTask(isDownloadSucceded, UniversalTaskType.Download, errMsg);

                        downlRes = OperationResult.GetFailed(UmsFailReason.PreLoginRetryNeeded, 1);
                    }

                    // Checked after every attempt, including a successful one. An interrupt
                    // returns before timestamps are advanced or events are raised.
                    if (BreakDownload)
                    {
                        return new ProcessRevisionResult
                        {
                            Reaction = SubsequentAction.ExecuteNextWithoutPause,
                            CanContinue = false
                        };
                    }

                    isDownloadSucceded = downlRes.Type == ResultType.Success;
                    if (isDownloadSucceded)
                        break;

                    // Only results that carry a message update errMsg. Otherwise the message from
                    // an earlier exception or attempt is kept for the failure event.
                    if (downlRes is IMsgOperationResult) // by normal methods
                    {
                        errMsg = ((IMsgOperationResult) downlRes).ErrorMessage;
                        _TaskSet.FinishTask(isDownloadSucceded, UniversalTaskType.Download, errMsg);
                    }

                    // Waits MinutesToWait when it is positive and 600 seconds otherwise. For
                    // example, a result asking for 3 minutes sleeps 3 minutes before the next
                    // attempt. The sleep also runs after the final failed attempt.
                    TimeSpan delay;
                    if (downlRes.MinutesToWait > 0)
                        delay = TimeSpan.FromMinutes(downlRes.MinutesToWait);
                    else
                        delay = TimeSpan.FromSeconds(600);

                    _ErrorManager.Sleep(delay);
                }

                // Marks the download step with the outcome of the last attempt.
                _TaskSet.FinishTask(isDownloadSucceded, UniversalTaskType.Download, null);
            }
            catch (ThreadAbortException)
            {
                // On thread abort, the revision is marked Interrupted in both the restore store
                // and the task set, and then the abort propagates.
                SdfAdapter.AfterRevDownload(Task.Id, revision.RevisionId, RestoredRevisionDownloadStatus.Interrupted);
                _TaskSet.FinishTask(UniversalTaskStatus.Interrupted, UniversalTaskType.Download, null);
                throw;
            }

            if (isDownloadSucceded)
            {
                string filename = string.Empty;
                // A path that already names a file with the extension is used as is. Otherwise the
                // folder's matching files are opened oldest-first by last write time, and the
                // first one whose revisions include this revision's GUID is taken. Any failure is
                // logged and leaves filename empty.
                if (path.EndsWith(AppInfo.Extension, StringComparison.InvariantCultureIgnoreCase))
                    filename = path;
                else
                {
                    // we need to find file name here
                    try
                    {
                        string pattern = string.Format("*.{0}", AppInfo.Extension);
                        var files = new DirectoryInfo(path).GetFileSystemInfos(pattern).OrderBy(x => x.LastWriteTimeUtc);
                        foreach (var file in files)
                        {
                            // we find rev in the file
                            using (var db = new DbViewer(file.FullName, this._ErrorManager))
                            {
                                var revs = db.GetRevisions();
                                var revResult = revs.FirstOrDefault(x => x.GUID == revision.RevisionId);
                                if (revResult != null)
                                {
                                    filename = file.FullName;
                                    break;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        _ErrorManager.AddError(ex);
                    }
                }

                if (!string.IsNullOrEmpty(filename))
                {
                    // count on deletion needed
                    SharedCommonTaskExecutor.ExecuteDeleteUnusedDownloadFileTask(filename, this._ErrorManager);
                }
                // The next request for this database then starts from this revision's creation
                // time.
                LastCheckTimestamps[CurrentCloudDbId] = revision.BackupCreationStarted;

                if (this.RevisionWasDownloaded != null)
                {
                    // The event's file name comes from the existence checker, not from the folder
                    // search above. RestoreWholeChain is true when the previous status was
                    // RestoringWholeChain or RestoreFullBackup.
                    string fileName = this._RevExisenceChecker.GetRevisionFilename(revision.RevisionId);

                    var args = new ScheduledDownloadResult()
                    {
                        SuccessDownload = true,
                        ErrorMessage = string.Empty,
                        CloudRevision = revision,
                        Filename = fileName,
                        TargetSqlServerName = Task.TargetConnectionSettings.Instance,
                        TargetDbName = beforeDownlResult != null ? beforeDownlResult.TargetDb.DatabaseName : string.Empty,
                        RestoredDatabaseSdfId = beforeDownlResult != null ? beforeDownlResult.TargetDb.Id : 0,
                        RestoreWholeChain = ((beforeDownlResult != null) && (beforeDownlResult.PrevRestoreStatus == RestoredRevisionStatus.RestoringWholeChain || beforeDownlResult.PrevRestoreStatus == RestoredRevisionStatus.RestoreFullBackup))
                    };

                    if (RevisionWasDownloaded != null)
                    {
                        this.RevisionWasDownloaded(this, new Args<ScheduledDownloadResult>(args));
                        // A subscriber that sets NeedPause stops the pass here, even though the
                        // download succeeded.
                        if (args.NeedPause)
                            return new ProcessRevisionResult
                            {
                                Reaction = SubsequentAction.ExecuteNextAfterPause,
                                CanContinue = false
                            };
                    }
                }
            }
            else
            {
                // After all attempts fail, the failure is logged, the revision is recorded as
                // UnknownError, subscribers are told with NeedPause set, and the pass ends with a
                // pause.
                this._ErrorManager.Log("It is impossible to download {0}.{1} at {2} ({3} UTC) backup now.",
                    revision.SqlServerName, revision.DatabaseName, revision.BackupCreationStarted, revision.RevisionId);
                SdfAdapter.AfterRevDownload(Task.Id, revision.RevisionId, RestoredRevisionDownloadStatus.UnknownError);

                if (this.RevisionWasDownloaded != null)
                {
                    var donwlArgs = new ScheduledDownloadResult()
                    {
                        SuccessDownload = false,
                        ErrorMessage = errMsg,
                        CloudRevision = revision,
                        TargetSqlServerName = Task.TargetConnectionSettings.Instance,
                        TargetDbName = beforeDownlResult != null ? beforeDownlResult.TargetDb.DatabaseName : string.Empty,
                        RestoredDatabaseSdfId = beforeDownlResult != null ? beforeDownlResult.TargetDb.Id : 0,
                        RestoreWholeChain = ((beforeDownlResult != null) && (beforeDownlResult.PrevRestoreStatus == RestoredRevisionStatus.RestoringWholeChain || beforeDownlResult.PrevRestoreStatus == RestoredRevisionStatus.RestoreFullBackup)),
                        NeedPause = true
                    };
                    RevisionWasDownloaded(this, new Args<ScheduledDownloadResult>(donwlArgs));
                }

                return new ProcessRevisionResult()
                {
                    Reaction = SubsequentAction.ExecuteNextAfterPause,
                    CanContinue = false
                };
            }

            // Success lets Execute continue, and the default Reaction is not read.
            return new ProcessRevisionResult()
            {
                CanContinue = true
            };
        }

       

        /// <summary>
        /// Returns false only when a local path's drive has free space less than or equal to
        /// totalSize; for example, 10 GB free with 10 GB to download returns false. Paths starting
        /// with a backslash are not measured, and any exception is logged; both cases count as
        /// enough space.
        /// </summary>
        private bool CheckDiskSpace(long totalSize)
        {
            try
            {
                var path = Task.GetLocalRevFolder();
                // check that it is a local path
                if (!path.StartsWith("\\"))
                {
                    var rootPath = System.IO.Path.GetPathRoot(path);
                    var driveInfo = new DriveInfo(rootPath);
                    var avalableSpace = driveInfo.AvailableFreeSpace;
                    if (avalableSpace <= totalSize)
                    {
                        this._ErrorManager.Log("There is no sufficient disk space to download backups. Please clear the disk or change scheduled restore settings.");
                        return false;
                    }
                }
            }
            catch(Exception ex)
            {
                _ErrorManager.AddError(ex);
            }

            return true;
        }

        /// <summary>
        /// Adds a "Server.Database" subfolder when both names are set; for example, SQL1 and Sales
        /// give &lt;folder&gt;\SQL1.Sales. Only DataWithFileNames appends
        /// "&lt;RevisionId&gt;.talrerix". ProcessRevision always passes OnlyChunks, so it always
        /// gets the folder.
        /// </summary>
        private string GetPath(RevisionInfoAD2 revision, RevRetrievingMode downloadMode)
        {
            var localDir = Task.GetLocalRevFolder();
            if (!String.IsNullOrEmpty(revision.DatabaseName) &&
                !String.IsNullOrEmpty(revision.SqlServerName))
            {
                localDir = System.IO.Path.Combine(localDir,
                    String.Format("{0}.{1}", revision.SqlServerName, revision.DatabaseName));
            }

            if (downloadMode == RevRetrievingMode.DataWithFileNames)
            {
                var filePath = String.Format("{0}.talrerix", revision.RevisionId);
                return System.IO.Path.Combine(localDir, filePath);
            }

            return localDir;
        }

        /// <summary>
        /// Replaces the task in every case, and sets BreakDownload when the sorted database id
        /// lists differ in count or in any element. Example: old [3,1] and new [1,3] match, so
        /// there is no break. New [1,4] breaks, and with CurrentCloudDbId 3 the method also returns
        /// true because database 3 is gone.
        /// </summary>
        public bool UpdateTask(ScheduledRestoreTask task)
        {
            bool needImmediateStop = false, isCurrentDbRemoved = false;

            if (Task != null)
            {
                var dbIds = Task.GetAllCloudDatabaseIds().ToList();
                var newDbIds = task.GetAllCloudDatabaseIds().ToList();
                isCurrentDbRemoved = CurrentCloudDbId > 0 && !newDbIds.Contains(CurrentCloudDbId);

                dbIds.Sort();
                newDbIds.Sort();
                if (dbIds.Count != newDbIds.Count)
                    needImmediateStop = true;
                else
                {
                    for (int i = 0; i < dbIds.Count; i++)
                    {
                        if (dbIds[i] != newDbIds[i])
                        {
                            needImmediateStop = true;
                            break;
                        }
                    }
                }
            }

            Task = task;
            if (needImmediateStop)
                BreakDownload = true;

            return isCurrentDbRemoved;
        }

        /// <summary>
        /// Logs the status, with the percentage when it is InProgress, and mirrors the downloader
        /// state into the task set.
        /// </summary>
        private void downloadProgressState_Changed(object sender, EventArgs e)
        {
            if (_DownloadExecutor == null || _DownloadExecutor.State == null)
                return;

            var ss = _DownloadExecutor.State;

            if (ss.Status == UniversalTaskStatus.InProgress)
                _ErrorManager.Log("{0}: {1}%", ss.Status, ss.Percents);
            else
                _ErrorManager.Log(ss.Status.ToString());

            _TaskSet.UpdateDownloadState(ss);
        }

        /// <summary>
        /// Runs the base stop and then halts the downloader, so a download in progress does not
        /// keep running after the stop.
        /// </summary>
        public override void Stop()
        {
            base.Stop();
            this._DownloadExecutor.Cancel();
            this._DownloadExecutor.Abort();
        }

        /// <summary>
        /// When CanContinue is false, Execute returns Reaction at once. When it is true, processing
        /// moves on and Reaction is ignored.
        /// </summary>
        private struct ProcessRevisionResult
        {
            public SubsequentAction Reaction;
            public bool CanContinue;
        }
    }
}

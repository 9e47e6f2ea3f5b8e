/*
 * Coordinates threads that work on local databases and their files, and removes corrupted
 * revisions without clashing with them. Callers register with OccupyDb and pair it with ReleaseDb.
 * Both update, under one lock, three maps: thread id to an instance.database key, key to the
 * retrieving thread, and file name to the holding thread type. InformAboutCorruptedRevision queues
 * corrupted revisions, and a single background thread drains the queue. For each revision it waits
 * until no registered thread uses the key, then marks the key as being processed, so OccupyDb
 * callers for that key wait on an event until the removal finishes.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using TalreRix.AgentBLL.DalFactories.SpecificWorkers;
using TalreRix.AgentBLL.IntegrityValidation;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.SharedLocalBLL.DAL;

#endregion

namespace TalreRix.AgentBLL
{
    #region

    #endregion

    public class LockedDbInfoCollector
    {
        /// <summary>
        /// Longest time, in milliseconds, that OccupyDb waits for an anticorruption pass on its
        /// key: 60 * 1000 = 60 seconds.
        /// </summary>
        private const int MAX_ANTICORRUPTION_PERIOD = 60 * 1000;

        /// <summary>
        /// Negative, so an occupation registered under this id is not counted by IsNowBackuping.
        /// </summary>
        public const int VALIDATION_ID = -2;

        /// <summary>
        /// Offsets a thread id by 100; for example, 7 becomes 107.
        /// </summary>
        public static int GetUploaderBlockerId(int threadId)
        {
            return threadId + 100;
        }

        /// <summary>
        /// Set and cleared only under _SyncRoot_DropRevisions, this flag tells whether a drain
        /// thread is running, so at most one runs at a time.
        /// </summary>
        private bool _ThreadRemoveRevisionActive;
        private Thread _ThreadRemoveRevision;
        /// <summary>
        /// _SyncRoot_AllThreads guards the three maps below; _SyncRoot_DropRevisions guards the
        /// corrupted revision queue and the active flag.
        /// </summary>
        private readonly object _SyncRoot_AllThreads = new object();
        private readonly object _SyncRoot_DropRevisions = new object();
        private readonly ILockedDbInfoEnvironment _Environment;
        private readonly Queue<LocalRevisionInfo> CorruptedRevisions;
        private readonly Dictionary<int, string> _thread_2_db;
        private readonly Dictionary<string, int> _backing_up_db_2_thread;
        private readonly Dictionary<string, ThreadType> _LockedFiles;
        /// <summary>
        /// Holds the key currently being cleaned, or null; while it is set the event below stays
        /// reset, so OccupyDb callers for that key block on it.
        /// </summary>
        private string _ProcessedDbName;
        private readonly AutoResetEvent _AnticorruptionWaitEvent;
        private IErrorManager _ErrorManager;
        public LockedDbInfoCollector(ILockedDbInfoEnvironment environment)
        {
            // Writes its own log, LockDb.log, under the local application data Logs folder.
            _ErrorManager = new ErrorManager(new WinServiceLogWriter(Path.Combine(AppInfo.AppDataLocal, "Logs"), "LockDb.log"));
            this._Environment = environment;
            this.CorruptedRevisions = new Queue<LocalRevisionInfo>();
            this._thread_2_db = new Dictionary<int, string>();
            this._backing_up_db_2_thread = new Dictionary<string, int>();
            this._LockedFiles = new Dictionary<string, ThreadType>();
            _AnticorruptionWaitEvent = new AutoResetEvent(false);
        }

        /// <summary>
        /// A file is refused only if it is already held as Retrieve or Deletion; unheld files and
        /// files held by other types can be taken.
        /// </summary>
        private bool CanOccupyFile(string fileName)
        {
            if (_LockedFiles.ContainsKey(fileName))
            {
                if (_LockedFiles[fileName] == ThreadType.Retrieve || _LockedFiles[fileName] == ThreadType.Deletion)
                {
                    _ErrorManager.Log("Can't occupy file '{0}'", fileName);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Verification and Upload only check availability and leave no entry, so they never block
        /// later callers; other types record or overwrite the file's entry. Example: a Verification
        /// on a free file leaves no entry, so a later Retrieve for it succeeds and records
        /// Retrieve.
        /// </summary>
        private bool OccupyFile(string fileName, ThreadType threadType)
        {
            if (!CanOccupyFile(fileName))
                return false;

            if (threadType == ThreadType.Verification || threadType == ThreadType.Upload)
                return true;

            _LockedFiles[fileName] = threadType;
            return true;
        }

        /// <summary>
        /// Returns None on success; a Retrieve is refused with DbIsNowBackingUp when a Retrieve is
        /// already recorded for the same key.
        /// </summary>
        public LockFailReason OccupyDb(int threadId, string instance, string database, string fileName, ThreadType threadType)
        {
            var keyName = GetKeyName(instance, database);

            var ret = true;
            lock (_SyncRoot_AllThreads)
            {
                // If the key is being cleaned, waits up to 60 seconds while holding the lock; the
                // occupation is still recorded afterwards but reported as LockedByAnotherThread.
                if (keyName == _ProcessedDbName)
                {
                    ret = false;
                    _AnticorruptionWaitEvent.WaitOne(MAX_ANTICORRUPTION_PERIOD);
                }

                if (threadType == ThreadType.Retrieve)
                {
                    if (_backing_up_db_2_thread.ContainsKey(keyName))
                        return LockFailReason.DbIsNowBackingUp;

                    _backing_up_db_2_thread[keyName] = threadId;
                }
                if (!OccupyFile(fileName, threadType))
                    return LockFailReason.LockedByAnotherThread;

                // A thread id maps to one key; a second OccupyDb from the same thread replaces the
                // previous key.
                _thread_2_db[threadId] = keyName;
                _ErrorManager.Log("OccupyDb db '{0}' file '{1}' scheduleId {2}", database, fileName, threadId);
            }
            return ret ? LockFailReason.None : LockFailReason.LockedByAnotherThread;
        }

        /// <summary>
        /// Removal is keyed by thread id and file name; a file entry is removed only when it is held
        /// under the releasing thread type.
        /// </summary>
        public void ReleaseDb(int threadId, string instance, string database, string fileName, ThreadType threadType)
        {
            var keyName = GetKeyName(instance, database);
            lock (_SyncRoot_AllThreads)
            {
                _ErrorManager.Log("Release file '{0}' scheduleId {1}", fileName, threadId);
                if (_thread_2_db.ContainsKey(threadId))
                    _thread_2_db.Remove(threadId);

                if (_LockedFiles.ContainsKey(fileName) && _LockedFiles[fileName] == threadType)
                    _LockedFiles.Remove(fileName);

                // The retrieve mark is cleared by key on any Retrieve release, whichever thread
                // set it.
                if (threadType == ThreadType.Retrieve && _backing_up_db_2_thread.ContainsKey(keyName))
                    _backing_up_db_2_thread.Remove(keyName);
            }
        }

        /// <summary>
        /// True when any registered thread id is positive; ids of zero or below, such as
        /// VALIDATION_ID, do not count.
        /// </summary>
        public bool IsNowBackuping()
        {
            lock (_SyncRoot_AllThreads)
            {
                foreach (var threadId in _thread_2_db.Keys)
                {
                    if (threadId > 0)
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// The environment is told first, outside the lock. The revision is then queued, and a
        /// drain thread is started only if none is running, so a running thread handles revisions
        /// queued while it works.
        /// </summary>
        public void InformAboutCorruptedRevision(LocalRevisionInfo revisionInfo)
        {
            _Environment.InformAboutCorruptedRevision(revisionInfo);

            lock (_SyncRoot_DropRevisions)
            {
                CorruptedRevisions.Enqueue(revisionInfo);

                if (_ThreadRemoveRevisionActive)
                    return;
                _ThreadRemoveRevisionActive = true;
                _ThreadRemoveRevision = new Thread(() =>
                    {
                        FindAndDropCorruptedRevisions();
                    });
                _ThreadRemoveRevision.Start();
            }
        }

        /// <summary>
        /// The flag is cleared under the same lock that guards the queue, at the moment the queue
        /// is found empty. A new enqueue therefore either lands before that check and is drained
        /// here, or sees the flag cleared and starts a new thread.
        /// </summary>
        private void FindAndDropCorruptedRevisions()
        {
            while (true)
            {
                LocalRevisionInfo revisionInfo;

                lock (_SyncRoot_DropRevisions)
                {
                    _ThreadRemoveRevisionActive = true;
                    if (CorruptedRevisions.Count == 0)
                    {
                        _ThreadRemoveRevisionActive = false;
                        break;
                    }
                    revisionInfo = CorruptedRevisions.Dequeue();
                }
                // Runs outside the queue lock so new revisions can be queued while a removal waits
                // or works.
                DropCorruptedRevisionsFromFile(revisionInfo);
            }
        }

        /// <summary>
        /// Retries until no registered thread has the revision's key, waiting DropRevAttemptTimeout
        /// between checks. The check and BlockCorruptedDb happen under the lock OccupyDb also
        /// takes, so no occupation can start between them.
        /// </summary>
        private void DropCorruptedRevisionsFromFile(LocalRevisionInfo revisionInfo)
        {
            var keyName = GetKeyName(revisionInfo.Instance, revisionInfo.Database);
            while (true)
            {
                bool isOccupied = false;
                lock (_SyncRoot_AllThreads)
                {
                    foreach (var dbName in _thread_2_db.Values)
                    {
                        if (keyName == dbName)
                        {
                            isOccupied = true;
                            break;
                        }
                    }

                    if (!isOccupied)
                        BlockCorruptedDb(keyName);
                }

                if (!isOccupied)
                {
                    try
                    {
                        DropCorruptedRevisions(revisionInfo);
                    }
                    catch (Exception error)
                    {
                        // Removal errors are logged and the loop still ends, so a failed revision
                        // is not retried here.
                        _ErrorManager.AddError(error);
                    }
                    finally
                    {
                        // Always releases, so OccupyDb callers waiting on this key are not held
                        // until their 60-second timeout.
                        ReleaseCorruptedDb(keyName);
                    }
                    break;
                }
                Thread.Sleep(this._Environment.DropRevAttemptTimeout);
            }
        }

        /// <summary>
        /// Revisions are removed from the file only if it still exists; marking them offline and
        /// reporting completion happen in either case.
        /// </summary>
        private void DropCorruptedRevisions(LocalRevisionInfo revisionInfo)
        {
            if (File.Exists(revisionInfo.FileName))
            {
                var remover = this._Environment.GetRevisionRemover(revisionInfo.FileName);
                remover.RemoveRevisionsFrom(revisionInfo.Guid);
            }

            var worker = this._Environment.GetSdfAnticorruptionWorker();
            worker.MarkCorruptedRevisionsAsOffline(revisionInfo);
            this._Environment.InformAboutMissionCompetion(revisionInfo);
        }

        /// <summary>
        /// Called under _SyncRoot_AllThreads; resetting the event makes later OccupyDb calls for
        /// this key wait.
        /// </summary>
        private void BlockCorruptedDb(string keyName)
        {
            _ProcessedDbName = keyName;
            _AnticorruptionWaitEvent.Reset();
        }

        /// <summary>
        /// Takes no lock, so it can signal a caller waiting inside OccupyDb while that caller holds
        /// _SyncRoot_AllThreads. As an AutoResetEvent, Set releases one waiter, or stays signaled
        /// until the next wait.
        /// </summary>
        private void ReleaseCorruptedDb(string keyName)
        {
            _AnticorruptionWaitEvent.Set();
            _ProcessedDbName = null;
        }

        /// <summary>
        /// Example: instance "SRV" and database "Sales" give "SRV.Sales"; _thread_2_db,
        /// _backing_up_db_2_thread and _ProcessedDbName all use this form.
        /// </summary>
        private string GetKeyName(string instance, string database)
        {
            return String.Format("{0}.{1}", instance, database);
        }

        /// <summary>
        /// Queues every revision the anticorruption worker reports for deletion, through the same
        /// path as a live report, so the environment is told of each; a null worker or list does
        /// nothing.
        /// </summary>
        public void LoadInfoAboutCorruptedRevisions()
        {
            var worker = this._Environment.GetSdfAnticorruptionWorker();
            if (worker == null) return;
            var list = worker.GetCorruptedRevisionsForDeletion();
            if (list == null) return;

            foreach (var revision in list)
            {
                this.InformAboutCorruptedRevision(revision);
            }
        }
    }
}

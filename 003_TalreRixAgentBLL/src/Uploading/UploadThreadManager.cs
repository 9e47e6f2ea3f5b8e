/*
 * Runs a fixed-size pool of background upload threads, each driving one UploadThreadWorker, and
 * decides when to add or retire threads. Run waits for an agent ID and an upload storage, clears
 * leftover upload files and starts one thread. After that it starts another thread whenever
 * EventUploadStateChanged stays unsignalled for MaxUploadRevTime, that is, when no upload has
 * reported progress. Workers call BeforeUpload and AfterUpload around every attempt, and
 * AfterUpload tells a thread to exit when another thread began an upload recently. Threads,
 * Workers and LastStartUploadTimes are parallel arrays indexed by threadId-1 and guarded by
 * lock(Threads). The black and white lists are guarded by lock(DbBlackList).
 */
using System;
using System.Collections.Generic;
using System.Threading;
using TalreRix.AgentBLL.DAL;
using TalreRix.AgentBLL.Uploading;
using TalreRix.AgentBLL.Uploading.Azure;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.SharedLocalBLL;
using TalreRix.AgentBLL.DalFactories.SpecificWorkers;
using TalreRix.SharedLocalBLL.Features;
using TalreRix.SharedLocalBLL.Utils;
using TalreRix.SharedLocalBLL.DAL;

namespace TalreRix.AgentBLL.Uploading
{
    public class UploadThreadManager
    {
        private const int DEFAULT_THREAD_COUNT = 3;
        /// <summary>
        /// One hour, in seconds.
        /// </summary>
        private const int DEFAULT_MAX_UPLOAD_REV_TIME_IN_SECONDS = 60*60;

        /// <summary>
        /// One slot per possible thread; a null entry means the slot is free.
        /// </summary>
        private readonly Thread[] Threads;
        protected int MaxThreadCount;
        protected TimeSpan MaxUploadRevTime;

        /// <summary>
        /// Start time of the current upload in each slot, or DateTime.MinValue when that slot is
        /// idle or free.
        /// </summary>
        protected DateTime[] LastStartUploadTimes;
        protected UploadThreadWorker[] Workers;

        protected bool IsActive = true;

        private readonly SettingsStorage _SettingsStorage;
        private readonly FeaturesManager _FeatureManager;
        private readonly CloudStorageSelector _cloudStorageSelector;
        private readonly LockedDbInfoCollector _LockedDbInfoCollector;
        private readonly ErrorManagerContext _ErrorManagerContext;
        public readonly AutoResetEvent EventUploadStateChanged;
        public int ThreadCount { get { return GetThreadCount(); } }
        public TimeSpan UploadErrorTimeout { get; protected set; }
        /// <summary>
        /// Database/location pairs whose last upload came back Delayed; workers pass this list to
        /// revision selection. Entries can repeat.
        /// </summary>
        private readonly List<UploadBlockItem> DbBlackList = new List<UploadBlockItem>();
        /// <summary>
        /// Pairs that have succeeded since the lists were last cleared; only the keys matter, the
        /// stored -1 is never read.
        /// </summary>
        private readonly Dictionary<UploadBlockItem, int> DbWhiteList = new Dictionary<UploadBlockItem, int>();

        public UploadThreadManager(SettingsStorage settingsStorage, FeaturesManager featureManager, CloudStorageSelector cloudStorageSelector, LockedDbInfoCollector lockedDbInfoCollector, ErrorManagerContext errorManagerContext)
        {
            _SettingsStorage = settingsStorage;
            _FeatureManager = featureManager;
            _cloudStorageSelector = cloudStorageSelector;
            _LockedDbInfoCollector = lockedDbInfoCollector;
            _ErrorManagerContext = errorManagerContext;
            this.MaxThreadCount = RegistryWorker.Instance.InternalVariables.GetMaxUploadThreadCount(DEFAULT_THREAD_COUNT);
            // A registry value outside 1..10 falls back to 3 threads.
            if (MaxThreadCount < 1 || MaxThreadCount > 10)
                MaxThreadCount = DEFAULT_THREAD_COUNT;
            var maxUploadRevTimeRegValue = RegistryWorker.Instance.InternalVariables.GetMaxUploadRevTime(DEFAULT_MAX_UPLOAD_REV_TIME_IN_SECONDS);
            if (maxUploadRevTimeRegValue <= 0)
                maxUploadRevTimeRegValue = DEFAULT_MAX_UPLOAD_REV_TIME_IN_SECONDS;
            this.MaxUploadRevTime = TimeSpan.FromSeconds(maxUploadRevTimeRegValue);
            // This interval is also how often Run polls for an agent ID and how long a worker
            // sleeps after an attempt that did not succeed.
            this.UploadErrorTimeout = TimeSpan.FromSeconds(RegistryWorker.Instance.InternalVariables.UploadErrorTimeout);
            this._ErrorManagerContext.MainErrorManager.Log("MaxUploadRevTime={0}", MaxUploadRevTime);
            Threads = new Thread[MaxThreadCount];
            Workers = new UploadThreadWorker[MaxThreadCount];
            LastStartUploadTimes = new DateTime[MaxThreadCount];
            for (int i = 0; i < MaxThreadCount; i++)
                LastStartUploadTimes[i] = DateTime.MinValue;
            // AutoResetEvent: each WaitOne in Run consumes one Set, so several Sets between two
            // waits count as one.
            EventUploadStateChanged = new AutoResetEvent(false);
        }

        /// <summary>
        /// Returns the list object itself; the lock covers only reading the reference, not the
        /// caller's later use.
        /// </summary>
        public List<UploadBlockItem> GetBlackList()
        {
            lock (DbBlackList)
                return DbBlackList;
        }

        public void ResetBlackList()
        {
            lock (DbBlackList)
                DbBlackList.Clear();
        }

        /// <summary>
        /// A first success for a pair records it in the white list. A second success for the same
        /// pair empties both lists, so delayed databases become eligible again. Example: (5,1)
        /// succeeds, giving white {(5,1)}; it succeeds again and both lists are cleared. Statuses
        /// not listed in the switch change nothing. The lookup relies on UploadBlockItem equality.
        /// </summary>
        public void RegisterDbUploadResult(int databaseId, int locationId, RevisionUploadStatus status)
        {
            lock (DbBlackList)
            {
                int counter;
                switch (status)
                {
                    case RevisionUploadStatus.Success:
                        {
                            UploadBlockItem item = new UploadBlockItem(databaseId, locationId);
                            if (DbWhiteList.TryGetValue(item, out counter))
                            {
                                DbBlackList.Clear();
                                DbWhiteList.Clear();
                            }
                            else
                                DbWhiteList.Add(item, -1);
                        }
                        break;
                    case RevisionUploadStatus.Delayed:
                        DbBlackList.Add(new UploadBlockItem(databaseId, locationId));
                        break;
                    case RevisionUploadStatus.SkipParentRevisionAndUploadOnlyPrimary:
                        DbBlackList.Clear();
                        break;
                    case RevisionUploadStatus.OutOfStorage:
                        ServiceCore.UpdateAccountStatus();
                        break;
                }
            }
        }

        public void Run()
        {
            // Polls until the agent has an ID; there is no upper limit on the wait.
            while (SettingsStorage.Inst.Configuration.AgentID.GetValue() == Guid.Empty)
                Thread.Sleep(UploadErrorTimeout);

            // Without a configured storage, and if automatic selection fails, Run returns and no
            // upload thread is ever started.
            if (_FeatureManager.Info.AgentStorageId <= 0 && !_cloudStorageSelector.AutoSelectStorage())
                return;

            if (_SettingsStorage != null)
            {
                DropOldFilesForUpload();
                _SettingsStorage.Rev2Locations.ResetUploadStatuses();
            }
            // Fixed 30-second pause before the first thread starts.
            Thread.Sleep(TimeSpan.FromSeconds(30));

            // A Stop during the waits above ends the run before any thread starts.
            if (!IsActive)
                return;
            IsActive = true;
            StartNewThread();
            // WaitOne returns false only after a full MaxUploadRevTime with no Set. Only then is
            // another thread tried, and StartNewThread does nothing when every slot is taken.
            while(ContinueWork())
            {
                if (!EventUploadStateChanged.WaitOne(MaxUploadRevTime))
                    StartNewThread();
            }
        }

        private void DropOldFilesForUpload()
        {
            var descriptor = new UploadingRevisionsGetter(_SettingsStorage);
            var cleaner = new ObsoleteTempFilesCleaner_Uploading(descriptor, _ErrorManagerContext.MainErrorManager);            
            cleaner.DropOldFilesForUpload(DirLocator.RootFilesForUpload);
        }

        /// <summary>
        /// IsActive is cleared first so StartNewThread and ContinueWork stop at once. Each live
        /// thread is aborted and its slot reset, and an exception on one slot does not stop the
        /// others. The final Set wakes Run so its loop sees ContinueWork return false.
        /// </summary>
        public void Stop()
        {
            IsActive = false;
            for (int i = 0; i < MaxThreadCount; i++)
            {
                try
                {
                    Thread thread = Threads[i];
                    if (thread != null)
                    {
                        thread.Abort();
                        Threads[i] = null;
                        Workers[i] = null;
                        LastStartUploadTimes[i] = DateTime.MinValue;
                    }
                }
                catch (Exception)
                {
                }
            }
            EventUploadStateChanged.Set();
        }

        /// <summary>
        /// Override point for the Run loop's exit condition.
        /// </summary>
        protected virtual bool ContinueWork()
        {
            return IsActive;
        }

        /// <summary>
        /// The slot is found and claimed inside the lock, so two callers cannot take the same slot.
        /// The thread is started after the lock is released.
        /// </summary>
        private void StartNewThread()
        {
            if (!IsActive)
                return;

            Thread newThread;
            lock (Threads)
            {
                int iThreadId = this.FindFreeThread();
                if (iThreadId <= 0)
                    return;

                // The lambda captures this call's iThreadId, so each thread keeps its own 1-based
                // ID.
                newThread = SharedLocalBLL.Utils.ThreadWorker.CreateBackgroundThread(() => { this.ThreadFunc(iThreadId); });
                Threads[iThreadId-1] = newThread;
                this._ErrorManagerContext.MainErrorManager.Log("Upload thread #{0} was started", iThreadId);
            }
            newThread.Start();
        }

        /// <summary>
        /// Returns a 1-based ID (slot 0 gives 1), or -1 when every slot is busy.
        /// </summary>
        private int FindFreeThread()
        {
            for (int i = 0; i < MaxThreadCount; i++ )
            {
                if (Threads[i] == null)
                    return i+1;
            }
            return -1;
        }

        private void ReleaseThread(int threadId)
        {
            lock (Threads)
            {
                Threads[threadId - 1] = null;
                Workers[threadId - 1] = null;
                LastStartUploadTimes[threadId - 1] = DateTime.MinValue;
                this._ErrorManagerContext.MainErrorManager.Log("Upload thread #{0} was finished", threadId);
            }
        }

        /// <summary>
        /// Counts occupied slots. The ThreadCount property calls this without taking the lock.
        /// </summary>
        private int GetThreadCount()
        {
            int counter = 0;
            for (int i = 0; i < MaxThreadCount; i++)
            {
                if (Threads[i] != null)
                    counter++;
            }
            return counter;
        }

        /// <summary>
        /// Stamps the start of an upload, which AfterUpload in other threads compares against.
        /// </summary>
        internal void BeforeUpload(int threadId)
        {
            lock (Threads)
                LastStartUploadTimes[threadId-1] = DateTime.Now;
        }

        /// <summary>
        /// Returns true if thread can continue working.
        /// </summary>
        internal bool AfterUpload(int threadId)
        {
            // Set tells Run that uploads are progressing, which restarts its timeout. With other
            // threads alive, the latest upload start among them (skipping this thread's slot) is
            // found. If that start is within MaxUploadRevTime, this thread should exit. Example:
            // limit 1h, thread 2 finishes and thread 1 started 10 minutes ago, so false. Idle
            // slots hold MinValue and never count as recent. A lone thread always continues.
            lock (Threads)
            {
                EventUploadStateChanged.Set();
                if (GetThreadCount() > 1)
                {
                    var latestTime = DateTime.MinValue;
                    for (int i = 0; i < MaxThreadCount; i++)
                    {
                        if (i == threadId - 1)
                            continue;
                        if (latestTime < LastStartUploadTimes[i])
                            latestTime = LastStartUploadTimes[i];
                    }
                    if (DateTime.Now - latestTime < MaxUploadRevTime)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// The worker is stored so BreakAndSkip can reach it. The slot is released only when DoWork
        /// returns normally. After an abort, Stop has already cleared the slot itself.
        /// </summary>
        private void ThreadFunc(int threadId)
        {
            try
            {
                var worker = this.CreateUploadWorker(threadId);
                Workers[threadId - 1] = worker;
                worker.DoWork();
                this.ReleaseThread(threadId);
            }
            catch (ThreadAbortException)
            {
            }
        }

        protected virtual UploadThreadWorker CreateUploadWorker(int threadId)
        {
            // Each thread logs to its own file, for example uploader_2.log for thread 2.
            var fileName = string.Format("uploader_{0}.log", threadId);
            var workerErrorMgr = this._ErrorManagerContext.CreateErrorManager(fileName, true);
            return new UploadThreadWorker(this._SettingsStorage, this._FeatureManager, workerErrorMgr, this._LockedDbInfoCollector, this, threadId);
        }

        /// <summary>
        /// Asks only the first worker whose current revision matches; if none matches, nothing
        /// happens.
        /// </summary>
        public void BreakAndSkip(Guid revisionId)
        {
            lock (Threads)
            {
                for (int i = 0; i < this.MaxThreadCount; i++)
                {
                    var wk = Workers[i];
                    if (wk != null && wk.RevisionId == revisionId)
                    {
                        wk.BreakAndSkip();
                        break;
                    }
                }
            }
        }
    }
}

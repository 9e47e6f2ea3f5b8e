/*
 * Runs one background watcher per scheduled restore task and keeps the cloud new-backup
 * subscription in step with the tasks. Tasks and Watchers are both keyed by task id. Start stores
 * the task, creates a watcher or updates the existing one, adjusts the subscription, and starts
 * the watcher. StopTaskProcessing removes and stops the watcher and unsubscribes, but the task
 * stays cached for EnableTask and DeleteTask. One CloudNewBackupSubscriber, created on first need,
 * is shared by all tasks; its upload event starts the watchers of every task subscribed to that
 * database.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TalreRix.AgentBLL.DalServiceObjects.ScheduledRestore;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.Services;
using TalreRix.RepositoryBLL.Utils;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.SharedLocalBLL.Downloading;
using TalreRix.AgentBLL.DAL;

// ReSharper disable InheritdocConsiderUsage

namespace TalreRix.AgentBLL.ContinuousRestore
{
    /// <summary>
    /// Manages background threads.
    /// </summary>
    public class ScheduledRestoringsThreadPool
    {
        /// <summary>
        /// Only Start takes the lock on this dictionary; the other methods read and change it
        /// without locking.
        /// </summary>
        private readonly Dictionary<int /*taskId*/, CommonUsedWatcher> Watchers;
        /// <summary>
        /// Holds the last task definition seen for each id; entries stay after a task is disabled
        /// or deleted.
        /// </summary>
        private readonly Dictionary<int /* taskId */, ScheduledRestoreTask> Tasks;

        /// <summary>
        /// Null until some task has cloud database ids to subscribe to; it is then kept for all
        /// tasks.
        /// </summary>
        private CloudNewBackupSubscriber UmsNewBackupSubscriber;

        private readonly ErrorManagerContext ErrorContext;
        private readonly SettingsStorage Settings;
        private readonly IScheduledRestoreSdfAdapter SdfAdapter;

        public ScheduledRestoringsThreadPool(ErrorManagerContext errorContext, SettingsStorage settings,
            IScheduledRestoreSdfAdapter sdfAdapter)
        {
            ErrorContext = errorContext;
            Settings = settings;
            SdfAdapter = sdfAdapter;
            Watchers = new Dictionary<int, CommonUsedWatcher>();
            Tasks = new Dictionary<int, ScheduledRestoreTask>();
        }

        /// <summary>
        /// String is run when you enable task.
        /// </summary>
        /// <param name="task"></param>

        public void Start(ScheduledRestoreTask task)
        {
            if (task == null)
                throw new NullReferenceException("task");
            if (task.Id <= 0)
                throw new NotSupportedException(string.Format("task.id = {0}", task.Id));

            ErrorManager oErrorManager_download = null;
            ScheduledRestoreTask prevTask = null;
            // The previous definition is kept only to compare its subscribed ids with the new
            // ones.
            Tasks.TryGetValue(task.Id, out prevTask);
            Tasks[task.Id] = task;

            CommonUsedWatcher watcher;
            lock (Watchers)
            {
                if (!Watchers.TryGetValue(task.Id, out watcher))
                {
                    watcher = CreateRestoreWatcher(task, out oErrorManager_download);
                    Watchers.Add(task.Id, watcher);
                    // Without a watcher the task holds no subscription, so its ids are subscribed anew.
                    prevTask = null;
                }
                else
                {
                    ContinuousRestoreActor actor = (ContinuousRestoreActor)watcher.Executor;
                    // A changed source type is handled by stopping and rebuilding the watcher and
                    // its actor. Otherwise the running actor only receives the new task
                    // definition.
                    bool isAppcaseChanged = actor.Task.SourceType != task.SourceType;
                    if (isAppcaseChanged)
                    {
                        watcher.Stop();
                        Watchers.Remove(task.Id);
                        watcher = CreateRestoreWatcher(task, out oErrorManager_download);
                        Watchers.Add(task.Id, watcher);
                    }
                    else
                    {
                        actor.UpdateTask(task);
                    }
                }
            }
            // oErrorManager_download is null unless a watcher was just built;
            // ChangeNewBackupSubscription creates one if it needs it.
            ChangeNewBackupSubscription(task, prevTask, oErrorManager_download);

            watcher.Start();
        }

        /// <summary>
        /// Creates a watcher for task. 
        /// Each task (watcher) has two error managers: one (for net jobs: the main one) is assigned to watcher and another to restorer.
        /// </summary>
        /// <param name="task"></param>
        /// <param name="oErrorManager_download">The third error manager for downloading revision</param>
        /// <returns></returns>
        private CommonUsedWatcher CreateRestoreWatcher(ScheduledRestoreTask task, out ErrorManager oErrorManager_download)
        {
            // Each task gets its own log files. For example, task 7 writes
            // scheduledRestore_7_main.log, scheduledRestore_7_restore.log and
            // scheduledRestore_7_download.log.
            var mainErrorManager = ErrorContext.CreateErrorManager(
                string.Format("scheduledRestore_{0}_main.log", task.Id), true);
            var restoringErrorManager = ErrorContext.CreateErrorManager(
                string.Format("scheduledRestore_{0}_restore.log", task.Id), true);
            oErrorManager_download = CreateErrorManagerForDownload(task.Id);

            ContinuousRestoreActor actorExecutor = new ContinuousRestoreActor(
                mainErrorManager, 
                restoringErrorManager, 
                oErrorManager_download, 
                Settings,
                SdfAdapter,
                task);

            int watcherJobTimeoutSec;
        
            // Folder sources use 10 * 60 = 600 seconds, and every other source type uses 3 * 60 *
            // 60 = 10800 seconds.
            if (task.SourceType == RevSourceType.Folder)
                watcherJobTimeoutSec = ScheduledRestoreConstants.THREAD_TIMEOUT_SEC;
            else
                watcherJobTimeoutSec = ScheduledRestoreConstants.UMS_PING_TIMEOUT_SEC;

            return new CommonUsedWatcher(string.Format("scheduleRestore_{0}", task.Id), actorExecutor, mainErrorManager, watcherJobTimeoutSec);
        }

        private ErrorManager CreateErrorManagerForDownload(int taskId)
        {
            return ErrorContext.CreateErrorManager(string.Format("scheduledRestore_{0}_download.log", taskId), true);
        }

        private void ChangeNewBackupSubscription(ScheduledRestoreTask task, ScheduledRestoreTask prevTask, ErrorManager errorManager)
        {
            var newDbIds = GetAnotherDbIds(task);

            var prevIds = GetAnotherDbIds(prevTask);
            // Previous ids {5, 2} and new ids {2, 5} sort to the same arrays, so nothing changes.
            // {2, 5} against {2, 6} unsubscribes 2 and 5, then subscribes 2 and 6. Two empty lists
            // also change nothing.
            var areIdsTheSame = CompareIntArrays(newDbIds, prevIds);
            if (!areIdsTheSame)
            {
                if (prevIds.Length > 0 && UmsNewBackupSubscriber != null)
                {
                    UmsNewBackupSubscriber.Unsubscribe(prevIds);
                }

                if (newDbIds.Length > 0)
                {
                    if (UmsNewBackupSubscriber == null)
                    {
                        // The shared subscriber is built with the download error manager of the
                        // first task that needs it and keeps it for all tasks.
                        if (errorManager == null) errorManager = CreateErrorManagerForDownload(task.Id);
                        var umsAdapter = new UmsDownloadAdapter(errorManager, Settings, true);
                        UmsNewBackupSubscriber = new CloudNewBackupSubscriber(errorManager, umsAdapter);
                        // Every upload notification is routed to RevisionWasUploaded with its
                        // cloud database id.
                        UmsNewBackupSubscriber.RevisionWasUploaded += (sender, e) => RevisionWasUploaded(e.Value);
                    }
                    
                    UmsNewBackupSubscriber.Subscribe(newDbIds);
                }
            }
        }

        private bool CompareIntArrays(int[] array1, int[] array2)
        {
            if (array1.Length != array2.Length) return false;
            // The sort happens in place, so the arrays passed in, including a task's
            // AnotherAgentsCloudDatabaseIds, come back sorted.
            Array.Sort(array1);
            Array.Sort(array2);
            for (int i = 0; i < array1.Length; i++)
            {
                if (array1[i] != array2[i]) return false;
            }
            return true;
        }

        private int[] GetAnotherDbIds(ScheduledRestoreTask task)
        {
            // A null task and a null id list both become an empty array, so the callers need no
            // null checks.
            if (task == null || task.AnotherAgentsCloudDatabaseIds == null)
                return new int[0];
            return task.AnotherAgentsCloudDatabaseIds;
        }

        public void RevisionWasUploaded(int cloudDatabaseId)
        {
            ErrorContext.MainErrorManager.Log("It's time to download revision for db {0}", cloudDatabaseId);

            foreach (ScheduledRestoreTask task in Tasks.Values)
            {
                // Tasks that are still cached but have no watcher, such as disabled ones, are
                // skipped.
                if (task.IsSubscribedTo(cloudDatabaseId))
                {
                    CommonUsedWatcher watcher;
                    Watchers.TryGetValue(task.Id, out watcher);
                    if (watcher != null)
                    {
                        ErrorContext.MainErrorManager.Log("Force download revision for task {0}", task.Id);
                        watcher.Start();
                    }
                }
            }
        }

        public void DisableTask(int taskId)
        {
            StopTaskProcessing(taskId);
        }

        private void StopTaskProcessing(int taskId)
        {
            CommonUsedWatcher watcher;
            Watchers.TryGetValue(taskId, out watcher);
            if (watcher != null)
            {
                // The watcher is removed from the map before it is stopped, so
                // RevisionWasUploaded, GetLog and TryRestoreAgain no longer find it.
                Watchers.Remove(taskId);
                watcher.Stop();
                watcher.Abort(false);
            }

            ScheduledRestoreTask task;
            Tasks.TryGetValue(taskId, out task);
            // All of this task's ids are unsubscribed from the shared subscriber, while the task
            // itself stays in Tasks.
            if (task != null && task.AnotherAgentsCloudDatabaseIds != null 
                && task.AnotherAgentsCloudDatabaseIds.Length > 0 && UmsNewBackupSubscriber != null)
            {
                UmsNewBackupSubscriber.Unsubscribe(task.AnotherAgentsCloudDatabaseIds);
            }
        }

        /// <summary>
        /// enables a task from db: in case if it was deleted without agent process restarting.
        /// </summary>
        /// <param name="taskId"></param>
        public void EnableTask(int taskId)
        {
            ScheduledRestoreTask task;
            Tasks.TryGetValue(taskId, out task);

            // On a cache miss, every task is reloaded from the SDF and the cache refreshed. An id
            // not found there leaves task null, and Start then throws NullReferenceException. For
            // a cached task after DisableTask, the watcher is gone, so Start builds a new one and
            // subscribes again.
            if (task == null)
            {
                List<ScheduledRestoreTask> tasks = SdfAdapter.SelectAllTasks(ErrorContext.MainErrorManager);
                for (int i = 0; i < tasks.Count; i++)
                {
                    var currentTask = tasks[i];
                    Tasks[currentTask.Id] = currentTask;
                    if (taskId == currentTask.Id)
                    {
                        task = currentTask;
                    }
                }
            }
            Start(task);
        }

        public void DeleteTask(int taskId, bool dropData)
        {
            StopTaskProcessing(taskId);

            ScheduledRestoreTask task;
            // The cached definition is read after processing has stopped, and the entry itself is
            // not removed.
            if (!Tasks.TryGetValue(taskId, out task) || task == null)
                return;

            if (dropData)
            {
                try
                {
                    // Only File sources have a folder removed here, recursively. Errors are logged
                    // and not rethrown.
                    if (task.SourceType == RevSourceType.File)
                    {
                        //iso folder
                        string isoFolder = task.GetAppFolder();
                        if (Directory.Exists(isoFolder))
                        {
                            IoWorker.DeleteFolder(isoFolder, true);
                        }
                    }
                    //if metabase = folder then the folder will be deleted automatically: ms sql db = metabase + log file.
                }
                catch (Exception ex)
                {
                    ErrorContext.MainErrorManager.AddError(ex);
                }
            }
        }

        public string GetLog(int taskId, Guid revisionId)
        {
            CommonUsedWatcher watcher;
            Watchers.TryGetValue(taskId, out watcher);
            // Returns an empty string when the task has no watcher or its executor is not a
            // ContinuousRestoreActor.
            if (watcher == null) return string.Empty;
            ContinuousRestoreActor restoreActor = watcher.Executor as ContinuousRestoreActor;
            if (restoreActor == null) return string.Empty;

            string log = restoreActor.GetLogForRevision(revisionId);
            return log;
        }

        public void TryRestoreAgain(int taskId, Guid revisionId)
        {
            CommonUsedWatcher watcher;
            Watchers.TryGetValue(taskId, out watcher);
            // Does nothing when the task has no watcher, for example after DisableTask.
            if (watcher == null) return;
            ContinuousRestoreActor actor = (ContinuousRestoreActor)watcher.Executor;

            actor.ResetDigger();

            // Guid.Empty means no specific revision, so the adapter takes a new attempt for the
            // task's failed items. Any other id is set back to Queued.
            if (revisionId != Guid.Empty)
            {
                SdfAdapter.ChangeRevisionRestoreStatus(taskId, revisionId, RestoredRevisionStatus.Queued);
            }
            else
            {
                SdfAdapter.TakeNewAttemptForFailedItem(taskId);
            }

            watcher.Start();
        }
    }
}

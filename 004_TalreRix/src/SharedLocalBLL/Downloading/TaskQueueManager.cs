/*
 * Runs queued background tasks (downloads, database restores, integrity checks, file deletes, SQL
 * scripts, e-mail and message-box notifications) on a fixed pool of numbered slots, and keeps an
 * in-memory cache of task states for display. Start runs one monitoring thread that pulls tasks
 * from the queue worker, marks each InProgress and starts it in a free slot. The slot's thread
 * runs the executor for the task type, saves the final status, inserts the next post-action task,
 * then frees its slot and wakes the monitor through the shared AutoResetEvent. Threads,
 * Downloaders and Filenames share one slot index (thread id minus one) and are searched and
 * cleared under a lock on Threads. The task cache (FlatTaskList and its Download and Restore
 * views) is loaded and reset under _CacheLock, and UI calls pause, resume, cancel or requeue tasks
 * through it.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.IO;
using CloudBLL.BLL;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.ErrorListeners;
using TalreRix.RepositoryBLL.Utils;
using TalreRix.SharedLocalBLL.Azure;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.SharedLocalBLL.Utils;
using TalreRix.SharedLocalBLL.Ums;
using TalreRix.SharedLocalBLL.Ums.UmsLight;
using TalreRix.SharedLocalBLL.Verification;

namespace TalreRix.SharedLocalBLL.Downloading
{
    public class TaskQueueManager : ITaskQueueKeeper
    {
        /// <summary>
        /// Upper bound, in seconds, on each monitor wait on _WaitHandle: both while the queue is
        /// empty but work may still appear and while every slot is busy.
        /// </summary>
        int TimeoutInSec = 60;

        #region Поля и конструктора

        /// <summary>
        /// Slot count used when the registry value is missing or outside
        /// 1..ERROR_MANAGER_POOL_SIZE.
        /// </summary>
        private const int DEFAULT_THREAD_COUNT = 5;
        /// <summary>
        /// Serves twice: as the largest allowed slot count and as the number of cached per-taskset
        /// error managers that triggers clearing that cache.
        /// </summary>
        private const int ERROR_MANAGER_POOL_SIZE = 10;

        /// <summary>
        /// Максимальное кол-во потоков (задач), действующее виртуально.
        /// </summary>
        protected int MaxThreadCount;

        /// <summary>
        /// Объект, позволяющий проснуться гонщику, что бы глянуть, не слишком ли мы много работаем.
        /// </summary>
        private AutoResetEvent _WaitHandle;

        /// <summary>
        /// Поток, проверяющий бэклог
        /// </summary>
        private Thread _WorkThread;

        /// <summary>
        /// Massives of running Background threads. If particular element contains null, it means that this slot is empty.
        /// </summary>
        private readonly Thread[] Threads;

        /// <summary>
        /// Массив для опеределения потоков, обрабатывающих задачи на закачку. Для остальный задач значение = <c>null</c>.
        /// </summary>
        private readonly string[] Filenames;

        /// <summary>
        /// Downloader running in each slot, set only by ExecuteDownloadTask. ChangeDownloadStatus
        /// pauses, resumes or cancels through it; a null entry in an occupied slot makes cancel
        /// abort the whole thread instead.
        /// </summary>
        private readonly BaseDownloader[] Downloaders;

        /// <summary>
        /// Управлятор ошибок, используемый при работе самой очереди задач
        /// </summary>
        private readonly IErrorManager _ErrorManager;

        /// <summary>
        /// Пул управляторов ошибок, по одному на задачу
        /// </summary>
        private readonly Dictionary<int, IErrorManager> ErrorManagers;

        /// <summary>
        /// Supplies log writers, the FTP downloader, connection settings, the agent id and the
        /// e-mail and message-box executors.
        /// </summary>
        private readonly ITaskManagerEnv Env;

        /// <summary>
        /// Persistent queue: source of the next task, target of status changes, inserts and
        /// deletes, and origin of the full list behind the cache.
        /// </summary>
        private readonly ISdfTaskQueueWorker _QueueWorker;

        /// <summary>
        /// Очередь задач в памяти
        /// </summary>
        private List<QueuedTaskInfo> FlatTaskList;

        /// <summary>
        /// Guards loading and resetting FlatTaskList and its two views. Entries found in them are
        /// changed outside this lock.
        /// </summary>
        private readonly object _CacheLock = new object();

        /// <summary>
        /// Root tasks picked from FlatTaskList for the download view by GetTasksOfType; null means
        /// the view is rebuilt on the next LoadFlatTaskList call for that type. RestoreStates is
        /// the same for RestoreDb.
        /// </summary>
        private List<QueuedTaskInfo> DownloadStates;
        private List<QueuedTaskInfo> RestoreStates;
        /// <summary>
        /// Parses and writes PostActions XML and chooses the next or on-fail task of a chain.
        /// </summary>
        private readonly XmlTaskWorker _XmlWorker;

        /// <summary>
        /// Created on the first validation task and reused for later ones, so it keeps the error
        /// manager of that first task. The restore executor below is created and reused the same
        /// way.
        /// </summary>
        InTaskValidator _ValidationExecutor;
        RestoreDbTaskExecutor _RestoreExecutor;

        /// <summary>
        /// Raised on the worker thread that ran the restore, only when the restore completed.
        /// </summary>
        public event EventHandler DbWasRestored;

        /// <summary>
        /// Число запущенных потоков всех задач на данный момент.
        /// </summary>
        public int ThreadCount
        {
            // Counts occupied slots, including a slot claimed just before its thread starts.
            get { return GetThreadCount(); }
        }

        /// <summary>
        /// Конструктор.
        /// </summary>
        public TaskQueueManager(ITaskManagerEnv environment, ISdfTaskQueueWorker queueWorker)
        {
            this.Env = environment;
            // Queue-level log; each task chain writes to its own log obtained through
            // GetErrorManager.
            this._ErrorManager = this.Env.CreateErrorManager("task_queue.log");
            this._XmlWorker = new XmlTaskWorker(this._ErrorManager);
            this.ErrorManagers = new Dictionary<int, IErrorManager>();

            this._QueueWorker = queueWorker;

            // Example: a registry value of 0 or 12 falls back to 5, while 8 is kept and gives 8
            // slots.
            this.MaxThreadCount = RegistryWorker.Instance.InternalVariables.GetMaxDownloadThreadCount(DEFAULT_THREAD_COUNT);
            if (this.MaxThreadCount < 1 || this.MaxThreadCount > ERROR_MANAGER_POOL_SIZE)
            {
                this.MaxThreadCount = DEFAULT_THREAD_COUNT;
            }

            // All three slot arrays have MaxThreadCount entries; entry i belongs to thread id i +
            // 1.
            Threads = new Thread[this.MaxThreadCount];
            this.Downloaders = new BaseDownloader[this.MaxThreadCount];
            Filenames = new string[this.MaxThreadCount];

            // Auto-reset: each Set releases a single WaitOne and resets itself, and a Set with no
            // waiter is kept until the next wait returns at once.
            _WaitHandle = new AutoResetEvent(false);
        }

        #endregion

        /// <summary>
        /// Подсчитывается <c>Background</c> потоки, которые действительно запущены. По сути потоком считаются занятые слоты потоков.
        /// </summary>
        private int GetThreadCount()
        {
            int count = 0;

            // Counted under the Threads lock so the count matches what StartExecuteTask and
            // ReleaseThread see.
            lock (Threads)
            {
                for (int i = 0; i < MaxThreadCount; i++)
                {
                    if (Threads[i] != null)
                    {
                        ++count;
                    }
                }
            }

            return count;
        }

        #region Инициализация потока - выполнение задач



        /// <summary>
        /// Запускает (в фоновом потоке) проверку бэклога и его выполнение пока есть что выполнять.
        /// </summary>
        public void Start()
        {
            // The monitor thread exits once the queue is empty and no more work is expected, so a
            // dead or missing monitor is replaced; a live one is woken so it polls the queue now
            // instead of after the timeout.
            if (this._WorkThread == null || !this._WorkThread.IsAlive)
            {
                _WorkThread = ThreadWorker.CreateBackgroundThread(ThreadFunc);
                _WorkThread.Start();
            }
            else
            {
                _WaitHandle.Set();
            }
        }

        /// <summary>
        /// Function для деятельности "гонщика", контролирующего выполнение заданий из бэклога.
        /// </summary>
        private void ThreadFunc()
        {
            _ErrorManager.Log("Task queue monitoring was started.");
            // True while an empty queue may still fill again: the last task had post-actions,
            // whose follow-up task a worker inserts later, or slots were busy.
            bool moreTasks = false;
            while (true)
            {
                try
                {
                    BaseTask task = this._QueueWorker.GetNextTask();

                    if (task == null)
                    {
                        // Waits until a worker frees a slot or the timeout passes, then polls
                        // again; when no slot is busy the flag drops and the next empty poll ends
                        // the monitor.
                        if (moreTasks)
                        {
                            _WaitHandle.WaitOne(TimeSpan.FromSeconds((double)TimeoutInSec));
                            if (GetActiveThreadCount() <= 0)
                            {
                                moreTasks = false;
                            }
                        }
                        else
                        {
                            _ErrorManager.Log("Task queue monitoring was stopped.");
                            // Leaving the loop ends the monitor thread; only Start brings it back.
                            break;
                        }
                    }
                    else
                    {
                        // Computed before this task takes a slot. Example: a task without
                        // post-actions started with every slot empty gives false, so a following
                        // empty poll stops the monitor.
                        moreTasks = (!string.IsNullOrEmpty(task.PostActions)) || (GetActiveThreadCount() > 0);
                        StartExecuteTask(task);
                    }
                }
                catch (ThreadAbortException)
                {
                }
                catch (Exception ex)
                {
                    // Any other exception is logged and the loop continues, so one failed poll
                    // does not end monitoring.
                    _ErrorManager.AddError(ex);
                }
            }
        }

        /// <summary>
        /// Create new Background thread task and runs it.
        /// </summary>
        /// <param name="task">Task for executing.</param>
        private void StartExecuteTask(BaseTask task)
        {
            Thread th;

            // FindFreeThread returns a 1-based id or -1, so a value of zero or less means every
            // slot is busy. The task is then neither marked nor started; the monitor waits for a
            // freed slot and polls again.
            if (FindFreeThread() <= 0)
            {
                _WaitHandle.WaitOne(TimeSpan.FromSeconds((double)TimeoutInSec));
                return;
            }

            lock (Threads)
            {
                // Checked again under the lock because the first check ran without it.
                int iThreadId = FindFreeThread();

                if (iThreadId <= 0)
                {
                    return;
                }

                // Marked InProgress in the queue and the cache before its thread exists, so the
                // task shows as running from this point.
                this._QueueWorker.ChangeStatus(task, UniversalTaskStatus.InProgress, string.Empty, false);
                this.ChangeStatusInCache(task);

                th = ThreadWorker.CreateBackgroundThread(() =>
                {
                    ExecuteTask(task, iThreadId);
                });

                // The slot is claimed while the lock is held, and the thread is started only after
                // the lock is released; a task that finishes at once still finds its own slot for
                // ReleaseThread to clear.
                Threads[iThreadId - 1] = th;
                _ErrorManager.Log("Thread #{0} was started", iThreadId);
            }

            th.Start();
        }

        /// <summary>
        /// Пытается определить свободный поток
        /// </summary>
        /// <returns></returns>
        private int FindFreeThread()
        {
            // Returns the id of the lowest empty slot: slots [busy, empty, empty] give 2.
            lock (Threads)
            {
                for (int i = 0; i < MaxThreadCount; ++i)
                {
                    if (Threads[i] == null)
                    {
                        return i + 1;
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// Same occupied-slot count as GetThreadCount; the monitor uses it to decide whether more
        /// work may follow.
        /// </summary>
        private int GetActiveThreadCount()
        {
            int num = 0;

            lock (Threads)
            {
                for (int i = 0; i < MaxThreadCount; ++i)
                {
                    if (Threads[i] != null)
                    {
                        ++num;
                    }
                }
            }

            return num;
        }

        #endregion

        #region функции вызываемые в фоновых потоках - выполнение заданий

        /// <summary>
        /// Clears all three slot arrays together under the Threads lock, so FindFreeThread and
        /// FindDownloadThreadByFilename never see a freed slot with an old downloader or file name.
        /// </summary>
        private void ReleaseThread(int threadId)
        {
            lock (Threads)
            {
                Threads[threadId - 1] = null;
                this.Downloaders[threadId - 1] = null;
                this.Filenames[threadId - 1] = null;

                _ErrorManager.Log("Thread #{0} was finished", threadId);
            }
        }

        /// <summary>
        /// One log writer per root task id, writing to task_&lt;id&gt;.log, so a task and all its
        /// post-actions share a log. When the cache already holds ERROR_MANAGER_POOL_SIZE entries
        /// and a new id arrives, every entry is dropped: with 10 ids cached, an 11th leaves only
        /// the new one.
        /// </summary>
        private IErrorManager GetErrorManager(int tasksetId)
        {
            IErrorManager result;
            lock (this.ErrorManagers)
            {
                if (!this.ErrorManagers.TryGetValue(tasksetId, out result))
                {
                    if (this.ErrorManagers.Count >= ERROR_MANAGER_POOL_SIZE)
                    {
                        this.ErrorManagers.Clear();
                    }

                    string fileName = string.Format("task_{0}.log", tasksetId);
                    result = this.Env.CreateErrorManager(fileName);
                    this.ErrorManagers.Add(tasksetId, result);
                }                
            }

            return result;
        }

        /// <summary>
        /// Процедура для запуска в фоновом потоке. Выполняет задание.
        /// </summary>
        /// <param name="task">Task for executing.</param>
        /// <param name="threadId">id of background thread.</param>
        private void ExecuteTask(BaseTask task, int threadId)
        {
            TaskExecutionResult result;
            IErrorManager errorManager = null;
            UniversalTaskStatus status;
            try
            {
                // Written for every task type, not only downloads; ChangeDownloadStatus finds a
                // running task by comparing this path.
                this.Filenames[threadId - 1] = task.TargetPath;
                errorManager = this.GetErrorManager(task.RootTaskId);
                // An unknown type throws, and the catch below records the task as Failed.
                switch (task.Type)
                {
                    case UniversalTaskType.Download:
                        DownloadTask task1 = (DownloadTask)task;
                        result = this.ExecuteDownloadTask(task1, errorManager, threadId);
                        break;
                    case UniversalTaskType.RestoreDb:
                        result = this.ExecuteRestoreDbTask(task, errorManager);
                        break;
                    case UniversalTaskType.ValidateIntegrity:
                        result = this.ExecuteValidateTask((ValidateIntegrityTask)task, errorManager);
                        break;
                    case UniversalTaskType.DeleteFile:
                        result = SharedCommonTaskExecutor.ExecuteDeleteFileTask((DeleteFileTask)task, errorManager);
                        break;
                    case UniversalTaskType.RunSqlScript:
                        result = SharedCommonTaskExecutor.ExecuteRunSqlTask((RunSqlScriptTask)task, errorManager);
                        break;
                    case UniversalTaskType.SendEmailNotification:
                        result = this.Env.ExecuteSendEmailTask((EmailNotifyTask)task, errorManager);
                        break;
                    case UniversalTaskType.MsgBox:
                        result = this.Env.ExecuteMsgBoxTask((ShowMsgBoxTask)task, errorManager);
                        break;
                    default:
                        throw new NotImplementedException(task.Type.ToString());
                }

                status = result.Status;
            }
            catch (Exception ex)
            {
                // Any exception from the executor becomes a Failed result whose message is the
                // friendly text for the exception; the critical error is logged only if the error
                // manager was already obtained.
                status = UniversalTaskStatus.Failed;
                if (errorManager != null)
                {
                    errorManager.AddError(ErrorSeverityType.Сritical, ex);
                }
                
                ExceptionResult er = ExceptionProcessing.GetFriendlyMessage(ex);
                result = new TaskExecutionResult(UniversalTaskStatus.Failed, er.Message);
            }

            try
            {
                // The final status is saved to the queue first and then copied into the cache.
                this._QueueWorker.ChangeStatus(task, status, result.Message, false);
                this.ChangeStatusInCache(task);

                // Post-action chain: after a completed task the next task from its XML is queued,
                // otherwise the first on-fail task. The monitor picks it up after the Set in the
                // finally block.
                if (!string.IsNullOrEmpty(task.PostActions))
                {
                    BaseTask newTask;
                    if (result.Status == UniversalTaskStatus.Completed)
                    {
                        newTask = this._XmlWorker.GetNextTask(task);
                    }
                    else
                    {
                        newTask = this._XmlWorker.GetFirstOnFailTask(task);
                    }

                    if (newTask != null)
                    {
                        this._QueueWorker.Insert(newTask);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures while saving the status or queuing the post-action are only logged.
                if (errorManager != null)
                {
                    errorManager.AddError(ErrorSeverityType.Сritical, ex);
                }
            }
            finally
            {
                // Runs in every case, including a thread abort from ChangeDownloadStatus. The slot
                // is freed before the Set, so the woken monitor already finds it free.
                this.ReleaseThread(threadId);
                this._WaitHandle.Set();
            }
        }

        /// <summary>
        /// Casts to RestoreDbTask; subscribers of DbWasRestored run on this worker thread.
        /// </summary>
        private TaskExecutionResult ExecuteRestoreDbTask(BaseTask task, IErrorManager oErrorManager)
        {
            if (this._RestoreExecutor == null)
            {
                _RestoreExecutor = new RestoreDbTaskExecutor(this);
            }

            TaskExecutionResult result = _RestoreExecutor.ExecuteRestoreDbTask((RestoreDbTask)task, oErrorManager, null);
            if (result.Status == UniversalTaskStatus.Completed && DbWasRestored != null)
            {
                DbWasRestored(this, EventArgs.Empty);
            }

            return result;
        }

        /// <summary>
        /// Процедура для запуска в фоновом потоке. Проверяет бэкап.
        /// </summary>
        /// <param name="task">Задание.</param>
        /// <param name="errorManager">Обработчик ошибок.</param>
        private TaskExecutionResult ExecuteValidateTask(ValidateIntegrityTask task, IErrorManager errorManager)
        {
            // Built with the error manager of the first validation task seen and reused
            // afterwards.
            if (this._ValidationExecutor == null)
            {
                this._ValidationExecutor = new InTaskValidator(this, errorManager, true) { };
            }

            return this._ValidationExecutor.ExecuteValidateTask(task);
        }

        /// <summary>
        /// Процедура для запуска в фоновом потоке. Качает указанный файл. 
        /// </summary>
        /// <param name="task">Task for executing.</param>
        /// <param name="errorManager">Обработчик ошибок.</param>
        /// <param name="threadId">id of background thread.</param>
        private TaskExecutionResult ExecuteDownloadTask(DownloadTask task, IErrorManager errorManager, int threadId)
        {
            // Chooses the downloader: an FTP location uses the environment's FTP downloader.
            // Otherwise the method logs in to the storage service, reads the revision's blob list,
            // and uses AzureRevDownloader when the first blob has a blob id and a positive storage
            // id, or StorageServiceDownloader when it doesn't.
            BaseDownloader downloader;

            errorManager.Log("Download: {0}", task.TargetPath);

            // Collects the user-visible log text that becomes the result message of this task.
            FlatSpyListener logListener = new FlatSpyListener(true, "Command:");

            if (task.LocationType == UploadStorageType.Ftp)
            {
                downloader = this.Env.GetFtpDownloader(errorManager, logListener);
            }
            else
            {
                UmsConnectionSettings umsConnectionSettings = this.Env.GetUmsConnectionSettings();
                // The adapter and its login failures log to the queue-level log, not to this
                // task's log.
                UmsDownloadAdapter adapter = new UmsDownloadAdapter(this._ErrorManager, umsConnectionSettings, true);
                OperationResult loginResult = adapter.LoginAndHandshake(UmsForAgent.AgentConnectionReason.Download);
                if (loginResult.Type != ResultType.Success)
                {
                    string message = string.Format("LoginAndHandshake: {0}", loginResult.FailReason);
                    this._ErrorManager.AddError(message);

                    EventId eventId = UmsResultManager.GetEventIdByFailReason(loginResult.FailReason);
                    string defaultMessage;
                    // A fail reason that maps to a known event id gets that event's message; any
                    // other gets a generic message with the reason's hash code as its number.
                    if (UmsResultManager.IsKnownEventId(eventId))
                    {
                        defaultMessage = EventIdInformer.GetEventMessage(eventId);
                    }
                    else
                    {
                        defaultMessage = string.Format("Unable to connect to the GalviRen Backup web storage. Error code: {0}", loginResult.FailReason.GetHashCode());
                    }

                    logListener.Log(defaultMessage);
                    return new TaskExecutionResult(UniversalTaskStatus.Failed, logListener.GetLog());
                }

                OperationResult<Rev2Blob[]> metaResult = adapter.GetRevisionInfoForRestore(task.RevisionId, task.DownloadMode);
                // This failure is written only to the queue log, so the returned message holds
                // only what the listener has collected so far.
                if (metaResult.Type != ResultType.Success)
                {
                    string message = string.Format("GetRevisionInfoForRestore: {0}", metaResult.FailReason);
                    this._ErrorManager.AddError(message);
                    return new TaskExecutionResult(UniversalTaskStatus.Failed, logListener.GetLog());
                }

                // An empty blob list means the revision can't be downloaded; the message names the
                // backup type and its creation time in local time.
                if (metaResult.Data.Length == 0)
                {
                    string friendlyName = EnumConvertor.RevBackupTypeToString(task.BackupType);
                    string message = string.Format("{0} backup created {1} is not available to download.", friendlyName, DateTimeController.GetLocalDateTimeString(task.BackupDateUtc));
                    logListener.Log(message);
                    return new TaskExecutionResult(UniversalTaskStatus.Failed, logListener.GetLog());
                }

                // Only the first blob decides which downloader is used; AzureRevDownloader still
                // receives the whole list.
                string blobId = metaResult.Data[0].BlobId;
                int storageId = metaResult.Data[0].StorageId;
                if (!string.IsNullOrEmpty(blobId) && storageId > 0)
                {
                    UmsConnectionSettings umsSetting = this.Env.GetUmsConnectionSettings();
                    Guid agentId = this.Env.GetAgentId();                    
                    downloader = new AzureRevDownloader(errorManager, logListener, new AzureCore(this._ErrorManager),
                        new EmptyRevExistenceChecker(), adapter, umsSetting, agentId, metaResult.Data);
                }
                else
                {
                    downloader = new StorageServiceDownloader(errorManager, logListener, umsConnectionSettings, this._QueueWorker);
                }
            }
            
            // Stored in the slot so ChangeDownloadStatus can pause, resume or cancel this
            // download.
            this.Downloaders[threadId - 1] = downloader;

            // Runs on whichever thread raises Changed. In progress, the percentage goes to the
            // task log and the cache entry, together with remaining time and the current log text;
            // other statuses are only logged.
            downloader.State.Changed += (sender, e) =>
            {
                if (downloader.State.Status == UniversalTaskStatus.InProgress)
                {
                    errorManager.Log("{0}: {1}%", downloader.State.Status, downloader.State.Percents);
                    QueuedTaskInfo latestVersion = this.UpdateTaskStateInCache(task.Id, downloader.State.Status, downloader.State.Percents);
                    // Null when the task is not in the cache, for example right after
                    // ResetTaskList; the progress update is then skipped.
                    if (latestVersion != null)
                    {
                        latestVersion.RemainingTicks = downloader.State.RemainingTime.Ticks;
                        latestVersion.ResultLogMessage = logListener.GetLog();
                        latestVersion.UpdateLog();
                    }
                }
                else
                {
                    errorManager.Log(downloader.State.Status.ToString());
                }
            };

            OperationResult result = downloader.DownloadRevision(task);
            // When a single-file download succeeded but TargetPath is a directory and a multi-file
            // downloader did the work, every post-task is given the downloaded root file as its
            // TargetPath. The rewritten XML goes back into task.PostActions, so ExecuteTask builds
            // the next task from the corrected path.
            if (result.Type == ResultType.Success && task.DownloadMode == RevRetrievingMode.NewSingleFile && Directory.Exists(task.TargetPath) && downloader is BaseMultiFilesDownloader)
            {                
                // если ревизия состоила из одного файла, то в postActions данные про имя исходного файла не корректны => исправляем
                BaseMultiFilesDownloader multiFilesDownloader = (BaseMultiFilesDownloader)downloader;
                string newTargetFile = multiFilesDownloader.RootFileName;
                List<BaseTask> postTasks = this._XmlWorker.ReadTasks(task.PostActions);
                if (postTasks != null && !string.IsNullOrEmpty(newTargetFile))
                {
                    foreach (BaseTask postTask in postTasks)
                    {
                        postTask.TargetPath = newTargetFile;
                    }
                    task.PostActions = this._XmlWorker.ToXml(postTasks, false);
                }
            }

            string log = logListener.GetLog();
            // Failure text: the listener log, trimmed and followed by a line break, then the event
            // message for the fail reason; with an empty log, only the event message.
            if (result.Type != ResultType.Success)
            {
                errorManager.Log("Result: {0}", result.FailReason);

                EventId eventId = UmsResultManager.GetEventIdByFailReason(result.FailReason);
                if (string.IsNullOrEmpty(log))
                {
                    log = string.Empty;
                }
                else
                {
                    log = log.Trim() + Environment.NewLine;
                }

                log += EventIdInformer.GetEventMessage(eventId);
                return new TaskExecutionResult(UniversalTaskStatus.Failed, log);
            }

            errorManager.Log("The {0} file has been successfully downloaded.", task.TargetPath);
            // On success the status comes from the downloader's final state instead of a fixed
            // Completed.
            return new TaskExecutionResult(downloader.State.Status, log);
        }

        #endregion

        #region Выполняется в потоке пользовательского интерфейса - операции отмены, правки очереди задач

        /// <summary>
        /// Позволяет отменить, приостановить, возобновить закачку в рамках задачи с указанным Id.
        /// </summary>
        /// <param name="taskId">Id задания для изменения статуса.</param>
        /// <param name="status">Требуемый статус задачи.</param>
        public void ChangeDownloadStatus(int taskId, UniversalTaskStatus status)
        {
            BaseTask task = this._QueueWorker.GetTaskById(taskId);
            if (task == null)
            {
                _ErrorManager.Log("Задача с id = {0}", taskId);
                return;
            }

            // Only download, restore and validation tasks can be paused, resumed or cancelled;
            // other types are logged as an error and ignored.
            if (task.Type != UniversalTaskType.Download && task.Type != UniversalTaskType.RestoreDb && task.Type != UniversalTaskType.ValidateIntegrity)
            {
                _ErrorManager.AddError("ChangeDownloadStatus: taskId={0}, type={1}", taskId, task.Type);
                return;
            }

            // если задачи нет среди выполняемых в данный момент задач, ставим в очередь на выполнение
            int taskThreadId = FindDownloadThreadByFilename(task.TargetPath);
            // A task that isn't running reacts only to InProgress: it is set back to Pending, the
            // cache is dropped and the monitor is started or woken. Pause or cancel of a task that
            // isn't running changes nothing.
            if (taskThreadId < 0)
            {
                if (status == UniversalTaskStatus.InProgress)
                {
                    this._QueueWorker.ChangeStatus(task, UniversalTaskStatus.Pending, string.Empty, false);
                    ResetTaskList();
                    Start();
                }

                return;
            }

            // The slot was found by a case-insensitive match of the task's target path.
            BaseDownloader downloader = Downloaders[taskThreadId - 1];

            // если задача выполняется в данный момент, отправляем соответствующе состояние загрузчику
            if (downloader != null)
            {
                // Pause and resume keep the saved task state; cancel passes true so the queue
                // worker resets it.
                switch (status)
                {
                    case UniversalTaskStatus.Paused:
                        downloader.Pause();
                        this.ChangeStatusBody(task, status, false);
                        break;
                    case UniversalTaskStatus.InProgress:
                        downloader.Resume();
                        this.ChangeStatusBody(task, status, false);
                        break;
                    case UniversalTaskStatus.Cancelled:
                        downloader.Cancel();
                        this.ChangeStatusBody(task, status, true);
                        break;
                    default:
                        _ErrorManager.AddError("ChangeDownloadStatus: taskId={0}, currentStatus = {1}, wantedStatus = {2}", taskId, task.Status, status);
                        break;
                }

                return;
            }

            // если загрузчик закачки отсутствует, значит задача выполняется генератором файлов другой задачи.
            // для отмены задачи его нужно разрушить
            if (status == UniversalTaskStatus.Cancelled)
            {
                // With no downloader in the slot, cancel aborts the whole thread and waits for it
                // to end. The slot is then released under the Threads lock.
                Thread th;
                // Confirms under the lock that the slot still runs this task; if it finished or
                // the slot now serves another path, nothing is aborted.
                lock (Threads)
                {
                    th = this.Threads[taskThreadId - 1];
                    if (th == null || FindDownloadThreadByFilename(task.TargetPath) != taskThreadId)
                    {
                        return;
                    }
                }

                // Abort raises ThreadAbortException in the worker, whose finally block already
                // runs ReleaseThread; Join waits until the thread has ended.
                th.Abort();
                th.Join();
                lock (Threads)
                {
                    // Releases only if the slot still holds the aborted thread, so a slot already
                    // reused by a new task stays intact. ReleaseThread takes the Threads lock
                    // again, which a thread already holding it may do.
                    if (this.Threads[taskThreadId - 1] == th)
                    {
                        this.ReleaseThread(taskThreadId);
                    }
                }

                // Wakes the monitor for the freed slot, then records the cancel with a state
                // reset.
                this._WaitHandle.Set();
                this.ChangeStatusBody(task, status, true);
            }

            return;
        }

        /// <summary>
        /// Saves the status, makes sure the cache and its download view are loaded, then sets the
        /// cached status while leaving the percentage as it is (the negative value skips it).
        /// </summary>
        private void ChangeStatusBody(BaseTask task, UniversalTaskStatus status, bool resetState)
        {
            this._QueueWorker.ChangeStatus(task, status, string.Empty, resetState);
            lock (this._CacheLock)
            {
                this.LoadFlatTaskList(UniversalTaskType.Download);
            }
            this.UpdateTaskStateInCache(task.Id, status, -1m);
        }

        /// <summary>
        /// Callers hold _CacheLock. The full list is fetched only when absent; a fresh list drops
        /// both views so they are rebuilt from the new entries. Only the view for the requested
        /// type is built, and other types just load the list.
        /// </summary>
        private void LoadFlatTaskList(UniversalTaskType taskType)
        {
            if (this.FlatTaskList == null)
            {
                this.FlatTaskList = this._QueueWorker.GetAllTasks();

                foreach (QueuedTaskInfo info in this.FlatTaskList)
                {
                    info.UpdateLog();
                }

                this.DownloadStates = null;
                this.RestoreStates = null;
            }

            switch (taskType)
            {
                case UniversalTaskType.Download:
                    if (this.DownloadStates == null)
                    {
                        this.DownloadStates = this.GetTasksOfType(taskType);
                    }
                    break;
                case UniversalTaskType.RestoreDb:
                    if (this.RestoreStates == null)
                    {
                        this.RestoreStates = this.GetTasksOfType(taskType);
                    }
                    break;
            }
        }

        /// <summary>
        /// For each root entry (TaskId equal to RootTaskId), later entries with the same root
        /// become its ExecutedPostActions; an entry already there with the same TaskId is replaced,
        /// so rebuilding doesn't duplicate it. Example: [A root 1 Download, B id 2 root 1] gives
        /// A.ExecutedPostActions = [B], and A joins the download view.
        /// </summary>
        private List<QueuedTaskInfo> GetTasksOfType(UniversalTaskType taskType)
        {
            List<QueuedTaskInfo> queuedTaskInfos = new List<QueuedTaskInfo>();
            for (int i = 0; i < FlatTaskList.Count; i++)
            {
                QueuedTaskInfo info = FlatTaskList[i];
                if (info.TaskId == info.RootTaskId)
                {
                    if (info.ExecutedPostActions == null)
                    {
                        info.ExecutedPostActions = new List<QueuedTaskInfo>();
                    }

                    // Only entries after the root are scanned, so post-actions listed before their
                    // root are not attached to it.
                    for (int k = i + 1; k < FlatTaskList.Count; k++)
                    {
                        QueuedTaskInfo post = FlatTaskList[k];
                        if (post.RootTaskId == info.TaskId && post != info && post.TaskId != post.RootTaskId)
                        {
                            bool already = false;
                            for (int p = 0; p < info.ExecutedPostActions.Count; p++)
                            {
                                if (info.ExecutedPostActions[p].TaskId == post.TaskId)
                                {
                                    already = true;
                                    info.ExecutedPostActions[p] = post;
                                    break;
                                }
                            }

                            if (!already)
                            {
                                info.ExecutedPostActions.Add(post);
                            }
                        }
                    }

                    // A root of another type still belongs to the view when any task in its
                    // post-action XML has the requested type, such as a download whose chain
                    // contains a restore for the restore view.
                    bool shouldUse = info.Type == taskType;
                    if (!shouldUse)
                    {
                        List<BaseTask> xmlTasks = this._XmlWorker.ReadTasks(info.PostActionsXml);
                        foreach (BaseTask xmlTask in xmlTasks)
                        {
                            if (xmlTask.Type == taskType)
                            {
                                shouldUse = true;
                                break;
                            }
                        }
                    }

                    if (shouldUse)
                    {
                        queuedTaskInfos.Add(info);
                    }
                }
            }

            return queuedTaskInfos;
        }

        /// <summary>
        /// Case-insensitive path match over the slots; returns a 1-based slot id or -1.
        /// </summary>
        private int FindDownloadThreadByFilename(string fileName)
        {
            lock (Threads)
            {
                for (int i = 0; i < MaxThreadCount; i++)
                {
                    if ((Filenames[i] != null) && (String.Compare(Filenames[i], fileName, true) == 0))
                    {
                        return i + 1;
                    }
                }
            }

            return -1;
        }

        /// <remarks>
        /// Это внутренняя реализация виджета 'Доступные для восстановления резервные копии'. В эту функцию вынесена REVs
        /// проверка и проверка выполняющихся задач. Передача всего списка дешевле для производительности.
        /// </remarks>
        public QueuedTaskInfo[] GetRestoreRevisionStates()
        {
            // Returns a new array, but its entries are the cache entries themselves, which later
            // status and progress updates change in place.
            lock (this._CacheLock)
            {
                this.LoadFlatTaskList(UniversalTaskType.RestoreDb);
                return this.RestoreStates.ToArray();
            }
        }

        public QueuedTaskInfo[] GetDownloadRevisionStates()
        {
            lock (this._CacheLock)
            {
                this.LoadFlatTaskList(UniversalTaskType.Download);
                return this.DownloadStates.ToArray();
            }
        }

        /// <summary>
        /// Loads the cache for the task's type first. A task missing from it drops the whole cache
        /// so the next read reloads it; otherwise status and log are copied, and the dates only
        /// once the task has a start time.
        /// </summary>
        private void ChangeStatusInCache(BaseTask task)
        {
            lock (this._CacheLock)
            {
                this.LoadFlatTaskList(task.Type);
            }
            QueuedTaskInfo cache = this.FindTaskInfo(task.Id);
            if (cache == null)
            {
                this.ResetTaskList();
            }
            else
            {
                cache.Status = task.Status;
                cache.ResultLogMessage = task.ResultLogMessage;
                if (task.DateStartedUtc != DateTime.MinValue)
                {
                    cache.DateStartedUtc = task.DateStartedUtc;
                    cache.DateFinishedUtc = task.DateFinishedUtc;
                }

                cache.UpdateLog();
            }
        }

        private void ResetTaskList()
        {
            lock (this._CacheLock)
            {
                this.FlatTaskList = null;
                this.DownloadStates = null;
                this.RestoreStates = null;
            }
        }

        /// <summary>
        /// Returns null when the cache is not loaded or holds no entry with this id.
        /// </summary>
        private QueuedTaskInfo FindTaskInfo(int taskId)
        {
            lock (this._CacheLock)
            {
                if (FlatTaskList != null)
                {
                    foreach (QueuedTaskInfo info in this.FlatTaskList)
                    {
                        if (info.TaskId == taskId)
                        {
                            return info;
                        }
                    }
                }
            }

            return null;
        }

        public QueuedTaskInfo UpdateTaskTextInCache(int taskId, string text)
        {
            QueuedTaskInfo cache = this.FindTaskInfo(taskId);
            if (cache != null)
            {
                cache.ResultLogMessage = text;
                cache.UpdateLog();
            }

            return cache;
        }

        /// <summary>
        /// A negative percentage keeps the cached value, so a status change can be written without
        /// touching progress.
        /// </summary>
        public QueuedTaskInfo UpdateTaskStateInCache(int taskId, UniversalTaskStatus status, decimal percents)
        {
            QueuedTaskInfo cache = this.FindTaskInfo(taskId);
            if (cache != null)
            {
                if (percents >= 0.0m)
                {
                    cache.Percents = percents;
                }

                cache.Status = status;
            }

            return cache;
        }

        /// <summary>
        /// Removes the root and all entries of its chain from the three cached lists, then deletes
        /// the task from the queue.
        /// </summary>
        public void DeleteTask(int rootTaskId)
        {
            lock (this._CacheLock)
            {
                DeleteTaskFromCache(this.DownloadStates, rootTaskId, false);
                DeleteTaskFromCache(this.RestoreStates, rootTaskId, false);
                DeleteTaskFromCache(this.FlatTaskList, rootTaskId, false);
            }
            this._QueueWorker.DeleteTask(rootTaskId);
        }

        private void DeleteTaskFromCache(List<QueuedTaskInfo> list, int rootTaskId, bool skipRootTask)
        {
            if (list == null)
            {
                return;
            }

            // Walks backwards so RemoveAt doesn't shift entries not yet checked. With skipRootTask
            // true the root entry stays; DeleteTask passes false and removes it too.
            for (var i = list.Count - 1; i >= 0; i--)
            {
                if (list[i].RootTaskId == rootTaskId)
                {
                    if (list[i].TaskId != rootTaskId || !skipRootTask)
                    {
                        list.RemoveAt(i);
                    }
                }
            }
        }

        #endregion
    }
}

/*
 * Runs the agent service: the constructor loads the settings stores and the features manager, and
 * StartAllThreads then brings up the error-log context, fixes SQL server names that no longer
 * open, starts the task scheduler and the notification, upload, backup and validation workers,
 * resumes enabled scheduled restores and starts the download queue. The remaining start-up work
 * runs on a background thread. Most workers are created on first use, kept in fields and reused by
 * the public Start, Cancel and Notify methods. The static Instance lets static callbacks reach the
 * live object. StartAllThreads or StartOnlyUmsPulseThread must run first, because they set
 * ErrorContext, which the other methods use to create their log files.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.AgentBLL.DAL;
using TalreRix.SharedLocalBLL;
using System.Net;
using TalreRix.SharedLocalBLL.UmsLight;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Data.SqlClient;
using TalreRix.AgentBLL.Interfaces;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.AgentBLL.Scheduling;
using TalreRix.AgentBLL.Notifications;
using TalreRix.AgentBLL.CheckUpdates;
using System.IO;
using TalreRix.AgentBLL.ContinuousRestore;
using TalreRix.SharedLocalBLL.DALSerializable;
using TalreRix.AgentBLL.FilesSync;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Services;
using CloudBLL.BLL;
using ErrorManager = TalreRix.RepositoryBLL.Interfaces.ErrorManager;
using TalreRix.SharedLocalBLL.Utils;

namespace TalreRix.AgentBLL
{
    /// <summary>
    /// Holds the agent's long-lived workers. Most of them are null until their start method runs.
    /// The newest constructed instance is published through the static Instance property.
    /// </summary>
    public class ServiceCore : IServiceCore
    {
        #region fields

        /// <summary>
        /// Created on the first debug-info download request and reused afterwards. Its Executor is
        /// cast back to the uploader for each later request.
        /// </summary>
        private CommonUsedWatcher DebugInfoUploadWatcher;
        /// <summary>
        /// Stays null until StartBackupThreads runs. The stop, notify and next-run methods check
        /// for null and then do nothing.
        /// </summary>
        private BackupSchedulesSet BackupSchedules;

        public readonly SettingsStorage Settings;
        public readonly AgentBLL.DalServiceObjects.FileUpload.SettingsStorageFU SettingsFU;
        public readonly AgentBLL.DalServiceObjects.ScheduledRestore.SettingsStorageSR SettingsSR;
        /// <summary>
        /// Created once in the constructor and returned by GetScheduledRestoreSdfAdapter. Start-up
        /// resets and reads it, and the restore pool gets the same instance.
        /// </summary>
        private readonly ScheduledRestoreSdfAdapter ScheduledRestoreAdapter;
        /// <summary>
        /// Created under the lock on the field below, so concurrent first callers share one
        /// collector.
        /// </summary>
        private LockedDbInfoCollector _LockedDbInfoCollector;
        private readonly object _LockedDbInfoCollectorSyncRoot = new object();

        public readonly TalreRix.SharedLocalBLL.Features.FeaturesManager FeaturesInfo;
        /// <summary>
        /// Assigned from outside this class. StopAllThreads applies it to the agent config if it is
        /// non-null.
        /// </summary>
        public TalreRix.SharedLocalBLL.DAL.AgentConfigSettings NewConfigSettings;
        private AgentConfig _Config;

        /// <summary>
        /// Null when error reports are switched off. Events_NewErrorOccurred then sends nothing.
        /// </summary>
        private BaseNotificationSender ErrorNotificationSender;
        /// <summary>
        /// Rebuilt from the notification settings each time StartOrStopNotificationThread finds a
        /// settings record.
        /// </summary>
        private IList<string> ErrorReportsRecipients;

        /// <summary>
        /// Created on demand by StartContinuousRestoring or EnableContinuousRestoring while holding
        /// the lock on the field below.
        /// </summary>
        private ScheduledRestoringsThreadPool ContinuousRestoringWorkerPool;
        private Object _ContinuousRestingingSyncRoot = new object();

        public SyncFilesUploadWatcher FileSyncUploadWatcher;
        public CommonUsedWatcher FileSyncDownloadWatcher;
        /// <summary>
        /// The executor behind FileSyncDownloadWatcher. CancelFilesDownloading clears both
        /// together, so the next start builds a new pair.
        /// </summary>
        private SyncFilesDownloader FileSyncDownloadWorker;

        #endregion fields

        #region public properties

        /// <summary>
        /// Set by the constructor. The static handlers below return early or false while it is
        /// null.
        /// </summary>
        public static ServiceCore Instance { get; set; }
        /// <summary>
        /// Null before the upload thread creates it and set back to null when Run returns.
        /// ReactivateThreads uses this to decide whether to restart uploading.
        /// </summary>
        public TalreRix.AgentBLL.Uploading.UploadThreadManager UploadThreadManager { get; private set; }
        public TalreRix.AgentBLL.IntegrityValidation.ChecksumValidationWatcher ValidationWatcher { get; private set; }
        public TalreRix.AgentBLL.Scheduling.UniversalScheduler OtherTasksScheduler { get; private set; }
        public FeaturesStateInfoUpdater FeaturesUpdater { get; private set; }

        public TalreRix.SharedLocalBLL.Downloading.TaskQueueManager QueueManager { get; private set; }

        /// <summary>
        /// Used for initializing error notifyng functions
        /// </summary>
        public IErrorManager CoreErrorManager { get; private set; }

        /// <summary>
        /// Null until StartAllThreads or StartOnlyUmsPulseThread runs. Methods that open their own
        /// log files go through it.
        /// </summary>
        public ErrorManagerContext ErrorContext { get; private set; }

        internal Uploading.Azure.CloudStorageSelector CloudStorageSelector { get; private set; }

        public NotificationTextBuilder NotificationBuilder { get; private set; }

        /// <summary>
        /// Cached by StartOrStopNotificationThread. While it is null, warnings are not filtered out
        /// of error reports.
        /// </summary>
        public TalreRix.SharedLocalBLL.DAL.TransNotificationSettings NotificationSettings { get; private set; }

        public SyncFilesScanWatcher FileSyncScanner { get; private set; }

        #endregion public properties

        #region constructor

        /// <summary>
        /// Prepares settings and shared objects but starts no threads. It loads the three settings
        /// stores, subscribes to new-error events, builds the features manager from the agent ID
        /// and product state, and gives the three stores the error manager.
        /// </summary>
        public ServiceCore(IErrorManager errorManager, AgentConfig config)
        {
            // Published first, so any static helper called from here on finds this object.
            Instance = this;

            CoreErrorManager = errorManager;
            _Config = config;

            Settings = SettingsStorage.Inst;
            // Each error recorded in event storage reaches Events_NewErrorOccurred, which may send
            // it by email.
            Settings.Events.NewErrorOccurred += new AgentBLL.DalFactories.EventInfoDbFactory.ErrorOccurredEventHandler(Events_NewErrorOccurred);
            SettingsFU = new AgentBLL.DalServiceObjects.FileUpload.SettingsStorageFU(AgentBLL.DalServiceObjects.FileUpload.SettingsStorageFU.GetDefaultFileName());
            SettingsSR = new AgentBLL.DalServiceObjects.ScheduledRestore.SettingsStorageSR(AgentBLL.DalServiceObjects.ScheduledRestore.SettingsStorageSR.GetDefaultFileName());
            // Built with the two stores it reads. The whole service then shares this single
            // adapter.
            ScheduledRestoreAdapter = new ScheduledRestoreSdfAdapter(Settings, SettingsSR, null);

            FeaturesInfo = new TalreRix.SharedLocalBLL.Features.FeaturesManager(Settings.Configuration.AgentID.GetValue(),
                Settings.Configuration.GetProductStateInfo(errorManager));

            // The schedules store gets the same features manager that the service keeps in
            // FeaturesInfo.
            Settings.Schedules.SetFeatures(FeaturesInfo);
            CloudStorageSelector = new Uploading.Azure.CloudStorageSelector(this);

            // The error manager is set on each store after they have all been created and the
            // features manager has been built.
            Settings.SetErrorManager(CoreErrorManager);
            SettingsSR.SetErrorManager(CoreErrorManager);
            SettingsFU.SetErrorManager(CoreErrorManager);

            // This setting applies to the whole process. Outgoing connections through
            // ServicePointManager may negotiate TLS 1.0, 1.1 or 1.2, and older SSL versions are
            // excluded.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
        }

        #endregion constructor

        /// <summary>
        /// Sends an error report only when an error sender exists. The report is built once and
        /// sent or queued for each recipient, tagged with the error's Id.
        /// </summary>
        void Events_NewErrorOccurred(object sender, ErrorInfoEventArgs e)
        {
            if (this.ErrorNotificationSender != null)
            {
                // A warning is dropped only when notification settings are loaded and exclude
                // warnings. With no settings, warnings are sent like errors.
                if (e.ErrorInfo.Severity == EventsType.Warning)
                {
                    if (this.NotificationSettings != null)
                    {
                        if (!this.NotificationSettings.ErrorReportsIncludeWarnings)
                        {
                            return;
                        }
                    }
                }
                
                NotificationMessage message = NotificationBuilder.GetErrorReport(e.ErrorInfo, e.DbName);

                // Recipients stay null until StartOrStopNotificationThread finds a settings
                // record. A sender without recipients then sends nothing.
                if (ErrorReportsRecipients  != null)
                {
                    foreach (string recipient in ErrorReportsRecipients)
                    {
                        ErrorNotificationSender.SendOrEnqueue(recipient, NotificationMessageType.Error, e.ErrorInfo.Id, message);
                    }
                }
            }
        }

        /// <summary>
        /// Creates the collector lazily on first use and loads the corrupted revision info once;
        /// later calls reuse it. Creation is locked, so threads calling it first at the same time
        /// share one collector.
        /// </summary>
        public LockedDbInfoCollector GetLockedDbInfoCollector()
        {
            lock (this._LockedDbInfoCollectorSyncRoot)
            {
                if (this._LockedDbInfoCollector == null)
                {
                    IntegrityValidation.LockedDbInfoEnvironment workerEnv = new IntegrityValidation.LockedDbInfoEnvironment(this.Settings, this.CoreErrorManager);
                    LockedDbInfoCollector collector = new LockedDbInfoCollector(workerEnv);

                    // Loaded before the field is assigned, so a thread that takes the lock later
                    // never gets a collector without its corrupted-revision info. If loading
                    // throws, the field stays null and the next call tries again.
                    collector.LoadInfoAboutCorruptedRevisions();
                    this._LockedDbInfoCollector = collector;
                }

                return this._LockedDbInfoCollector;
            }
        }

        /// <summary>
        /// Start-up order matters. The error context comes first, then the notification text
        /// builder, the scheduler with its tasks, notifications, and the upload, backup and
        /// validation workers. Scheduled restores and the queue manager follow, and the slow
        /// housekeeping is handed to a background thread.
        /// </summary>
        public void StartAllThreads()
        {
            // Created first because nearly every later step opens its log files through this
            // context.
            this.ErrorContext = new ErrorManagerContext(this.Settings, this.CoreErrorManager);


            // When this registry switch is on, database query timings, query texts and
            // scheduled-restore queries each go to their own log file.
            if (TalreRix.SharedLocalBLL.RegistryWorker.Instance.InternalVariables.LogConfDBQueries)
            {
                TalreRix.AgentBLL.DalServiceObjects.DbCommandWithLogging.LoggerTimes = this.ErrorContext.CreateErrorManager("queries_times.log", false);
                TalreRix.AgentBLL.DalServiceObjects.DbCommandWithLogging.LoggerTexts = this.ErrorContext.CreateErrorManager("queries_texts.log", true);

                ScheduledRestoreSdfAdapter.Logger = this.ErrorContext.CreateLogger("queries_SR.log", false);
            }

            // Built before the scheduler tasks, because the missed-notification task and the
            // summary notification task both receive it.
            this.NotificationBuilder = new NotificationTextBuilder(this.CoreErrorManager, this.Settings, SettingsSR);

            // Each saved SQL server is test-opened. Only a SqlException leads to the rename
            // attempt; any other exception is swallowed and the loop moves on.
            List<SqlServerInfo> serversList = this.Settings.SqlServers.SelectAllSqlServers(false);
            if (serversList != null && serversList.Count > 0)
            {
                foreach (SqlServerInfo server in serversList)
                {
                    try
                    {
                        using (TalreRix.SharedLocalBLL.SqlAdapter adapter = new SharedLocalBLL.SqlAdapter(server))
                        {
                            adapter.Open();
                        }
                    }
                    catch (SqlException)
                    {
                        // Splits the name at the backslash: "HOST\SQLEXPRESS" gives host "HOST"
                        // and instance "SQLEXPRESS", while "HOST" gives an empty instance. Any
                        // split other than two parts leaves the instance empty.
                        string[] parts = server.Name.Split('\\');
                        string hostname = parts[0];
                        string instance = (parts.Length == 2) ? parts[1] : String.Empty;
                        bool isLocalHost = InstanceNameWorker.IsLocalHost(hostname);
                        // A name that already points to the local host is left alone, because
                        // rebuilding it from the machine name would not change the target.
                        if (isLocalHost)
                        {
                            continue;
                        }

                        // Rebuilds the name from the current machine name. For example, machine
                        // "PC2" with instance "SQLEXPRESS" gives "PC2\SQLEXPRESS".
                        string expectedName = System.Environment.MachineName;
                        if (!String.IsNullOrEmpty(instance))
                        {
                            expectedName += "\\" + instance;
                        }

                        // The new name is tried on a copy, so the stored server record is
                        // unchanged unless that copy opens.
                        SqlServerInfo server2 = new TalreRix.SharedLocalBLL.DAL.SqlServerInfo(server);
                        server2.Name = expectedName;
                        try
                        {
                            using (TalreRix.SharedLocalBLL.SqlAdapter adapter = new SharedLocalBLL.SqlAdapter(server2))
                            {
                                adapter.Open();
                            }
                        }
                        catch
                        {
                            continue;
                        }

                        // Reached only when the connection under the new name opened. The new name
                        // is logged and then saved in the settings.
                        this.CoreErrorManager.Log("MachineName was changed from {0} to {1}", server.Name, expectedName);
                        this.Settings.SqlServers.UpdateMachineName(server, expectedName);
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            


            // Created before notifications are set up, because StartOrStopNotificationThread adds
            // and disables tasks in it and passes it to the sender factory.
            this.OtherTasksScheduler = new UniversalScheduler(this.Settings, this.CoreErrorManager);
            this.AddTasksToScheduler(this.OtherTasksScheduler);

           

            // Notification tasks are registered before the scheduler starts running.
            this.StartOrStopNotificationThread();
            this.OtherTasksScheduler.Start();

            // The upload manager runs on its own background thread. The backup threads start here
            // only if they have not been started already.
            this.StartUploadThread();
            this.StartBackupThreads();
            this.StartValidationThread();



            IScheduledRestoreSdfAdapter adapterSR = this.GetScheduledRestoreSdfAdapter();
            // Incomplete restore items are reset before the tasks are read. Only tasks whose
            // status is Enabled get a restore worker.
            adapterSR.ResetIncompleteItems();
            List<ScheduledRestoreTask> tasks = adapterSR.SelectAllTasks(this.CoreErrorManager);
            if (tasks != null)
            {
                foreach (ScheduledRestoreTask task in tasks)
                {
                    if (task.Status == CommonStatus.Enabled)
                    {
                        this.StartContinuousRestoring(task);
                    }
                }
            }

            // The queue manager is built here but started later by DoServiceTasks, after its
            // interrupted download tasks have been reset.
            TalreRix.AgentBLL.Downloading.TaskManagerEnv env = new TalreRix.AgentBLL.Downloading.TaskManagerEnv(this, this.Settings);
            this.QueueManager = new TalreRix.SharedLocalBLL.Downloading.TaskQueueManager(env, this.Settings.TaskQueue);
            this.QueueManager.DbWasRestored += new EventHandler(QueueManager_DbWasRestored);

            // The remaining file work runs on a background thread, so this method returns without
            // waiting for it.
            this.DoServiceTasks();
        }
        /// <summary>
        /// On a background thread, this deletes old temp files, reactivates interrupted download
        /// tasks, starts the queue manager and the file upload workers, and starts the download
        /// worker if items are queued. An exception skips the remaining steps and is recorded.
        /// </summary>
        private void DoServiceTasks()
        {
            Thread thread = ThreadWorker.CreateBackgroundThread(() =>
            {
                try
                {
                    this.DeleteObsoleteTempFiles();

                    // Resetting the tasks before QueueManager.Start lets the queue pick the
                    // reactivated tasks up. The log message uses the plural form for counts above
                    // one and the singular form for exactly one.
                    int count = this.Settings.TaskQueue.ResetAllCurrentDownloadTasks();
                    if (count > 0)
                    {
                        if (count > 1)
                        {
                            this.ErrorContext.MainErrorManager.Log("{0} download tasks were reactivated.", count);
                        }
                        else
                        {
                            this.ErrorContext.MainErrorManager.Log("1 download task was reactivated.");
                        }
                    }

                    this.QueueManager.Start();

                    this.StartUploadFilesThreads();
                    // The download worker starts here only if the saved queue has items. Otherwise
                    // StartDownloadFiles starts it.
                    if (this.SettingsFU.DownloadQueue.HasItems())
                    {
                        this.StartDownloadFilesThread();
                    }
                }
                catch (Exception ex)
                {
                    this.CoreErrorManager.AddError(ex);
                }
            }
            );
            thread.Start();
        }

        /// <summary>
        /// Sets the GUI state to DatabasePushpuller whenever the queue manager reports a restored
        /// database.
        /// </summary>
        void QueueManager_DbWasRestored(object sender, EventArgs e)
        {
            ServiceManager.InstGuiStateSaver.SetGuiState(EGuiState.DatabasePushpuller);
        }

        /// <summary>
        /// Deletes *.cache files in the temp folder that were created more than two days ago: a
        /// file created 49 hours ago is removed, one created 47 hours ago is kept. Start and finish
        /// lines are logged only if at least one file qualified. An exception stops the loop and is
        /// logged, and the finally block still writes the finish line.
        /// </summary>
        private void DeleteObsoleteTempFiles()
        {
            bool writeReport = false;
            try
            {
                if (!Directory.Exists(DirLocator.TempFolder))
                {
                    return;
                }

                FileInfo[] tempFiles = new DirectoryInfo(DirLocator.TempFolder).GetFiles("*.cache");
                foreach (FileInfo fi in tempFiles)
                {
                    if (DateTime.UtcNow - fi.CreationTimeUtc > TimeSpan.FromDays(2))
                    {
                        if (!writeReport)
                        {
                            writeReport = true;
                            this.ErrorContext.MainErrorManager.Log("Obsolete temp files deletion was started.");
                        }
                        File.Delete(fi.FullName);
                    }
                }
            }
            catch (Exception ex)
            {
                this.ErrorContext.MainErrorManager.Log(ErrorManager.PrepareErrorText(ex, String.Empty));
            }
            finally
            {
                if (writeReport)
                {
                    this.ErrorContext.MainErrorManager.Log("Obsolete temp files deletion was finished.");
                }
            }
        }

        /// <summary>
        /// Registers three recurring tasks timed from the current clock. Starting at 09:30, the
        /// features update runs daily at 09:32, the update check runs from 09:31 every
        /// HeartBeatPeriod minutes, and the missed-notification search runs from 09:31 every 5
        /// minutes.
        /// </summary>
        private void AddTasksToScheduler(Scheduling.UniversalScheduler scheduler)
        {
            TalreRix.SharedLocalBLL.UmsLight.ServiceFactory serviceFactory = new TalreRix.SharedLocalBLL.UmsLight.ServiceFactory();
            // Debug requests arriving through this service factory are routed to the static
            // OnDebugInfoRequest.
            serviceFactory.DebugInfoRequest = OnDebugInfoRequest;

            // Kept in a property because UpdateAccountStatus calls it later.
            this.FeaturesUpdater = new FeaturesStateInfoUpdater(this.FeaturesInfo, this.Settings, serviceFactory, this.CoreErrorManager);

            ScheduleTime time = new ScheduleTime() { Type = ScheduleTime.ScheduleType.Daily, Time = DateTime.Now.TimeOfDay.Add(new TimeSpan(0, 2, 0)) };
            DailyScheduledTask task = new DailyScheduledTask(this, this.FeaturesUpdater, time);
            scheduler.AddTask(task);


            time = new ScheduleTime() { Type = ScheduleTime.ScheduleType.Periodically, Time = DateTime.Now.TimeOfDay.Add(new TimeSpan(0, 1, 0)), Step = TimeSpan.FromMinutes(RegistryWorker.Instance.InternalVariables.HeartBeatPeriod) };
            CheckUpdatesTask updatesTask = new CheckUpdatesTask(this.CoreErrorManager, this.Settings, this.FeaturesInfo, time);
            scheduler.AddTask(updatesTask);

            time = new ScheduleTime() { Type = ScheduleTime.ScheduleType.Periodically, Time = DateTime.Now.TimeOfDay.Add(new TimeSpan(0, 1, 0)), Step = new TimeSpan(0, 5, 0) };
            MissedNotificationsFindingTask missedNotificationsFindingTask = new MissedNotificationsFindingTask(this.NotificationBuilder, time, this.Settings, this.CoreErrorManager);
            scheduler.AddTask(missedNotificationsFindingTask);

            // Asks the daily task for an account state update right away, on top of its scheduled
            // runs.
            task.UpdateAccountState(false);
        }

        /// <summary>
        /// Does nothing if integrity validation is off in the configuration or the watcher's thread
        /// is alive. The watcher is created once, with its own log file and the configured wait
        /// time, and after that the same watcher is restarted. Start-up and ReactivateThreads both
        /// call this.
        /// </summary>
        public void StartValidationThread()
        {
            bool validatingSdfHalfRev = this.Settings.Configuration.ValidateIntegrity.GetValue();
            if (!validatingSdfHalfRev)
            {
                return;
            }

            if (this.ValidationWatcher != null && ValidationWatcher.WorkingThread != null && ValidationWatcher.WorkingThread.IsAlive)
            {
                return;
            }

            if (this.ValidationWatcher == null)
            {
                ErrorManager errorManagerTemp = this.ErrorContext.CreateErrorManager("IntegrityValidation.log", true);
                int waitTime = this._Config.ValidationThreadWaitTime;
                this.ValidationWatcher = this.CreateValidationManager(errorManagerTemp, waitTime);
                
            }
            this.ValidationWatcher.Start();
        }

        /// <summary>
        /// Reloads the notification settings on each call. The error-report sender needs Status
        /// above 0 with error reports on. The summary task needs Status exactly 1 with summary
        /// reports on. For example, Status 2 with both flags on sends error reports but disables
        /// the summary task.
        /// </summary>
        public void StartOrStopNotificationThread()
        {
            IErrorManager CoreErrorManager = this.CoreErrorManager;
            TransNotificationSettings settings = this.Settings.Notifications.Select(true);
            this.NotificationSettings = settings;

            NotificationSenderFactory factory = new NotificationSenderFactory();

            if (settings != null)
            {
                // The recipient list is rebuilt from scratch, so recipients removed from the
                // settings stop getting reports.
                this.ErrorReportsRecipients = new List<string>();
                foreach (string recepient in settings.GetErrorReportRecipients())
                {
                    this.ErrorReportsRecipients.Add(recepient);
                }
                if (settings.Status > 0 && settings.SendErrorReports)
                {
                    
                    this.ErrorNotificationSender = factory.GetSender(this.OtherTasksScheduler, settings.EmailSettings,
                        this.Settings, CoreErrorManager, false);
                }
                else
                {
                    this.ErrorNotificationSender = null;
                }
            }

            if (settings == null ||
                !(settings.Status == 1 && settings.SendSummaryReports))
            {
                // Without usable summary settings, the scheduler's notification-sending task is
                // disabled and the method returns before parsing a schedule.
                OtherTasksScheduler.DisableTask(ScheduledTaskId.NotificationSending);
                CoreErrorManager.Log("Email notifications are not configured");
                return;
            }

            // A second sender, separate from the error-report sender and created with the last
            // flag set to true, is handed to the summary task below.
            BaseNotificationSender notificationWorker = factory.GetSender(this.OtherTasksScheduler, settings.EmailSettings, this.Settings, CoreErrorManager, true);

            ScheduleTime time = null;
            // The schedule is read from XML, and a time of zero ticks is moved to one hour: 00:00
            // becomes 01:00. An empty value or a parse failure leaves time null, which is logged,
            // and no summary task is added.
            if (!string.IsNullOrEmpty(settings.SummaryReportsScheduleXml))
            {
                try
                {
                    time = ScheduleTime.LoadFromXml(settings.SummaryReportsScheduleXml);
                    if (time.Time.Ticks == 0)
                    {
                        time.Time = TimeSpan.FromHours(1);
                    }
                }
                catch
                {
                    time = null;
                }
            }

            if (time == null)
            {
                CoreErrorManager.Log("The configured notification schedule is incorrect: {0}", settings.SummaryReportsScheduleXml);
                return;
            }

            SummaryNotificationTask task = new SummaryNotificationTask(
                this.NotificationBuilder,
                notificationWorker, 
                settings, this.FeaturesInfo,
                CoreErrorManager, 
                time);
            
            // Adds the task to the scheduler, which may already be running when this method is
            // called again later.
            OtherTasksScheduler.AddTask(task);
            CoreErrorManager.Log("Notifications are configured as below:\r\n{0}", settings.GetSummary());
        }

        /// <summary>
        /// Run blocks the background thread until uploading ends, and then the property is cleared.
        /// If construction or Run throws, the error is recorded.
        /// </summary>
        private void StartUploadThread()
        {
            System.Threading.Thread backgroundThread = ThreadWorker.CreateBackgroundThread(() =>
            {
                try
                {
                    // The upload manager and the backup threads receive the same lazily created
                    // collector.
                    LockedDbInfoCollector lockedRevisions = this.GetLockedDbInfoCollector();
                    this.UploadThreadManager = new AgentBLL.Uploading.UploadThreadManager(this.Settings, this.FeaturesInfo,
                        this.CloudStorageSelector, lockedRevisions, this.ErrorContext);
                    this.UploadThreadManager.Run();
                    this.UploadThreadManager = null;
                }
                catch (Exception ex)
                {
                    this.CoreErrorManager.AddError(ex);
                }
            });
            backgroundThread.Start();
        }


       
        /// <summary>
        /// Starts the backup threads only once. Later calls do nothing while BackupSchedules is
        /// set.
        /// </summary>
        public void StartBackupThreads()
        {
            if (this.BackupSchedules == null)
            {
                var lockedRevisions = this.GetLockedDbInfoCollector();

                this.BackupSchedules = TalreRix.AgentBLL.Scheduling.BackupSchedulesSet.StartThreads(this.Settings, 
                    this.ErrorContext, this.FeaturesInfo, lockedRevisions);
            }
        }

        /// <summary>
        /// Builds the validation chain: a checksum worker over the settings and a starter holding
        /// the collector, the worker and event storage, wrapped in a watcher named "Integrity
        /// validation" with the given wait time.
        /// </summary>
        private IntegrityValidation.ChecksumValidationWatcher CreateValidationManager(IErrorManager errorManager, int waitTime)
        {
            AgentBLL.DalFactories.SpecificWorkers.SdfChecksumWorker checksumWorker = new AgentBLL.DalFactories.SpecificWorkers.SdfChecksumWorker(Settings);
            IntegrityValidation.CheckSumValidationStarter revisionChecking = new TalreRix.AgentBLL.IntegrityValidation.CheckSumValidationStarter(
                errorManager, this._LockedDbInfoCollector, checksumWorker, this.Settings.Events);
            

            return new IntegrityValidation.ChecksumValidationWatcher("Integrity validation", revisionChecking, errorManager, waitTime);
        }

        /// <summary>
        /// Stops upload, backups, validation and the scheduler, each only if it was created, and
        /// then writes any pending agent configuration.
        /// </summary>
        public void StopAllThreads()
        {
            if (this.UploadThreadManager != null)
            {
                this.UploadThreadManager.Stop();
            }

            if (this.BackupSchedules != null)
            {
                this.BackupSchedules.StopThreads();
            }

            if (this.ValidationWatcher != null)
            {
                this.ValidationWatcher.Abort(false);
            }

            if (this.OtherTasksScheduler != null)
            {
                this.OtherTasksScheduler.Stop();
            }

            if (this.NewConfigSettings != null)
            {
                // Pending configuration changes are applied only here, after the workers are
                // stopped.
                ApplyNewSettings(this.NewConfigSettings);
            }
        }

        /// <summary>
        /// Forwards the change for one schedule group to the backup threads. Before they start,
        /// this does nothing.
        /// </summary>
        public void NotifyBackupWatcherAboutChanges(int groupId, bool remove)
        {
            if (this.BackupSchedules != null)
            {
                this.BackupSchedules.NotifyBackupWatcherAboutChanges(groupId, remove);
            }
        }

        public void NotifyAllBackupWatcherAboutChanges()
        {
            if (this.BackupSchedules != null)
            {
                this.BackupSchedules.NotifyAllBackupWatcherAboutChanges();
            }
        }

        /// <summary>
        /// Loads the current agent config and has the firewall changer compare it with the new
        /// settings before Apply overwrites it, so the firewall step still sees the old values.
        /// Failures are recorded, not thrown.
        /// </summary>
        private void ApplyNewSettings(TalreRix.SharedLocalBLL.DAL.AgentConfigSettings settings)
        {
            try
            {
                AgentConfig config = new AgentConfig();
                config.Load();

                FirewallSettingsChanger firewall = new FirewallSettingsChanger(this.CoreErrorManager);
                firewall.ApplyChanges(config, settings);
                config.Apply(settings);
            }
            catch (Exception ex)
            {
                this.CoreErrorManager.AddError(ex);
            }
        }        

        /// <summary>
        /// Static, and all of its own exceptions are swallowed, so callers on error paths never get
        /// a second exception from reporting.
        /// </summary>
        public static void SendErrorReport(Exception ex)
        {
            try
            {
                if (Instance != null && Instance.ErrorContext != null)
                {
                    Instance.ErrorContext.SendReport(TalreRix.RepositoryBLL.Interfaces.ErrorSeverityType.Minor, ex);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Refreshes the account only when the given timestamp differs from the stored one. Nothing
        /// happens while no instance or features info exists.
        /// </summary>
        public static void NotifyAccountInfoTimestamp(DateTime dateTime)
        {
            if (Instance != null && Instance.FeaturesInfo != null
                && Instance.FeaturesInfo.Info != null)
            {
                if (Instance.FeaturesInfo.Info.AccountInfoTimeStamp == dateTime)
                {
                    return;
                }
                UpdateAccountStatus();
            }
        }


        /// <summary>
        /// Static so it can be assigned as a delegate to service factories and upload adapters.
        /// Requests are ignored while no instance exists.
        /// </summary>
        public static void OnDebugInfoRequest(object sender, DebugInfoArgs args)
        {
            if (Instance == null)
            {
                return;
            }

            Instance.ProcessDebugRequest(args);
        }

        /// <summary>
        /// Lets the restore pool react to an uploaded revision of the given cloud database. Ignored
        /// until the pool exists.
        /// </summary>
        public static void OnRevisionUpload(int cloudDatabaseId)
        {
            if (Instance == null)
            {
                return;
            }

            if (Instance.ContinuousRestoringWorkerPool != null)
            {
                Instance.ContinuousRestoringWorkerPool.RevisionWasUploaded(cloudDatabaseId);
            }
        }

        /// <summary>
        /// Returns true when backup or restore schedules need updating, but only the backup
        /// watchers are notified here. Returns false when there is no instance, no features info or
        /// no result. Any error text in the result is recorded.
        /// </summary>
        public static bool UpdateAccountStatus()
        {
            if (Instance == null)
            {
                return false;
            }

            if (Instance.FeaturesInfo == null || Instance.FeaturesInfo.Info == null)
            {
                return false;
            }
            FeaturesUpdateResult result = Instance.FeaturesUpdater.UpdateProductStateInfo(false);
            if (result != null)
            {
                if (!String.IsNullOrEmpty(result.Error))
                {
                    Instance.CoreErrorManager.AddError(result.Error);
                }

                if (result.NeedUpdateBackupSchedules)
                {
                    Instance.NotifyAllBackupWatcherAboutChanges();
                }

                return result.NeedUpdateBackupSchedules || result.NeedUpdateRestoreSchedules;
            }

            return false;
        }

        /// <summary>
        /// Restarts uploading when no manager exists or it has zero threads, and then starts
        /// validation, which itself skips a live thread. Failures are recorded.
        /// </summary>
        public void ReactivateThreads()
        {
            try
            {
                if (this.UploadThreadManager == null || this.UploadThreadManager.ThreadCount == 0)
                {
                    this.StartUploadThread();
                }
                this.StartValidationThread();
            }
            catch (Exception ex)
            {
                this.CoreErrorManager.AddError(ex);
            }
        }

        /// <summary>
        /// Handles two kinds of request. A download-info request reuses a single watcher with a
        /// repeat of 1, sets new arguments on its worker and starts it. A set-variable request
        /// needs a name, a type and a value, and sets an int or bool registry variable.
        /// </summary>
        private void ProcessDebugRequest(DebugInfoArgs args)
        {
            if (args is TalreRix.SharedLocalBLL.UmsLight.DownloadDebugInfoArgs)
            {
                TalreRix.SharedLocalBLL.UmsLight.DownloadDebugInfoArgs infoArgs = (TalreRix.SharedLocalBLL.UmsLight.DownloadDebugInfoArgs)args;

                AgentBLL.DebugInfoUploading.DebugInfoUploader2 worker;
                if (this.DebugInfoUploadWatcher == null)
                {
                    ErrorManager errorManager = this.ErrorContext.CreateErrorManager("debugInfoUpload", true);
                    worker = new AgentBLL.DebugInfoUploading.DebugInfoUploader2(errorManager, this.Settings);
                    this.DebugInfoUploadWatcher = new CommonUsedWatcher("debugInfoUpload", worker, errorManager, 1);
                }
                else
                {
                    worker = (TalreRix.AgentBLL.DebugInfoUploading.DebugInfoUploader2)this.DebugInfoUploadWatcher.Executor;
                }

                worker.SetArgs(infoArgs);
                this.DebugInfoUploadWatcher.Start();
            }
            else if (args is TalreRix.SharedLocalBLL.UmsLight.SetInternalVariablesArgs)
            {
                TalreRix.SharedLocalBLL.UmsLight.SetInternalVariablesArgs varArgs = (TalreRix.SharedLocalBLL.UmsLight.SetInternalVariablesArgs)args;
                if (!String.IsNullOrEmpty(varArgs.VariableName) && !String.IsNullOrEmpty(varArgs.VariableType) && !String.IsNullOrEmpty(varArgs.VariableValue))
                {
                    bool error = false;
                    TalreRix.SharedLocalBLL.InternalVariablesProvider variablesProvider = TalreRix.SharedLocalBLL.RegistryWorker.Instance.InternalVariables;
                    // The type name is compared case-insensitively. "Int" and "BOOL" both match,
                    // and any other type is treated as an error. A value that does not parse, such
                    // as type "int" with value "abc", is also an error.
                    if (String.Compare(varArgs.VariableType, "int", true) == 0)
                    {
                        int value;
                        if (int.TryParse(varArgs.VariableValue, out value))
                        {
                            variablesProvider.SetInternalVariable<int>(varArgs.VariableName, value);
                        }
                        else
                        {
                            error = true;
                        }
                    }
                    else if (String.Compare(varArgs.VariableType, "bool", true) == 0)
                    {
                        bool value;
                        if (bool.TryParse(varArgs.VariableValue, out value))
                        {
                            variablesProvider.SetInternalVariable<bool>(varArgs.VariableName, value);
                        }
                        else
                        {
                            error = true;
                        }
                    }
                    else
                    {
                        error = true;
                    }

                    string message;
                    if (error)
                    {
                        message = String.Format("Setting internal variable error: name={0}, type={1}, value={2}", varArgs.VariableName, varArgs.VariableType, varArgs.VariableValue);
                    }
                    else
                    {
                        message = String.Format("Internal variable was successfully set: name={0}, type={1}, value={2}", varArgs.VariableName, varArgs.VariableType, varArgs.VariableValue);
                    }

                    // The result is reported at Minor severity through the sending listener if
                    // there is one, and otherwise through the core error manager as critical.
                    TalreRix.SendingListener listener = this.GetSendingListener();
                    if (listener != null)
                    {
                        listener.OnAddError(TalreRix.RepositoryBLL.Interfaces.ErrorSeverityType.Minor, message);
                    }
                    else
                    {
                        this.CoreErrorManager.AddError(TalreRix.RepositoryBLL.Interfaces.ErrorSeverityType.Сritical, message);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first SendingListener among the core error manager's listeners. Returns null
        /// if the manager is not an ErrorManager or has no such listener.
        /// </summary>
        private TalreRix.SendingListener GetSendingListener()
        {
            if (this.CoreErrorManager is TalreRix.RepositoryBLL.Interfaces.ErrorManager)
            {
                TalreRix.RepositoryBLL.Interfaces.ErrorManager manager = (TalreRix.RepositoryBLL.Interfaces.ErrorManager)this.CoreErrorManager;
                foreach (TalreRix.RepositoryBLL.Interfaces.IErrorListener listener in manager.Listeners)
                {
                    if (listener is TalreRix.SendingListener)
                    {
                        return (TalreRix.SendingListener)listener;
                    }
                }
            }
            return null;
        }

        #region manage scheduled restore tasks


        /// <summary>
        /// Null while the backup threads have not been started.
        /// </summary>
        public DateTime? GetNextRunDate(int scheduleGroupId)
        {
            if (this.BackupSchedules != null)
            {
                return this.BackupSchedules.GetNextRunDate(scheduleGroupId);
            }
            return null;
        }
        #endregion manage scheduled restore tasks

        #region mode = UMS pulse only from tray icon

        /// <summary>
        /// Minimal start-up mode. It replaces the error manager, builds the error context and runs
        /// a scheduler with only the daily features task. That task starts 10 minutes from now and
        /// repeats every 10 minutes: from 14:00 it runs at 14:10, 14:20 and so on.
        /// </summary>
        public void StartOnlyUmsPulseThread(TalreRix.RepositoryBLL.Interfaces.IErrorManager errorManager)
        {
            this.CoreErrorManager = errorManager;
            this.ErrorContext = new ErrorManagerContext(this.Settings, this.CoreErrorManager);
            
            if (TalreRix.SharedLocalBLL.RegistryWorker.Instance.InternalVariables.LogConfDBQueries)
            {
                // In this mode only the timing logger is set up, writing to queries.log.
                TalreRix.AgentBLL.DalServiceObjects.DbCommandWithLogging.LoggerTimes = this.ErrorContext.CreateErrorManager("queries.log", true);
            }
            this.OtherTasksScheduler = new UniversalScheduler(this.Settings, this.CoreErrorManager);

            TalreRix.SharedLocalBLL.UmsLight.ServiceFactory serviceFactory = new TalreRix.SharedLocalBLL.UmsLight.ServiceFactory();
            serviceFactory.DebugInfoRequest = OnDebugInfoRequest;

            this.FeaturesUpdater = new FeaturesStateInfoUpdater(this.FeaturesInfo, this.Settings, serviceFactory, this.CoreErrorManager);

            int minutesAfterMidnight = 10;
            ScheduleTime time = new ScheduleTime() 
            { 
                Type = ScheduleTime.ScheduleType.Periodically,
                Time = DateTime.Now.TimeOfDay.Add(new TimeSpan(0, minutesAfterMidnight, 0)),
                Step = new TimeSpan(0, minutesAfterMidnight, 0)
            };
            DailyScheduledTask task = new DailyScheduledTask(this, this.FeaturesUpdater, time);
            this.OtherTasksScheduler.AddTask(task);

            this.OtherTasksScheduler.Start();
        }

        #endregion mode = UMS pulse only from tray icon

        #region file synchronization


        /// <summary>
        /// If no scanner exists yet, this starts the upload workers from the saved task and
        /// returns, ignoring the argument. Otherwise it passes a non-null task to the scanner and
        /// scans immediately.
        /// </summary>
        public void ScanNow(FileSetTask task)
        {
            if (this.FileSyncScanner == null)
            {
                this.StartUploadFilesThreads();
                return;
            }

            if (task != null)
            {
                this.FileSyncScanner.UpdateSettings(task);
            }
            this.FileSyncScanner.ScanNow();
        }

        /// <summary>
        /// Reads the saved file-set task and passes it to the status model even when it is null,
        /// then returns if there is none. The upload watcher, idling 30 minutes, and the scanner
        /// that feeds it are each created once. The scanner starts only if the factory returns one.
        /// </summary>
        public void StartUploadFilesThreads()
        {
            var item = this.SettingsFU.FileSetTasks.GetTask();
            FileBackupStatusModel.Inst.SetTask(item);

            if (item == null)
            {
                return;
            }
            if (this.FileSyncUploadWatcher == null)
            {
                int minutesToWaitWhenIdle = 30;
                ErrorManager errorManager = this.ErrorContext.CreateErrorManager("filesUpload", true);
                var cloudItemCreator = new UploadFileUmsAdapter(this.Settings, errorManager, OnDebugInfoRequest, 
                    1, true);
                var azureCore = new TalreRix.SharedLocalBLL.Azure.AzureCore(errorManager);
                
                var syncFilesUploader = new SyncFilesUploader(
                    errorManager, this.Settings, this.SettingsFU,
                    azureCore, cloudItemCreator);
                
                this.FileSyncUploadWatcher =
                    new SyncFilesUploadWatcher(
                        "filesUpload", 
                        syncFilesUploader, 
                        errorManager,
                        minutesToWaitWhenIdle);
            }

            if (this.FileSyncScanner == null)
            {
                this.FileSyncScanner = SyncFilesScanWatcher.CreateSyncFileScanThread(
                    item,
                    this.Settings, 
                    this.SettingsFU, 
                    this.ErrorContext, 
                    this.FileSyncUploadWatcher);
                if (this.FileSyncScanner != null)
                {
                    this.FileSyncScanner.Start();
                }
            }
        }

        /// <summary>
        /// Stops the scanner and the uploader, waits 100 ms, and aborts the scanner if it is still
        /// active. It then deletes the saved files and tasks, tells the UMS side to stop, and
        /// clears both references so the next start builds new workers.
        /// </summary>
        public void CancelFilesUploading()
        {
            if (this.FileSyncScanner != null)
            {
                this.FileSyncScanner.Stop();
            }
            if (this.FileSyncUploadWatcher != null)
            {
                this.FileSyncUploadWatcher.Stop();
                this.FileSyncUploadWatcher.Abort(true);
            }

            System.Threading.Thread.Sleep(100);

            if (this.FileSyncScanner != null && this.FileSyncScanner.IsActive)
            {
                this.FileSyncScanner.Abort(true);
            }

            // The always-true condition 1=1 removes every file row and then every task row.
            this.SettingsFU.FileSetFiles.Delete("1=1");
            this.SettingsFU.FileSetTasks.Delete("1=1");
            if (this.FileSyncUploadWatcher != null && this.FileSyncUploadWatcher.Uploader != null)
            {
                this.FileSyncUploadWatcher.Uploader.StopUploadInUms();
            }

            this.FileSyncScanner = null;
            this.FileSyncUploadWatcher = null;
        }

        #endregion file synchronization

        #region File download

        /// <summary>
        /// The error manager is created on the calling thread. The background thread saves the
        /// task, downloads its file list, passes the task to an existing download worker and starts
        /// the download watcher. Errors are recorded.
        /// </summary>
        public void StartDownloadFiles(TalreRix.SharedLocalBLL.DALSerializable.DownloadFileSetTask task)
        {
            TalreRix.RepositoryBLL.Interfaces.ErrorManager oErrorManager_update = this.ErrorContext.CreateErrorManager("downloadQueue-update", true);
            
            Thread backgroundThread = ThreadWorker.CreateBackgroundThread(() =>
            {
                try
                {
                    this.SettingsFU.DownloadTasks.Save(task);

                    var cloudItemCreator = new UploadFileUmsAdapter(this.Settings, oErrorManager_update, OnDebugInfoRequest, 
                        1, false);
                    var downloader = new SyncFilesFileListDownloader(this.Settings, this.SettingsFU, oErrorManager_update, cloudItemCreator);

                    FileDownloadStatusModel.Inst.DownloadFileList(task);

                    downloader.DownloadList(task);
                    if (this.FileSyncDownloadWorker != null)
                    {
                        this.FileSyncDownloadWorker.SetTaskDetails(task);
                    }
                    this.StartDownloadFilesThread();
                }
                catch (Exception ex)
                {
                    this.CoreErrorManager.AddError(ex);
                }
            });
            backgroundThread.Start();
        }

        /// <summary>
        /// The worker and its watcher, with a repeat of 30, are created once and started on every
        /// call.
        /// </summary>
        private void StartDownloadFilesThread()
        {
            if (this.FileSyncDownloadWatcher == null)
            {
                TalreRix.RepositoryBLL.Interfaces.ErrorManager errorManager1 = this.ErrorContext.CreateErrorManager("downloadQueue-download", true);
                var cloudItemCreator = new UploadFileUmsAdapter(this.Settings, errorManager1, OnDebugInfoRequest, 
                    1, true);
                var azureCore = new TalreRix.SharedLocalBLL.Azure.AzureCore(errorManager1);
                this.FileSyncDownloadWorker = new SyncFilesDownloader(errorManager1, this.Settings, this.SettingsFU,
                    cloudItemCreator, 
                    azureCore);
                int repeat = 30;
                this.FileSyncDownloadWatcher = new CommonUsedWatcher("download files", this.FileSyncDownloadWorker, errorManager1, repeat);
            }

            this.FileSyncDownloadWatcher.Start();
        }

        /// <summary>
        /// The queue is cleared first. The watcher is then stopped and aborted, and both references
        /// are dropped. The status model is told to cancel even if no watcher existed.
        /// </summary>
        public void CancelFilesDownloading()
        {
            this.SettingsFU.DownloadQueue.Delete("1=1");
            if (this.FileSyncDownloadWatcher != null)
            {
                this.FileSyncDownloadWatcher.Stop();
                this.FileSyncDownloadWatcher.Abort(false);
                this.FileSyncDownloadWatcher = null;
                this.FileSyncDownloadWorker = null;
            }

            FileDownloadStatusModel.Inst.CancelDownload();
        }

        #endregion File download

        #region UMS credentials
        
        /// <summary>
        /// Returns the stored UMS connection settings. When the agent ID is empty or the agent
        /// status is Pending, it substitutes the login and password fields below and clears the
        /// agent ID and token.
        /// </summary>
        public IAuthCredentials GetUmsCredentials()
        {
            TalreRix.SharedLocalBLL.Ums.UmsLight.UmsConnectionSettings creds = this.Settings.GetUmsConnectionSettings();
            if (this.Settings.AgentID == Guid.Empty || (this.FeaturesInfo != null && this.FeaturesInfo.Info.AgentStatus == EntityStatus.Pending))
            {
                creds.Login = this.UmsCredentials_Login;
                creds.Password = this.UmsCredentials_Password;
                creds.AgentID = Guid.Empty;
                creds.Token = String.Empty;
            }

            return creds;
        }
        /// <summary>
        /// Set by callers and read only by GetUmsCredentials.
        /// </summary>
        public string UmsCredentials_Login;
        public string UmsCredentials_Password; 
        #endregion UMS credentials

        #region scheduled restores

        /// <summary>
        /// The pool is created under the lock, so concurrent first callers share one pool. The task
        /// is then started outside the lock.
        /// </summary>
        public void StartContinuousRestoring(ScheduledRestoreTask task)
        {
            lock (this._ContinuousRestingingSyncRoot)
            {
                if (this.ContinuousRestoringWorkerPool == null)
                {
                    var adapter = this.GetScheduledRestoreSdfAdapter();
                    this.ContinuousRestoringWorkerPool = new ScheduledRestoringsThreadPool(this.ErrorContext, this.Settings, adapter);
                }
            }

            this.ContinuousRestoringWorkerPool.Start(task);
        }

        /// <summary>
        /// Returns the same adapter instance that the constructor created.
        /// </summary>
        public IScheduledRestoreSdfAdapter GetScheduledRestoreSdfAdapter()
        {
            return this.ScheduledRestoreAdapter;
        }

        /// <summary>
        /// If no pool exists, no restore is running, so there is nothing to disable.
        /// </summary>
        public void DisableContinuousRestoring(int taskId)
        {
            lock (this._ContinuousRestingingSyncRoot)
            {
                if (this.ContinuousRestoringWorkerPool == null)
                {
                    return;
                }
            }

            this.ContinuousRestoringWorkerPool.DisableTask(taskId);
        }

        /// <summary>
        /// Creates the pool if needed, the same way as StartContinuousRestoring, and then enables
        /// the task.
        /// </summary>
        public void EnableContinuousRestoring(int taskId)
        {
            lock (this._ContinuousRestingingSyncRoot)
            {
                if (this.ContinuousRestoringWorkerPool == null)
                {
                    var adapter = this.GetScheduledRestoreSdfAdapter();
                    this.ContinuousRestoringWorkerPool = new ScheduledRestoringsThreadPool(this.ErrorContext, this.Settings, adapter);
                }
            }

            this.ContinuousRestoringWorkerPool.EnableTask(taskId);
        }

        /// <summary>
        /// The dropData flag is passed on to the pool unchanged. Nothing happens before the pool
        /// exists.
        /// </summary>
        public void DeleteContinuousRestoringTask(int taskId, bool dropData)
        {
            lock (this._ContinuousRestingingSyncRoot)
            {
                if (this.ContinuousRestoringWorkerPool == null)
                {
                    return;
                }
            }

            this.ContinuousRestoringWorkerPool.DeleteTask(taskId, dropData);
        }

        /// <summary>
        /// Prefers a non-empty log from the live pool, then the log file for this task and
        /// revision. Returns an empty string if neither exists.
        /// </summary>
        public string RetrieveScheduledRestoreLog(int taskId, Guid revisionId)
        {
            if (this.ContinuousRestoringWorkerPool != null)
            {
                string log = this.ContinuousRestoringWorkerPool.GetLog(taskId, revisionId);
                if (!String.IsNullOrEmpty(log))
                {
                    return log;
                }
            }

            string filename = DirLocator.GetScheduledRestoreLogFilename(taskId, revisionId);
            if (File.Exists(filename))
            {
                using (StreamReader reader = new StreamReader(StreamCreator.GetReadStream(filename)))
                {
                    return reader.ReadToEnd();
                }
            }

            return String.Empty;
        }

        /// <summary>
        /// Asks the pool to retry this revision. Nothing happens before the pool exists.
        /// </summary>
        public void TryRestoreAgain(int taskId, Guid revisionId)
        {
            lock (this._ContinuousRestingingSyncRoot)
            {
                if (this.ContinuousRestoringWorkerPool == null)
                {
                    return;
                }
            }

            this.ContinuousRestoringWorkerPool.TryRestoreAgain(taskId, revisionId);
        }
        #endregion scheduled restores
    }
}

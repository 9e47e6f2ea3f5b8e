/*
 * Exposes the agent service's remote request surface. Most public methods wrap their work in Do,
 * which refuses the call while AccessMode is Maintenance or Safe, binds the manager to
 * ServiceCore.Instance through Init on first use, and turns any thrown exception into a failure
 * result. Request bodies read and write settings through _Service.Settings and raise GUI refresh
 * states through the shared static InstGuiStateSaver. A wizard Backup runs on a worker thread that
 * locks the database, runs the backup, records the outcome through AfterBackup and RegisterEvent,
 * and releases the lock; the caller waits at most three seconds for an error. Schedule changes
 * notify the backup watcher and, when Azure upload links or databases are dropped, tell UMS on a
 * background thread which databases to exclude.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TalreRix.AgentBLL.OutputListeners;
using TalreRix.AgentBLL.Scheduling;
using static TalreRix.SharedLocalBLL.Crypting.SettingsCrypter;
using TalreRix.RepositoryBLL.Interfaces;
using UmsForAgent;
using System.IO;
using TalreRix.RepositoryBLL.RepoSections;
using System.Threading;
using TalreRix.AgentBLL.DalFactories;
using TalreRix.SharedLocalBLL.Utils;
using TalreRix.AgentBLL.Notifications;
using TalreRix.RepositoryBLL.Utils;
using TalreRix.AgentBLL.Uploading.Azure;
using TalreRix.SharedLocalBLL;
using TalreRix.SharedLocalBLL.Ums;
using TalreRix.SharedLocalBLL.Downloading;
using TalreRix.AgentBLL.DAL;
using TalreRix.SharedLocalBLL.Verification;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using TalreRix.SharedLocalBLL.UmsLight;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.SharedLocalBLL.Features;
using TalreRix.AgentBLL.EventLogs;
using System.Diagnostics;
using TalreRix.AgentBLL.Uploading;
using System.Net.Sockets;
using TalreRix.AgentBLL.DalFactories.SpecificWorkers;
using TalreRix.SharedLocalBLL.Restoring;
using TalreRix.AgentBLL.BackupDB;
using TalreRix.AgentBLL.Uploading.Ftp;
using CloudBLL.BLL;
using OperationResult = CloudBLL.BLL.OperationResult;
using ResultType = CloudBLL.BLL.ResultType;
using ErrorManager = TalreRix.RepositoryBLL.Interfaces.ErrorManager;
using SqlServerInfo = TalreRix.SharedLocalBLL.DAL.SqlServerInfo;
using RevBackupType = TalreRix.StorageSharedTypes.RevBackupType;
using RevStorageType = TalreRix.StorageSharedTypes.RevStorageType;
using OperationResultString = UmsForAgent.OperationResultString;
using FluentFTP;
using TalreRix.SharedLocalBLL.DALSerializable;
using TalreRix.AgentBLL.FilesSync;
using TalreRix.AgentBLL.ContinuousRestore;
using LinqToSql;
using TalreRix.SharedLocalBLL.SecureChannel;
using TalreRix.SharedLocalBLL.ServiceManagerInterfaces;
using TalreRix.AgentBLL.CheckUpdates;
using TalreRix.StorageSharedTypes;
using TalreRix.AgentBLL.ServiceManagerActions;
using UploadStatus = TalreRix.SharedLocalBLL.DAL.UploadStatus;


namespace TalreRix.AgentBLL
{
    [Serializable]
    public partial class ServiceManager : MarshalByRefObject, IServiceManager_10, IVersionedServiceManager
    {
        /// <summary>
        /// Shared by every instance and read on every Do call that is not exempt; volatile so a
        /// mode switch made on another thread is seen at once. Maintenance and Safe make Do return
        /// a failure result instead of running the request.
        /// </summary>
        public static volatile ServiceAccessMode AccessMode = ServiceAccessMode.Unknown;
        /// <summary>
        /// Copied into the Error of results that Do refuses while AccessMode is Safe; null leaves
        /// that Error empty.
        /// </summary>
        public static volatile string SafeModeErrorMessage = null;

        /// <summary>
        /// Public. Do and most request bodies use it to record exceptions and messages, which end
        /// up in ServiceManager.log through _LogWriter.
        /// </summary>
        public readonly ErrorManager ErrorManager;
        /// <summary>
        /// Shared by the per-call error managers built for instant runs and wizard backups, so
        /// their messages land in the same log file as this manager's.
        /// </summary>
        private readonly WinServiceLogWriter _LogWriter;

        /// <summary>
        /// Null until Init runs. Do calls Init before every request that is not exempt, so request
        /// bodies can dereference it; GetVersions is exempt and never touches it.
        /// </summary>
        private ServiceCore _Service;
        /// <summary>
        /// Backing field for the XmlTaskWorker property; read it through the property so the worker
        /// gets created.
        /// </summary>
        private XmlTaskWorker __xml_task_worker;
        /// <summary>
        /// Set once in Init from the process-wide progress singleton; its change event is hooked to
        /// UploadProgress_ProgressValueChanged there.
        /// </summary>
        private UploadProgressState UploadProgress;
       
        #region Bad code

        /// <summary>
        /// Optional callback Do runs after logging an exception and before building the failure
        /// result; SetSchedule and ChangeScheduleStatus use it to write an event log entry.
        /// </summary>
        private delegate void ProcessExceptionDelegate(Exception ex);

        /// <summary>
        /// Request body run by Do; what it returns is sent back to the caller unchanged.
        /// </summary>
        private delegate T ServiceQueryResultDelegate<T>();
        /// <summary>
        /// Shorthand for the full overload with no exception callback and with both the access mode
        /// check and Init enabled.
        /// </summary>
        private T Do<T>(ServiceQueryResultDelegate<T> del)
            where T : ServiceQueryResult, new()
        {
            return Do<T>(del, null, false);
        }

        /// <summary>
        /// Common wrapper for requests. The lock covers only the mode check and Init, so request
        /// bodies run outside it and can run concurrently. An exception from the body is logged (as
        /// a reportable error or as a plain log line, as ExceptionProcessing decides), passed to
        /// exceptionDel, and returned as a new T whose Error holds the friendly text, or the
        /// exception message when that text is empty, and whose FailReason is UnhandledException.
        /// </summary>
        private T Do<T>(ServiceQueryResultDelegate<T> del, ProcessExceptionDelegate exceptionDel, bool ignoreMaintenanceMode)
            where T : ServiceQueryResult, new()
        {
            // Serialises the first Init calls, so two concurrent first requests cannot both bind
            // _Service and subscribe to the progress event twice.
            lock (_SynRoot)
            {
                // With ignoreMaintenanceMode true both the mode check and Init are skipped, so
                // such a body must not need _Service.
                if (!ignoreMaintenanceMode)
                {
                    // Any other mode, Unknown included, falls through to Init and the request
                    // runs.
                    switch (AccessMode)
                    {
                        case ServiceAccessMode.Maintenance:
                            return new T() { FailReason = ServiceFailReason.MaintenanceMode };
                        case ServiceAccessMode.Safe:
                            return new T() { FailReason = ServiceFailReason.SafeMode, Error = SafeModeErrorMessage };
                    }
                    // Returns at once after the first call because _Service is already set, so
                    // calling it on every request costs only the check.
                    Init(ServiceCore.Instance);
                }
            }
            try
            {
                return del();
            }
            catch (Exception ex)
            {
                // The friendly result decides whether the exception is worth a report and supplies
                // the text shown to the caller.
                ExceptionResult exceptionResult = ExceptionProcessing.GetFriendlyMessage(ex);
                if (exceptionResult.NeedSendReport)
                {
                    ErrorManager.AddError(ex);
                }
                else
                {
                    ErrorManager.Log(exceptionResult.Message);
                }

                if (exceptionDel != null)
                {
                    exceptionDel(ex);
                }

                T result = new T();
                // Error and FailReason are looked up as public fields on the runtime type of T and
                // set by reflection, so this works for every ServiceQueryResult subtype;
                // Convert.ChangeType brings each value to the field's declared type.
                System.Reflection.FieldInfo fi = result.GetType().GetField("Error");
                string val = !string.IsNullOrEmpty(exceptionResult.Message)
                                       ? exceptionResult.Message
                                       : ex.Message;
                fi.SetValue(result, System.Convert.ChangeType(val, fi.FieldType));

                fi = result.GetType().GetField("FailReason");
                fi.SetValue(result, System.Convert.ChangeType(ServiceFailReason.UnhandledException, fi.FieldType));
                return result;
            }
        }
        #endregion

        #region Service Interface Methods

        /// <summary>
        /// Created on first use with this manager's ErrorManager and reused afterwards by
        /// EnqueueTask and GetAllActions.
        /// </summary>
        private XmlTaskWorker XmlTaskWorker
        {
            get
            {
                if (__xml_task_worker == null)
                {
                    __xml_task_worker = new XmlTaskWorker(ErrorManager);
                }
                return __xml_task_worker;
            }
        }

        /// <summary>
        /// Only sets up logging; the service core is attached later by Init, called directly or
        /// from Do.
        /// </summary>
        public ServiceManager()
        {
            // Logs go to ServiceManager.log in the Logs subfolder of the local app data folder.
            _LogWriter = new WinServiceLogWriter(Path.Combine(RepositoryBLL.AppInfo.AppDataLocal, "Logs"), "ServiceManager.log");
            ErrorManager = new ErrorManager(new[] { _LogWriter });
        }

        /// <summary>
        /// Lock object shared by Init and Do.
        /// </summary>
        private readonly object _SynRoot = new object();
        /// <summary>
        /// Binds the manager to the service core once; later calls are ignored whatever core they
        /// pass, because _Service is already set. On that first call it also fetches the upload
        /// progress singleton and subscribes to its change event.
        /// </summary>
        public void Init(ServiceCore serviceCore)
        {
            lock (_SynRoot)
            {
                if (_Service != null)
                    return;
                _Service = serviceCore;

                UploadProgress = UploadProgressState.GetSingletonProgress();
                UploadProgress.ProgressValueChanged += new EventHandler(UploadProgress_ProgressValueChanged);
            }
        }

        /// <summary>
        /// Returns the agent id together with the account state serialised to XML, both read from
        /// the configuration section of the settings.
        /// </summary>
        public ServiceQueryResult<ProductStateInfo_2> GetProductState()
        {
            return Do(() =>
                          {
                              AccountStateInfo account = _Service.Settings.Configuration.GetProductStateInfo(ErrorManager);
                              string accountXML = account.ToXml();

                              return new ServiceQueryResult<ProductStateInfo_2>
                              {
                                  Value = new ProductStateInfo_2
                                              {
                                                  AgentId = _Service.Settings.Configuration.AgentID.GetValue(),
                                                  ProductStateInfoXML = accountXML
                                              }
                              };
                          });
        }

        /// <summary>
        /// Asks the features updater to refresh the product state. An error string from the updater
        /// becomes an Exception fail result. Otherwise every backup watcher is told to reload when
        /// the update says schedules changed, FeaturesInfo is raised for the GUI when the updater
        /// reports changes, and Value is true only in that case.
        /// </summary>
        public ServiceQueryResult<bool> UpdateProductState()
        {
            return Do(() =>
                          {
                              FeaturesUpdateResult result = _Service.FeaturesUpdater.UpdateProductStateInfo(false);
                              if (result!=null && !String.IsNullOrEmpty(result.Error))
                              {
                                  return new ServiceQueryResult<bool>
                                             {
                                                 Error = result.Error,
                                                 FailReason = ServiceFailReason.Exception
                                             };
                              }

                              if (result.NeedUpdateBackupSchedules)
                              {
                                  _Service.NotifyAllBackupWatcherAboutChanges();
                              }

                              // WasChanges is read from the updater after the call, not from the
                              // returned result.
                              bool wasChanges = _Service.FeaturesUpdater.WasChanges;
                              if (wasChanges)
                                  InstGuiStateSaver.SetGuiState(EGuiState.FeaturesInfo);
                              return new ServiceQueryResult<bool>{Value = wasChanges};
                          });
        }

        static GuiStateSaver _GuiStateSaver;
        /// <summary>
        /// Process-wide GUI state store shared by all ServiceManager instances, created on first
        /// access; methods here raise states on it after changing data.
        /// </summary>
        public static GuiStateSaver InstGuiStateSaver
        {
            get
            {
                if (_GuiStateSaver == null)
                {
                    _GuiStateSaver = new GuiStateSaver();
                }
                return _GuiStateSaver;
            }
        }

        /// <summary>
        /// This and the next two setters only forward to the shared GUI state store for the given
        /// session; wrapping them in Do adds the access mode check and turns exceptions into
        /// failure results.
        /// </summary>
        public ServiceQueryResult SetWatchObjectInstance(Guid sessionId, int instanceId)
        {
            return Do(() =>
            {
                InstGuiStateSaver.SetWatchObject(sessionId, instanceId);
                return new ServiceQueryResult();
            });
        }

        public ServiceQueryResult SetWatchObjectDb(Guid sessionId, int instanceId, int databaseId)
        {
            return Do(() =>
            {
                InstGuiStateSaver.SetWatchObject(sessionId, instanceId, databaseId);
                return new ServiceQueryResult();
            });
        }

        public ServiceQueryResult ResetGuiState(Guid sessionId, EGuiState state)
        {
            return Do(() =>
            {
                InstGuiStateSaver.ResetGuiState(sessionId, state);
                return new ServiceQueryResult();
            });
        }


        /// <summary>
        /// Returns the state the shared store holds for the session; other methods raise states
        /// such as Scheduler, HistorySummary or RestoreSchedule after changing data.
        /// </summary>
        public ServiceQueryResult<EGuiState> GetGuiState(Guid sessionId)
        {
            var guiState = Do(() =>
            {
                return new ServiceQueryResult<EGuiState>
                {
                    Value = InstGuiStateSaver.GetGuiState(sessionId)
                };
            });

            return guiState;
        }

        private void UploadProgress_ProgressValueChanged(object sender, EventArgs e)
        {
        }


        /// <summary>
        /// Returning null gives this remoting object an infinite lease, so the runtime does not
        /// disconnect it after idle time while clients still hold a proxy.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>
        /// Runs the backups of the given schedule groups at once through InstantTaskRunner, with a
        /// fresh error manager on the shared log writer so the run's errors are kept apart from
        /// ErrorManager.
        /// </summary>
        public ServiceQueryResult RunScheduledBackupForAllSchedules(int[] scheduleGroupIds)
        {
            return Do(() =>
                          {
                              InstantTaskRunner runner = new InstantTaskRunner(_Service, new ErrorManager(_LogWriter));
                              ServiceQueryResult result = runner.RunScheduledBackup(scheduleGroupIds);
                              return result;
                          });
        }

        /// <summary>
        /// Same as RunScheduledBackupForAllSchedules for a single run described by settings.
        /// </summary>
        public ServiceQueryResult RunScheduledBackup(RunScheduledBackupSettings settings)
        {
            return Do(() =>
                          {
                              InstantTaskRunner runner = new InstantTaskRunner(_Service, new ErrorManager(_LogWriter));
                              ServiceQueryResult result = runner.RunScheduledBackup(settings);
                              return result;
                          });
        }

        /// <summary>
        /// Starts an ad hoc backup from the wizard. It builds the in-progress revision record with
        /// its upload links, refuses when the database is already being backed up, registers the
        /// revision (getting the previous one to chain to), then runs the backup on a background
        /// thread. The caller waits at most three seconds: an error found in that time is returned,
        /// otherwise Error is empty and the backup carries on alone.
        /// </summary>
        public ServiceQueryResult Backup(BackupConfiguration configuration)
        {
            return Do(() =>
            {
                ConfigurationBackup oCmd = ConfigurationBackup.Create(configuration, true);
                // A fresh Guid ties the command to the revision record built next and to the
                // header AfterBackup later reads from the storage file.
                oCmd.RevisionGuid = Guid.NewGuid();

                // One timestamp feeds both the start time and the UTC offset, so the stored offset
                // matches the stored start.
                DateTime now = DateTime.Now;
                LocalRevisionInfo oRevision = new LocalRevisionInfo
                {
                    FileName = oCmd.StorageFile,
                    Guid = oCmd.RevisionGuid,
                    BackupStatus = BackupStatus.InProgress,
                    Instance = oCmd.Instance,
                    Database = oCmd.Database,
                    StartCreateTS = new DateTimeController(now),
                    FinishCreateTS = new DateTimeController(),
                    PassPhrase = oCmd.PassPhrase,
                    TimeZoneOffset = TimeZone.CurrentTimeZone.GetUtcOffset(now).Ticks,
                    RevBackupType = configuration.BackupType,
                };

                // Each upload link becomes an entry queued for upload once the backup is done; a
                // link without StorageInfo gets location type Unknown.
                if (configuration.UploadLocationLinks != null && configuration.UploadLocationLinks.Length > 0)
                {
                    oRevision.UploadLocations = new Rev2UploadLocation[configuration.UploadLocationLinks.Length];
                    for (int i = 0; i < configuration.UploadLocationLinks.Length; i++)
                    {
                        Schedule2UploadLocationInfo info = configuration.UploadLocationLinks[i];
                        Rev2UploadLocation locSettings = new Rev2UploadLocation
                        {
                            UploadStatus = UploadStatus.InQueue,
                            RevisionId = oRevision.Id,
                            XmlParameters = info.XmlParameters,
                            LocationId = info.LocationId,
                            LocationType = info.StorageInfo != null ? info.StorageInfo.Type : UploadStorageType.Unknown
                        };

                        // Example: an expiration period of 30 in the link's XML parameters puts
                        // the cloud expiration date 30 days after the local start time; zero or a
                        // negative value leaves the date unset.
                        int expirationPeriod = BaseUploadTaskInfo.GetExpirationPeriod(info.XmlParameters);
                        if (expirationPeriod > 0)
                        {
                            locSettings.CloudExpirationDate = new DateTimeController(oRevision.StartCreateTS.Local.AddDays(expirationPeriod));
                        }

                        oRevision.UploadLocations[i] = locSettings;
                    }
                }

                // Checked before registration, so a refused request leaves no in-progress revision
                // behind.
                bool isAvailable = _Service.Settings.Revisions.CanBackupDb(oRevision.Instance, oRevision.Database);
                if (!isAvailable)
                {
                    return new ServiceQueryResult { Error = String.Format("The selected database is being backed up now. Please try again later.", oRevision.Database) };
                }

                // The previous revision, when there is one, supplies the file name, id, backup
                // type, UTC creation time and backup set the new backup chains to; with null these
                // command fields keep their defaults.
                LocalRevisionInfo prevRevision = _Service.Settings.RevRegistrator.StartCreateRevision_By_BackupWizard(oRevision);
                if (prevRevision != null)
                {
                    oCmd.PrevFileName = prevRevision.FileName;
                    oCmd.PrevRevisionGuid = prevRevision.Guid;
                    oCmd.PrevRevisionBackupType = prevRevision.RevBackupType;
                    oCmd.PrevRevisionDateCreatedUtc = prevRevision.StartCreateTS.Utc;
                    oCmd.BackupSetId = prevRevision.BackupsetId;
                }

                // Written by the worker thread when BackupThreadFunc returns; read below after
                // Join.
                string sError = String.Empty;
                Thread thr = ThreadWorker.CreateBackgroundThread(() => { sError = BackupThreadFunc(oCmd, oRevision); return; });
                thr.Start();
                // Join gives up after three seconds even if the backup is still running. Example:
                // a lock conflict found within the first second comes back as Error, while a
                // backup lasting minutes returns an empty Error and finishes in the background.
                thr.Join(3000);

                return new ServiceQueryResult { Error = sError };
            });
        }

        /// <summary>
        /// Runs one wizard backup. It tries three times in a row to occupy the database in the lock
        /// collector, reports the two lock conflicts as errors, otherwise runs BackupWorker, and in
        /// finally records the outcome with AfterBackup and releases the lock. Returns the lock or
        /// exception text on those paths, otherwise the event message AfterBackup produces, empty
        /// on success.
        /// </summary>
        private string BackupThreadFunc(ConfigurationBackup cmd, LocalRevisionInfo revision)
        {
            // Gathers errors raised during this backup; RegisterEvent turns them into the
            // revision's event.
            BackupOperationErrorListener listener = new BackupOperationErrorListener();

            // The backup has an error manager of its own, so errors of other calls neither fail it
            // nor are wiped by it.
            ErrorManager errorManager = new ErrorManager(_LogWriter, listener);

            LockedDbInfoCollector lockedDbInfoCollector = _Service.GetLockedDbInfoCollector();
            string sError = String.Empty;
            LockFailReason lockResult = LockFailReason.None;
            try
            {
                // Three immediate attempts with no wait between them; the result of the last
                // attempt decides the switch.
                for (int i = 0; i < 3; i++)
                {
                    lockResult = lockedDbInfoCollector.OccupyDb(revision.ScheduleGroupId, cmd.Instance, cmd.Database, revision.FileName, ThreadType.Backup);
                    if (lockResult == LockFailReason.None)
                        break;
                }
                switch (lockResult)
                {
                    case LockFailReason.LockedByAnotherThread:
                        // This and the next message are logged through errorManager, which also
                        // makes HasErrors true so AfterBackup marks the revision failed.
                        const string msgCannotBackup = "Cannot backup the {0}.{1} database because failed revision(s) are being deleted now from the {2} file.";
                        string sMessageForLog = String.Format(msgCannotBackup, cmd.Instance, cmd.Database, revision.FileName);
                        errorManager.AddError(new EventIdException(EventId.ErrStorage, sMessageForLog));
                        return sMessageForLog;
                    case LockFailReason.DbIsNowBackingUp:
                        const string msgDbIsBackingUpNow = "Scheduled backup skipped. The database is already in the process of being backed up.";
                        errorManager.AddError(new EventIdException(EventId.WarnBackupIsInProgress, msgDbIsBackingUpNow));
                        return msgDbIsBackingUpNow;
                    // None and any other lock result both run the backup.
                    case LockFailReason.None:
                    default:
                        {
                            BackupWorker backupWorker = new BackupWorker(errorManager);
                            backupWorker.BackupOrRestore(cmd);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // Logged into the backup's own error manager so AfterBackup sees it and marks the
                // revision failed.
                errorManager.AddError(ex);
                return ex.Message;
            }
            finally
            {
                // Runs on every path, the early returns above included; those returns keep their
                // own message, so the value assigned here is only returned when the try block ends
                // normally.
                sError = AfterBackup(cmd, listener, revision, errorManager);

                // Called with the same group, instance, database, file and thread type passed to
                // OccupyDb, also when the occupy attempts failed.
                lockedDbInfoCollector.ReleaseDb(revision.ScheduleGroupId, cmd.Instance, cmd.Database, revision.FileName, ThreadType.Backup);
            }
            // Reached only when the try block did not return, so the listener stays attached on
            // the early-return and exception paths.
            errorManager.RemoveListener(listener);
            return sError;
        }

        /// <summary>
        /// Finalises the revision record after a backup attempt. With no errors recorded it opens
        /// the storage file for sizes and decides whether the revision holds all fragments or only
        /// changed ones; with errors it marks the revision failed with zero sizes. It then requeues
        /// upload links, sets the backup set, saves through MarkRevisionAsBackupEnd, registers the
        /// event and raises HistorySummary for the GUI.
        /// </summary>
        private string AfterBackup(ConfigurationBackup cmd, BackupOperationErrorListener listener, LocalRevisionInfo revision, IErrorManager errorManager)
        {
            BackupStatus backupStatus;
            long storageFileLength;
            long revisionSize;
            // The finish time is taken before the storage file is read, so it marks the end of the
            // backup, not of this bookkeeping.
            DateTime dtAfterCreate = DateTime.Now;
            RevHeader rh;

            if (!errorManager.HasErrors)
            {
                using (RepositoryBLL.DbViewer viewer = new RepositoryBLL.DbViewer(cmd.StorageFile, errorManager))
                {
                    // An empty or missing revision list throws here, and the exception leaves
                    // AfterBackup from inside BackupThreadFunc's finally block.
                    var revList = viewer.GetRevisions();
                    if (revList == null || revList.Count == 0)
                        throw new ArgumentNullException("revisions");

                    // The last revision in the file is taken as the newest; its Length is what
                    // gets stored as the revision size.
                    var revision2 = revList[revList.Count - 1];

                    storageFileLength = revision2.Length;
                    // The backup size comes from the header of this backup's own revision, looked
                    // up by its Guid.
                    rh = viewer.GetRevisionInfo(revision.Guid);
                    revisionSize = rh.BackupSize;
                    if (revision.RevBackupType == RevBackupType.Unknown || revision.RevBackupType == RevBackupType.Unknown)
                    {
                        revision.RevStorageType = RevStorageType.Unknown;
                    }
                    else
                    {
                        // Example: a storage file holding only this revision gives AllFragments;
                        // one that already held two earlier revisions (count 3) gives
                        // ChangedFragments.
                        revision.RevStorageType = revList.Count == 1
                                                      ? RevStorageType.AllFragments
                                                      : RevStorageType.ChangedFragments;
                    }
                }
                backupStatus = BackupStatus.Ok;
            }
            else
            {
                backupStatus = BackupStatus.Fail;

                storageFileLength = 0;
                revisionSize = 0;
                rh = null;
            }

            // The database file list from the header is stored as XML together with a hash of it;
            // a failed backup stores an empty string and hash 0.
            string paths = rh != null ? rh.DatabaseFilesToXmlString() : string.Empty;

            revision.DbFilesHash = !string.IsNullOrEmpty(paths) ? paths.GetHashCode() : 0;
            revision.FinishCreateTS = new DateTimeController(dtAfterCreate);
            revision.BackupStatus = backupStatus;

            // Links already marked BackupError keep that status; all others go back to InQueue so
            // the uploader picks them up.
            if (revision.HasRev2Loc)
            {
                foreach (Rev2UploadLocation link in revision.UploadLocations)
                {
                    if (link.UploadStatus != UploadStatus.BackupError)
                    {
                        link.UploadStatus = UploadStatus.InQueue;
                    }
                }
            }
            revision.RevisionSize = storageFileLength;
            revision.BackupSize = revisionSize;
            // A changed-fragments revision joins the backup set carried by the command when there
            // is one; otherwise the revision starts a set whose id is its own Id. Example: command
            // set 12 with ChangedFragments gives 12; AllFragments, or a set id of 0, gives
            // revision.Id.
            if (cmd.BackupSetId > 0 && revision.RevStorageType != RevStorageType.AllFragments)
            {
                revision.BackupsetId = cmd.BackupSetId;
            }
            else
            {
                revision.BackupsetId = revision.Id;
            }

            // Persists the final status, times, sizes, set and file list in one call.
            _Service.Settings.Revisions.MarkRevisionAsBackupEnd(revision, paths);

            string msg = RegisterEvent(revision, dtAfterCreate, listener);

            InstGuiStateSaver.SetGuiState(EGuiState.HistorySummary);

            return msg;
        }

        /// <summary>
        /// Builds the revision's event from the listener's collected errors and stores it. Returns
        /// the event text unless the event is BackupSuccess; the empty string then tells Backup's
        /// caller there was no error.
        /// </summary>
        private string RegisterEvent(LocalRevisionInfo revision, DateTime date, BackupOperationErrorListener errorListener)
        {
            EventsInfo eventQueueInfo = errorListener.GetEvents(revision, date);
            _Service.Settings.Events.RegisterEvent(eventQueueInfo);

            if (eventQueueInfo.EventId != EventId.BackupSuccess)
                return EventIdInformer.GetEventMessage(eventQueueInfo);

            return string.Empty;
        }

        /// <summary>
        /// The section returns an error string that is passed through as Error; null or empty means
        /// the server was added.
        /// </summary>
        public ServiceQueryResult AddSqlServerInfo(SqlServerInfo sqlServer)
        {
            return Do(() =>
            {
                string error = _Service.Settings.SqlServers.AddSqlServer(sqlServer);
                return new ServiceQueryResult { Error = error };
            });
        }

        /// <summary>
        /// The registration is stored first, then the features updater is told; an updater error is
        /// only logged and the call still reports success.
        /// </summary>
        public ServiceQueryResult UpdateSqlServerInfo(SqlServerInfo server)
        {
            return Do(() =>
                          {
                              _Service.Settings.SqlServers.Update(server);
                              string error = _Service.FeaturesUpdater.UpdateSqlServerInfo(server);
                              if (!string.IsNullOrEmpty(error))
                                  ErrorManager.AddError(error);
                              return new ServiceQueryResult();
                          });
        }

        /// <summary>
        /// Deactivates every schedule on the server before its registration is deleted.
        /// </summary>
        public ServiceQueryResult DeleteRegistration(int sqlServerId)
        {
            return Do(() =>
            {
                _Service.Settings.Schedules.ChangeScheduleStatusForSqlServer(sqlServerId, false);
                _Service.Settings.SqlServers.DeleteRegistration(sqlServerId);

                return new ServiceQueryResult();
            });
        }

        /// <summary>
        /// onlyActive is passed to the settings section unchanged.
        /// </summary>
        public ServiceQueryResult<SqlServerInfo[]> GetSqlServers(bool onlyActive)
        {
            return Do(() =>
            {
                var servers = _Service.Settings.SqlServers.SelectAllSqlServers(onlyActive);
                return new ServiceQueryResult<SqlServerInfo[]>
                {
                    Value = servers.ToArray()
                };
            });
        }

        /// <summary>
        /// The lookup runs inside a settings transaction; Value is null when no server has that
        /// name.
        /// </summary>
        public ServiceQueryResult<SqlServerInfo> GetSqlServerByName(string instance)
        {
            return Do(() =>
            {
                SqlServerInfo oInstance = null;
                _Service.Settings.Engine.ExecuteInTransaction(delegate(SqlCeTransaction transaction)
                {
                    oInstance = _Service.Settings.SqlServers.GetSqlServerByName(instance, false, transaction);
                });

                return new ServiceQueryResult<SqlServerInfo>
                {
                    Value = oInstance
                };
            });
        }

        /// <summary>
        /// Merges databases known to backup schedules with target databases of scheduled restores
        /// on the same server, matching names case-insensitively. Each backed-up database gets the
        /// matching restore task and target ids, or 0 for both; restore targets with no backed-up
        /// match are appended with BackedUpDb null. Example: backed-up Sales and HR plus restore
        /// targets sales and Archive give Sales (with restore ids), HR (ids 0) and Archive
        /// (BackedUpDb null).
        /// </summary>
        public ServiceQueryResult<DatabaseItemInfo[]> GetDatabasesForSqlServer(int sqlServerId)
        {
            return Do(() =>
            {
                var dbs = _Service.Settings.Schedules.GetDatabasesBySqlServerId(sqlServerId).ToArray();

                var scheduledRestoreAdapter = _Service.GetScheduledRestoreSdfAdapter();
                List<SchRestore_TargetDatabase> restoredDbs = scheduledRestoreAdapter.GetTargetDatabases(sqlServerId, false);

                var dbInfos = new List<DatabaseItemInfo>();
                for (int i = 0; i < dbs.Length; i++)
                {
                    DatabaseToScheduleInfo dbToSchedule = dbs[i];
                    // When several restore targets share a name, the first one found supplies the
                    // ids.
                    SchRestore_TargetDatabase restoredDb = restoredDbs.FirstOrDefault((rd) => String.Compare(rd.DatabaseName, dbToSchedule.DatabaseName, true) == 0);
                    dbInfos.Add(new DatabaseItemInfo
                    {
                        BackedUpDb = dbToSchedule,
                        Name = dbToSchedule.DatabaseName,
                        RestoringTaskId = restoredDb != null ? restoredDb.TaskId : 0,
                        TargetDbId = restoredDb != null ? restoredDb.Id : 0,
                    });
                }
                foreach (SchRestore_TargetDatabase oRestoredDb in restoredDbs)
                {
                    DatabaseToScheduleInfo db = dbs.FirstOrDefault(x => String.Compare(oRestoredDb.DatabaseName, x.DatabaseName, true) == 0);
                    if (db == null)
                    {
                        dbInfos.Add(new DatabaseItemInfo
                        {
                            BackedUpDb = null,
                            Name = oRestoredDb.DatabaseName,
                            RestoringTaskId = oRestoredDb.TaskId,
                            TargetDbId = oRestoredDb.Id,
                        });
                    }
                }

                return new ServiceQueryResult<DatabaseItemInfo[]>
                {
                    Value = dbInfos.ToArray()
                };
            });
        }

        public ServiceQueryResult<DatabaseInfo[]> GetDatabasesForScheduleGroup(int groupId, int instanceId)
        {
            return Do(() =>
            {
                var databaseInfos = _Service.Settings.Databases.SelectForScheduleByGroupId(groupId, false);
                return new ServiceQueryResult<DatabaseInfo[]>
                {
                    Value = databaseInfos.ToArray()
                };
            });
        }

        public ServiceQueryResult<DatabaseToScheduleInfo> GetDatabaseBy(int instanceId, string dbName)
        {
            return Do(() =>
            {
                var database = _Service.Settings.Schedules.GetDatabaseByName(instanceId, dbName);
                return new ServiceQueryResult<DatabaseToScheduleInfo>
                {
                    Value = database
                };
            });
        }

        /// <summary>
        /// Copies each local revision into its transport type, keeping order; an empty list gives
        /// an empty array.
        /// </summary>
        private TransRevisionInfo[] Convert(IList<LocalRevisionInfo> listRevisions)
        {
            var transRevisions = new TransRevisionInfo[listRevisions.Count];
            for (int i = 0; i < listRevisions.Count; i++)
            {
                LocalRevisionInfo localInfo = listRevisions[i];
                transRevisions[i] = localInfo.ConvertToDeliverableType();
            }

            return transRevisions;
        }

        /// <summary>
        /// Revision history of an instance within the range, converted for transport by Convert.
        /// </summary>
        public ServiceQueryResult<TransRevisionInfo[]> GetHistoryRevisionsForInstance(int instanceId, HistoryRange range)
        {
            return Do(() =>
                          {
                              var allRevisions = _Service.Settings.Revisions.SelectHistoryForInstance(instanceId, range);

                              TransRevisionInfo[] revisions = Convert(allRevisions);
                              return new ServiceQueryResult<TransRevisionInfo[]>
                                         {
                                             Value = revisions
                                         };
                          });
        }

        public ServiceQueryResult<TransRevisionInfo[]> GetHistoryRevisionsForDb(int databaseId, HistoryRange range)
        {
            return Do(() =>
                          {
                              var revisions = _Service.Settings.Revisions.SelectHistoryForDb(databaseId, range);

                              TransRevisionInfo[] transRevisions = Convert(revisions);
                              return new ServiceQueryResult<TransRevisionInfo[]>
                                         {
                                             Value = transRevisions
                                         };
                          });
        }

        /// <summary>
        /// Clears the need-upload mark on the instance's revisions through the revisions section.
        /// </summary>
        public ServiceQueryResult UncheckNeedUploadRevisions(int instanceId)
        {
            return Do(() =>
            {
                _Service.Settings.Revisions.UncheckNeedUploadRevisions(instanceId);

                return new ServiceQueryResult { };
            });
        }

        /// <summary>
        /// Same conversion for events, keeping order; an empty array gives an empty array.
        /// </summary>
        private TransEventsInfo[] Convert(EventsInfo[] events)
        {
            var transEvents = new TransEventsInfo[events.Length];
            for (int i = 0; i < events.Length; i++)
            {
                EventsInfo eventInfo = events[i];
                transEvents[i] = eventInfo.ConvertForSerialize();
            }

            return transEvents;
        }

        /// <summary>
        /// Events stored for one revision, such as the one RegisterEvent adds at the end of a
        /// backup.
        /// </summary>
        public ServiceQueryResult<TransEventsInfo[]> GetEventsFor(int revisionId)
        {
            return Do(() =>
            {
                var events = _Service.Settings.Events.SelectFor(revisionId);
                var transEvensInfos = Convert(events.ToArray());
                return new ServiceQueryResult<TransEventsInfo[]>
                {
                    Value = transEvensInfos
                };
            });
        }

        /// <summary>
        /// Revisions still marked in progress, e.g. one a wizard Backup has registered and
        /// AfterBackup has not yet ended.
        /// </summary>
        public ServiceQueryResult<TransRevisionInfo[]> GetRevisionsBackupInProgress()
        {
            return Do(() =>
                          {
                              var revisions = _Service.Settings.Revisions.SelectBackupInProgress();

                              var transRevisions = Convert(revisions);

                              return new ServiceQueryResult<TransRevisionInfo[]>
                                         {
                                             Value = transRevisions
                                         };
                          });
        }

        /// <summary>
        /// Loads the instance's schedule groups and fills, for each group with a database list, the
        /// next run date from the service scheduler and a summary status built from the events of
        /// its databases. Groups that are null or have no database list are returned as loaded; a
        /// null next run date keeps the stored value.
        /// </summary>
        public ServiceQueryResult<ScheduleGroup[]> GetSchedules(int instanceId)
        {
            return Do(() =>
            {
                var groups = _Service.Settings.Schedules.SelectScheduleGroups(instanceId, true);
                foreach (ScheduleGroup group in groups)
                {
                    if (group == null || group.Databases == null)
                        continue;

                    DateTime? nextRunDateUtc = _Service.GetNextRunDate(group.Id);
                    if (nextRunDateUtc != null)
                    {
                        group.NextRunDateUtc = nextRunDateUtc.Value;
                    }

                    var dbIds = new List<int>();
                    foreach (DatabaseToScheduleInfo info in group.Databases)
                    {
                        dbIds.Add(info.DatabaseId);
                    }
                    group.Status = this.GetCommonBackupStatus(dbIds, group.LastRunDateUtc);
                }

                return new ServiceQueryResult<ScheduleGroup[]>
                {
                    Value = groups.ToArray()
                };
            });
        }

        /// <summary>
        /// Looks the server up by name and reads its groups in one settings transaction; an unknown
        /// name gives Value null rather than an empty array.
        /// </summary>
        public ServiceQueryResult<ScheduleGroup[]> GetSchedules(string sqlServerName)
        {
            return Do(() =>
            {
                ScheduleGroup[] schedules = null;

                _Service.Settings.Engine.ExecuteInTransaction(delegate(SqlCeTransaction transaction)
                {
                    SqlServerInfo sqlServerInfo = _Service.Settings.SqlServers.GetSqlServerByName(sqlServerName, false, transaction);
                    if (sqlServerInfo != null)
                    {
                        schedules = _Service.Settings.Schedules.SelectScheduleGroups(sqlServerInfo.Id, false, transaction).ToArray();
                    }
                });

                return new ServiceQueryResult<ScheduleGroup[]>
                {
                    Value = schedules
                };
            });
        }

        public ServiceQueryResult<ScheduleGroup> GetScheduleById(int scheduleGroupId, bool includeUploadInfo)
        {
            return Do(() =>
                          {
                              ScheduleGroup schedulesGroup = _Service.Settings.Schedules.SelectScheduleGroupById(scheduleGroupId);
                              return new ServiceQueryResult<ScheduleGroup>
                                         {
                                             Value = schedulesGroup
                                         };
                          });
        }

        /// <summary>
        /// Maps the common event type of the databases to a summary status. A group never run (last
        /// run at DateTime.MinValue) reports Success without reading events; Error maps to Fail,
        /// Warning to Warning, and Success or any other type to Success.
        /// </summary>
        private SummaryStatus GetCommonBackupStatus(List<int> listDbId, DateTime lastRunDate)
        {
            if (lastRunDate == DateTime.MinValue)
                return SummaryStatus.Success;

            EventsType type = _Service.Settings.Events.GetCommonBackupStatus(listDbId);
            switch (type)
            {
                case EventsType.Success:
                    return SummaryStatus.Success;
                case EventsType.Warning:
                    return SummaryStatus.Warning;
                case EventsType.Error:
                    return SummaryStatus.Fail;
                default:
                    return SummaryStatus.Success;
            }
        }

        /// <summary>
        /// Saves a schedule group and tells the backup watcher. The stored group is read before
        /// Apply so the UMS exclusion step can compare old and new. Success is logged with the
        /// group summary and written to the event log; a failure goes to the event log through the
        /// exception callback and comes back as an UnhandledException result.
        /// </summary>
        public ServiceQueryResult<ScheduleGroup> SetSchedule(ScheduleGroup schedulesGroup, bool shouldBeBlocked)
        {
            return Do(() =>
                          {
                              ScheduleGroup existsSchedule = _Service.Settings.Schedules.SelectScheduleGroupById(schedulesGroup.Id);
                              // Apply returns the stored group, which replaces the argument; the
                              // later steps use its Id and schedules.
                              schedulesGroup = _Service.Settings.Schedules.Apply(schedulesGroup, false, shouldBeBlocked);

                              _Service.NotifyBackupWatcherAboutChanges(schedulesGroup.Id, false);

                              ErrorManager.Log("Schedule was applied:\r\n{0}", schedulesGroup.GetSummary());
                              AgentEventLog.Inst.WriteEntry("Backup schedule was modified.", EventLogEntryType.Information, EventId.ChangeScheduleSuccess, EventLogs.TaskCategory.General);

                              // Raised for the instance of the first schedule with -1 for the
                              // database; an empty Schedules list throws here and Do returns the
                              // failure.
                              InstGuiStateSaver.SetGuiState(EGuiState.Scheduler,
                                  schedulesGroup.Schedules[0].InstanceId,
                                  -1);

                              InformUmsAboutExcludeDatabasesFromBackupSchedule(existsSchedule, schedulesGroup);

                              return new ServiceQueryResult<ScheduleGroup>
                              {
                                  Value = schedulesGroup
                              };
                          }, (ex) =>
                          {
                              AgentEventLog.Inst.WriteEntry
                                  (string.Format("An error occurred when attempting to modify backup schedule:\r\n{0}",
                                                 ErrorManager.PrepareErrorText(ex, string.Empty)),
                                   EventLogEntryType.Error,
                                   EventId.ChangeScheduleFailed,
                                   EventLogs.TaskCategory.General);
                          }, false);
        }

        /// <summary>
        /// Tells UMS which databases stop being backed up to Azure. Nothing happens unless the old
        /// group had an Azure upload link. If the new group is null, has no links or has no Azure
        /// link, all old databases are excluded; otherwise only old databases whose id is absent
        /// from the new group. The UMS call runs on a background thread with up to three tries and
        /// the caller does not wait for it.
        /// </summary>
        private void InformUmsAboutExcludeDatabasesFromBackupSchedule(ScheduleGroup existsSchedule, ScheduleGroup newSchedule)
        {
            string[] excludeDatabasebNames;
            if (existsSchedule == null || existsSchedule.UploadLocationLinks == null)
                return;

            bool ftpWasConnected = (existsSchedule.UploadLocationLinks.FirstOrDefault((x) => x.StorageInfo != null && x.StorageInfo.Type == UploadStorageType.Azure) != null);
            if (!ftpWasConnected)
                return;

            bool linksWasRemoved = (newSchedule == null || newSchedule.UploadLocationLinks == null);
            // Example: an old group with Sales and HR and an Azure link, replaced by one that
            // keeps the link with only Sales, excludes HR; if the new group drops the Azure link,
            // both are excluded.
            if (linksWasRemoved || newSchedule.UploadLocationLinks.FirstOrDefault((x) => x.StorageInfo != null && x.StorageInfo.Type == UploadStorageType.Azure) == null)
            {
                excludeDatabasebNames = existsSchedule.Databases.Select((x) => x.DatabaseName).ToArray();
            }
            else
            {
                List<DatabaseToScheduleInfo> removedDatabaseInfos = new List<DatabaseToScheduleInfo>();
                if (existsSchedule != null)
                {
                    foreach (DatabaseToScheduleInfo oDb in existsSchedule.Databases)
                    {
                        if (newSchedule.Databases.FirstOrDefault((x) => x.DatabaseId == oDb.DatabaseId) == null)
                        {
                            removedDatabaseInfos.Add(oDb);
                        }
                    }
                }
                excludeDatabasebNames = removedDatabaseInfos.Select((x) => x.DatabaseName).ToArray();
            }

            // An empty list means no UMS call; a non-empty list also means the old group had at
            // least one database, which the First call below needs.
            if (excludeDatabasebNames == null || excludeDatabasebNames.Length <= 0)
                return;

            // The server is taken from the first old database, and all names go to UMS under that
            // server's name.
            var oSqlServer = _Service.Settings.SqlServers.GetSqlServerWithId(existsSchedule.Databases.Select((x) => x.SqlServerId).First());
            new Thread(delegate()
            {
                UmsAzureRevUploadAdapter umsAdapter = new UmsAzureRevUploadAdapter(_Service.Settings, ErrorManager, ServiceCore.OnDebugInfoRequest, _Service.Settings.DefaultServiceExceptionTimeout, true);
                // Each try logs in again. A failed login is logged and retried; a failed exclude
                // call is retried too. After three failed tries the thread ends and nothing
                // reports the outcome to the caller.
                for (int oTry = 0; oTry < 3; oTry++)
                {
                    var operationResult = umsAdapter.LoginAndHandshake(AgentConnectionReason.CheckFtpConnection);
                    if (operationResult.Type != ResultType.Success)
                    {
                        string resultErr = UmsResultManager.GetShortErrorMessage(operationResult.FailReason);
                        ErrorManager.AddError(resultErr);
                        continue;
                    }

                    operationResult = umsAdapter.ExcludeDatabasesFromBackupSchedule(oSqlServer.Name, excludeDatabasebNames);
                    if (operationResult.Type == ResultType.Success)
                        break;
                }
            })
            { IsBackground = true }.Start();
        }

        /// <summary>
        /// Sums the sizes of the files ScheduleFilesDeletion reports as created by the schedule.
        /// </summary>
        public ServiceQueryResult<long> GetStoredFilesSizeForBackupSchedule(int scheduleGroupId)
        {
            return Do(() =>
                          {
                              ScheduleFilesDeletion filesDeletion = new ScheduleFilesDeletion(_Service.Settings);
                              long fileSizeSum = filesDeletion.GetSumSizeForSchedule(scheduleGroupId);

                              return new ServiceQueryResult<long>
                                         {
                                             Value = fileSizeSum
                                         };
                          });
        }

        /// <summary>
        /// Deletes a schedule group, tells UMS to exclude its databases when it had an Azure link,
        /// and with dropData deletes the files it created and marks them offline. The group is read
        /// before removal because the exclusion needs its databases and links. A file delete error
        /// does not stop the loop; only the last one is logged, and the caller gets a fixed message
        /// that the schedule is gone but some files remain.
        /// </summary>
        public ServiceQueryResult RemoveSchedule(int groupId, int instanceId, bool dropData)
        {
            return Do(() =>
            {
                var oScheduleGroup = _Service.Settings.Schedules.SelectScheduleGroupById(groupId);

                string deleteError = String.Empty;

                _Service.Settings.Schedules.RemoveGroup(groupId);

                InformUmsAboutExcludeDatabasesFromBackupSchedule(oScheduleGroup, null);

                if (dropData)
                {
                    ScheduleFilesDeletion filesDeletion = new ScheduleFilesDeletion(_Service.Settings);

                    var createdFiles = filesDeletion.GetFilesCreatedBySchedule(groupId);
                    foreach (string file in createdFiles)
                    {
                        string fileError = IoWorker.DeleteFile(file);
                        if (!string.IsNullOrEmpty(fileError))
                        {
                            deleteError = fileError;
                        }
                    }

                    // All the schedule's files are marked offline, those whose delete failed
                    // included.
                    filesDeletion.MarkScheduleCreatedFilesAsOffline(groupId);
                }

                InstGuiStateSaver.SetGuiState(EGuiState.Scheduler);
                // true tells the watcher the group is gone; ChangeScheduleStatus passes true in
                // the same place when deactivating.
                _Service.NotifyBackupWatcherAboutChanges(groupId, true);

                if (!string.IsNullOrEmpty(deleteError))
                {
                    const string msg = "The schedule has been successfully deleted, but some backup files were not deleted. Please delete these files manually.";
                    ErrorManager.Log("Error: {0}\r\n{1}", deleteError, msg);

                    return new ServiceQueryResult
                               {
                                   Error = msg,
                                   FailReason = ServiceFailReason.Exception
                               };
                }

                return new ServiceQueryResult();
            });
        }

        /// <summary>
        /// Changes a group's status, notifies the watcher, logs the change and writes an event log
        /// entry. Deactivating also tells UMS to exclude all of the group's databases when it had
        /// an Azure link, because null is passed as the new group. Failures reach the event log
        /// through the exception callback.
        /// </summary>
        public ServiceQueryResult ChangeScheduleStatus(int scheduleGroupId, CommonStatus status)
        {
            return Do(() =>
            {
                _Service.Settings.Schedules.ChangeScheduleStatus(scheduleGroupId, status);
                _Service.NotifyBackupWatcherAboutChanges(scheduleGroupId, status == CommonStatus.Inactive);

                string msg = string.Format("Schedule status was changed: {0}\r\nSchedule details:\r\nId = {1}", status, scheduleGroupId);
                ErrorManager.Log(msg);
                AgentEventLog.Inst.WriteEntry("Backup schedule was modified.", EventLogEntryType.Information, EventId.ChangeScheduleSuccess, EventLogs.TaskCategory.General);

                InstGuiStateSaver.SetGuiState(EGuiState.Scheduler);
                if (status == CommonStatus.Inactive)
                {
                    ScheduleGroup group = _Service.Settings.Schedules.SelectScheduleGroupById(scheduleGroupId);
                    InformUmsAboutExcludeDatabasesFromBackupSchedule(group, null);
                }

                return new ServiceQueryResult();
            }, (ex) =>
                        {
                            AgentEventLog.Inst.WriteEntry
                                (string.Format("An error occurred when attempting to modify backup schedule:\r\n{0}",
                                                ErrorManager.PrepareErrorText(ex, string.Empty)),
                                    EventLogEntryType.Error,
                                    EventId.ChangeScheduleFailed,
                                    EventLogs.TaskCategory.General);

                        }, false);
        }

        #region Options and Settings

        /// <summary>
        /// Returns the configuration option for the item id as a string.
        /// </summary>
        public ServiceQueryResult<string> GetOption(int itemId)
        {
            return Do(() =>
            {
                return new ServiceQueryResult<string> { Value = _Service.Settings.Configuration.GetOption(itemId) };
            });
        }

        /// <summary>
        /// Stores an option. For item 9 the ValidateIntegrity flag is read before and after the
        /// write, and when it changes the validation watcher is started for true or stopped for
        /// false; writing the same value again leaves the watcher alone.
        /// </summary>
        public ServiceQueryResult SetOption(int itemId, string value)
        {
            return Do(() =>
                          {
                              if (itemId == 9)
                              {
                                  bool currentValue = _Service.Settings.Configuration.ValidateIntegrity.GetValue();
                                  _Service.Settings.Configuration.SetOption(itemId, value);
                                  bool newValue = _Service.Settings.Configuration.ValidateIntegrity.GetValue();
                                  if (currentValue != newValue)
                                  {
                                      ErrorManager.Log("Validate Integrity flag value was changed to '{0}'.", newValue);
                                      if (newValue)
                                      {
                                          _Service.ValidationWatcher.Start();
                                      }
                                      else
                                      {
                                          _Service.ValidationWatcher.Stop();
                                      }
                                  }
                              }
                              else
                              {
                                  _Service.Settings.Configuration.SetOption(itemId, value);
                              }

                              return new ServiceQueryResult();
                          });
        }

        #endregion

        /// <summary>
        /// Opens a Windows-authenticated connection to the instance and reports whether it can back
        /// up and restore. Error 18456 is answered with Value false and a message naming the user
        /// cut from the exception text; other SQL errors, and an 18456 message without two single
        /// quotes, are rethrown to Do.
        /// </summary>
        public ServiceQueryResult<bool> IsServiceHasSaPermission(string instance)
        {
            SqlServerInfo oInstance = new SqlServerInfo
            {
                Name = instance,
                WinAuth = true
            };

            return Do(() =>
            {
                try
                {
                    using (SqlAdapter adapter = new SqlAdapter(oInstance))
                    {
                        adapter.Open();
                        return new ServiceQueryResult<bool> { Value = adapter.CanBackupAndRestore() };
                    }
                }
                catch (SqlException ex)
                {
                    if (ex.Number == 18456)
                    {
                        // The user name is taken as the text between the first single quote and
                        // the next one; e.g. Login failed for user 'X'. gives X.
                        int index1 = ex.Message.IndexOf('\'');
                        int index2 = ex.Message.IndexOf('\'', index1 + 1);
                        if (index1 < 0 || index2 < 0)
                        {
                            throw;
                        }
                        string userName = ex.Message.Substring(index1 + 1, index2 - index1 - 1);
                        string processMessage = $"Login failed for user '{userName}'";
                        return new ServiceQueryResult<bool>
                                       {
                                           Value = false,
                                           Error = processMessage
                                       };
                    }
                    throw;
                }
            });
        }

        /// <summary>
        /// Forwards to a new DownloadRestoreWizardHelper, whose result already has the service
        /// result shape; GetDbPropertiesForRestoring does the same.
        /// </summary>
        public ServiceQueryResult<string> CanRestoreWithOptions(ConnectionSettings connectionSettings, RestoringSettings restoringSettings)
        {
            return Do(() =>
            {
                DownloadRestoreWizardHelper restoreWizardHelper = new DownloadRestoreWizardHelper();
                var result = restoreWizardHelper.CanRestoreWithOptions(connectionSettings, restoringSettings);
                return result;
            });
        }

        public ServiceQueryResult<LiveDbProperties> GetDbPropertiesForRestoring(ConnectionSettings connectionSettings)
        {
            return Do(() =>
            {
                DownloadRestoreWizardHelper restoreWizardHelper = new DownloadRestoreWizardHelper();
                var result = restoreWizardHelper.GetDbPropertiesForRestoring(connectionSettings);
                return result;
            });
        }

        /// <summary>
        /// Uses the same connection as IsServiceHasSaPermission but returns the login name SQL
        /// Server reports. On error 18456 the user name cut from the message is returned as Value
        /// with no Error, so the caller gets a name whether or not that account may log in.
        /// </summary>
        public ServiceQueryResult<string> GetAgentServiceUserName(string instance)
        {
            SqlServerInfo oInstance = new SqlServerInfo
            {
                Name = instance,
                WinAuth = true
            };

            return Do(() =>
            {
                using (SqlAdapter adapter = new SqlAdapter(oInstance))
                {
                    try
                    {
                        adapter.Open();
                        return new ServiceQueryResult<string> { Value = adapter.GetSystemUser(ErrorManager) };
                    }
                    catch (SqlException ex)
                    {
                        if (ex.Number == 18456)
                        {
                            int index1 = ex.Message.IndexOf('\'');
                            int index2 = ex.Message.IndexOf('\'', index1 + 1);
                            if (index1 < 0 || index2 < 0)
                            {
                                throw;
                            }
                            string userName = ex.Message.Substring(index1 + 1, index2 - index1 - 1);
                            return new ServiceQueryResult<string> { Value = userName };
                        }
                        throw;
                    }
                }
            }
            );
        }

        /// <summary>
        /// Summarises the last seven days for the instance, the start date being fixed before Do
        /// runs. The general status is Fail if there is any error event, else Warning if any
        /// warning, else Success if any success, else NeverBeenRun. Example: 0 errors, 1 warning
        /// and 5 successes give Warning.
        /// </summary>
        public ServiceQueryResult<SummaryInfo> GetSummaryInfoForInstance(int instanceId)
        {
            DateTime beginDate = DateTime.UtcNow.AddDays(-7.0);
            return Do(() =>
            {
                SummaryInfo info = new SummaryInfo();
                info.Backups = _Service.Settings.Revisions.GetSummaryInfoForInstance(instanceId, beginDate);
                info.Backups.TotalUploadRevisionCount = _Service.Settings.Revisions.GetUploadRevisionCountForInstance(instanceId, beginDate);

                info.Events = _Service.Settings.Events.GetSummaryEventsForInstance(instanceId, beginDate);
                // Overwrites whatever the events section set for this count. Example: 3 revisions
                // and 2 uploads give 5 success events.
                info.Events.TotalSuccessEventsCount = info.Backups.TotalUploadRevisionCount + info.Backups.TotalRevisionCount;

                if (info.Events.TotalErrorCount > 0)
                {
                    info.GeneralStatus = SummaryStatus.Fail;
                }
                else if (info.Events.TotalWarningCount > 0)
                {
                    info.GeneralStatus = SummaryStatus.Warning;
                }
                else if (info.Events.TotalSuccessEventsCount > 0)
                {
                    info.GeneralStatus = SummaryStatus.Success;
                }
                else
                {
                    info.GeneralStatus = SummaryStatus.NeverBeenRun;
                }

                return new ServiceQueryResult<SummaryInfo> { Value = info };
            }
                );
        }

        /// <summary>
        /// Same as GetSummaryInfoForInstance, for one database.
        /// </summary>
        public ServiceQueryResult<SummaryInfo> GetSummaryInfoForDb(int databaseId)
        {
            DateTime beginDate = DateTime.UtcNow.AddDays(-7.0);
            return Do(() =>
            {
                SummaryInfo info = new SummaryInfo();
                info.Backups = _Service.Settings.Revisions.GetSummaryInfoForDb(databaseId, beginDate);
                info.Backups.TotalUploadRevisionCount = _Service.Settings.Revisions.GetUploadRevisionCountForDb(databaseId, beginDate);

                info.Events = _Service.Settings.Events.GetSummaryEventsForDb(databaseId, beginDate);
                info.Events.TotalSuccessEventsCount = info.Backups.TotalUploadRevisionCount + info.Backups.TotalRevisionCount;

                if (info.Events.TotalErrorCount > 0)
                {
                    info.GeneralStatus = SummaryStatus.Fail;
                }
                else if (info.Events.TotalWarningCount > 0)
                {
                    info.GeneralStatus = SummaryStatus.Warning;
                }
                else if (info.Events.TotalSuccessEventsCount > 0)
                {
                    info.GeneralStatus = SummaryStatus.Success;
                }
                else
                {
                    info.GeneralStatus = SummaryStatus.NeverBeenRun;
                }

                return new ServiceQueryResult<SummaryInfo> { Value = info };
            }
            );
        }
        /// <summary>
        /// Records the confirmation through the features updater and raises FeaturesInfo so GUI
        /// sessions reload feature data.
        /// </summary>
        public ServiceQueryResult ConfirmSLA()
        {
            return Do(() =>
                          {
                              _Service.FeaturesUpdater.ConfirmSLA();
                              InstGuiStateSaver.SetGuiState(EGuiState.FeaturesInfo);
                              return new ServiceQueryResult();
                          });
        }

        /// <summary>
        /// Maps a cloud operation result to a service result: any non-Success type becomes an
        /// Exception failure with the short text for its fail reason and a default Value; Success
        /// copies Data into Value.
        /// </summary>
        private ServiceQueryResult<T> ConvertToServiceResult<T>(OperationResult<T> result)
        {
            if (result.Type != ResultType.Success)
            {
                string errorMessage = UmsResultManager.GetShortErrorMessage(result.FailReason);
                return new ServiceQueryResult<T>
                {
                    Error = errorMessage,
                    FailReason = ServiceFailReason.Exception
                };
            }

            return new ServiceQueryResult<T>
                       {
                           Value = result.Data
                       };
        }

        /// <summary>
        /// Same mapping for results without data.
        /// </summary>
        private ServiceQueryResult ConvertToServiceResult(OperationResult result)
        {
            if (result.Type != ResultType.Success)
            {
                string errorMessage = UmsResultManager.GetShortErrorMessage(result.FailReason);
                return new ServiceQueryResult
                {
                    Error = errorMessage,
                    FailReason = ServiceFailReason.Exception
                };
            }

            return new ServiceQueryResult();
        }

        /// <summary>
        /// Logs in to UMS, asks whether the database can be uploaded with the given passphrase hash
        /// and compression, converts the proxy response to the shared type, then maps it to the
        /// service result.
        /// </summary>
        public ServiceQueryResult<bool> TestDbUploadPossibility(string sqlServerName, string databaseName, string passphraseHash, bool compressed)
        {
            return Do(() =>
                          {
                              OperationResult<bool> result1 = BaseUmsWrapper.DoAfterLogin(delegate(ClientUserManagementService ums)
                                                                                              {
                                                                                                  var resp = ums.TestDbUploadPossibility2(sqlServerName,
                                                                                                                           databaseName,
                                                                                                                           passphraseHash,
                                                                                                                           compressed);
                                                                                                  var adapter = new RepoProxy2Common(ErrorManager);
                                                                                                  var converted = adapter.ToSharedType<OperationResultStringOfBoolean, OperationResult<bool>>(resp);
                                                                                                  return converted;
                                                                                              }, _Service.Settings, ErrorManager);

                              // Convert to agent types
                              var result = ConvertToServiceResult(result1);
                              return result;
                          });
        }

        /// <summary>
        /// Checks the passphrase first against the index of the passive location; a non-null answer
        /// is returned as is. Only a null answer leads to asking UMS with the service's stored
        /// credentials.
        /// </summary>
        public ServiceQueryResult<bool> ValidateRevisionPassphrase(int locationId, Guid revisionId, string passphraseHash)
        {
            return this.Do(() =>
            {
                SdfUploadedRevBrowser storBrowser = new SdfUploadedRevBrowser(this.ErrorManager, _Service.Settings, locationId);
                var result = storBrowser.ValidateRevisionPassphrase(revisionId, passphraseHash);
                if (result != null)
                {
                    return result;
                }

                IAuthCredentials credentials = _Service.GetUmsCredentials();
                UmsRevBrowser revBrowser = new UmsRevBrowser(this.ErrorManager, credentials);
                result =  revBrowser.ValidateRevisionPassphrase(revisionId, passphraseHash);

                return result;
            });
        }

        /// <summary>
        /// Runs outside Do, so the access mode is not checked and exceptions reach the caller
        /// directly. A message may come back in Error or in Value; either is returned as Error,
        /// Error first.
        /// </summary>
        public ServiceQueryResult ValidateDbPassphrases(int[] databaseIds, string passphraseHash)
        {
            IAuthCredentials credentials = _Service.GetUmsCredentials();
            UmsRevBrowser umsRevBrowser = new UmsRevBrowser(this.ErrorManager, credentials);
            ServiceQueryResult<string> result = umsRevBrowser.ValidateDbPassphrases(databaseIds, passphraseHash);
            return new ServiceQueryResult
            {
                FailReason = result.FailReason,
                Error = !string.IsNullOrEmpty(result.Error) ? result.Error : result.Value
            };
        }

        /// <summary>
        /// Passes ignoreMaintenanceMode, so versions can be read in any access mode and before Init
        /// has run; the body uses only static data.
        /// </summary>
        public VersionQueryResult GetVersions()
        {
            return Do(() =>
                          {
                              VersionQueryResult version = new VersionQueryResult
                                                               {
                                                                   Version = AppInfo.Version,
                                                                   InterfaceVersion = ServerInterfaceVersion.Current,
                                                                   BackwardInterfaceVersion = ServerInterfaceVersion.Backward,
                                                               };

                              return version;
                          }, null, true);
        }

        /// <summary>
        /// A change of port or of the local-only flag is not applied here: after checking that a
        /// new port is free, the settings are handed to ServiceCore.Instance.NewConfigSettings.
        /// When both stay the same, firewall rules and the config file are updated at once with the
        /// other settings. Example: port 8000 to 8001 with 8001 in use gives an error; with 8001
        /// free the settings are handed over.
        /// </summary>
        public ServiceQueryResult SetConfigSettings(AgentConfigSettings settings)
        {
            return Do(() =>
                          {
                              AgentConfig config = new AgentConfig();
                              config.Load();
                              if (config.Port != settings.Port || config.OnlyLocalConnection != settings.OnlyLocalConnection)
                              {
                                  
                                  // The port check runs only when the port itself changes;
                                  // flipping just the local-only flag skips it.
                                  if (config.Port != settings.Port && !RemotingServerHelper.ValidatePortAvailable(settings.Port))
                                  {
                                      return new ServiceQueryResult
                                                 {
                                                     Error = string.Format("Port {0} is already being used by another application.", settings.Port),
                                                     FailReason = ServiceFailReason.Exception
                                                 };
                                  }

                                  ServiceCore.Instance.NewConfigSettings = settings;
                              }
                              else
                              {
                                  // The firewall changes are worked out from the loaded config and
                                  // the new settings before config.Apply overwrites the old
                                  // values.
                                  FirewallSettingsChanger firewallChanger = new FirewallSettingsChanger(ServiceCore.Instance.CoreErrorManager);
                                  firewallChanger.ApplyChanges(config, settings);
                                  config.Apply(settings);
                              }
                              return new ServiceQueryResult();
                          });
        }

        public ServiceQueryResult<ErrorItem[]> GetLastErrors(int instanceId, int databaseId, HistoryRange dateRange)
        {
            return Do(() =>
                          {
                              List<ErrorItem> errors;
                              // A positive databaseId selects that database's errors; 0 or less
                              // selects the instance's.
                              if (databaseId > 0)
                              {
                                  errors = _Service.Settings.LastErrors.GetLastErrorsForDb(databaseId, dateRange);
                              }
                              else
                              {
                                  errors = _Service.Settings.LastErrors.GetLastErrorsForInstance(instanceId, dateRange);
                              }

                              return new ServiceQueryResult<ErrorItem[]>
                                         {
                                             Value = errors.ToArray()
                                         };
                          });
        }

        /// <summary>
        /// crc32 and the range are passed through to pick out which errors to dismiss.
        /// </summary>
        public ServiceQueryResult DismissErrors(int instanceId, int databaseId, int crc32, HistoryRange dateRange)
        {
            return Do(() =>
                          {
                              _Service.Settings.LastErrors.Dismiss(instanceId, databaseId, crc32, dateRange);

                              return new ServiceQueryResult();
                          });
        }

        #region Restore section

        /// <summary>
        /// Forwards to a new RestoreStarter, whose result already has the service result shape.
        /// </summary>
        public ServiceQueryResult<BackupFileInfo[]> GetDataFilesForRevision(ConfigurationRestore config)
        {
            return Do(() =>
                          {
                              RestoreStarter starter = new RestoreStarter();
                              var result = starter.GetDataFilesForRevision(config);
                              return result;
                          });
        }

        #endregion

        #region Notification

        /// <summary>
        /// Saves notification settings, and the e-mail settings when given, then lets the service
        /// start or stop its notification thread according to what is now stored.
        /// </summary>
        public ServiceQueryResult ApplyNotificationSettings(TransNotificationSettings settings)
        {
            return Do(() =>
                          {
                              _Service.Settings.Notifications.Apply(settings);
                              if (settings.EmailSettings != null)
                              {
                                  _Service.Settings.EmailSettings.Apply(settings.EmailSettings);
                              }

                              _Service.StartOrStopNotificationThread();
                              return new ServiceQueryResult();
                          });
        }

        public ServiceQueryResult ApplyEmailSettings(TransEmailSettings emailSettings)
        {
            return Do(() =>
            {
                // A null argument skips the save, but the notification thread is still
                // re-evaluated.
                if (emailSettings != null)
                {
                    _Service.Settings.EmailSettings.Apply(emailSettings);
                }

                _Service.StartOrStopNotificationThread();

                return new ServiceQueryResult();
            });
        }

        public ServiceQueryResult<TransEmailSettings> GetEmailSettings()
        {
            return Do(() =>
            {
                TransEmailSettings settings = _Service.Settings.EmailSettings.Select();
                return new ServiceQueryResult<TransEmailSettings>
                {
                    Value = settings
                };
            });
        }


        public ServiceQueryResult<TransNotificationSettings> GetNotificationSettings()
        {
            return Do(() =>
                          {
                              TransNotificationSettings settings = _Service.Settings.Notifications.Select(true);

                              return new ServiceQueryResult<TransNotificationSettings>
                              {
                                  Value = settings
                              };
                          });
        }

        /// <summary>
        /// Keeps the part before the first backslash of an instance name. Example: SRV01\SQLEXPRESS
        /// gives SRV01; a name without a backslash comes back unchanged.
        /// </summary>
        private static string ExtractHostFromInstanceName(string host)
        {
            int index = host.IndexOf('\\');
            if (index >= 0)
                host = host.Substring(0, index);
            return host;
        }


        /// <summary>
        /// Sends a test error notification to each address in toEmails. The host named in it is
        /// that of the first active SQL Server registration, or the machine name when none is
        /// active. Addresses are split on semicolons with empty parts dropped, and each send error
        /// is appended on its own line; a non-empty result fails the call. Example: a@x;;b@y sends
        /// twice.
        /// </summary>
        public ServiceQueryResult SendTestMessage(TransEmailSettings settings, string toEmails)
        {
            return Do(() =>
            {
                NotificationSenderFactory sndFactory = new NotificationSenderFactory();
                NotificationTextBuilder msgBuilder = _Service.NotificationBuilder;

                string host;

                var sqlServerList = _Service.Settings.SqlServers.SelectAllSqlServers(true);
                if (sqlServerList.Count == 0)
                {
                    host = Environment.MachineName;
                }
                else
                {
                    host = ExtractHostFromInstanceName(sqlServerList[0].Name);
                }

                NotificationMessage message = msgBuilder.GetTestMessage(NotificationMessageType.Error, host, settings);

                // The sender is built from the settings under test, not the stored ones.
                BaseNotificationSender emailSender = sndFactory.GetSender(null, settings, _Service.Settings, ErrorManager, false);

                string[] emails = toEmails.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

                string errorMessage = String.Empty;
                foreach (var email in emails)
                {
                    string errMsg = emailSender.Send(email, message);
                    if (!String.IsNullOrEmpty(errMsg))
                    {
                        errorMessage += errMsg + Environment.NewLine;
                    }
                }

                if (String.IsNullOrEmpty(errorMessage))
                {
                    return new ServiceQueryResult();
                }

                return new ServiceQueryResult
                {
                    Error = errorMessage,
                    FailReason = ServiceFailReason.Exception
                };
            });
        }

        #endregion

        #region File system interface

        /// <summary>
        /// Lists the service machine's drives, name and type only.
        /// </summary>
        public ServiceQueryResult<TransDriveInfo[]> GetDrives()
        {
            return Do(() =>
            {
                var items = DriveInfo.GetDrives();
                TransDriveInfo[] result = new TransDriveInfo[items.Length];
                for (int i = 0; i < items.Length; i++)
                {
                    TransDriveInfo info = new TransDriveInfo()
                    {
                        Name = items[i].Name,
                        Type = items[i].DriveType
                    };
                    result[i] = info;
                }
                return new ServiceQueryResult<TransDriveInfo[]>
                {
                    Value = result
                };
            });
        }

        /// <summary>
        /// Lists a folder on the service machine. A path that does not exist is walked up to its
        /// nearest existing ancestor, whose content is returned with that ancestor as Folder; Value
        /// is null for an empty path or when no ancestor exists. type is a flag set choosing
        /// folders, files or both, and hidden items are dropped unless includeHidden.
        /// </summary>
        public ServiceQueryResult<TransFolderContent> GetFolderContent(string folder, TransFileSystemItemType type, string pattern, bool includeHidden)
        {
            return Do(() =>
            {
                if (string.IsNullOrEmpty(folder))
                {
                    return new ServiceQueryResult<TransFolderContent> { Value = null };
                }

                // The trailing backslash makes the first GetDirectoryName step strip only that
                // backslash. Example: C:\data\missing\ becomes C:\data\missing, then C:\data if
                // missing does not exist.
                if (!folder.EndsWith(@"\"))
                {
                    folder = folder + @"\";
                }

                while (!Directory.Exists(folder))
                {
                    // At a root such as C:\ GetDirectoryName returns null, which ends the walk
                    // with Value null.
                    folder = Path.GetDirectoryName(folder);
                    if (string.IsNullOrEmpty(folder))
                    {
                        return new ServiceQueryResult<TransFolderContent> { Value = null };
                    }
                }

                List<TransFileSystemItem> items = new List<TransFileSystemItem>();
                DirectoryInfo info = new DirectoryInfo(folder);
                if ((type & TransFileSystemItemType.Folder) != 0)
                {
                    DirectoryInfo[] subDirs = info.GetDirectories();

                    foreach (DirectoryInfo subDir in subDirs)
                    {
                        if (!includeHidden && (subDir.Attributes & FileAttributes.Hidden) != 0)
                            continue;

                        TransFileSystemItem item = new TransFileSystemItem
                        {
                            Name = subDir.Name,
                            Type = TransFileSystemItemType.Folder,
                            LastModified = subDir.LastWriteTime,
                            Hidden = ((subDir.Attributes & FileAttributes.Hidden) != 0)
                        };
                        items.Add(item);
                    }
                }

                if ((type & TransFileSystemItemType.File) != 0)
                {

                    FileInfo[] files;
                    // With no pattern every file is listed.
                    if (!string.IsNullOrEmpty(pattern))
                    {
                        files = info.GetFiles(pattern);
                    }
                    else
                    {
                        files = info.GetFiles();
                    }

                    foreach (FileInfo file in files)
                    {
                        if (!includeHidden && (file.Attributes & FileAttributes.Hidden) != 0)
                            continue;

                        TransFileSystemItem item = new TransFileSystemItem
                        {
                            Name = file.Name,
                            Type = TransFileSystemItemType.File,
                            LastModified = file.LastWriteTime,
                            Size = file.Length,
                            Hidden = ((file.Attributes & FileAttributes.Hidden) != 0)
                        };
                        items.Add(item);
                    }
                }

                // The returned Folder has no trailing backslash; e.g. C:\data\ becomes C:\data and
                // C:\ becomes C:.
                if (!string.IsNullOrEmpty(folder))
                {
                    folder = folder.TrimEnd('\\');
                }

                return new ServiceQueryResult<TransFolderContent>
                {
                    Value = new TransFolderContent
                    {
                        Items = items.ToArray(),
                        Folder = folder
                    }
                };
            });
        }

        /// <summary>
        /// Forwards to IoWorker.CanWriteToFolder.
        /// </summary>
        public ServiceQueryResult<bool> CanWriteToFolder(string folder)
        {
            return Do(() =>
            {
                bool result = IoWorker.CanWriteToFolder(folder);
                return new ServiceQueryResult<bool>
                {
                    Value = result
                };
            });
        }

        public ServiceQueryResult<bool> IsPathExists(string path, bool isFile)
        {
            return Do(() =>
            {
                bool exists;
                if (isFile)
                {
                    exists = File.Exists(path);
                }
                else
                {
                    exists = Directory.Exists(path);
                }

                return new ServiceQueryResult<bool>
                {
                    Value = exists
                };
            });
        }

        /// <summary>
        /// Renames or moves a subfolder of rootFolder; errors such as an existing target reach the
        /// caller through Do.
        /// </summary>
        public ServiceQueryResult RenameFolder(string rootFolder, string from, string to)
        {
            return Do(() =>
            {
                string path = Path.Combine(rootFolder, from);
                string newPath = Path.Combine(rootFolder, to);
                Directory.Move(path, newPath);
                return new ServiceQueryResult();
            });
        }

        /// <summary>
        /// CreateDirectory also creates missing parent folders and does nothing when the folder
        /// already exists.
        /// </summary>
        public ServiceQueryResult CreateNewFolder(string folderName)
        {
            return Do(() =>
            {
                Directory.CreateDirectory(folderName);
                return new ServiceQueryResult();
            });
        }

        public ServiceQueryResult<string> CanSaveDownloadedFilesToFolder(string folder)
        {
            return Do(() =>
            {
                DownloadRestoreWizardHelper restoreWizardHelper = new DownloadRestoreWizardHelper();
                var result = restoreWizardHelper.CanSaveDownloadedFilesToFolder(folder);
                return result;
            });
        }

        /// <summary>
        /// Deletes a file or an empty folder named item.Name inside folder. A folder with content
        /// makes Directory.Delete throw, which Do turns into a failure; an item of any other type
        /// is left alone and success is returned.
        /// </summary>
        public ServiceQueryResult DeleteFileSystemItem(string folder, TransFileSystemItem item)
        {
            return Do(() =>
            {
                if (string.IsNullOrEmpty(folder))
                {
                    return new ServiceQueryResult
                    {
                        Error = "Path is empty",
                        FailReason = ServiceFailReason.Exception
                    };
                }

                // Trailing backslashes are trimmed before joining; e.g. C:\data\ and a.bak give
                // C:\data\a.bak.
                string path = string.Join(@"\", folder.TrimEnd(new[] { '\\' }), item.Name);

                switch (item.Type)
                {
                    case TransFileSystemItemType.File:
                        {
                            File.Delete(path);
                        }
                        break;
                    case TransFileSystemItemType.Folder:
                        {
                            Directory.Delete(path);
                        }
                        break;
                }

                return new ServiceQueryResult();
            });
        }

        #endregion

        /// <summary>
        /// Account name of the service process, as UserEnvironment reports it.
        /// </summary>
        public ServiceQueryResult<string> GetServiceUserName()
        {
            return Do(() =>
            {
                string userName = UserEnvironment.GetServiceUserName();
                return new ServiceQueryResult<string>
                {
                    Value = userName
                };
            });
        }

        /// <summary>
        /// Current UTC offset of the service machine in ticks. Example: UTC+2 gives 72,000,000,000
        /// (2 hours x 3,600 s x 10,000,000 ticks).
        /// </summary>
        public ServiceQueryResult<long> GetTimeZoneOffset()
        {
            return Do(() =>
            {
                TimeSpan result = TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now);
                return new ServiceQueryResult<long>
                {
                    Value = result.Ticks
                };
            });
        }

        /// <summary>
        /// Tries a login with the given credentials against the authentication service named in
        /// settings. NotAuthorized gets a message about credentials of another account; other
        /// failures get the short text for their reason, and Value is true only on success.
        /// </summary>
        public ServiceQueryResult<bool> ValidateUmsConnection(string login, string password)
        {
            return Do(() =>
                          {
                              ServiceFactory factory = new ServiceFactory();
                              IAuthService authService = factory.CreateAuthService(_Service.Settings.AuthenticationServiceURL, 0);
                              LoginResult result = authService.Login(_Service.Settings.AgentID, AppInfo.Version, login, password);
                              if (result.Type != ResultType.Success)
                              {
                                  if (result.FailReason == UmsFailReason.NotAuthorized)
                                  {
                                      return new ServiceQueryResult<bool>
                                      {
                                          Value = false,
                                          Error = "You have specified credentials of a different GalviRen Backup account. To link agent to this account please deactivate the agent (Help > Deactivate) and activate again with new credentials."
                                      };
                                  }
                              }

                              return new ServiceQueryResult<bool>
                              {
                                  Value = result.Type == ResultType.Success,
                                  Error = result.Type == ResultType.Success ? string.Empty : UmsResultManager.GetShortErrorMessage(result.FailReason)
                              };
                          });
        }

        /// <summary>
        /// Builds banner messages for the given instances from settings and features info.
        /// </summary>
        public ServiceQueryResult<BannerMessage[]> GetBannerMessages(int[] instanceIds)
        {
            return Do(() =>
            {
                BannerGenerator bannerGenerator = new BannerGenerator(_Service.Settings, _Service.FeaturesInfo);
                var banners = bannerGenerator.GetAllBanners(instanceIds);

                return new ServiceQueryResult<BannerMessage[]> { Value = banners.ToArray() };
            });
        }

        /// <summary>
        /// Only the first task in the XML is queued; the queue manager is then started so it picks
        /// the task up.
        /// </summary>
        public ServiceQueryResult EnqueueTask(string xmlActions)
        {
            return Do(() =>
            {
                var task = XmlTaskWorker.ReadFirstTask(xmlActions);
                this._Service.Settings.TaskQueue.Insert(task);
                this._Service.QueueManager.Start();
                return new ServiceQueryResult();
            });
        }


        /// <summary>
        /// Returns the task and its post actions as one XML list, the task first; an unknown id
        /// gives an Exception failure naming it.
        /// </summary>
        public ServiceQueryResult<string> GetAllActions(int taskId)
        {
            return Do(() =>
            {
                var task = this._Service.Settings.TaskQueue.GetTaskById(taskId);
                if (task == null)
                {
                    return new ServiceQueryResult<string>
                    {
                        Error = $"Task with Id={taskId} was not found",
                        FailReason = ServiceFailReason.Exception
                    };
                }

                var actions = XmlTaskWorker.ReadTasks(task.PostActions);
                actions.Insert(0, task);
                var result = XmlTaskWorker.ToXml(actions, false);
                return new ServiceQueryResult<string> { Value = result };
            });
        }

        /// <summary>
        /// Replaces the task's post actions and starts queue processing again.
        /// </summary>
        public ServiceQueryResult ModifyPostAction(int taskId, string xmlActions)
        {
            return Do(() =>
            {
                this._Service.Settings.TaskQueue.ModifyPostActions(taskId, xmlActions);
                this._Service.QueueManager.Start();

                return new ServiceQueryResult();
            });
        }


        /// <summary>
        /// SQL Servers with uploads, queried from UMS with the service's stored credentials.
        /// </summary>
        public ServiceQueryResult<UmsSqlServerInfo[]> GetUploadedSqlServers()
        {
            return Do(() =>
            {
                IAuthCredentials credentials = _Service.GetUmsCredentials();
                UmsRevBrowser umsRevBrowser = new UmsRevBrowser(this.ErrorManager, credentials);
                return umsRevBrowser.GetAvailableSqlServers();
            });
        }

        /// <summary>
        /// Uploaded revisions of one database from UMS; the count, date and type filters are passed
        /// through.
        /// </summary>
        public ServiceQueryResult<CloudRevisionInfo[]> GetUploadedRevisions(int databaseId, int maxRevCount, DateTime startDate, DateTime endDate, BackupTypeFilter backupType)
        {
            return Do(() =>
            {
                IAuthCredentials credentials = _Service.GetUmsCredentials();
                UmsRevBrowser umsRevBrowser = new UmsRevBrowser(this.ErrorManager, credentials);
                return umsRevBrowser.GetUploadedRevisions(databaseId, maxRevCount, startDate, endDate, backupType);
            });
        }

        /// <summary>
        /// The same two queries answered from the local index of a passive location, selected by
        /// location id.
        /// </summary>
        public ServiceQueryResult<UmsSqlServerInfo[]> GetUploadedSqlServers_OnPassiveLocation(int locationId)
        {
            return Do(() =>
            {
                SdfUploadedRevBrowser storBrowser = new SdfUploadedRevBrowser(this.ErrorManager, _Service.Settings, locationId);
                return storBrowser.GetAvailableSqlServers();
            });
        }

        public ServiceQueryResult<CloudRevisionInfo[]> GetUploadedRevisions_OnPassiveLocation(int locationId, int databaseId, int maxRevCount, DateTime startDate, DateTime endDate, BackupTypeFilter backupType)
        {
            return Do(() =>
            {
                SdfUploadedRevBrowser storBrowser = new SdfUploadedRevBrowser(this.ErrorManager, _Service.Settings, locationId);
                return storBrowser.GetUploadedRevisions(databaseId, maxRevCount, startDate, endDate, backupType);
            });
        }

        /// <summary>
        /// Runs outside Do. Builds a summary text for every completed taskset id stored in the
        /// session's GUI state and then clears that list, so each completion is handed to a session
        /// once. A session whose list is null gets an empty array.
        /// </summary>
        public ServiceQueryResult<string[]> GetTasksetCompletionNotifications(Guid sessionId)
        {
            var guiState = InstGuiStateSaver.GetStateObject(sessionId);
            var res = new List<string>();
            if (guiState.CompletedTasksetIds != null)
            {
                foreach (var id in guiState.CompletedTasksetIds)
                {
                    var builder = new NotificationTextBuilder(ErrorManager, _Service.Settings, null);
                    var summary = builder.GetTaskSetSummary(id);
                    res.Add(summary);
                }
                guiState.CompletedTasksetIds.Clear();
            }
            return new ServiceQueryResult<string[]> { Value = res.ToArray() };
        }

        /// <summary>
        /// Forwards the new status of a download task to the queue manager.
        /// </summary>
        public ServiceQueryResult ChangeDownloadStatus(int taskId, UniversalTaskStatus status)
        {
            return Do(() =>
            {
                _Service.QueueManager.ChangeDownloadStatus(taskId, status);

                return new ServiceQueryResult();
            });
        }

        /// <summary>
        /// An empty array is returned while the service has no queue manager;
        /// GetDownloadRevisionStates does the same.
        /// </summary>
        public ServiceQueryResult<QueuedTaskInfo[]> GetRestoreRevisionStates()
        {
            return Do(() =>
                          {
                              if (this._Service.QueueManager == null)
                              {
                                  return new ServiceQueryResult<QueuedTaskInfo[]>
                                  {
                                      Value = new QueuedTaskInfo[] { }
                                  };
                              }

                              var states = _Service.QueueManager.GetRestoreRevisionStates();

                              return new ServiceQueryResult<QueuedTaskInfo[]>
                              {
                                  Value = states
                              };
                          });
        }

        public ServiceQueryResult<QueuedTaskInfo[]> GetDownloadRevisionStates()
        {
            return Do(() =>
                          {
                              if (this._Service.QueueManager == null)
                              {
                                  return new ServiceQueryResult<QueuedTaskInfo[]>
                                  {
                                      Value = new QueuedTaskInfo[] { }
                                  };
                              }

                              var states = _Service.QueueManager.GetDownloadRevisionStates();

                              return new ServiceQueryResult<QueuedTaskInfo[]>
                              {
                                  Value = states
                              };
                          });
        }

        /// <summary>
        /// Checks a target file for a download: an active queued task using the file gives an Error
        /// message, an existing file gives a Warning asking to overwrite, otherwise Success with an
        /// empty message. The task check comes first, so a file that exists and is in use reports
        /// Error.
        /// </summary>
        public ServiceQueryResult<TypedMessage> HasActiveTasksForThisFile(string filename)
        {
            return Do(() =>
                          {
                              TypedMessage msg;
                              bool hasTasksWithTheFile = _Service.Settings.TaskQueue.HasActiveTasksForThisFile(filename);
                              if (hasTasksWithTheFile)
                              {
                                  const string messageNotEnoughRights = "The access to specified file is denied.";
                                  msg = new TypedMessage
                                            {
                                                Type = EventsType.Error,
                                                Message = messageNotEnoughRights
                                            };
                              }
                              else
                                  if (File.Exists(filename))
                                  {
                                      const string messageFileExist = "The specified file is exist. Do you want to overwrite the file?";
                                      msg = new TypedMessage
                                                {
                                                    Type = EventsType.Warning,
                                                    Message = messageFileExist
                                                };
                                  }
                                  else
                                  {
                                      const string messageSuccess = "";
                                      msg = new TypedMessage
                                                {
                                                    Type = EventsType.Success,
                                                    Message = messageSuccess
                                                };
                                  }

                              return new ServiceQueryResult<TypedMessage> { Value = msg };
                          });
        }

        /// <summary>
        /// Removes the task through the queue manager.
        /// </summary>
        public ServiceQueryResult DeleteDownloadFromList(int taskId)
        {
            return Do(() =>
                          {
                              _Service.QueueManager.DeleteTask(taskId);

                              return new ServiceQueryResult { };
                          });
        }

        /// <summary>
        /// Looks in the local index first, with location id 0; only when it returns no file list
        /// (Value null) is UMS asked.
        /// </summary>
        public ServiceQueryResult<BackupFileInfo[]> GetRevisionFileList(UploadStorageType locationType, Guid revisionId)
        {
            return Do(() =>
            {
                SdfUploadedRevBrowser storBrowser = new SdfUploadedRevBrowser(this.ErrorManager, _Service.Settings, 0);
                var filesResult = storBrowser.GetRevisionDataFiles(locationType, revisionId);
                if (filesResult.Value != null)
                {
                    return filesResult;
                }

                IAuthCredentials credentials = _Service.GetUmsCredentials();
                UmsRevBrowser umsRevBrowser = new UmsRevBrowser(this.ErrorManager, credentials);
                var umsResult = umsRevBrowser.GetRevisionDataFiles(locationType, revisionId);

                return umsResult;
            });
        }

        public ServiceQueryResult<DbDataFilesInfo[]> GetDataFilesForDbs(ScheduledRestoreTask task)
        {
            return Do(() =>
            {
                // Cloud sources are answered by UMS; any other source type is read by
                // DataFilesDigger from local data, one entry per database.
                if (task.SourceType == RevSourceType.Cloud)
                {
                    IAuthCredentials credentials = _Service.GetUmsCredentials();
                    UmsRevBrowser umsRevBrowser = new UmsRevBrowser(this.ErrorManager, credentials);
                    var filesResult = umsRevBrowser.GetDataFilesForDbs(task);
                    return filesResult;
                }
                else
                {
                    DataFilesDigger digger = new DataFilesDigger(ErrorManager, task);
                    var files = digger.GetDataFiles();

                    return new ServiceQueryResult<DbDataFilesInfo[]>
                    {
                        Value = files.Values.ToArray()
                    };
                }
            });
        }

        /// <summary>
        /// Value is true when the chain creator returns no message; a message is returned as Error
        /// with fail reason Exception.
        /// </summary>
        public ServiceQueryResult<bool> CanDownloadRevisionSetFromFtp(Guid revisionId, int locationId)
        {
            return Do(() =>
            {
                RevChainCreator chainCreator = new RevChainCreator(_Service.Settings);
                var message = chainCreator.CanDownloadRevisionSet(revisionId, locationId);

                return new ServiceQueryResult<bool>
                {
                    Value = string.IsNullOrEmpty(message),
                    Error = message,
                    FailReason = string.IsNullOrEmpty(message) ? ServiceFailReason.None : ServiceFailReason.Exception
                };
            });
        }

        #region Skip revision dealing

        /// <summary>
        /// Marks the revision skipped for upload. When its upload links do not change the call ends
        /// with success and nothing else happens; otherwise a running upload of the revision is
        /// broken off, the skip is logged as a minor error and HistorySummary is raised for the
        /// GUI.
        /// </summary>
        public ServiceQueryResult SkipUploadRevision(Guid revisionId)
        {
            return Do(() =>
                          {
                              SettingsStorage settings = _Service.Settings;

                              bool rev2LocChanged = settings.Revisions.SkipRevision(revisionId, 0, settings.Databases);
                              if (!rev2LocChanged)
                              {
                                  return new ServiceQueryResult();
                              }

                              // With no upload thread manager only the stored state changes.
                              if (_Service.UploadThreadManager != null)
                              {
                                  _Service.UploadThreadManager.BreakAndSkip(revisionId);
                              }
                              ErrorManager.AddError(ErrorSeverityType.Minor, "Revision {0} was skipped", revisionId);

                              InstGuiStateSaver.SetGuiState(EGuiState.HistorySummary);

                              return new ServiceQueryResult();
                          });
        }

        /// <summary>
        /// Reads the revision info needed for the decision and lets SkipMessageBuilder produce the
        /// message, taking the features info into account.
        /// </summary>
        public ServiceQueryResult<TypedMessage> CanSkipUploadRevision(Guid revisionId)
        {
            return Do(() =>
            {
                var revInfo = _Service.Settings.Revisions.GetInfoForUploadSkip(revisionId, 1);

                SkipMessageBuilder msgBuilder = new SkipMessageBuilder(ErrorManager, _Service.Settings);
                var result = msgBuilder.CanSkipUploadRevision(revInfo, _Service.FeaturesInfo);

                return new ServiceQueryResult<TypedMessage>
                {
                    Value = result
                };
            });
        }
        #endregion

        #region ServiceManager locations interface implementation

        /// <summary>
        /// All stored upload locations.
        /// </summary>
        public ServiceQueryResult<UploadLocationInfo[]> GetUploadLocations()
        {
            return Do(() =>
                          {
                              List<UploadLocationInfo> locations = _Service.Settings.UploadLocations.SelectAll();
                              return new ServiceQueryResult<UploadLocationInfo[]>()
                              {
                                  Value = locations.ToArray()
                              };
                          }
                );
        }

        public ServiceQueryResult SaveUploadLocation(UploadLocationInfo info)
        {
            return Do(() =>
                          {
                              _Service.Settings.UploadLocations.Save(info);
                              return new ServiceQueryResult();
                          });
        }

        /// <summary>
        /// The section either removes the location or blocks it, as it decides.
        /// </summary>
        public ServiceQueryResult RemoveUploadLocation(int locationId)
        {
            return Do(() =>
                          {
                              _Service.Settings.UploadLocations.RemoveOrBlock(locationId);
                              return new ServiceQueryResult();
                          });
        }

        /// <summary>
        /// Tests an upload location. Azure returns success with no check. FTP connects, checks that
        /// the root folder exists when one is set, writes a one-byte test.tst and deletes it, so
        /// both write and delete are exercised. Socket failures, also when wrapped in an
        /// IOException, come back as a readable failure; other errors reach Do. Any other type
        /// throws NotSupportedException, which Do turns into a failure.
        /// </summary>
        public ServiceQueryResult TestUploadConnection(UploadLocationInfo info)
        {
            return Do(() =>
                          {
                              switch (info.Type)
                              {
                                  case UploadStorageType.Azure:
                                      return new ServiceQueryResult();
                                  case UploadStorageType.FTP:
                                      {
                                          FtpUploadStorage uploadStorage = (FtpUploadStorage)BaseUploadStorage.CreateFrom(info.Id, info.Type, info.XmlParameters);
                                          try
                                          {
                                              using (FtpClient client = FtpUploader.CreateFtpClient(uploadStorage))
                                              {
                                                  if (!string.IsNullOrEmpty(uploadStorage.RootPath))
                                                  {
                                                      bool folderExists = client.DirectoryExists(uploadStorage.RootPath);
                                                      if (!folderExists)
                                                      {
                                                          return new ServiceQueryResult
                                                          {
                                                              Error = $"The {uploadStorage.RootPath.TrimEnd('/')} folder does not exist on the FTP server.",
                                                              FailReason = ServiceFailReason.Exception
                                                          };
                                                      }
                                                  }

                                                  // RootPath is prefixed directly, so it must end with
                                                  // a slash to name a file inside it; e.g. /backups/
                                                  // gives /backups/test.tst, and an empty RootPath
                                                  // gives test.tst.
                                                  string nameOfFileForCheck = uploadStorage.RootPath + "test.tst";
                                                  using (Stream stream = client.OpenWrite(nameOfFileForCheck))
                                                  {
                                                      stream.WriteByte(1);
                                                  }
                                                  client.DeleteFile(nameOfFileForCheck);
                                                  return new ServiceQueryResult();
                                              }
                                          }
                                          catch (SocketException ex)
                                          {
                                              return new ServiceQueryResult
                                              {
                                                  Error = $"Test connection failed!\r\n\r\n{ex.Message}",
                                                  FailReason = ServiceFailReason.Exception
                                              };
                                          }
                                          catch (IOException ioException)
                                          {
                                              // Only an IOException caused by a socket error gets
                                              // the connection message; any other is rethrown for
                                              // Do to report.
                                              if (ioException.InnerException is SocketException)
                                              {
                                                  return new ServiceQueryResult
                                                  {
                                                      Error = $"Test connection failed!\r\n\r\n{ioException.Message}",
                                                      FailReason = ServiceFailReason.Exception
                                                  };
                                              }
                                              throw;
                                          }
                                      }
                                  default:
                                      throw new NotSupportedException(info.Type.ToString());
                              }
                          }
                );
        }

        /// <summary>
        /// Checks that a folder exists on a stored FTP location. The location is cast to the FTP
        /// type, so a location of another type throws and Do reports it; socket failures give an
        /// Unable connect message.
        /// </summary>
        public ServiceQueryResult ValidateFtpFolder(int locationId, string folder)
        {
            return Do(() =>
            {
                var uploadLocation = _Service.Settings.UploadLocations.GetUploadLocationById(locationId);
                var uploadStorage = (FtpUploadStorage)uploadLocation;
                try
                {
                    using (FtpClient client = FtpUploader.CreateFtpClient(uploadStorage))
                    {
                        bool folderExists = client.DirectoryExists(folder);
                        if (!folderExists)
                        {
                            return new ServiceQueryResult
                            {
                                Error = $"The {folder} folder does not exist on the {uploadStorage.Host} server.",
                                FailReason = ServiceFailReason.Exception
                            };
                        }

                        return new ServiceQueryResult();
                    }
                }
                catch (SocketException ex)
                {
                    return new ServiceQueryResult
                    {
                        Error = $"Unable connect to remote server.\r\n\r\n{ex.Message}",
                        FailReason = ServiceFailReason.Exception
                    };
                }
                catch (IOException ioException)
                {
                    if (ioException.InnerException is SocketException)
                    {
                        return new ServiceQueryResult
                        {
                            Error = $"Unable connect to remote server.\r\n\r\n{ioException.Message}",
                            FailReason = ServiceFailReason.Exception
                        };

                    }
                    throw;
                }
            }
            );
        }

        /// <summary>
        /// The schedule's upload links, with false passed through to the section.
        /// </summary>
        public ServiceQueryResult<Schedule2UploadLocationInfo[]> SelectLocationsForSchedule(int groupId)
        {
            return Do(() =>
            {
                var links = _Service.Settings.Schedule2Locations.SelectForSchedule(groupId, false);
                return new ServiceQueryResult<Schedule2UploadLocationInfo[]>()
                {
                    Value = links.ToArray()
                };
            });
        }

        #endregion ServiceManager locations interface implementation

        #region Inline verification

        /// <summary>
        /// Forwards to InlineVerificationExecutor, whose result already has the service result
        /// shape.
        /// </summary>
        public ServiceQueryResult<VerifyAfterDownloadRevInfo> GetRevFileInfo(string path, Guid revisionId)
        {
            return Do(() =>
            {
                InlineVerificationExecutor verifyExecutor = new InlineVerificationExecutor(ErrorManager);
                var result = verifyExecutor.GetRevFileInfo(path, revisionId);
                return result;
            });
        }

        /// <summary>
        /// This and the next two methods read storage file info for restore, content view and
        /// revision details; only the content view extractor needs settings.
        /// </summary>
        public ServiceQueryResult<RevFileInfo_Restore> GetRevFileInfo_Restore(string filePath)
        {
            return Do(() =>
            {
                FileInfoExtractor_Restore extractor = new FileInfoExtractor_Restore();
                return extractor.GetStorageFileInfo(filePath);
            });
        }

        public ServiceQueryResult<RevFileInfo_ViewContent> GetRevFileInfo_ViewContent(string filePath)
        {
            return Do(() =>
            {
                FileInfoExtractor_ViewContent extractor = new FileInfoExtractor_ViewContent(_Service.Settings);
                return extractor.GetStorageFileInfo(filePath);
            });
        }

        public ServiceQueryResult<RevFileInfo_ViewRevisionDetails> GetRevFileInfo_ViewRevisionDetails(string filePath)
        {
            return Do(() =>
            {
                FileInfoExtractor_ViewRevisionDetails extractor = new FileInfoExtractor_ViewRevisionDetails();
                return extractor.GetStorageFileInfo(filePath);
            });
        }

        /// <summary>
        /// Returns file info and revision details together. Details come from the local revision
        /// record when the Guid is known, otherwise from the storage file itself when it exists. An
        /// error reading the file is only logged and leaves Revision null, while any file info
        /// error is still returned.
        /// </summary>
        public ServiceQueryResult<FileAndRevisionInfo> GetInfoForViewDetails(string filename, Guid revisionId)
        {
            return Do(() =>
                          {
                              FileInfoExtractor_ViewRevisionDetails extractor = new FileInfoExtractor_ViewRevisionDetails();
                              var fileResult = extractor.GetStorageFileInfo(filename);

                              LocalRevisionInfo revision = _Service.Settings.Revisions.GetRevisionByGuid(revisionId);

                              RevisionDetails revInfo = null;
                              if (revision != null)
                              {
                                  revInfo = new RevisionDetails(revision);
                              }
                              else
                              {
                                  try
                                  {
                                      if (File.Exists(filename))
                                      {
                                          using (var viewer = new RepositoryBLL.DbViewer(filename, ErrorManager))
                                          {
                                              // The revision found by Guid gives the offset at
                                              // which its header is read.
                                              RepositoryBLL.Domain.Revision storageRev = viewer.GetRevision(revisionId);
                                              RevHeader revHeader = viewer.GetRevisionInfo(storageRev.Offset);

                                              revInfo = new RevisionDetails(storageRev, revHeader);
                                          }
                                      }
                                  }
                                  catch (Exception ex)
                                  {
                                      ErrorManager.Log(ex.Message);
                                  }
                              }

                              return new ServiceQueryResult<FileAndRevisionInfo>
                              {
                                  Error = fileResult.Error,
                                  FailReason = fileResult.FailReason,
                                  Value = new FileAndRevisionInfo
                                  {
                                      Revision = revInfo,
                                      FileInfo = fileResult.Value
                                  }
                              };
                          });
        }

        #endregion

        /// <summary>
        /// Delegates the whole deactivation to AgentDeactivation and returns its result.
        /// </summary>
        public ServiceQueryResult DeactivateAgent(DeactivationMethod method)
        {
            return Do(() =>
            {
                ServiceManagerActions.AgentDeactivation deactivator = new ServiceManagerActions.AgentDeactivation(ErrorManager, _Service);
                var result = deactivator.DeactivateAgent(method);
                return result;
            });
        }

        #region Validate

        /// <summary>
        /// Verifies the revision file with the passphrase through InlineVerificationExecutor.
        /// </summary>
        public ServiceQueryResult ValidateRevision(string filename, string passphrase)
        {
            return Do(() =>
            {
                InlineVerificationExecutor verifyExecutor = new InlineVerificationExecutor(ErrorManager);
                var result = verifyExecutor.ValidateRevision(filename, passphrase);
                return result;
            });
        }

        #endregion Validation

        #region SQLScript

        /// <summary>
        /// Returns the file backup task together with the cloud storage selected in configuration.
        /// </summary>
        public ServiceQueryResult<FileBakupSettingsContent> GetFilesBackupTask()
        {
            return Do(() =>
            {
                FileSetTask task = _Service.SettingsFU.FileSetTasks.GetTask();
                CloudStorageInfo storage = _Service.Settings.Configuration.SelectedCloudStorage;
                return new ServiceQueryResult<FileBakupSettingsContent>
                {
                    Value = new FileBakupSettingsContent
                    {
                        Task = task,
                        Storage = storage
                    }
                };
            });
        }

        /// <summary>
        /// Sets up the file backup. A login failure returns Error, Exception and the fail reason's
        /// hash code in Value; a container preparation failure returns only that hash code in
        /// Value, with no Error. On success the task is saved, a scan for it is started and Value
        /// is 0.
        /// </summary>
        public ServiceQueryResult<int> SetupFilesBackupTask(FileSetTask task)
        {
            return Do(() =>
            {
                UploadFileUmsAdapter umsAdapter = new UploadFileUmsAdapter(_Service.Settings, ErrorManager, null, 1, false);

                var result = umsAdapter.LoginAndHandshake(AgentConnectionReason.FilesContinuousBackup);
                if (result.Type != ResultType.Success)
                {
                    string message = UmsResultManager.GetShortErrorMessage(result.FailReason);
                    ErrorManager.AddError(message);
                    return new ServiceQueryResult<int>
                    {
                        Error = message,
                        FailReason = ServiceFailReason.Exception,
                        Value = result.FailReason.GetHashCode()
                    };
                }

                // The passphrase is encrypted before it is sent; the task saved below keeps
                // task.Passphrase unchanged.
                string passphrase = StringEncrypter.EncryptValue(task.Passphrase);
                var storageResult = umsAdapter.PrepareContainer(task.Template, passphrase);
                if (storageResult.Type != ResultType.Success)
                {
                    return new ServiceQueryResult<int>
                    {
                        Value = storageResult.FailReason.GetHashCode()
                    };
                }

                _Service.SettingsFU.FileSetTasks.Save(task);
                _Service.ScanNow(task);
                return new ServiceQueryResult<int>();
            });
        }

        /// <summary>
        /// Logs in and asks UMS to delete all file backups; either failure returns the short text,
        /// Exception and the fail reason's hash code in Value, and only a login failure is also
        /// logged.
        /// </summary>
        public ServiceQueryResult DeleteAllFileBackups()
        {
            return Do(() =>
            {
                UploadFileUmsAdapter umsAdapter = new UploadFileUmsAdapter(_Service.Settings, ErrorManager, null, 1, false);

                var result = umsAdapter.LoginAndHandshake(AgentConnectionReason.FilesContinuousBackup);
                if (result.Type != ResultType.Success)
                {
                    string message = UmsResultManager.GetShortErrorMessage(result.FailReason);
                    ErrorManager.AddError(message);
                    return new ServiceQueryResult<int>
                    {
                        Error = message,
                        FailReason = ServiceFailReason.Exception,
                        Value = result.FailReason.GetHashCode()
                    };
                }

                var uploadResult = umsAdapter.DeleteAllFileBackups();
                if (uploadResult.Type != ResultType.Success)
                {
                    string message = UmsResultManager.GetShortErrorMessage(uploadResult.FailReason);
                    return new ServiceQueryResult<int>
                    {
                        Error = message,
                        FailReason = ServiceFailReason.Exception,
                        Value = uploadResult.FailReason.GetHashCode()
                    };
                }

                return new ServiceQueryResult();
            });
        }

        /// <summary>
        /// Status read from the process-wide FileBackupStatusModel; GetFileDownloadStatusInfo reads
        /// its download counterpart.
        /// </summary>
        public ServiceQueryResult<FileBackupStatusInfo> GetFileBackupStatusInfo()
        {
            return Do(() =>
            {
                FileBackupStatusInfo info = FileBackupStatusModel.Inst.GetFileBackupStatusInfo();
                return new ServiceQueryResult<FileBackupStatusInfo>
                {
                    Value = info
                };
            });
        }

        /// <summary>
        /// null is passed to ScanNow, unlike the task SetupFilesBackupTask passes; what gets
        /// scanned is up to the service.
        /// </summary>
        public ServiceQueryResult ScanFilesForUpload()
        {
            return Do(() =>
                          {
                              _Service.ScanNow(null);
                              return new ServiceQueryResult();
                          });
        }

        public ServiceQueryResult<FileDownloadStatusInfo> GetFileDownloadStatusInfo()
        {
            return Do(() =>
            {
                FileDownloadStatusInfo info = FileDownloadStatusModel.Inst.GetFileDownloadStatusInfo();
                return new ServiceQueryResult<FileDownloadStatusInfo>
                {
                    Value = info
                };
            });
        }

        /// <summary>
        /// Cancels the upload in the service first, then in the status model.
        /// </summary>
        public ServiceQueryResult CancelFilesUploading()
        {
            return Do(() =>
            {
                _Service.CancelFilesUploading();
                FileBackupStatusModel.Inst.CancelUploading();

                return new ServiceQueryResult();
            });
        }

        /// <summary>
        /// Encrypts the passphrase, logs in for file download, asks UMS whether the items at the
        /// point in time can be downloaded with it, and only then starts the download. Either
        /// failure returns its short text; only a login failure is also logged.
        /// </summary>
        public ServiceQueryResult StartFilesDownload(DownloadFileSetTask task)
        {
            return Do(() =>
                          {
                              string passphrase = StringEncrypter.EncryptValue(task.Passphrase);

                              UploadFileUmsAdapter umsAdapter = new UploadFileUmsAdapter(_Service.Settings, ErrorManager, null, 1, false);
                              var loginResult = umsAdapter.LoginAndHandshake(AgentConnectionReason.FilesContinuousDownload);
                              if (loginResult.Type != ResultType.Success)
                              {
                                  string message = UmsResultManager.GetShortErrorMessage(loginResult.FailReason);
                                  ErrorManager.AddError(message);
                                  return new ServiceQueryResult<TransFileServerInfo[]>
                                  {
                                      Error = message,
                                      FailReason = ServiceFailReason.Exception
                                  };
                              }

                              OperationResult loginPassphraseResult = umsAdapter.CanDownloadFiles(task.AgentId, task.PointInTime, task.ItemIds, passphrase);
                              if (loginPassphraseResult.Type != ResultType.Success)
                              {
                                  string message = UmsResultManager.GetShortErrorMessage(loginPassphraseResult.FailReason);
                                  return new ServiceQueryResult<TransFileServerInfo[]>
                                             {
                                                 Error = message,
                                                 FailReason = ServiceFailReason.Exception
                                             };
                              }

                              _Service.StartDownloadFiles(task);
                              return new ServiceQueryResult();
                          });
        }

        public ServiceQueryResult CancelFilesDownloading()
        {
            return Do(() =>
            {
                _Service.CancelFilesDownloading();
                return new ServiceQueryResult();
            });
        }

        /// <summary>
        /// Logs in for file download and returns the file servers known to UMS, converted to
        /// transport types; both kinds of failure are logged and returned.
        /// </summary>
        public ServiceQueryResult<TransFileServerInfo[]> GetFileServerListFromUms()
        {
            return Do(() =>
                          {
                              UploadFileUmsAdapter umsAdapter = new UploadFileUmsAdapter(_Service.Settings, ErrorManager, null, 1, false);

                              var result = umsAdapter.LoginAndHandshake(AgentConnectionReason.FilesContinuousDownload);
                              if (result.Type != ResultType.Success)
                              {
                                  string message = UmsResultManager.GetShortErrorMessage(result.FailReason);
                                  ErrorManager.AddError(message);
                                  return new ServiceQueryResult<TransFileServerInfo[]>
                                             {
                                                 Error = message,
                                                 FailReason = ServiceFailReason.Exception
                                             };
                              }

                              OperationResult<FileServerInfo[]> fileServerListResult = umsAdapter.GetFileServerList();
                              if (fileServerListResult.Type != ResultType.Success)
                              {
                                  string message = UmsResultManager.GetShortErrorMessage(fileServerListResult.FailReason);
                                  ErrorManager.AddError(message);
                                  return new ServiceQueryResult<TransFileServerInfo[]>
                                             {
                                                 Error = message,
                                                 FailReason = ServiceFailReason.Exception
                                             };
                              }

                              return new ServiceQueryResult<TransFileServerInfo[]>
                              {
                                  Value = TransFileServerInfo.CreateFromUmsTypeArray(fileServerListResult.Data)
                              };
                          });
        }

        /// <summary>
        /// Same login pattern, then lists one folder of an agent from UMS; showDeleted is passed
        /// through.
        /// </summary>
        public ServiceQueryResult<TransFileSystemItem[]> GetFolderContentFromUms(Guid agentId, int folderId, bool showDeleted)
        {
            return Do(() =>
                          {
                              UploadFileUmsAdapter umsAdapter = new UploadFileUmsAdapter(_Service.Settings, ErrorManager, null, 1, false);

                              var result = umsAdapter.LoginAndHandshake(AgentConnectionReason.FilesContinuousDownload);
                              if (result.Type != ResultType.Success)
                              {
                                  string message = UmsResultManager.GetShortErrorMessage(result.FailReason);
                                  ErrorManager.AddError(message);
                                  return new ServiceQueryResult<TransFileSystemItem[]>
                                             {
                                                 Error = message,
                                                 FailReason = ServiceFailReason.Exception
                                             };
                              }

                              OperationResult<UploadedFileForDownload[]> content = umsAdapter.GetFolderContent(agentId, folderId, showDeleted);
                              if (content.Type != ResultType.Success)
                              {
                                  string message = UmsResultManager.GetShortErrorMessage(content.FailReason);
                                  ErrorManager.AddError(message);
                                  return new ServiceQueryResult<TransFileSystemItem[]>
                                             {
                                                 Error = message,
                                                 FailReason = ServiceFailReason.Exception
                                             };
                              }

                              return new ServiceQueryResult<TransFileSystemItem[]>
                              {
                                  Value = TransFileSystemItem.CreateFromUmsTypeArray(content.Data)
                              };
                          });
        }
        #endregion SQLScript

        #region Cloud Storeges

        /// <summary>
        /// Storage list from the service's cloud storage selector.
        /// </summary>
        public ServiceQueryResult<CloudStorageInfo[]> GetStorageList()
        {
            return Do(
                () =>
                {
                    CloudStorageInfo[] storages = _Service.CloudStorageSelector.GetStorageList();
                    return new ServiceQueryResult<CloudStorageInfo[]>
                    {
                        Value = storages
                    };
                }
                );
        }

        /// <summary>
        /// A non-empty error from the selector becomes an Exception failure; SetCurrentStorage
        /// below does the same.
        /// </summary>
        public ServiceQueryResult SaveSpeedTestInfo(CloudStorageInfo[] storages)
        {
            return Do(
                () =>
                {
                    string error = _Service.CloudStorageSelector.SaveSpeedTestInfo(storages);
                    if (!string.IsNullOrEmpty(error))
                    {
                        return new ServiceQueryResult
                        {
                            Error = error,
                            FailReason = ServiceFailReason.Exception
                        };
                    }
                    return new ServiceQueryResult();
                }
                );
        }

        public ServiceQueryResult SetCurrentStorage(CloudStorageInfo storage)
        {
            return Do(
                () =>
                {
                    string error = _Service.CloudStorageSelector.SetCurrentStorage(storage);
                    if (!string.IsNullOrEmpty(error))
                    {
                        return new ServiceQueryResult
                        {
                            Error = error,
                            FailReason = ServiceFailReason.Exception
                        };
                    }
                    return new ServiceQueryResult();
                }
                );
        }

        /// <summary>
        /// Runs outside Do. The speed test runs synchronously; on success its figures are saved on
        /// a background thread and the tested storage is returned without waiting for the save,
        /// whose error string is not read.
        /// </summary>
        public ServiceQueryResult<CloudStorageInfo> RunStorageSpeedTest(CloudStorageInfo storage)
        {
            string error = _Service.CloudStorageSelector.RunStorageSpeedTest(storage);
            if (!string.IsNullOrEmpty(error))
            {
                return new ServiceQueryResult<CloudStorageInfo>()
                {
                    Error = error,
                    FailReason = ServiceFailReason.Exception
                };
            }
            Thread saveSpeedTestThread = ThreadWorker.CreateBackgroundThread(() => { _Service.CloudStorageSelector.SaveSpeedTestInfo(new[] { storage }); });
            saveSpeedTestThread.Start();

            return new ServiceQueryResult<CloudStorageInfo>()
            {
                Value = storage
            };
        }


        #endregion Cloud Storeges

        #region Check Updates

        /// <summary>
        /// Runs the update check synchronously and returns its result.
        /// </summary>
        public ServiceQueryResult<CheckUpdateResponse> CheckUpdates()
        {
            return Do(() =>
            {
                CheckUpdatesTask task = new CheckUpdatesTask(ErrorManager, _Service.Settings, _Service.FeaturesInfo, null);
                task.Execute();

                return new ServiceQueryResult<CheckUpdateResponse>
                {
                    Value = task.Result
                };
            });
        }


        #endregion Check Updates

        #region Upgrade Services

        /// <summary>
        /// Logs in to UMS, requests the upgrade for the storage id, converts the proxy response and
        /// maps it to the service result.
        /// </summary>
        public ServiceQueryResult UpgradeToAzurePlan(int storageId)
        {
            return Do(
                () =>
                {
                    OperationResult result = BaseUmsWrapper.DoAfterLogin(ums =>
                    {
                        var resp = ums.Upgrade_Agent_2_2(storageId);
                        var adapter = new RepoProxy2Common(ErrorManager);
                        var converted = adapter.ToSharedType<OperationResultString, OperationResult>(resp);
                        return converted;
                    }, _Service.Settings, ErrorManager);

                    return ConvertToServiceResult(result);
                }
                );
        }

        #endregion Upgrade Services

        #region UMS credentials

        /// <summary>
        /// Stores the login and password on the service core, then tests them. They stay stored
        /// even when the test fails, and later calls that use GetUmsCredentials pick them up.
        /// </summary>
        public ServiceQueryResult SetUmsLoginAndPassword(string login, string password)
        {
            return Do(() =>
            {
                _Service.UmsCredentials_Login = login;
                _Service.UmsCredentials_Password = password;

                IAuthCredentials credentials = _Service.GetUmsCredentials();
                return AuthServiceAdapter.TestUmsConnection(ErrorManager, credentials);
            }
                );
        }
        #endregion UMS credentials

        #region Continuous restore

        /// <summary>
        /// Saves a scheduled restore task, raises RestoreSchedule for the GUI and starts continuous
        /// restoring only when the saved task is Active.
        /// </summary>
        public ServiceQueryResult SaveScheduledRestoreInfo(ScheduledRestoreTask task)
        {
            return Do(() =>
            {
                IScheduledRestoreSdfAdapter adapter = _Service.GetScheduledRestoreSdfAdapter();

                adapter.SaveTask(task);
                InstGuiStateSaver.SetGuiState(EGuiState.RestoreSchedule);

                if (task.Status == CommonStatus.Active)
                    _Service.StartContinuousRestoring(task);

                return new ServiceQueryResult();
            }
                );
        }

        /// <summary>
        /// Returns the server's restore tasks with details and a summary of its databases over the
        /// last seven days, ending one second before now. Example: called at 12:00:00 it covers
        /// 12:00:00 seven days ago to 11:59:59.
        /// </summary>
        public ServiceQueryResult<RestoreSummarySectionContent> GetScheduledRestoringTasks(int sqlServerId)
        {
            return Do(() =>
            {
                IScheduledRestoreSdfAdapter adapter = _Service.GetScheduledRestoreSdfAdapter();

                ScheduledRestoreTaskWithDetails[] tasks = adapter.SelectTasksForSqlServer(sqlServerId, ErrorManager);

                DateTime toDate = DateTime.UtcNow;
                DateTime fromDate = toDate.AddDays(-7);
                toDate = toDate.AddSeconds(-1);

                var databases = adapter.GetDbSummary(sqlServerId, fromDate, toDate);

                RestoreSummarySectionContent res = new RestoreSummarySectionContent
                {
                    Tasks = tasks,
                    Databases = databases
                };
                return new ServiceQueryResult<RestoreSummarySectionContent>
                {
                    Value = res
                };
            }
            );
        }

        /// <summary>
        /// Returns success at once; the status change, enabling or disabling continuous restoring
        /// and the GUI state run on a background thread whose failures are only logged. Any status
        /// other than Active disables.
        /// </summary>
        public ServiceQueryResult ChangeScheduledRestoringTaskStatus(int taskId, CommonStatus status)
        {
            return Do(
                () =>
                {
                    Thread thread = ThreadWorker.CreateBackgroundThread(() =>
                    {
                        try
                        {
                            var adapter = _Service.GetScheduledRestoreSdfAdapter();
                            adapter.ChangeTaskStatus(taskId, status);

                            if (status == CommonStatus.Active)
                                _Service.EnableContinuousRestoring(taskId);
                            else
                                _Service.DisableContinuousRestoring(taskId);

                            InstGuiStateSaver.SetGuiState(EGuiState.RestoreSchedule);
                        }
                        catch (Exception ex)
                        {
                            ErrorManager.AddError(ex);
                        }
                    });
                    thread.Start();

                    return new ServiceQueryResult();
                }
                );
        }

        /// <summary>
        /// Removes the task record and its running work, passing dropData to the service. When
        /// RemoveTask returns a target database id above 0, RestoreHistory is raised together with
        /// RestoreSchedule.
        /// </summary>
        public ServiceQueryResult RemoveScheduledRestoringTask(int taskId, bool dropData)
        {
            return Do(() =>
            {
                IScheduledRestoreSdfAdapter adapter = _Service.GetScheduledRestoreSdfAdapter();
                int targetDatabaseId = adapter.RemoveTask(taskId);

                _Service.DeleteContinuousRestoringTask(taskId, dropData);

                EGuiState guiState = EGuiState.RestoreSchedule;
                if (targetDatabaseId > 0)
                    guiState |= EGuiState.RestoreHistory;

                InstGuiStateSaver.SetGuiState(guiState);

                return new ServiceQueryResult();
            }
                       );
        }

        /// <summary>
        /// Reads one scheduled restore task by id; Value is whatever the adapter returns.
        /// </summary>
        public ServiceQueryResult<ScheduledRestoreTask> GetScheduledRestoringTask(int taskId)
        {
            return Do(() =>
            {
                IScheduledRestoreSdfAdapter adapter = _Service.GetScheduledRestoreSdfAdapter();

                var task = adapter.SelectTaskById(taskId, ErrorManager);
                return new ServiceQueryResult<ScheduledRestoreTask>
                {
                    Value = task
                };
            }
                );
        }
        #endregion Continuous restore

        #region Restore history

        /// <summary>
        /// The range, failure and backup type filters are passed through to the restore adapter.
        /// </summary>
        public ServiceQueryResult<RestoredRevision[]> GetRestoredRevisionsForDb(int sqlServerId, string databaseName,
            HistoryRange range, bool onlyFail, RevBackupTypeFlags backupTypes)
        {
            return Do(() =>
            {
                var adapter = _Service.GetScheduledRestoreSdfAdapter();
                var revisions = adapter.GetRevisionHistoryForDb(sqlServerId, databaseName, range, onlyFail, backupTypes);
                return new ServiceQueryResult<RestoredRevision[]>
                {
                    Value = revisions
                };
            });
        }

        /// <summary>
        /// Restore tasks that handled the revision on the target database, each with its log loaded
        /// from the service.
        /// </summary>
        public ServiceQueryResult<RestoringLogInfo[]> GetRestoringLogs(int targetDatabaseId, Guid revisionId)
        {
            return Do(() =>
            {
                var adapter = _Service.GetScheduledRestoreSdfAdapter();
                var restoreTasks = adapter.GetRevisionsAndTasksByGuid(targetDatabaseId, revisionId);
                foreach (var restoreTask in restoreTasks)
                {
                    restoreTask.Log = _Service.RetrieveScheduledRestoreLog(restoreTask.TaskId, revisionId);
                }

                return new ServiceQueryResult<RestoringLogInfo[]>
                {
                    Value = restoreTasks
                };
            });
        }

        /// <summary>
        /// Same logs for tasks given by id; there is no database lookup, so every id gets an entry
        /// with whatever log the service returns.
        /// </summary>
        public ServiceQueryResult<RestoringLogInfo[]> GetRestoringLogs2(Guid revisionId, int[] taskIds)
        {
            return this.Do(() =>
            {
                var tasks = taskIds.Select(x => new RestoringLogInfo { TaskId = x }).ToArray();
                foreach (var task in tasks)
                {
                    task.Log = _Service.RetrieveScheduledRestoreLog(task.TaskId, revisionId);
                }

                return new ServiceQueryResult<RestoringLogInfo[]>
                {
                    Value = tasks
                };
            });
        }

        /// <summary>
        /// Hands the retry of the revision for the task to the service.
        /// </summary>
        public ServiceQueryResult TryRestoreAgain(int taskId, Guid revisionId)
        {
            return Do(() =>
            {
                _Service.TryRestoreAgain(taskId, revisionId);
                return new ServiceQueryResult();
            });
        }

        #endregion

        #region Database management

        /// <summary>
        /// RestoreHistory is raised only when something was deleted; DeleteDbFromRestoringHistory
        /// follows the same rule.
        /// </summary>
        public ServiceQueryResult DeleteDbFromBackupHistory(int databaseId)
        {
            return Do(() =>
            {
                var deleted = _Service.Settings.DeleteBackupHistory(databaseId);
                if (deleted)
                {
                    InstGuiStateSaver.SetGuiState(EGuiState.RestoreHistory);
                }
                return new ServiceQueryResult();
            });
        }

        public ServiceQueryResult DeleteDbFromRestoringHistory(int targetDatabaseId)
        {
            return Do(() =>
            {
                var adapter = _Service.GetScheduledRestoreSdfAdapter();
                var deleted = adapter.DeleteDbFromRestoringHistory(targetDatabaseId);
                if (deleted)
                {
                    InstGuiStateSaver.SetGuiState(EGuiState.RestoreHistory);
                }
                return new ServiceQueryResult();
            });
        }

        #endregion

        /// <summary>
        /// Sums the size of all files under the local revision folder of a cloud-sourced restore
        /// task, subfolders included. An unknown task, a task with another source type or a missing
        /// folder gives 0.
        /// </summary>
        public ServiceQueryResult<long> GetDownloadedBackupsSizeForRestoringSchedule(int taskId)
        {
            return Do(() =>
            {
                long sum = 0;
                var adapter = _Service.GetScheduledRestoreSdfAdapter();
                var task = adapter.SelectTaskById(taskId, ErrorManager);
                if (task != null && task.SourceType == RevSourceType.Cloud)
                {
                    string localFolder = task.GetLocalRevFolder();

                    if (Directory.Exists(localFolder))
                    {
                        var dirInfo = new DirectoryInfo(localFolder);
                        sum = dirInfo.EnumerateFiles("*", SearchOption.AllDirectories).Sum(x => x.Length);
                    }
                }

                return new ServiceQueryResult<long>{ Value = sum };
            });
        }


        #region Database state

        /// <summary>
        /// Connects with the given server settings and asks SqlAdapter to make the database active;
        /// the connection is disposed before the result is returned.
        /// </summary>
        public ServiceQueryResult MakeDbActive(SqlServerInfo sqlServer, string database)
        {
            return Do(() =>
            {
                using (SqlAdapter adapter = new SqlAdapter(sqlServer))
                {
                    adapter.Open();
                    adapter.MakeDbActive(database);
                }

                return new ServiceQueryResult();
            });
        }

        #endregion

        #endregion
    }
}

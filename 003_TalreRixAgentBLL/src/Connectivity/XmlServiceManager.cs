/*
 * Exposes the agent service's operations as a remotable object: it derives from
 * MarshalByRefObject, so a caller in another application domain or process works on it through a
 * proxy. Every public method except GetVersions forwards to one ServiceManager and wraps the reply
 * in an XmlServiceQueryResult through one of two helpers. Do keeps only Error and FailReason,
 * while DoXml also turns the typed Value into an XML string when no error was reported. Some
 * inputs arrive as XML strings; these are parsed by XmlSerializationWorker first, and a parse
 * failure is returned in place of the service call. The wrapper keeps no per-call state of its
 * own, only the three fields set once in the constructor.
 */
using System;
using System.IO.Compression;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.Remoting;
using UmsForAgent;
using CloudBLL.BLL;
using CloudBLL.Interfaces;
using Microsoft.AspNet.SignalR.Client;
using Newtonsoft.Json;
using TalreRix.AgentBLL.DbUploadService;
using TalreRix.AgentBLL.RestoreWepServiceReference;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.QueryFiles;
using TalreRix.RepositoryBLL.QueryResult;
using TalreRix.RepositoryBLL.RepoSections;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.SharedLocalBLL.Downloading;
using TalreRix.SharedLocalBLL.ServiceManagerInterfaces;
using TalreRix.SharedLocalBLL.Utils;
using TalreRix.StorageSharedTypes;
using TalreRix.SharedLocalBLL.Agent;
using TalreRix.SharedLocalBLL;
using TalreRix.SharedLocalBLL.Azure;
using TalreRix.SharedLocalBLL.DALSerializable;
using TalreRix.SharedLocalBLL.FilesBackup;

namespace TalreRix.AgentBLL.Connectivity
{
    /// <summary>
    /// for communication between AgentGUI and AgentService
    /// </summary>
    public class XmlServiceManager : MarshalByRefObject, IXmlServiceManager_10, IVersionedServiceManager
    {
        /// <summary>
        /// Parses the XML string arguments into typed values before they reach Service. It is only
        /// used for incoming data, since outgoing values are serialized by the static
        /// XmlSerializationWorker.ObjectToXml.
        /// </summary>
        private readonly XmlSerializationWorker XmlWorker;
        /// <summary>
        /// The ServiceManager's own error manager, kept so the serialization worker is built with
        /// that same instance rather than a separate one.
        /// </summary>
        private readonly IErrorManager _ErrorManager;
        /// <summary>
        /// The single ServiceManager every forwarding method calls, seen through the
        /// IServiceManager_10 interface; it is created once per XmlServiceManager and never
        /// replaced.
        /// </summary>
        private readonly IServiceManager_10 Service;

        /// <summary>
        /// The order of the steps matters: the ServiceManager must exist before its ErrorManager
        /// can be read, and that ErrorManager must be read before the worker that receives it is
        /// built.
        /// </summary>
        public XmlServiceManager()
        {
            var sm = new ServiceManager();
            Service = sm;

            _ErrorManager = sm.ErrorManager;

            XmlWorker = new XmlSerializationWorker(_ErrorManager);
        }

        /// <summary>
        /// Runs the delegate at once on the calling thread and copies only Error and FailReason
        /// into the result, so Xml stays at its default value. It is used for operations whose
        /// caller needs just success or failure. There is no try/catch, so an exception thrown
        /// inside the delegate reaches the caller unchanged.
        /// </summary>
        private XmlServiceQueryResult Do(InvokeDelegate_01 del)
        {
            var ret = del();
            return new XmlServiceQueryResult { Error = ret.Error, FailReason = ret.FailReason };
        }

        /// <summary>
        /// Runs the delegate and serializes its Value to XML only when Error is null or empty. For
        /// example, a result with Error "timeout" gives Xml as string.Empty and keeps that Error
        /// and FailReason, while a result with an empty Error gives the serialized Value. The
        /// caller has to check Error before parsing Xml, because an empty Xml string also means
        /// failure.
        /// </summary>
        private XmlServiceQueryResult DoXml<T>(InvokeDelegate_02<T> del)
        {
            var ret = del();
            string xml = string.IsNullOrEmpty(ret.Error) 
                ? XmlSerializationWorker.ObjectToXml<T>(ret.Value)
                : string.Empty;
            return new XmlServiceQueryResult { Error = ret.Error, FailReason = ret.FailReason, Xml = xml };
        }

        /// <summary>
        /// Returns the service's reply directly, without the Do or DoXml wrapping. The cast relies
        /// on the ServiceManager built in the constructor also implementing
        /// IVersionedServiceManager; if it did not, the cast would throw InvalidCastException.
        /// </summary>
        public VersionQueryResult GetVersions()
        {
            return ((IVersionedServiceManager)Service).GetVersions();
        }

        public XmlServiceQueryResult UpdateProductState()
        {
            return DoXml(() => Service.UpdateProductState());
        }

        public XmlServiceQueryResult GetProductState()
        {
            return DoXml(() => Service.GetProductState());
        }

        public XmlServiceQueryResult CheckUpdates()
        {
            return DoXml(() => Service.CheckUpdates());
        }
        /// <summary>
        /// The GUI state arrives as XML and is turned into an EGuiState first. If parsing fails,
        /// the failed parse result itself goes back to Do, which copies its Error and FailReason,
        /// and Service.ResetGuiState is not called.
        /// </summary>
        public XmlServiceQueryResult ResetGuiState(Guid sessionId, string guiState)
        {
            return Do(() =>
            {
                // Deserialization errors are reported through sqr.Error instead of an exception,
                // which is why the next line tests that field.
                ServiceQueryResult<EGuiState> sqr = XmlWorker.GetServiceQueryResultFromXml<EGuiState>(guiState);

                return string.IsNullOrEmpty(sqr.Error) ? Service.ResetGuiState(sessionId, sqr.Value) : sqr;
            });
        }

        public XmlServiceQueryResult GetGuiState(Guid sessionId)
        {
            return DoXml(() => Service.GetGuiState(sessionId));
        }

        public XmlServiceQueryResult GetTasksetCompletionNotifications(Guid sessionId)
        {
	        return DoXml(() => Service.GetTasksetCompletionNotifications(sessionId));
        }

        /// <summary>
        /// Unlike the XML-string methods, this takes a typed configuration object. When it is
        /// called through a remoting proxy, that argument has to be serializable or itself a
        /// MarshalByRefObject so it can cross the boundary.
        /// </summary>
        public XmlServiceQueryResult Backup(BackupConfiguration configuration)
        {
            return Do(() => Service.Backup(configuration));
        }

        public XmlServiceQueryResult RunScheduledBackup(RunScheduledBackupSettings settings)
        {
            return Do(() => Service.RunScheduledBackup(settings));
        }

        /// <summary>
        /// The array of schedule group ids goes to the service unchanged; this wrapper does no
        /// check for null or empty arrays.
        /// </summary>
        public XmlServiceQueryResult RunScheduledBackupForAllSchedules(int[] scheduleGroupIds)
        {
            return Do(() => Service.RunScheduledBackupForAllSchedules(scheduleGroupIds));
        }

        /// <summary>
        /// Follows the same parse-then-call pattern as ResetGuiState: Service.AddSqlServerInfo runs
        /// only when xmlServerInfo deserializes to a SqlServerInfo without error.
        /// </summary>
        public XmlServiceQueryResult AddSqlServerInfo(string xmlServerInfo)
        {
            return Do(() =>
            {
                var sqr = XmlWorker.GetServiceQueryResultFromXml<SqlServerInfo>(xmlServerInfo);

                return string.IsNullOrEmpty(sqr.Error) ? Service.AddSqlServerInfo(sqr.Value) : sqr;
            });
        }

        /// <summary>
        /// Same parse-then-call pattern as AddSqlServerInfo, applied to an update. A malformed XML
        /// string returns the parse error and leaves the stored server information untouched.
        /// </summary>
        public XmlServiceQueryResult UpdateSqlServerInfo(string xmlServerInfo)
        {
            return Do(() =>
            {
                var sqr = XmlWorker.GetServiceQueryResultFromXml<SqlServerInfo>(xmlServerInfo);

                return string.IsNullOrEmpty(sqr.Error) ? Service.UpdateSqlServerInfo(sqr.Value) : sqr;
            });
        }

        public XmlServiceQueryResult DeleteRegistration(int sqlServerId)
        {
            return Do(() => Service.DeleteRegistration(sqlServerId));
        }

        public XmlServiceQueryResult GetEventsFor(int revisionId)
        {
            return DoXml(() => Service.GetEventsFor(revisionId));
        }

        public XmlServiceQueryResult GetRevisionsBackupInProgress()
        {
            return DoXml(() => Service.GetRevisionsBackupInProgress());
        }

        public XmlServiceQueryResult GetOption(int itemId)
        {
            return DoXml(() => Service.GetOption(itemId));
        }

        public XmlServiceQueryResult SetOption(int itemId, string value)
        {
            return Do(() => Service.SetOption(itemId, value));
        }

        /// <summary>
        /// Uses DoXml, so the permission answer comes back to the caller as serialized XML in the
        /// Xml field and not as a plain value.
        /// </summary>
        public XmlServiceQueryResult IsServiceHasSaPermission(string instance)
        {
            return DoXml(() => Service.IsServiceHasSaPermission(instance));
        }

        public XmlServiceQueryResult CanRestoreWithOptions(ConnectionSettings connectionSettings, RestoringSettings restoringSettings)
        {
            return DoXml(() => Service.CanRestoreWithOptions(connectionSettings, restoringSettings));
        }

        public XmlServiceQueryResult GetAgentServiceUserName(string instance)
        {
            return DoXml(() => Service.GetAgentServiceUserName(instance));
        }

        /// <summary>
        /// Agent settings come in as XML and must deserialize to AgentConfigSettings; otherwise the
        /// parse error is returned and Service.SetConfigSettings is never reached.
        /// </summary>
        public XmlServiceQueryResult SetConfigSettings(string xmlAgentSettings)
        {
            return Do(() =>
            {
                var sqr = XmlWorker.GetServiceQueryResultFromXml<AgentConfigSettings>(xmlAgentSettings);

                return string.IsNullOrEmpty(sqr.Error) ? Service.SetConfigSettings(sqr.Value) : sqr;
            });
        }

        public XmlServiceQueryResult ConfirmSLA()
        {
            return Do(() => Service.ConfirmSLA());
        }

        /// <summary>
        /// The passphrase reaches this method as a hash string and is forwarded as is; the check
        /// itself happens in the service.
        /// </summary>
        public XmlServiceQueryResult TestDbUploadPossibility(string sqlServerName, string databaseName, string passphraseHash, bool compressed)
        {
            return DoXml(() => Service.TestDbUploadPossibility(sqlServerName, databaseName, passphraseHash, compressed));
        }

        public XmlServiceQueryResult ValidateRevisionPassphrase(int locationId, Guid revisionId, string passphraseHash)
        {
            return DoXml(() => Service.ValidateRevisionPassphrase(locationId, revisionId, passphraseHash));
        }

        public XmlServiceQueryResult ValidateDbPassphrases(int[] databaseIds, string passphraseHash)
        {
            return Do(() => Service.ValidateDbPassphrases(databaseIds, passphraseHash));
        }

        public XmlServiceQueryResult SetWatchObjectInstance(Guid sessionId, int instanceId)
        {
            return Do(() => Service.SetWatchObjectInstance(sessionId, instanceId));
        }

        public XmlServiceQueryResult SetWatchObjectDb(Guid sessionId, int instanceId, int databaseId)
        {
            return Do(() => Service.SetWatchObjectDb(sessionId, instanceId, databaseId));
        }
        
        public XmlServiceQueryResult GetSqlServers(bool onlyActive)
        {
            return DoXml(() => Service.GetSqlServers(onlyActive));
        }

        public XmlServiceQueryResult GetSqlServerByName(string instance)
        {
            return DoXml(() => Service.GetSqlServerByName(instance));
        }

        public XmlServiceQueryResult GetDatabasesForSqlServer(int instanceId)
        {
            return DoXml(() => Service.GetDatabasesForSqlServer(instanceId));
        }

        public XmlServiceQueryResult GetDatabasesForScheduleGroup(int groupId, int instanceId)
        {
            return DoXml(() => Service.GetDatabasesForScheduleGroup(groupId, instanceId));
        }

        public XmlServiceQueryResult GetDatabaseBy(int instanceId, string dbName)
        {
            return DoXml(() => Service.GetDatabaseBy(instanceId, dbName));
        }

        public XmlServiceQueryResult GetSchedules(int instanceId)
        {
            return DoXml(() => Service.GetSchedules(instanceId));
        }

        public XmlServiceQueryResult GetSchedules(string sqlServerName)
        {
            return DoXml(() => Service.GetSchedules(sqlServerName));
        }


        public XmlServiceQueryResult GetScheduleById(int scheduleGroupId, bool includeUploadInfo)
        {
            return DoXml(() => Service.GetScheduleById(scheduleGroupId, includeUploadInfo));
        }

        /// <summary>
        /// This runs inside DoXml, so both branches have to yield the same typed result. The
        /// failure branch therefore rebuilds the parse error as a new
        /// ServiceQueryResult&lt;ScheduleGroup&gt; carrying the same Error and FailReason. Because
        /// Error is set, DoXml then returns an empty Xml string.
        /// </summary>
        public XmlServiceQueryResult SetSchedule(string xmlSchedulesGroup, bool shouldBeBlocked)
        {
            return DoXml(() =>
            {
                var sqr = XmlWorker.GetServiceQueryResultFromXml<ScheduleGroup>(xmlSchedulesGroup);

                return string.IsNullOrEmpty(sqr.Error)
                    ? Service.SetSchedule(sqr.Value, shouldBeBlocked)
                    : new ServiceQueryResult<ScheduleGroup> { Error = sqr.Error, FailReason = sqr.FailReason };
            });
        }

        public XmlServiceQueryResult GetStoredFilesSizeForBackupSchedule(int scheduleGroupId)
        {
            return DoXml(() => Service.GetStoredFilesSizeForBackupSchedule(scheduleGroupId));
        }

        /// <summary>
        /// dropData is forwarded unchanged; what it removes is decided by the service.
        /// </summary>
        public XmlServiceQueryResult RemoveSchedule(int groupId, int instanceId, bool dropData)
        {
            return Do(() => Service.RemoveSchedule(groupId, instanceId, dropData));
        }


        /// <summary>
        /// The new status arrives as XML and must deserialize to CommonStatus before
        /// Service.ChangeScheduleStatus is called.
        /// </summary>
        public XmlServiceQueryResult ChangeScheduleStatus(int scheduleGroupId, string xmlCommonStatus)
        {
            return Do(() =>
            {
                ServiceQueryResult<CommonStatus> sqr = XmlWorker.GetServiceQueryResultFromXml<CommonStatus>(xmlCommonStatus);
                return string.IsNullOrEmpty(sqr.Error) ? Service.ChangeScheduleStatus(scheduleGroupId, sqr.Value) : sqr;
            });
        }


        /// <summary>
        /// The date range arrives as XML. On a parse failure the method returns early with a
        /// TransRevisionInfo[] result holding only the error, which fits the lambda's return type;
        /// DoXml then leaves Xml empty.
        /// </summary>
        public XmlServiceQueryResult GetHistoryRevisionsForInstance(int instanceId, string xmlDateRange)
        {
            return DoXml(() =>
            {
                ServiceQueryResult<HistoryRange> sqr = XmlWorker.GetServiceQueryResultFromXml<HistoryRange>(xmlDateRange);
                if (!string.IsNullOrEmpty(sqr.Error))
                    return new ServiceQueryResult<TransRevisionInfo[]> { Error = sqr.Error, FailReason = sqr.FailReason };

                return Service.GetHistoryRevisionsForInstance(instanceId, sqr.Value);
            });
        }

        /// <summary>
        /// Same early-return pattern as GetHistoryRevisionsForInstance, filtered by database
        /// instead of instance.
        /// </summary>
        public XmlServiceQueryResult GetHistoryRevisionsForDb(int databaseId, string xmlDateRange)
        {
            return DoXml(() =>
            {
                ServiceQueryResult<HistoryRange> sqr = XmlWorker.GetServiceQueryResultFromXml<HistoryRange>(xmlDateRange);
                if (!string.IsNullOrEmpty(sqr.Error))
                    return new ServiceQueryResult<TransRevisionInfo[]> { Error = sqr.Error, FailReason = sqr.FailReason };

                return Service.GetHistoryRevisionsForDb(databaseId, sqr.Value);
            });
        }

        public XmlServiceQueryResult UncheckNeedUploadRevisions(int instanceId)
        {
            return Do(() => Service.UncheckNeedUploadRevisions(instanceId));
        }

        public XmlServiceQueryResult GetSummaryInfoForInstance(int instanceId)
        {
            return DoXml(() => Service.GetSummaryInfoForInstance(instanceId));
        }

        public XmlServiceQueryResult GetSummaryInfoForDb(int databaseId)
        {
            return DoXml(() => Service.GetSummaryInfoForDb(databaseId));
        }

        /// <summary>
        /// The restore configuration must deserialize to ConfigurationRestore. On failure an empty
        /// BackupFileInfo[] result carrying the error is returned so DoXml leaves Xml empty.
        /// </summary>
        public XmlServiceQueryResult GetDataFilesForRevision(string xmlConfiguration)
        {
            return DoXml(() =>
            {
                ServiceQueryResult<ConfigurationRestore> sqr = XmlWorker.GetServiceQueryResultFromXml<ConfigurationRestore>(xmlConfiguration);
                if (!string.IsNullOrEmpty(sqr.Error))
                    return new ServiceQueryResult<BackupFileInfo[]> { Error = sqr.Error, FailReason = sqr.FailReason };

                return Service.GetDataFilesForRevision(sqr.Value);
            });
        }

        /// <summary>
        /// Same early-return pattern for the date range. Here the error-only result is typed
        /// ErrorItem[] to fit the lambda's return type.
        /// </summary>
        public XmlServiceQueryResult GetLastErrors(int instanceId, int databaseId, string xmlDateRange)
        {
            return DoXml(() =>
            {
                ServiceQueryResult<HistoryRange> sqr = XmlWorker.GetServiceQueryResultFromXml<HistoryRange>(xmlDateRange);
                if (!string.IsNullOrEmpty(sqr.Error))
                    return new ServiceQueryResult<ErrorItem[]> { Error = sqr.Error, FailReason = sqr.FailReason };

                return Service.GetLastErrors(instanceId, databaseId, sqr.Value);
            });
        }

        /// <summary>
        /// This lambda runs under Do, which reads only Error and FailReason. The
        /// TransRevisionInfo[] type of the error-only result therefore has no effect on what the
        /// caller receives.
        /// </summary>
        public XmlServiceQueryResult DismissErrors(int instanceId, int databaseId, int crc32, string xmlDateRange)
        {
            return Do(() =>
            {
                var sqr = XmlWorker.GetServiceQueryResultFromXml<HistoryRange>(xmlDateRange);
                if (!string.IsNullOrEmpty(sqr.Error))
                    return new ServiceQueryResult<TransRevisionInfo[]> { Error = sqr.Error, FailReason = sqr.FailReason };

                return Service.DismissErrors(instanceId, databaseId, crc32, sqr.Value);
            });
        }

        // get notification settings
        // apply notification settings

        public XmlServiceQueryResult ApplyNotificationSettings(string xmlSettings)
        {
            // Notification settings are parsed from XML into TransNotificationSettings; a parse
            // failure is returned as is and the settings are not applied.
            return Do(() =>
            {
                var sqr = XmlWorker.GetServiceQueryResultFromXml<TransNotificationSettings>(xmlSettings);

                return string.IsNullOrEmpty(sqr.Error) ? Service.ApplyNotificationSettings(sqr.Value) : sqr;
            });
        }

        public XmlServiceQueryResult GetNotificationSettings()
        {
            return DoXml(() => Service.GetNotificationSettings());
        }

        /// <summary>
        /// The email settings used for the test are parsed from XML, while toEmail is forwarded as
        /// a plain string without checks here.
        /// </summary>
        public XmlServiceQueryResult SendTestMessage(string xmlSettings, string toEmail)
        {
            return Do(() =>
            {
                var sqr = XmlWorker.GetServiceQueryResultFromXml<TransEmailSettings>(xmlSettings);

                return string.IsNullOrEmpty(sqr.Error) ? Service.SendTestMessage(sqr.Value, toEmail) : sqr;
            });
        }
        
        public XmlServiceQueryResult GetDrives()
        {
            return DoXml(() => Service.GetDrives());
        }

        /// <summary>
        /// The item-type filter arrives as XML and is parsed into TransFileSystemItemType. The
        /// condition is written negated, so the first branch is the failure case and returns a
        /// TransFolderContent result with only the error.
        /// </summary>
        public XmlServiceQueryResult GetFolderContent(string folder, string xmlItemType, string pattern, bool includeHidden)
        {
            return DoXml(() =>
            {
                ServiceQueryResult<TransFileSystemItemType> sqr = XmlWorker.GetServiceQueryResultFromXml<TransFileSystemItemType>(xmlItemType);
                return !string.IsNullOrEmpty(sqr.Error)
                    ? new ServiceQueryResult<TransFolderContent> { Error = sqr.Error, FailReason = sqr.FailReason }
                    : Service.GetFolderContent(folder, sqr.Value, pattern, includeHidden);
            });
        }

        // can write to folder

        public XmlServiceQueryResult CanWriteToFolder(string folder)
        {
            // Reports the service's answer through DoXml, so the result sits serialized in Xml and
            // not in Error. An empty Error does not by itself mean the folder is writable.
            return DoXml(() => Service.CanWriteToFolder(folder));
        }

        public XmlServiceQueryResult CanSaveDownloadedFilesToFolder(string folder)
        {
            return DoXml(() => Service.CanSaveDownloadedFilesToFolder(folder));
        }

        public XmlServiceQueryResult IsPathExists(string path, bool isFile)
        {
            return DoXml(() => Service.IsPathExists(path, isFile));
        }

        public XmlServiceQueryResult GetServiceUserName()
        {
            return DoXml(() => Service.GetServiceUserName());
        }

        public XmlServiceQueryResult GetTimeZoneOffset()
        {
            return DoXml(() => Service.GetTimeZoneOffset());
        }

        public XmlServiceQueryResult ValidateUmsConnection(string login, string password)
        {
            // Login and password are passed to the service as given; this wrapper does not parse
            // or change them.
            return DoXml(() => Service.ValidateUmsConnection(login, password));
        }

        public XmlServiceQueryResult GetBannerMessages(int[] instanceId)
        {
            return DoXml(() => Service.GetBannerMessages(instanceId));
        }

        /// <summary>
        /// Unlike the other XML-string parameters in this class, xmlActions is not deserialized
        /// here and goes to the service as raw text. Any parse error therefore has to come from
        /// Service.EnqueueTask.
        /// </summary>
        public XmlServiceQueryResult EnqueueTask(string xmlActions)
        {
            return Do(() => Service.EnqueueTask(xmlActions));
        }

        /// <summary>
        /// Maps onto Service.GetAllActions; the public name differs from the name of the service
        /// method it calls.
        /// </summary>
        public XmlServiceQueryResult GetPostActions(int taskId)
        {
            return DoXml(() => Service.GetAllActions(taskId));
        }

        public XmlServiceQueryResult ModifyPostAction(int taskId, string xmlActions)
        {
            // As with EnqueueTask, the actions XML is handed to the service unparsed.
            return Do(() => Service.ModifyPostAction(taskId, xmlActions));
        }
        
        public XmlServiceQueryResult GetUploadedSqlServers()
        {
            return DoXml(() => Service.GetUploadedSqlServers());
        }

        /// <summary>
        /// returns revisions with their status
        /// depends on Filter
        /// </summary>
        public XmlServiceQueryResult GetUploadedRevisions(int databaseId, int pageSize, DateTime startDate, DateTime endDate, BackupTypeFilter backupType)
        {
            // Paging and filtering through pageSize, the date bounds and backupType are all
            // applied by the service; this wrapper passes them through unchanged.
            return DoXml(() => Service.GetUploadedRevisions(databaseId, pageSize, startDate, endDate, backupType));
        }
        
        public XmlServiceQueryResult GetUploadedSqlServers_OnPassiveLocation(int locationId)
        {
            return DoXml(() => Service.GetUploadedSqlServers_OnPassiveLocation(locationId));
        }

        /// <summary>
        /// returns revisions with their status
        /// depends on Filter
        /// </summary>
        public XmlServiceQueryResult GetUploadedRevisions_OnPassiveLocation(int locationId, int databaseId, int maxRevCount, DateTime startDate, DateTime endDate, BackupTypeFilter backupType)
        {
            // The passive-location variant takes a maxRevCount in place of a page size and adds
            // the location id; the other arguments are forwarded as in GetUploadedRevisions.
            return DoXml(() => Service.GetUploadedRevisions_OnPassiveLocation(locationId, databaseId, maxRevCount, startDate, endDate, backupType));
        }

        // change download status

        public XmlServiceQueryResult ChangeDownloadStatus(int taskId, UniversalTaskStatus status)
        {
            return Do(() => Service.ChangeDownloadStatus(taskId, status));
        }

        public XmlServiceQueryResult GetDownloadRevisionStates()
        {
            return DoXml(() => Service.GetDownloadRevisionStates());
        }

        public XmlServiceQueryResult GetRestoreRevisionStates()
        {
            return DoXml(() => Service.GetRestoreRevisionStates());
        }

        public XmlServiceQueryResult HasActiveTasksForThisFile(string filename)
        {
            return DoXml(() => Service.HasActiveTasksForThisFile(filename));
        }

        public XmlServiceQueryResult DeleteDownloadFromList(int taskId)
        {
            return Do(() => Service.DeleteDownloadFromList(taskId));
        }

        /// <summary>
        /// Returns list of pairs (physical file name, logical file name)
        /// </summary>
        public XmlServiceQueryResult GetRevisionFileList(UploadStorageType locationType, Guid revisionId)
        {
            // The list of file name pairs comes back serialized in the Xml field.
            return DoXml(() => Service.GetRevisionFileList(locationType, revisionId));
        }

        public XmlServiceQueryResult CanDownloadRevisionSet(Guid revisionId, int locationId)
        {
            // Forwards to the service's FTP-specific check, CanDownloadRevisionSetFromFtp, even
            // though the public name does not mention FTP.
            return DoXml(() => Service.CanDownloadRevisionSetFromFtp(revisionId, locationId));
        }

        public XmlServiceQueryResult CreateNewFolder(string path)
        {
            return Do(() => Service.CreateNewFolder(path));
        }

        public XmlServiceQueryResult RenameFolder(string rootFolder, string from, string to)
        {
            return Do(() => Service.RenameFolder(rootFolder, from, to));
        }

        public XmlServiceQueryResult DeleteFileSystemItem(string folder, TransFileSystemItem item)
        {
            // The item to delete is passed as a typed TransFileSystemItem, not as XML, together
            // with the folder that holds it.
            return Do(() => Service.DeleteFileSystemItem(folder, item));
        }

        /// <summary>
        /// Returns email settings that will be using for sending notifications
        /// </summary>
        public XmlServiceQueryResult GetEmailSettings()
        {
            return DoXml(() => Service.GetEmailSettings());
        }

        public XmlServiceQueryResult ApplyEmailSettings(TransEmailSettings emailSettings)
        {
            // Takes typed TransEmailSettings, whereas SendTestMessage takes the same kind of
            // settings as XML; callers must use the form each method expects.
            return Do(() => Service.ApplyEmailSettings(emailSettings));
        }

        public XmlServiceQueryResult GetDbPropertiesForRestoring(ConnectionSettings connectionSettings)
        {
            return DoXml(() => Service.GetDbPropertiesForRestoring(connectionSettings));
        }

        /// <summary>
        /// Skips specified revision from the list of revisions 
        /// that haven't been uploaded yet (because of permanent errors)
        /// </summary>
        public XmlServiceQueryResult SkipUploadRevision(Guid revisionId)
        {
            // Only success or failure is returned; whether the revision may be skipped can be
            // checked beforehand with CanSkipUploadRevision.
            return Do(() => Service.SkipUploadRevision(revisionId));
        }
        
        public XmlServiceQueryResult CanSkipUploadRevision(Guid revisionId)
        {
            return DoXml(() => Service.CanSkipUploadRevision(revisionId));
        }

        public XmlServiceQueryResult GetUploadLocations()
        {
            return DoXml(() => Service.GetUploadLocations());
        }

        public XmlServiceQueryResult SaveUploadLocation(UploadLocationInfo info)
        {
            return Do(() => Service.SaveUploadLocation(info));
        }

        public XmlServiceQueryResult RemoveUploadLocation(int locationId)
        {
            return Do(() => Service.RemoveUploadLocation(locationId));
        }

        public XmlServiceQueryResult TestUploadConnection(UploadLocationInfo info)
        {
            // The connection test result is reduced to Error and FailReason by Do; no details
            // beyond these reach the caller.
            return Do(() => Service.TestUploadConnection(info));
        }

        public XmlServiceQueryResult ValidateFtpFolder(int locationId, string folder)
        {
            return Do(() => Service.ValidateFtpFolder(locationId, folder));
        }

        public XmlServiceQueryResult SelectForSchedule(int groupId)
        {
            // Forwards to Service.SelectLocationsForSchedule; the public name is shorter than the
            // service method it calls.
            return DoXml(() => Service.SelectLocationsForSchedule(groupId));
        }

        public XmlServiceQueryResult GetRevFileInfo(string path, Guid revisionId)
        {
            return DoXml(() => Service.GetRevFileInfo(path, revisionId));
        }

        public XmlServiceQueryResult GetRevFileInfo_Restore(string filePath)
        {
            return DoXml(() => Service.GetRevFileInfo_Restore(filePath));
        }

        public XmlServiceQueryResult GetRevFileInfo_ViewContent(string filePath)
        {
            return DoXml(() => Service.GetRevFileInfo_ViewContent(filePath));
        }

        public XmlServiceQueryResult GetRevFileInfo_ViewRevisionDetails(string filePath)
        {
            return DoXml(() => Service.GetRevFileInfo_ViewRevisionDetails(filePath));
        }

        public XmlServiceQueryResult GetInfoForViewDetails(string filename, Guid revisionId)
        {
            return DoXml(() => Service.GetInfoForViewDetails(filename, revisionId));
        }

        // DeactivateAgent

        public XmlServiceQueryResult DeactivateAgent(DeactivationMethod method)
        {
            // The deactivation method is forwarded unchanged; only the error fields come back.
            return Do(() => Service.DeactivateAgent(method));
        }

        public XmlServiceQueryResult ValidateRevision(string filename, string passphrase)
        {
            // The passphrase is forwarded as given, unlike ValidateRevisionPassphrase, which
            // receives a hash.
            return Do(() => Service.ValidateRevision(filename, passphrase));
        }

        public XmlServiceQueryResult SaveScheduledRestoreInfo(ScheduledRestoreTask parameters)
        {
            return Do(() => Service.SaveScheduledRestoreInfo(parameters));
        }

        /// <summary>
        /// Forwards to Service.GetScheduledRestoringTasks for the given SQL Server id.
        /// </summary>
        public XmlServiceQueryResult GetScheduledRestores(int sqlServerId)
        {
            return DoXml(() => Service.GetScheduledRestoringTasks(sqlServerId));
        }

        public XmlServiceQueryResult GetFilesBackupTask()
        {
            return DoXml(() => Service.GetFilesBackupTask());
        }

        public XmlServiceQueryResult SetupFilesBackupTask(FileSetTask task)
        {
            // Uses DoXml, so whatever value the service returns after setting up the task is
            // serialized back to the caller.
            return DoXml(() => Service.SetupFilesBackupTask(task));
        }

        public XmlServiceQueryResult DeleteAllFileBackups()
        {
            return Do(() => Service.DeleteAllFileBackups());
        }

        public XmlServiceQueryResult GetFileBackupStatusInfo()
        {
            return DoXml(() => Service.GetFileBackupStatusInfo());
        }

        public XmlServiceQueryResult ScanFilesForUpload()
        {
            return Do(() => Service.ScanFilesForUpload());
        }

        public XmlServiceQueryResult StartFilesDownload(DownloadFileSetTask task)
        {
            return Do(() => Service.StartFilesDownload(task));
        }

        public XmlServiceQueryResult GetFileServerListFromUms()
        {
            return DoXml(() => Service.GetFileServerListFromUms());
        }

        public XmlServiceQueryResult GetFolderContentFromUms(Guid agentId, int folderId, bool showDeleted)
        {
            return DoXml(() => Service.GetFolderContentFromUms(agentId, folderId, showDeleted));
        }

        public XmlServiceQueryResult GetFileDownloadStatusInfo()
        {
            return DoXml(() => Service.GetFileDownloadStatusInfo());
        }

        public XmlServiceQueryResult CancelFilesDownloading()
        {
            return Do(() => Service.CancelFilesDownloading());
        }

        public XmlServiceQueryResult CancelFilesUploading()
        {
            return Do(() => Service.CancelFilesUploading());
        }

        public XmlServiceQueryResult GetStorageList()
        {
            return DoXml(() => Service.GetStorageList());
        }

        public XmlServiceQueryResult SaveSpeedTestInfo(CloudStorageInfo[] storages)
        {
            // The speed test results for all storages are forwarded in one call; this wrapper does
            // no check for a null or empty array.
            return Do(() => Service.SaveSpeedTestInfo(storages));
        }
        
        public XmlServiceQueryResult SetCurrentStorage(CloudStorageInfo storage)
        {
            return Do(() => Service.SetCurrentStorage(storage));
        }

        public XmlServiceQueryResult RunStorageSpeedTest(CloudStorageInfo storage)
        {
            return DoXml(() => Service.RunStorageSpeedTest(storage));
        }

        public XmlServiceQueryResult UpgradeToAzurePlan(int storageId)
        {
            return Do(() => Service.UpgradeToAzurePlan(storageId));
        }

        public XmlServiceQueryResult SetUmsLoginAndPassword(string login, string password)
        {
            // Stores the credentials through the service; the reply carries only Error and
            // FailReason.
            return Do(() => Service.SetUmsLoginAndPassword(login, password));
        }
        
        public XmlServiceQueryResult ChangeScheduledRestoringTaskStatus(int taskId, CommonStatus status)
        {
            return Do(() => Service.ChangeScheduledRestoringTaskStatus(taskId, status));
        }

        public XmlServiceQueryResult RemoveScheduledRestoringTask(int taskId, bool dropData)
        {
            return Do(() => Service.RemoveScheduledRestoringTask(taskId, dropData));
        }

        public XmlServiceQueryResult GetScheduledRestoringTask(int taskId)
        {
            return DoXml(() => Service.GetScheduledRestoringTask(taskId));
        }

        /// <summary>
        /// Unlike GetHistoryRevisionsForDb, the HistoryRange comes in here as a typed object and is
        /// not parsed from XML.
        /// </summary>
        public XmlServiceQueryResult GetRestoredRevisionsForDb(int sqlServerId, string databaseName, HistoryRange range, bool onlyFail, RevBackupTypeFlags backupTypes)
        {
            return DoXml(() => Service.GetRestoredRevisionsForDb(sqlServerId, databaseName, range, onlyFail, backupTypes));
        }

        public XmlServiceQueryResult GetRestoringLogs(int targetDatabaseId, Guid revisionId)
        {
            return DoXml(() => Service.GetRestoringLogs(targetDatabaseId, revisionId));
        }

        public XmlServiceQueryResult GetRestoringLogs2(Guid revisionId, int[] taskIds)
        {
            // Takes a revision id plus an array of task ids and forwards both unchanged.
            return DoXml(() => Service.GetRestoringLogs2(revisionId, taskIds));
        }

        public XmlServiceQueryResult TryRestoreAgain(int taskId, Guid revisionId)
        {
            return Do(() => Service.TryRestoreAgain(taskId, revisionId));
        }

        public XmlServiceQueryResult GetDataFilesForCloudDbs(ScheduledRestoreTask task)
        {
            // Forwards to Service.GetDataFilesForDbs, whose name leaves out the Cloud part of this
            // method's name.
            return DoXml(() => Service.GetDataFilesForDbs(task));
        }

        public XmlServiceQueryResult DeleteDbFromBackupHistory(int databaseId)
        {
            return Do(() => Service.DeleteDbFromBackupHistory(databaseId));
        }

        public XmlServiceQueryResult DeleteDbFromRestoringHistory(int targetDatabaseId)
        {
            return Do(() => Service.DeleteDbFromRestoringHistory(targetDatabaseId));
        }

        public XmlServiceQueryResult GetDownloadedBackupsSizeForRestoringSchedule(int taskId)
        {
            return DoXml(() => Service.GetDownloadedBackupsSizeForRestoringSchedule(taskId));
        }

        public XmlServiceQueryResult MakeDbActive(SqlServerInfo sqlServer, string database)
        {
	        // Forwards the typed SqlServerInfo and database name unchanged; only the error fields
	        // are returned.
	        return Do(() => Service.MakeDbActive(sqlServer, database));
        }

        /// <summary>
        /// Delegate type for operations whose result carries no typed value; it is used only as the
        /// argument to Do.
        /// </summary>
        private delegate ServiceQueryResult InvokeDelegate_01();
        /// <summary>
        /// Typed counterpart used by DoXml. T is the type of Value that gets serialized to XML when
        /// the call succeeds.
        /// </summary>
        private delegate ServiceQueryResult<T> InvokeDelegate_02<T>();
    }

}

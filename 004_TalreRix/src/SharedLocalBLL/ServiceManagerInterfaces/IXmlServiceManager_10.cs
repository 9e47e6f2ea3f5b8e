using System;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.SharedLocalBLL.Downloading;
using TalreRix.SharedLocalBLL.DALSerializable;

namespace TalreRix.SharedLocalBLL.ServiceManagerInterfaces
{
    /// <summary>
    /// Each call returns an XmlServiceQueryResult whose payload is serialized XML that the caller
    /// has to deserialize into the type named in the comments.
    /// </summary>
    public interface IXmlServiceManager_10 : IVersionedServiceManager
    {
        #region Product State and Update

        XmlServiceQueryResult UpdateProductState();
        XmlServiceQueryResult GetProductState();
        XmlServiceQueryResult CheckUpdates();
        /// <summary>
        /// Takes a storage id to choose the storage for the plan.
        /// </summary>
        XmlServiceQueryResult UpgradeToAzurePlan(int storageId);

        #endregion Product State and Update


        /// <returns>AgentSettings</returns>
        XmlServiceQueryResult ResetGuiState(Guid sessionId, string guiState);
        /// <summary>
        /// GUI state is stored per session id, so each console session keeps its own.
        /// </summary>
        XmlServiceQueryResult GetGuiState(Guid sessionId);



        // revisions
        /// <returns>
        /// List TaskFinishedNotification--byte[] binary notification - the BinaryFormatter - internal class within the sevice!
        /// </returns>
        XmlServiceQueryResult GetTasksetCompletionNotifications(Guid sessionId);


        /// <returns>
        /// #!! If the backup was created - the RevisionInfo is returned if not - the null value !!#
        /// </returns>
        XmlServiceQueryResult Backup(BackupConfiguration configuration);

        /// <returns>
        ///  #!! 
        /// ExecutionStatus: ExecutionStatuses.Павших - the backup is 
        /// in progress or the error occured;
        /// NotificationId is filled in accordance with parameters:
        /// - the integer are not filled in if NotificationIntention not equals Quiet;
        /// - the Integer.MinValue is setted if the backup is not finished 
        /// - else the NotificationId is setted to the event log identifier of ScheduledBackupCompletedEvent
        ///  !!#
        /// </returns>
        XmlServiceQueryResult RunScheduledBackup(RunScheduledBackupSettings settings);


        /// <summary>
        /// Runs every schedule group in the array in a single call.
        /// </summary>
        XmlServiceQueryResult RunScheduledBackupForAllSchedules(int[] scheduleGroupIds);



        #region SQL Servers, Databases, Plans and history manipulation methods


        /// <summary>
        /// The server info comes in as serialized XML, not as a typed object.
        /// </summary>
        XmlServiceQueryResult AddSqlServerInfo(string xmlServerInfo);
        XmlServiceQueryResult UpdateSqlServerInfo(string xmlServerInfo);

        /// <returns>
        /// null parameter - the SQL Server instance deletion was failed
        /// empty array parameter - this will be retruned if there are no events
        /// else if the array is completely filled in - the events are exist the entire array is filled in
        /// 
        /// BackupEvent contains command details with message;
        /// ScheduledBackupCompletedEvent contains error description or ScheduledBackupReport (with day by day details);
        /// AutoValidateReport contains details for all the source databases (with statistics and the details of validation day by day);
        /// RestoreReport contains details for all the source databases (with information for each one backup at current day);
        /// AutoValidateCompletedEvent and RestoreCompletedEvent are similar to ScheduledBackupCompletedEvent
        /// 
        /// RevisionCreatedEvent is skipped on this step;
        /// </returns>
        XmlServiceQueryResult DeleteRegistration(int sqlServerId);
        /// <summary>
        /// Returns the events recorded for a single revision.
        /// </summary>
        XmlServiceQueryResult GetEventsFor(int revisionId);
        
        XmlServiceQueryResult GetRevisionsBackupInProgress();
        
        #endregion

        #region Tasks info

        XmlServiceQueryResult GetOption(int itemId);
        /// <summary>
        /// Options are addressed by numeric item id, and values are passed as strings.
        /// </summary>
        XmlServiceQueryResult SetOption(int itemId, string value);


        /// <returns> null reference - the connection was failed possible cause: the instance is unavailable, wrong credentials provided </returns>
        XmlServiceQueryResult IsServiceHasSaPermission(string instance);

        /// <summary>
        /// Checks whether a restore with these settings is possible before one is started.
        /// </summary>
        XmlServiceQueryResult CanRestoreWithOptions(ConnectionSettings connectionSettings, RestoringSettings restoringSettings);
        
        /// <returns> For the system sql server instance (SQLSERVER service) accounts are defined in the next order: LocalSystem, LocalService, NetworkService</returns>
        XmlServiceQueryResult GetAgentServiceUserName(string instance);


        //save settings
        XmlServiceQueryResult SetConfigSettings(string xmlAgentSettings);

        /// <summary>
        /// Records acceptance of the service level agreement, which changes the agent's SLA state.
        /// </summary>
        XmlServiceQueryResult ConfirmSLA();
        #endregion


        #region Validate


        /// <summary>
        /// The compressed flag must match how the upload will be sent, or the test does not reflect
        /// it.
        /// </summary>
        XmlServiceQueryResult TestDbUploadPossibility(/* SqlServerInfo */ string sqlServerName, string databaseName, string passphraseHash, bool compressed);


        /// <summary>
        /// Checks the passphrase against a revision held at one upload location.
        /// </summary>
        XmlServiceQueryResult ValidateRevisionPassphrase(int locationId, Guid revisionId, string passphraseHash);
        

        /// <summary>
        /// Checks one passphrase hash against several databases at once.
        /// </summary>
        XmlServiceQueryResult ValidateDbPassphrases(int[] databaseIds, string passphraseHash);

        #endregion Validate

        #region bool res methods
        /// <param name="sessionId">Gui session Id</param>
        XmlServiceQueryResult SetWatchObjectInstance(Guid sessionId, int instanceId);
        /// <summary>
        /// Sets the instance and database that this GUI session is watching.
        /// </summary>
        XmlServiceQueryResult SetWatchObjectDb(Guid sessionId, int instanceId, int databaseId);
        #endregion



        #region Panel Management 

        /// <returns> Can return the empty array but null value is processed as error occurences</returns>
        XmlServiceQueryResult GetSqlServers(bool onlyActive);

        /// <summary>
        /// Looks a server up by instance name rather than by id.
        /// </summary>
        XmlServiceQueryResult GetSqlServerByName(string instance);

        XmlServiceQueryResult GetDatabasesForSqlServer(int instanceId);

        /// <summary>
        /// Returns only the databases of this instance that belong to the group.
        /// </summary>
        XmlServiceQueryResult GetDatabasesForScheduleGroup(int groupId, int instanceId);

        XmlServiceQueryResult GetDatabaseBy(int instanceId, string dbName);

        
        /// <summary>
        /// Gives the total size of stored files for one schedule group.
        /// </summary>
        XmlServiceQueryResult GetStoredFilesSizeForBackupSchedule(int scheduleGroupId);

        XmlServiceQueryResult GetSchedules(int instanceId);

        /// <summary>
        /// Overload of GetSchedules method
        /// </summary>
        XmlServiceQueryResult GetSchedules(string sqlServerName);

        /// <summary>
        /// The upload info is left out unless it is asked for, which keeps the answer smaller.
        /// </summary>
        XmlServiceQueryResult GetScheduleById(int scheduleGroupId, bool includeUploadInfo);

        // logic for the next 4 routines:
        // set parameter is true if:
        // 1) insert new schedule
        // 2) update (not changing the name of the schedule)
        // 3) rename (no change in schedule content)
        // 4) rename + change schedule content

        /// <param name="xmlSchedulesGroup">
        /// This is the Xml (serialized binary) of the Backup Schedule Scheduled Group
        /// </param>
        /// <param name="shouldBeBlocked">
        /// This parameter means that item NextLaunch (for parent BackupScheduleGroupInfo and all its content schedules)
        /// </param>
        XmlServiceQueryResult SetSchedule(string xmlSchedulesGroup, bool shouldBeBlocked);

        /// <summary>
        /// We call it to remove single Backup Schedule (be it in a group, alone, or first or last out of group)
        /// when user clicks appropriate button in UI
        /// </summary>
        /// <param name="groupId">
        /// This is the ID of the Backup Schedule to remove
        /// </param>
        /// <param name="dropData">The flag instructins the method to the removed related backup history files as well if it's true</param>
        XmlServiceQueryResult RemoveSchedule(int groupId, int instanceId, bool dropData);

        ///<summary>
        /// Called whenever user chooses to modify the Schedule Name or Schedule Status
        /// (such any modification causes call of BackupPeriods.Save in UI code, with no
        /// timeout recalculation)
        ///</summary>
        ///<param name="scheduleGroupId">Backup Schedule Group ID</param>
        ///<param name="xmlCommonStatus">serialized CommonStatus instance</param>
        XmlServiceQueryResult ChangeScheduleStatus(int scheduleGroupId, string xmlCommonStatus);
        #endregion


        #region [ Revisions and hunting ] 


        /// <param name="xmlDateRange">start and end dates resticts max days count to 93.</param>
        XmlServiceQueryResult GetHistoryRevisionsForInstance(int instanceId, string xmlDateRange);
        /// <param name="xmlDateRange">start and end dates resticts max days count to 93.</param>
        XmlServiceQueryResult GetHistoryRevisionsForDb(int databaseId, string xmlDateRange);

        /// <summary>
        /// Clears the need-upload mark on the revisions of an instance so they are not queued for
        /// upload.
        /// </summary>
        XmlServiceQueryResult UncheckNeedUploadRevisions(int instanceId);
         
        
        #region Dashboard 

        /// <summary>
        /// Summary data for the dashboard, at instance level or at database level.
        /// </summary>
        XmlServiceQueryResult GetSummaryInfoForInstance(int instanceId);

        XmlServiceQueryResult GetSummaryInfoForDb(int databaseId);


        /// <summary>
        /// Looks a revision file up by path together with the revision id.
        /// </summary>
        XmlServiceQueryResult GetRevFileInfo(string path, Guid revisionId);


        /// <returns> Are zero if filePath is null or  empty or containts only whitespace character</returns>
        XmlServiceQueryResult GetRevFileInfo_Restore(string filePath);
        /// <summary>
        /// Each variant returns file info shaped for one console view: restore, content or details.
        /// </summary>
        XmlServiceQueryResult GetRevFileInfo_ViewContent(string filePath);
        XmlServiceQueryResult GetRevFileInfo_ViewRevisionDetails(string filePath);


        /// <summary>
        /// Gives details for the view-details screen.
        /// </summary>
        XmlServiceQueryResult GetInfoForViewDetails(string filename, Guid revisionId);


        /// <returns>In the end strings should be trimmed there</returns>
        XmlServiceQueryResult GetDataFilesForRevision(string xmlConfiguration);

        #endregion

        #region Error and Warning
        /// <summary>
        /// Errors are filtered by instance, database and the XML date range.
        /// </summary>
        XmlServiceQueryResult GetLastErrors(int instanceId, int databaseId, string xmlDateRange);

 
        /// <summary>
        /// The crc32 picks which error is dismissed, inside the given date range.
        /// </summary>
        XmlServiceQueryResult DismissErrors(int instanceId, int databaseId, int crc32, string xmlDateRange);
        #endregion Errors and Warning 

        #endregion  Revisions and hunting 

        #region Notifications and Summary Reports
        /// <exception cref="TimeoutException"></exception>
        /// <exception cref="EndpointNotFoundException"></exception>
        XmlServiceQueryResult ApplyNotificationSettings(string xmlSettings);


        /// <summary>
        /// Returns the saved notification settings.
        /// </summary>
        XmlServiceQueryResult GetNotificationSettings();

        /// <summary>
        /// Sends a test message with these settings to toEmail; the settings do not have to be
        /// saved first.
        /// </summary>
        XmlServiceQueryResult SendTestMessage(string xmlSettings, string toEmail);
        #endregion

        #region FolderBrowser Flow 

        /// <summary>
        ///  Returns the list of hard logical drives (all local and with network maps) in the class FolderContentResult.Drives
        /// </summary>
        /// <returns>
        /// Returns null value in case of exceptions occured;
        /// </returns>
        XmlServiceQueryResult GetDrives();


        /// <summary>
        /// The item type comes as XML and the pattern filters names; hidden items are left out
        /// unless includeHidden is set.
        /// </summary>
        XmlServiceQueryResult GetFolderContent(string folder, string xmlItemType, string pattern, bool includeHidden);

        /// <summary>
        /// Checks whether the folder path is accessible by Universal Storage Agent
        /// and if agent can both read and write to it
        /// </summary>
        /// <returns>true/flase when called sucessfully, null if agent has some exceptions (for example failed
        /// to read folder path)</returns>
        XmlServiceQueryResult CanWriteToFolder(string folder);


        /// <summary>
        /// isFile decides whether the path is checked as a file or as a folder.
        /// </summary>
        XmlServiceQueryResult IsPathExists(string path, bool isFile);


        /// <summary>
        /// Creates the folder at the given path.
        /// </summary>
        XmlServiceQueryResult CreateNewFolder(string path);

        /// <summary>
        /// from and to are taken relative to rootFolder.
        /// </summary>
        XmlServiceQueryResult RenameFolder(string rootFolder, string from, string to);
           

        /// <summary>
        /// Deletes one file or folder inside the given folder.
        /// </summary>
        XmlServiceQueryResult DeleteFileSystemItem(string folder, TransFileSystemItem item);

        #endregion

        #region login hack


        /// <returns>Service user account name - by default is LocalSystem - the system staff.</returns>
        XmlServiceQueryResult GetServiceUserName();


     

        #region Log manipulation

        #endregion
      
        /// <returns>In case of error 0 is returned (the UTC time)</returns>
        XmlServiceQueryResult GetTimeZoneOffset();

        #endregion login hack

       
        #region DashboardMonitoring

        /// <summary>
        /// Validates connection settings. If connection settings wasn't validated and was saved, such settings will be erased on service restart.
        /// </summary>
        /// <returns>Returns true if connection settings are validated successfully, otherwise false.</returns>
        XmlServiceQueryResult ValidateUmsConnection(string login, string password);


        /// <returns>Returns summary information for databases (like for dashboard extenssions)</returns>
        XmlServiceQueryResult GetBannerMessages(int[] instanceId);
        #endregion

        #region RunSqlQuery


        /// <summary>
        /// Provides the functionality of ANY complex actions formed by commands in CommonTaskParameters
        /// and BaseTaskParameters, stored in xmlActions
        /// </summary>
        /// <param name="xmlActions">XmlSerialized CommonTaskParameters</param>
        /// <returns>id of the base task, that is a numerical LocalTaskId</returns>
        XmlServiceQueryResult EnqueueTask(string xmlActions);

        /// <returns>
        ///  Returned value: byte with two flags
        ///  Obtained info: xml serialized SystemShutdownAction. OpenMessageBoxAction
        /// </returns>
        XmlServiceQueryResult GetPostActions(int taskId);

        /// <summary>
        /// Replaces the post actions of a queued task with the new XML.
        /// </summary>
        XmlServiceQueryResult ModifyPostAction(int taskId, string xmlActions);
        #endregion

        #region DownloadEmbassy

        /// <summary>
        /// Lists the servers that have uploaded backups.
        /// </summary>
        XmlServiceQueryResult GetUploadedSqlServers();

        /// <summary>
        /// Lists uploaded revisions page by page, filtered by the date range and the backup type.
        /// </summary>
        XmlServiceQueryResult GetUploadedRevisions(int databaseId, int pageSize, DateTime startDate, DateTime endDate, BackupTypeFilter backupType);

        /// <summary>
        /// These versions read from a passive upload location chosen by locationId.
        /// </summary>
        XmlServiceQueryResult GetUploadedSqlServers_OnPassiveLocation(int locationId);

        XmlServiceQueryResult GetUploadedRevisions_OnPassiveLocation(int locationId, int databaseId, int maxRevCount, DateTime startDate, DateTime endDate, BackupTypeFilter backupType);

        /// <summary>
        /// Changes the status of a queued download, for example to pause, resume or cancel it.
        /// </summary>
        XmlServiceQueryResult ChangeDownloadStatus(int taskId, UniversalTaskStatus status);

        /// <summary>
        /// Return the current states of download tasks and of restore tasks.
        /// </summary>
        XmlServiceQueryResult GetDownloadRevisionStates();

        XmlServiceQueryResult GetRestoreRevisionStates();

        /// <summary>
        /// Tells whether any queued task still uses the file, which is worth checking before
        /// deleting it.
        /// </summary>
        XmlServiceQueryResult HasActiveTasksForThisFile(string filename);

        /// <summary>
        /// Removes a task from the download list by its id.
        /// </summary>
        XmlServiceQueryResult DeleteDownloadFromList(int taskId);

        /// <summary>
        /// Lists the files of a revision at the given storage type.
        /// </summary>
        XmlServiceQueryResult GetRevisionFileList(UploadStorageType locationType, Guid revisionId);

        /// <summary>
        /// Checks whether every file of a revision can be downloaded from a location.
        /// </summary>
        XmlServiceQueryResult CanDownloadRevisionSet(Guid revisionId, int locationId);

        #endregion

        #region Email Settings
        /// <summary>
        /// Returns the saved email settings.
        /// </summary>
        XmlServiceQueryResult GetEmailSettings();

        /// <summary>
        /// Saves new email settings.
        /// </summary>
        XmlServiceQueryResult ApplyEmailSettings(TransEmailSettings emailSettings);
        #endregion

        #region Restoring

        /// <summary>
        /// Reads the database properties needed to restore, through the given connection.
        /// </summary>
        XmlServiceQueryResult GetDbPropertiesForRestoring(ConnectionSettings connectionSettings);

        #endregion


        #region Manage Upload Locations

        /// <summary>
        /// Marks a revision so it is skipped for upload; CanSkipUploadRevision checks first whether
        /// that is allowed.
        /// </summary>
        XmlServiceQueryResult SkipUploadRevision(Guid revisionId);

        XmlServiceQueryResult CanSkipUploadRevision(Guid revisionId);

        /// <summary>
        /// Lists the configured upload locations.
        /// </summary>
        XmlServiceQueryResult GetUploadLocations();

        /// <summary>
        /// Saves an upload location.
        /// </summary>
        XmlServiceQueryResult SaveUploadLocation(UploadLocationInfo info);

        /// <summary>
        /// Removes an upload location by id.
        /// </summary>
        XmlServiceQueryResult RemoveUploadLocation(int locationId);

        /// <summary>
        /// Tests the connection settings of a location without saving them.
        /// </summary>
        XmlServiceQueryResult TestUploadConnection(UploadLocationInfo info);

        /// <summary>
        /// Checks that a folder on an FTP location can be used.
        /// </summary>
        XmlServiceQueryResult ValidateFtpFolder(int locationId, string folder);

        #endregion

        /// <summary>
        /// Selects a schedule group by its id.
        /// </summary>
        XmlServiceQueryResult SelectForSchedule(int groupId);

        /// <summary>
        /// The method tells how the agent is deactivated.
        /// </summary>
        XmlServiceQueryResult DeactivateAgent(DeactivationMethod method);

        /// <summary>
        /// The passphrase is passed here as plain text, not as a hash.
        /// </summary>
        XmlServiceQueryResult ValidateRevision(string filename, string passphrase);

        /// <summary>
        /// Checks whether downloaded files can be saved to the folder.
        /// </summary>
        XmlServiceQueryResult CanSaveDownloadedFilesToFolder(string folder);

        /// <summary>
        /// Saves the settings of a scheduled restore; GetScheduledRestores lists them per server.
        /// </summary>
        XmlServiceQueryResult SaveScheduledRestoreInfo(ScheduledRestoreTask parameters);

        XmlServiceQueryResult GetScheduledRestores(int sqlServerId);

        #region File Backup

        /// <summary>
        /// Reads or replaces the single file backup task.
        /// </summary>
        XmlServiceQueryResult GetFilesBackupTask();

        XmlServiceQueryResult SetupFilesBackupTask(FileSetTask task);

        /// <summary>
        /// Deletes every file backup.
        /// </summary>
        XmlServiceQueryResult DeleteAllFileBackups();

        /// <summary>
        /// Returns status info for file backup.
        /// </summary>
        XmlServiceQueryResult GetFileBackupStatusInfo();

        /// <summary>
        /// Scans the chosen files to find the ones to upload.
        /// </summary>
        XmlServiceQueryResult ScanFilesForUpload();

        /// <summary>
        /// Starts downloading files as described by the task.
        /// </summary>
        XmlServiceQueryResult StartFilesDownload(DownloadFileSetTask task);

        /// <summary>
        /// Lists file servers known to the management service.
        /// </summary>
        XmlServiceQueryResult GetFileServerListFromUms();

        /// <summary>
        /// Lists a folder of one agent; deleted items are left out unless showDeleted is set.
        /// </summary>
        XmlServiceQueryResult GetFolderContentFromUms(Guid agentId, int folderId, bool showDeleted);

        /// <summary>
        /// Returns status info for file downloads.
        /// </summary>
        XmlServiceQueryResult GetFileDownloadStatusInfo();

        /// <summary>
        /// Cancel stops the file download or file upload that is running.
        /// </summary>
        XmlServiceQueryResult CancelFilesDownloading();

        XmlServiceQueryResult CancelFilesUploading();
       
        #endregion

        /// <summary>
        /// Lists the cloud storages that can be chosen.
        /// </summary>
        XmlServiceQueryResult GetStorageList();

        /// <summary>
        /// Saves speed test results for several storages in one call.
        /// </summary>
        XmlServiceQueryResult SaveSpeedTestInfo(CloudStorageInfo[] storages);

        /// <summary>
        /// Makes the given storage the current one.
        /// </summary>
        XmlServiceQueryResult SetCurrentStorage(CloudStorageInfo storage);

        /// <summary>
        /// Runs a speed test against a single storage.
        /// </summary>
        XmlServiceQueryResult RunStorageSpeedTest(CloudStorageInfo storage);

        /// <summary>
        /// Stores the login and password used with the management service.
        /// </summary>
        XmlServiceQueryResult SetUmsLoginAndPassword(string login, string password);

        /// <summary>
        /// Changes the status of a scheduled restore task.
        /// </summary>
        XmlServiceQueryResult ChangeScheduledRestoringTaskStatus(int taskId, CommonStatus status);

        /// <summary>
        /// dropData also removes related data, as with RemoveSchedule.
        /// </summary>
        XmlServiceQueryResult RemoveScheduledRestoringTask(int taskId, bool dropData);

        /// <summary>
        /// Returns one scheduled restore task by id.
        /// </summary>
        XmlServiceQueryResult GetScheduledRestoringTask(int taskId);

        #region History of restoring

        /// <summary>
        /// onlyFail keeps failed restores only; backupTypes is a flags value, so several types can
        /// be asked for together.
        /// </summary>
        XmlServiceQueryResult GetRestoredRevisionsForDb(int sqlServerId, string databaseName, HistoryRange range, bool onlyFail, RevBackupTypeFlags backupTypes);

        /// <summary>
        /// Returns restore logs for a target database and a revision.
        /// </summary>
        XmlServiceQueryResult GetRestoringLogs(int targetDatabaseId, Guid revisionId);

        /// <summary>
        /// Returns logs for the given task ids of a revision.
        /// </summary>
        XmlServiceQueryResult GetRestoringLogs2(Guid revisionId, int[] taskIds);

        /// <summary>
        /// Adds a new task for restoring in "Ready" state.
        /// </summary>
        XmlServiceQueryResult TryRestoreAgain(int taskId, Guid revisionId);

        /// <summary>
        /// Returns data file details for the cloud databases in a scheduled restore.
        /// </summary>
        XmlServiceQueryResult GetDataFilesForCloudDbs(ScheduledRestoreTask task);

        /// <summary>
        /// Delete a database's entries from the backup history or from the restore history.
        /// </summary>
        XmlServiceQueryResult DeleteDbFromBackupHistory(int databaseId);

        XmlServiceQueryResult DeleteDbFromRestoringHistory(int targetDatabaseId);
        #endregion

        /// <summary>
        /// Returns the size of backups downloaded for a restore schedule.
        /// </summary>
        XmlServiceQueryResult GetDownloadedBackupsSizeForRestoringSchedule(int taskId);

        #region Database Layout

        /// <summary>
        /// Takes the server info together with the database name.
        /// </summary>
        XmlServiceQueryResult MakeDbActive(SqlServerInfo sqlServer, string database);
        #endregion Database Layout
    }
}

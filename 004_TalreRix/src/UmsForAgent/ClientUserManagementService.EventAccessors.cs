/*
 * Exposes one completion event for each asynchronous call of the SOAP client proxy. Each event is
 * backed by a private delegate field, and its add and remove accessors only combine handlers into
 * that field or remove them from it. A handler receives the call's matching CompletedEventArgs.
 * Its Result property first calls RaiseExceptionIfNecessary, which throws if the call failed or
 * was cancelled, and only then casts the first entry of the stored results array to the
 * operation's response type. Handlers should therefore check Error and Cancelled before reading
 * Result.
 */
namespace UmsForAgent {
    public partial class ClientUserManagementService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <summary>
        /// Holds the whole invocation list behind ValidateDbPassphrasesCompleted. Its handlers get
        /// an OperationResultString2OfString from Result.
        /// </summary>
        private ValidateDbPassphrasesCompletedEventHandler validateDbPassphrasesCompleted;
        
        private ValidateRevisionPassphraseCompletedEventHandler validateRevisionPassphraseCompleted;
        
        private GetRevisionFileListCompletedEventHandler getRevisionFileListCompleted;
        
        private GetDataFilesForDbsCompletedEventHandler getDataFilesForDbsCompleted;
        
        /// <summary>
        /// Backs Upgrade_Agent_2_2Completed, whose arguments carry a plain OperationResultString.
        /// </summary>
        private Upgrade_Agent_2_2CompletedEventHandler upgrade_Agent_2_2Completed;
        
        private PrepareBackupCompletedEventHandler prepareBackupCompleted;
        
        private CheckBackupPreparationCompletedEventHandler checkBackupPreparationCompleted;
        
        private PrepareNextRevisionCompletedEventHandler prepareNextRevisionCompleted;
        
        private PrepareRevisionAfterDateCompletedEventHandler prepareRevisionAfterDateCompleted;
        
        /// <summary>
        /// Backs GetAvailableSqlServersCompleted. Its Result is typed
        /// OperationResultString2OfListOfSqlServerInfoADString.
        /// </summary>
        private GetAvailableSqlServersCompletedEventHandler getAvailableSqlServersCompleted;
        
        private GetAvailableRevisionsCompletedEventHandler getAvailableRevisionsCompleted;
        
        private GetRevisionsForDownloadCompletedEventHandler getRevisionsForDownloadCompleted;
        
        private GetRevInfoForRestoreCompletedEventHandler getRevInfoForRestoreCompleted;
        
        private PrepareForUploadFilesCompletedEventHandler prepareForUploadFilesCompleted;
        
        /// <summary>
        /// Backs GetAzureCredentialsCompleted, which uses the same OperationResultString2OfString
        /// result type as ValidateDbPassphrases but keeps a separate handler list.
        /// </summary>
        private GetAzureCredentialsCompletedEventHandler getAzureCredentialsCompleted;
        
        private GetActiveContainerInfoCompletedEventHandler getActiveContainerInfoCompleted;
        
        private GetContainerInfoCompletedEventHandler getContainerInfoCompleted;
        
        private StartUploadingFilesCompletedEventHandler startUploadingFilesCompleted;
        
        private StartUploadingFilesACompletedEventHandler startUploadingFilesACompleted;
        
        private CommitUploadingFilesCompletedEventHandler commitUploadingFilesCompleted;
        
        private CommitUploadingFilesACompletedEventHandler commitUploadingFilesACompleted;
        
        private CommitUploadingFilesBCompletedEventHandler commitUploadingFilesBCompleted;
        
        private CommitUploadingFilesCCompletedEventHandler commitUploadingFilesCCompleted;
        
        private StopFilesUploadingCompletedEventHandler stopFilesUploadingCompleted;
        
        private MarkFilesAsDeletedCompletedEventHandler markFilesAsDeletedCompleted;
        
        private GetFolderContentCompletedEventHandler getFolderContentCompleted;
        
        private GetServersWithFilesCompletedEventHandler getServersWithFilesCompleted;
        
        /// <summary>
        /// Each event keeps its handlers in its own field, so a handler added here runs only for
        /// ValidateDbPassphrases completions and not for any other call.
        /// </summary>
        public event ValidateDbPassphrasesCompletedEventHandler ValidateDbPassphrasesCompleted {
            // Combining appends the handler to the invocation list. Adding the same handler twice
            // makes it run twice per completion, and adding null leaves the list unchanged.
            add { validateDbPassphrasesCompleted += value; }
            // Removal takes out only the last matching occurrence. Removing a handler that was
            // never added, or null, changes nothing, and removing the only handler leaves the
            // field null.
            remove { validateDbPassphrasesCompleted -= value; }
        }
        
        /// <summary>
        /// Handlers read an OperationResultStringOfBoolean from Result. If the call failed or was
        /// cancelled, reading Result throws before any value is returned.
        /// </summary>
        public event ValidateRevisionPassphraseCompletedEventHandler ValidateRevisionPassphraseCompleted {
            add { validateRevisionPassphraseCompleted += value; }
            remove { validateRevisionPassphraseCompleted -= value; }
        }
        
        /// <summary>
        /// The arguments expose an OperationResultStringOfString, which is the cast applied to the
        /// first results entry.
        /// </summary>
        public event GetRevisionFileListCompletedEventHandler GetRevisionFileListCompleted {
            add { getRevisionFileListCompleted += value; }
            remove { getRevisionFileListCompleted -= value; }
        }
        
        /// <summary>
        /// Result is cast to OperationResultString2OfArrayOfDbDataFilesInfo.
        /// </summary>
        public event GetDataFilesForDbsCompletedEventHandler GetDataFilesForDbsCompleted {
            add { getDataFilesForDbsCompleted += value; }
            remove { getDataFilesForDbsCompleted -= value; }
        }
        
        public event Upgrade_Agent_2_2CompletedEventHandler Upgrade_Agent_2_2Completed {
            add { upgrade_Agent_2_2Completed += value; }
            remove { upgrade_Agent_2_2Completed -= value; }
        }
        
        /// <summary>
        /// PrepareBackup, CheckBackupPreparation, PrepareNextRevision and PrepareRevisionAfterDate
        /// all deliver OperationResultString2OfDownloadListInfoString. Their delegate types still
        /// differ, so a handler method must be attached to each event it should serve.
        /// </summary>
        public event PrepareBackupCompletedEventHandler PrepareBackupCompleted {
            add { prepareBackupCompleted += value; }
            remove { prepareBackupCompleted -= value; }
        }
        
        public event CheckBackupPreparationCompletedEventHandler CheckBackupPreparationCompleted {
            add { checkBackupPreparationCompleted += value; }
            remove { checkBackupPreparationCompleted -= value; }
        }
        
        public event PrepareNextRevisionCompletedEventHandler PrepareNextRevisionCompleted {
            add { prepareNextRevisionCompleted += value; }
            remove { prepareNextRevisionCompleted -= value; }
        }
        
        public event PrepareRevisionAfterDateCompletedEventHandler PrepareRevisionAfterDateCompleted {
            add { prepareRevisionAfterDateCompleted += value; }
            remove { prepareRevisionAfterDateCompleted -= value; }
        }
        
        /// <summary>
        /// Result arrives as OperationResultString2OfListOfSqlServerInfoADString. Reading it after
        /// a cancelled call throws InvalidOperationException instead of returning null.
        /// </summary>
        public event GetAvailableSqlServersCompletedEventHandler GetAvailableSqlServersCompleted {
            add { getAvailableSqlServersCompleted += value; }
            remove { getAvailableSqlServersCompleted -= value; }
        }
        
        /// <summary>
        /// The arguments carry OperationResultString2OfListOfRevisionInfoADString.
        /// </summary>
        public event GetAvailableRevisionsCompletedEventHandler GetAvailableRevisionsCompleted {
            add { getAvailableRevisionsCompleted += value; }
            remove { getAvailableRevisionsCompleted -= value; }
        }
        
        /// <summary>
        /// Result is OperationResultString2OfBulkDownloadRevsDataString.
        /// </summary>
        public event GetRevisionsForDownloadCompletedEventHandler GetRevisionsForDownloadCompleted {
            add { getRevisionsForDownloadCompleted += value; }
            remove { getRevisionsForDownloadCompleted -= value; }
        }
        
        /// <summary>
        /// Result is cast to OperationResultString2OfArrayOfRev2BlobString.
        /// </summary>
        public event GetRevInfoForRestoreCompletedEventHandler GetRevInfoForRestoreCompleted {
            add { getRevInfoForRestoreCompleted += value; }
            remove { getRevInfoForRestoreCompleted -= value; }
        }
        
        /// <summary>
        /// Handlers receive only a plain OperationResultString, with no typed payload.
        /// </summary>
        public event PrepareForUploadFilesCompletedEventHandler PrepareForUploadFilesCompleted {
            add { prepareForUploadFilesCompleted += value; }
            remove { prepareForUploadFilesCompleted -= value; }
        }
        
        public event GetAzureCredentialsCompletedEventHandler GetAzureCredentialsCompleted {
            add { getAzureCredentialsCompleted += value; }
            remove { getAzureCredentialsCompleted -= value; }
        }
        
        /// <summary>
        /// GetActiveContainerInfoCompleted and GetContainerInfoCompleted both deliver
        /// OperationResultString2OfContainerInfo, yet each raises only its own handlers.
        /// </summary>
        public event GetActiveContainerInfoCompletedEventHandler GetActiveContainerInfoCompleted {
            add { getActiveContainerInfoCompleted += value; }
            remove { getActiveContainerInfoCompleted -= value; }
        }
        
        public event GetContainerInfoCompletedEventHandler GetContainerInfoCompleted {
            add { getContainerInfoCompleted += value; }
            remove { getContainerInfoCompleted -= value; }
        }
        
        /// <summary>
        /// StartUploadingFiles and StartUploadingFilesA share the result type
        /// OperationResultString2OfArrayOfStartUploadingFilesResult_File, so one method body can
        /// process either result once it is attached to both events.
        /// </summary>
        public event StartUploadingFilesCompletedEventHandler StartUploadingFilesCompleted {
            add { startUploadingFilesCompleted += value; }
            remove { startUploadingFilesCompleted -= value; }
        }
        
        /// <summary>
        /// StartUploadingFilesA has its own event and field, so handlers attached to
        /// StartUploadingFilesCompleted are not raised for it.
        /// </summary>
        public event StartUploadingFilesACompletedEventHandler StartUploadingFilesACompleted {
            add { startUploadingFilesACompleted += value; }
            remove { startUploadingFilesACompleted -= value; }
        }
        
        /// <summary>
        /// The plain commit and its A, B and C variants all return OperationResultString.
        /// </summary>
        public event CommitUploadingFilesCompletedEventHandler CommitUploadingFilesCompleted {
            add { commitUploadingFilesCompleted += value; }
            remove { commitUploadingFilesCompleted -= value; }
        }
        
        /// <summary>
        /// The A, B and C commit variants each keep a separate handler list from
        /// CommitUploadingFilesCompleted and from each other, so a caller must subscribe to every
        /// variant it uses.
        /// </summary>
        public event CommitUploadingFilesACompletedEventHandler CommitUploadingFilesACompleted {
            add { commitUploadingFilesACompleted += value; }
            remove { commitUploadingFilesACompleted -= value; }
        }
        
        public event CommitUploadingFilesBCompletedEventHandler CommitUploadingFilesBCompleted {
            add { commitUploadingFilesBCompleted += value; }
            remove { commitUploadingFilesBCompleted -= value; }
        }
        
        public event CommitUploadingFilesCCompletedEventHandler CommitUploadingFilesCCompleted {
            add { commitUploadingFilesCCompleted += value; }
            remove { commitUploadingFilesCCompleted -= value; }
        }
        
        /// <summary>
        /// Handlers receive an OperationResultString. An error from the call surfaces only when
        /// Result is read or Error is checked.
        /// </summary>
        public event StopFilesUploadingCompletedEventHandler StopFilesUploadingCompleted {
            add { stopFilesUploadingCompleted += value; }
            remove { stopFilesUploadingCompleted -= value; }
        }
        
        /// <summary>
        /// The arguments carry a plain OperationResultString.
        /// </summary>
        public event MarkFilesAsDeletedCompletedEventHandler MarkFilesAsDeletedCompleted {
            add { markFilesAsDeletedCompleted += value; }
            remove { markFilesAsDeletedCompleted -= value; }
        }
        
        /// <summary>
        /// Result is cast to OperationResultString2OfArrayOfUploadedFileForDownloadString.
        /// </summary>
        public event GetFolderContentCompletedEventHandler GetFolderContentCompleted {
            add { getFolderContentCompleted += value; }
            remove { getFolderContentCompleted -= value; }
        }
        
        /// <summary>
        /// Result is cast to OperationResultString2OfArrayOfFileServerInfo. Removing the last
        /// handler leaves this event with no subscribers.
        /// </summary>
        public event GetServersWithFilesCompletedEventHandler GetServersWithFilesCompleted {
            add { getServersWithFilesCompleted += value; }
            remove { getServersWithFilesCompleted -= value; }
        }
    }
}

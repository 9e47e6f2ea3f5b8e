namespace UmsForAgent {
    public partial class ClientUserManagementService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private ValidateDbPassphrasesCompletedEventHandler dp;
        
        private ValidateRevisionPassphraseCompletedEventHandler dq;
        
        private GetRevisionFileListCompletedEventHandler dr;
        
        private GetDataFilesForDbsCompletedEventHandler ds;
        
        private Upgrade_Agent_2_2CompletedEventHandler dt;
        
        private PrepareBackupCompletedEventHandler du;
        
        private CheckBackupPreparationCompletedEventHandler dv;
        
        private PrepareNextRevisionCompletedEventHandler dw;
        
        private PrepareRevisionAfterDateCompletedEventHandler dx;
        
        private GetAvailableSqlServersCompletedEventHandler dy;
        
        private GetAvailableRevisionsCompletedEventHandler dz;
        
        private GetRevisionsForDownloadCompletedEventHandler ea;
        
        private GetRevInfoForRestoreCompletedEventHandler eb;
        
        private PrepareForUploadFilesCompletedEventHandler ec;
        
        private GetAzureCredentialsCompletedEventHandler ed;
        
        private GetActiveContainerInfoCompletedEventHandler ee;
        
        private GetContainerInfoCompletedEventHandler ef;
        
        private StartUploadingFilesCompletedEventHandler eg;
        
        private StartUploadingFilesACompletedEventHandler eh;
        
        private CommitUploadingFilesCompletedEventHandler ei;
        
        private CommitUploadingFilesACompletedEventHandler ej;
        
        private CommitUploadingFilesBCompletedEventHandler ek;
        
        private CommitUploadingFilesCCompletedEventHandler el;
        
        private StopFilesUploadingCompletedEventHandler em;
        
        private MarkFilesAsDeletedCompletedEventHandler en;
        
        private GetFolderContentCompletedEventHandler eo;
        
        private GetServersWithFilesCompletedEventHandler ep;
        
        /// <summary>
        /// Each event keeps its handlers in its own field, so a handler added here runs only for
        /// ValidateDbPassphrases completions and not for any other call.
        /// </summary>
        public event ValidateDbPassphrasesCompletedEventHandler ValidateDbPassphrasesCompleted {
            // Combining appends the handler to the invocation list. Adding the same handler twice
            // makes it run twice per completion, and adding null leaves the list unchanged.
            add { dp += value; }
            // Removal takes out only the last matching occurrence. Removing a handler that was
            // never added, or null, changes nothing, and removing the only handler leaves the
            // field null.
            remove { dp -= value; }
        }
        
        public event ValidateRevisionPassphraseCompletedEventHandler ValidateRevisionPassphraseCompleted {
            add { dq += value; }
            remove { dq -= value; }
        }
        
        public event GetRevisionFileListCompletedEventHandler GetRevisionFileListCompleted {
            add { dr += value; }
            remove { dr -= value; }
        }
        
        public event GetDataFilesForDbsCompletedEventHandler GetDataFilesForDbsCompleted {
            add { ds += value; }
            remove { ds -= value; }
        }
        
        public event Upgrade_Agent_2_2CompletedEventHandler Upgrade_Agent_2_2Completed {
            add { dt += value; }
            remove { dt -= value; }
        }
        
        public event PrepareBackupCompletedEventHandler PrepareBackupCompleted {
            add { du += value; }
            remove { du -= value; }
        }
        
        public event CheckBackupPreparationCompletedEventHandler CheckBackupPreparationCompleted {
            add { dv += value; }
            remove { dv -= value; }
        }
        
        public event PrepareNextRevisionCompletedEventHandler PrepareNextRevisionCompleted {
            add { dw += value; }
            remove { dw -= value; }
        }
        
        public event PrepareRevisionAfterDateCompletedEventHandler PrepareRevisionAfterDateCompleted {
            add { dx += value; }
            remove { dx -= value; }
        }
        
        public event GetAvailableSqlServersCompletedEventHandler GetAvailableSqlServersCompleted {
            add { dy += value; }
            remove { dy -= value; }
        }
        
        public event GetAvailableRevisionsCompletedEventHandler GetAvailableRevisionsCompleted {
            add { dz += value; }
            remove { dz -= value; }
        }
        
        public event GetRevisionsForDownloadCompletedEventHandler GetRevisionsForDownloadCompleted {
            add { ea += value; }
            remove { ea -= value; }
        }
        
        public event GetRevInfoForRestoreCompletedEventHandler GetRevInfoForRestoreCompleted {
            add { eb += value; }
            remove { eb -= value; }
        }
        
        public event PrepareForUploadFilesCompletedEventHandler PrepareForUploadFilesCompleted {
            add { ec += value; }
            remove { ec -= value; }
        }
        
        public event GetAzureCredentialsCompletedEventHandler GetAzureCredentialsCompleted {
            add { ed += value; }
            remove { ed -= value; }
        }
        
        public event GetActiveContainerInfoCompletedEventHandler GetActiveContainerInfoCompleted {
            add { ee += value; }
            remove { ee -= value; }
        }
        
        public event GetContainerInfoCompletedEventHandler GetContainerInfoCompleted {
            add { ef += value; }
            remove { ef -= value; }
        }
        
        public event StartUploadingFilesCompletedEventHandler StartUploadingFilesCompleted {
            add { eg += value; }
            remove { eg -= value; }
        }
        
        /// <summary>
        /// StartUploadingFilesA has its own event and field, so handlers attached to
        /// StartUploadingFilesCompleted are not raised for it.
        /// </summary>
        public event StartUploadingFilesACompletedEventHandler StartUploadingFilesACompleted {
            add { eh += value; }
            remove { eh -= value; }
        }
        
        public event CommitUploadingFilesCompletedEventHandler CommitUploadingFilesCompleted {
            add { ei += value; }
            remove { ei -= value; }
        }
        
        /// <summary>
        /// The A, B and C commit variants each keep a separate handler list from
        /// CommitUploadingFilesCompleted and from each other, so a caller must subscribe to every
        /// variant it uses.
        /// </summary>
        public event CommitUploadingFilesACompletedEventHandler CommitUploadingFilesACompleted {
            add { ej += value; }
            remove { ej -= value; }
        }
        
        public event CommitUploadingFilesBCompletedEventHandler CommitUploadingFilesBCompleted {
            add { ek += value; }
            remove { ek -= value; }
        }
        
        public event CommitUploadingFilesCCompletedEventHandler CommitUploadingFilesCCompleted {
            add { el += value; }
            remove { el -= value; }
        }
        
        public event StopFilesUploadingCompletedEventHandler StopFilesUploadingCompleted {
            add { em += value; }
            remove { em -= value; }
        }
        
        public event MarkFilesAsDeletedCompletedEventHandler MarkFilesAsDeletedCompleted {
            add { en += value; }
            remove { en -= value; }
        }
        
        public event GetFolderContentCompletedEventHandler GetFolderContentCompleted {
            add { eo += value; }
            remove { eo -= value; }
        }
        
        public event GetServersWithFilesCompletedEventHandler GetServersWithFilesCompleted {
            add { ep += value; }
            remove { ep -= value; }
        }
    }
}

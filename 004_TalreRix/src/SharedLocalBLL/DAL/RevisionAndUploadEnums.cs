namespace TalreRix.SharedLocalBLL.DAL
{
    public enum RevSourceType
    {
        /// <summary>
        /// Revison was created by other process and cannot be targeted to certain place
        /// </summary>
        Unknown,

        /// <summary>
        /// The revision was uploaded to the local disk
        /// </summary>
        LocalDisk,

        /// <summary>
        /// The revision was uploaded to the Cloud storage
        /// </summary>
        GalviRen,
        
        /// <summary>
        /// The revision was uploaded to the FTP backup tool
        /// </summary>
        Ftp,

        /// <summary>
        /// A single backup file given as the source.
        /// </summary>
        File,

        Cloud = GalviRen,
        LocalFolder = LocalDisk,
        Folder = LocalDisk,
    }

   /// <summary>
   /// Values are fixed and start at 1, so a stored or serialized value of zero matches no maker.
   /// </summary>
   [System.Serializable]
    public enum RevisionMaker
    {
       Scheduler = 1,
       Console = 2,
       BackupWizard = 3
    }

    /// <summary>
    /// Represents agent's state according to Service Level Agreement.
    /// </summary>
    [System.Serializable]
    public enum SLA_State
    {
        /// <summary>
        /// Decline is zero, so a default-initialized value reads as declined.
        /// </summary>
        Decline = 0,
        AcceptLocal = 1,
        AcceptUms = 2,

        /// <summary>
        /// The service has not confirmed the agreement.
        /// </summary>
        NotAccepted = Decline,
        NotConfirmed = Decline,
        /// <summary>
        /// Accepted on this machine; the confirmation still has to be sent to the service.
        /// </summary>
        Requested = AcceptLocal,
        WaitingForConfirm = AcceptLocal,
        /// <summary>
        /// The service has confirmed the agreement.
        /// </summary>
        Accepted = AcceptUms,
        Confirmed = AcceptUms,
        AcceptMail = AcceptUms,
    }

    public enum ScenarioType
    {
        AutoValidate = 0,
        ColdStandby = 1,
        KeepLiveCopy = 2,
        OneFileBackup = 3,

        BackupVerification = AutoValidate,
        PreparationForSecondary = ColdStandby
    }

    [System.Serializable]
    public enum ServiceFailReason
    {
        Unknown = 0,
        ServiceNotInstalled = 1,
        ServiceNotRunning = 2,
        Error = 3,
        Exception = 4,
        MaintenanceMode = 5,
        SafeMode = 6,
        NoConnectionWithDb = 7,

        None = Unknown,
        NotInstalled = ServiceNotInstalled,
        NotRunning = ServiceNotRunning,
        SystemError = Error,
        UnhandledException = Exception
    }

    [System.Serializable]
    public enum SummaryStatus
    {
        Success = 0,
        Warning = 1,
        Error = 2,
        Unknown = 3,

        Fail = Error,
        NeverBeenRun = Unknown
    }

    /// <summary>
    /// Marked as flags, so Folder | File (3) can describe a filter that accepts both kinds.
    /// </summary>
    [System.Serializable]
    [System.Flags]
    public enum TransFileSystemItemType
    {
        Folder = 1,
        File = 2,
    }

    [System.Serializable]
    public enum TypeCreateNewStorageFile
    {
        /// <summary>
        /// Unknown is -1 so that zero stays free for Never and a default value means Never rather
        /// than unknown.
        /// </summary>
        Unknown = -1,
        Never = 0,
        Monthly = 1,
        Weekly = 2,
        Daily = 3,
        Always = 4,
        /// <summary>
        /// Biweekly was appended as 5 instead of sitting after Weekly; stored numbers rely on that
        /// order, so keep it.
        /// </summary>
        Biweekly = 5,

        NotCreate = Never,
        NoSplit = Never,
        NoLimit = Never,
        DisabledCreationOfTheFile = Never,
        KeepForever = Never,
        UseNewStorageFileMonthly = Monthly,
        KeepEachMonth = Monthly,
        UseNewStorageFileWeekly = Weekly,
        KeepEachWeek = Weekly,
        UseNewStorageFileBiWeekly = Biweekly,
        CreateNewFileForEachBackup = Daily,
        KeepEachDay = Daily,
        CreateNewFileForEachRevision = Always,
        Hourly = Always
    }

    /// <summary>
    /// No explicit values, so the order decides the numbers (Disabled 0, Enabled 1, Deleted 2);
    /// reordering changes any stored value.
    /// </summary>
    public enum UploadLocationStatus
    {
        Disabled,
        Enabled,
        Deleted,
    }

    [System.Serializable]
    public enum UploadProgressStatus
    {
        NoAction = 0,
        Preparing = 1,
        Uploading = 2,
        Pending = 3,

        None = NoAction,
        NotStarted = NoAction,
        Completed = NoAction,
        Started = Preparing,
        FilesScanned = Preparing,
        UploadInProgress = Uploading,
        FilesUploading = Uploading,
        Paused = Pending
    }
    
    /// <summary>
    /// Unknown sits first and is therefore the default value.
    /// </summary>
    public enum UploadStorageType
    {
        Unknown,
        GalviRen,
        Ftp,

        None = Unknown,
        Cloud = GalviRen,
        CloudStorage = GalviRen,
        Azure = GalviRen,
        Ums = GalviRen,
        FTP = Ftp,
        AzureIIS = Ftp,
        Auto = Ftp
    }

    public enum ValidationStatus
    {
        Initial = 0,
        NeedToValidate = 1,
        ValidatedSuccessfully = 2,
        Corrupted = 3,
        ErrorOnValidation = 4,
        UnknownStatus = 5,
        CorruptedAbsentInRecovery = 6,
        Revision3TagValidated = 7,

        NotValidated = Initial,
        Ok = ValidatedSuccessfully,
        Valid = ValidatedSuccessfully,
        Completed = ValidatedSuccessfully
    }
}

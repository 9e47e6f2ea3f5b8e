namespace TalreRix.SharedLocalBLL
{
    /// <summary>
    /// Outcome of one attempt to upload a revision. The uploaders name some outcomes differently
    /// from the code that registers them; such names share one value.
    /// </summary>
    public enum RevisionUploadStatus
    {
        NotStarted = 0,
        Successful = 1,
        Failed = 2,
        Delayed = 3,
        Skipped = 4,
        Conflict = 5,
        Cancelled = 6,
        SkipByLocalError = 7,
        SkipParentRevisionAndUploadOnlyPrimary = 8,
        OutOfStorage = 9,
        QuotaExceeded = 10,
        UploadAlreadyExceeded = 11,
        CommonError = 12,
        RevisionStorageFileNotFound = 13,
        CantDeleteOnThisLicense = 14,
        InvalidOrNotFoundDatabaseXml = 15,
        NotConnectedToAzureDatabase = 16,
        LastRevIsTooSmall = 17,
        LocalProblem = 18,
        NeedSyncWithUms = 19,
        UploadImpossible = 20,
        FailWithAttempts = 21,
        FailWithoutAttempts = 22,
        FailRevisionCorrupted = 23,
        BackupCorrupted = 24,
        FailedLicenseError = 25,

        Success = Successful,
        Ok = Successful,
        Loaded = Successful,
        Done = Successful,
        SkippedError = Skipped,
        Undone = Delayed
    }
}

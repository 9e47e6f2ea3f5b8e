namespace TalreRix.SharedLocalBLL.DAL
{
    /// <summary>
    /// Restore state of a revision on a target database (SchRestore_Rev2TargetDbs.RestoreStatus,
    /// stored as an int). The finished states have synonyms that share one value, so a state
    /// written under one name is found under the other.
    /// </summary>
    public enum RestoredRevisionStatus
    {
        Pending = 0,
        Queued = 1,
        InProgress = 2,
        StartedDownloading = 3,
        ReadingFileList = 4,
        StartedRestoringLog = 5,
        RestoreFullBackup = 6,
        RestoringWholeChain = 7,
        Success = 8,
        Failed = 9,
        Cancelled = 10,

        Completed = Success,
        Done = Success,
        RestoringEnded = Success,
        Error = Failed,
        FinishedWithError = Failed,
        Stopped = Cancelled,
    }
}

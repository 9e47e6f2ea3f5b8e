namespace TalreRix.SharedLocalBLL.DAL
{
    /// <summary>
    /// Upload state of a revision at one upload location (Revision2UploadLocations.Status, stored
    /// as an int; 2 is an uploaded revision). This is not TalreRix.StorageSharedTypes.UploadStatus,
    /// which is the storage service's view of an upload in progress.
    /// </summary>
    [System.Serializable]
    public enum UploadStatus
    {
        Pending = 0,
        InProgress = 1,
        Completed = 2,
        Delayed = 3,
        Skipped = 4,
        PendingDelayed = 5,
        Canceled = 6,
        Failed = 7,
        Released = 8,
        InQueue = 9,
        BackupError = 10,
        Broken = 11,

        None = Pending,
        NotStarted = Pending,
        Processing = InProgress,
        Success = Completed,
        Successful = Completed,
        Uploaded = Completed,
        Committed = Completed,
        Saved = Completed,
        Incomplete = Failed,
    }
}

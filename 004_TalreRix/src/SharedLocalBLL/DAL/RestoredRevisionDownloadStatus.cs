namespace TalreRix.SharedLocalBLL.DAL
{
    /// <summary>
    /// Download state of a revision for scheduled restore (SchRestore_Revisions.DownloadStatus,
    /// stored as an int).
    /// </summary>
    public enum RestoredRevisionDownloadStatus
    {
        NotStarted = 0,
        StartedDownloading = 1,
        Downloading = 2,
        StartedDecompressing = 3,
        Success = 4,
        Failed = 5,
        Interrupted = 6,
        UnknownError = 7,

        Downloaded = Success,
        DownloadReady = Success,
        FinishedWithError = Failed,
    }
}

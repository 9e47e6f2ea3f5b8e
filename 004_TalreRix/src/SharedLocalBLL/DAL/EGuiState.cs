namespace TalreRix.SharedLocalBLL.DAL
{
    /// <summary>
    /// Bit set of what a GUI session has to refresh. The agent ORs bits in as things change and a
    /// session clears the bits it has handled (state &= ~bits).
    /// </summary>
    [System.Flags]
    public enum EGuiState
    {
        None = 0,

        Scheduler = 1 << 0,
        WaitingForBackup = 1 << 1,
        Success = 1 << 2,
        Error = 1 << 3,
        ErrorAndWaiting = 1 << 4,
        BackupThreadFail = 1 << 5,
        BACKUP_ERRORS = 1 << 6,
        RefreshErrorCount = 1 << 7,
        InvalidateLastErrors = 1 << 8,
        InstancesListChanged = 1 << 9,
        InstancesGUIChanged = 1 << 10,
        DatabasesGUIChanged = 1 << 11,
        NewRevision = 1 << 12,
        Activity = 1 << 13,
        HistorySummary = 1 << 14,
        FeaturesInfo = 1 << 15,
        Upgrading = 1 << 16,
        NotificationServiceStatusOnline = 1 << 17,
        LastFileSystemCorruptionTimeUpdated = 1 << 18,
        RevReplicationStopped = 1 << 19,
        DatabasePushpuller = 1 << 20,
        RestoreSchedule = 1 << 21,
        RestoreHistory = 1 << 22,
        RestoredHistoryOrPending = 1 << 23,
        RevisionHistoryStatus = 1 << 24,
        RevisionsDownloadingQueue = 1 << 25,
        ScheduledDownload_RestoreError = 1 << 26,
        jobFilesUpdated = 1 << 27,
        restoreStarted = 1 << 28,
        CompletedTasksetIds = 1 << 29,

        All = 0x3FFFFFFF,
    }
}

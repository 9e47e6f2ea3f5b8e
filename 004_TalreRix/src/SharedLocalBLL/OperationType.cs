namespace TalreRix.SharedLocalBLL
{
    /// <summary>
    /// Operation a backup/restore command performs. Names the scheduler uses for the same operation
    /// share its value.
    /// </summary>
    [System.Serializable]
    public enum OperationType
    {
        Unknown = 0,
        Backup = 1,
        BackupDifferential = 2,
        BackupTransactionLog = 3,
        Restore = 4,
        RestoreDifferential = 5,
        RestoreTransactionLog = 6,
        RestoreFileListOnly = 7,
        FileBackup = 8,
        MergeBlocksInFile = 9,
        ApplyCopies = 10,
        ListCommands = 11,
        SetupOption = 12,
        TestStorage = 13,
        ViewStatistics = 14,
        GettingMetadata = 15,

        FullBackup = Backup,
        TransactionLogBackup = BackupTransactionLog,
        ConvertToSqlServerBackup = MergeBlocksInFile
    }
}

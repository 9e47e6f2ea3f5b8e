namespace TalreRix.SharedLocalBLL.DAL
{
    /// <summary>
    /// Backup types as bits: which revisions of a database are skipped on upload
    /// (Databases.SkipUploadRevisionType, stored as an int) and which types a history filter shows.
    /// Full | DiffToBackup is 6, as the schedule factory notes.
    /// </summary>
    [System.Flags]
    public enum RevBackupTypeFlags
    {
        None = 0,
        Log = 1,
        Full = 2,
        Diff = 4,

        Empty = None,
        LogBackup = Log,
        DiffToBackup = Diff,
        DiffAndLog = Diff | Log,
        Full_DiffBase = Full | Diff,
    }
}

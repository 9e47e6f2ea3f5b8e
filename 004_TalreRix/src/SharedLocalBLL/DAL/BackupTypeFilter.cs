namespace TalreRix.SharedLocalBLL.DAL
{
    /// <summary>
    /// Which uploaded revisions a browse request returns: all of them, or full backups only.
    /// </summary>
    [System.Serializable]
    public enum BackupTypeFilter
    {
        All = 0,
        Full = 1,

        FullOnly = Full,
    }
}

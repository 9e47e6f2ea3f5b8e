namespace TalreRix.SharedLocalBLL.DAL
{
    /// <summary>
    /// State of a database as SQL Server reports it (sys.databases.state numbers); Unknown for any
    /// other text.
    /// </summary>
    [System.Serializable]
    public enum DatabaseState
    {
        Unknown = -1,
        Online = 0,
        Restoring = 1,
        Recovering = 2,
        RecoveryPending = 3,
        Suspect = 4,
        Emergency = 5,
        Offline = 6
    }
}

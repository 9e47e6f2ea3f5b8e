namespace TalreRix.SharedLocalBLL.DAL
{
    /// <summary>
    /// Status of a SQL Server, schedule, upload location or scheduled restore task. Stored as an
    /// int: SqlServers rows use 1 for active and 0 for not active.
    /// </summary>
    public enum CommonStatus
    {
        NotActive = 0,
        Active = 1,
        Blocked = 2,
        Deleted = 3,

        Disabled = NotActive,
        Inactive = NotActive,
        Enabled = Active,
        On = Active,
        Ok = Active,
    }
}

namespace TalreRix.SharedLocalBLL.DAL
{
    /// <summary>
    /// State a restore leaves the database in: WITH RECOVERY, NORECOVERY or STANDBY.
    /// </summary>
    [System.Serializable]
    public enum RestoreRecoveryType
    {
        Recovery = 0,
        NoRecovery = 1,
        Standby = 2
    }
}

namespace TalreRix.SharedLocalBLL.DAL
{
    /// <summary>
    /// SQL Server recovery model, with the numbers SQL Server uses (1 full, 2 bulk-logged,
    /// 3 simple).
    /// </summary>
    [System.Serializable]
    public enum RecoveryModelType
    {
        Full = 1,
        BulkLogged = 2,
        Simple = 3
    }
}

namespace TalreRix.SharedLocalBLL.DAL
{
    /// <summary>
    /// How the data files of a restored database are named (kept as an int in the task settings).
    /// </summary>
    [System.Serializable]
    public enum RestoredDataFileNaming
    {
        UseOriginal = 0,
        UseTemplate = 1,
        AutomaticallyRename = 2
    }
}

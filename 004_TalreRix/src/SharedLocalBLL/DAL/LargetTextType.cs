namespace TalreRix.SharedLocalBLL.DAL
{
    /// <summary>
    /// Kind of text kept in the LargeTexts table (stored as a byte).
    /// </summary>
    public enum LargetTextType
    {
        RevisionFilesInfo = 1
    }
}

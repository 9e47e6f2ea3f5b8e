namespace TalreRix.SharedLocalBLL.DAL
{
    /// <summary>
    /// What the LinkId of an Error2Days row points to. Stored; LinkType 1 is a database (the
    /// cleanup of a deleted database removes "LinkType = 1" rows).
    /// </summary>
    public enum ErrorLinkType
    {
        None = 0,
        Database = 1,
        Instance = 2,
        WebsiteNotifications = 3,

        DB = Database,
        DbId = Database,
    }
}

namespace TalreRix.AgentBLL.DalFactories
{
    /// <summary>
    /// Status of a NotificationsQueue row, stored as an int.
    /// </summary>
    public enum NotificationStatus
    {
        WaitingForSend = 0,
        Sent = 1
    }
}

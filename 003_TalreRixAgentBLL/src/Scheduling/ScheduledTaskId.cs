/*
 * Ids of scheduled jobs and the result a job returns; ExecuteAgain is the default.
 */
namespace TalreRix.AgentBLL.Scheduling
{
    public enum ScheduledTaskId
    {
        MissedNotificationsResending,
        NotificationSending,
        UpdatesChecking,
        DailyMaintenance
    }

    public enum ScheduledTaskResultType
    {
        ExecuteAgain,
        Sleep,
        DisableTask
    }
}

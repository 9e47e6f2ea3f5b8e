/*
 * BackupReportFail is an alias for Error, so both have the value 0.
 */
namespace TalreRix.AgentBLL.Notifications
{
    public enum NotificationMessageType
    {
        Error,
        SummaryReport,
        DownloadReport,

        BackupReportFail = Error
    }
}

/*
 * Data passed between the report builders and the notification senders.
 */
using System.Collections.Generic;
using TalreRix.SharedLocalBLL;
using TalreRix.SharedLocalBLL.DAL;

namespace TalreRix.AgentBLL.Notifications
{
    /// <summary>
    /// Immutable message whose factory methods fix the type: error reports are always plain text,
    /// while summary reports choose HTML or not.
    /// </summary>
    public class NotificationMessage
    {
        public readonly NotificationMessageType Type;
        public readonly string Subject;
        public readonly string Body;
        public readonly bool IsHtml;

        public static NotificationMessage CreateErrorReport(int eventId, string subject, string body)
        {
            return new NotificationMessage(NotificationMessageType.Error, eventId, subject, body, false);
        }

        public static NotificationMessage CreateSummaryReport(string subject, string body, bool isHtml)
        {
            return new NotificationMessage(NotificationMessageType.SummaryReport, 0, subject, body, isHtml);
        }

        public NotificationMessage(NotificationMessageType type, int eventId, string subject, string body, bool isHtml)
        {
            Type = type;
            Body = body;
            Subject = subject;
            IsHtml = isHtml;
        }
    }

    /// <summary>
    /// Plain holder for summary report input: string-keyed instance report info and event
    /// summaries, plus the agent id.
    /// </summary>
    public class BackupSummaryReportData
    {
        public Dictionary<string, InstanceReportInfo> BackupStats;
        public Dictionary<string, EventsSummary> Name2Summary;
        public System.Guid AgentId;
    }
}

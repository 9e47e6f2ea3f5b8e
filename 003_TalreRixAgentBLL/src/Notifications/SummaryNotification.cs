/*
 * Sends the summary report to every configured recipient, with the same logic in two forms:
 * SummaryNotificationTask runs on the scheduler and SummarySendingExecutor runs as an operation
 * step. Both first check the subscription features, skipping the checks when no FeaturesManager is
 * given. They then build the report once and pass it to SendOrEnqueue for each recipient, so
 * failed sends are stored for resending and only logged here.
 */
using TalreRix.AgentBLL.Scheduling;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.Services;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.SharedLocalBLL.Features;

namespace TalreRix.AgentBLL.Notifications
{
    internal class SummaryNotificationTask : BaseScheduledTask
    {
        private readonly NotificationTextBuilder _SummaryBuilder;
        private readonly BaseNotificationSender _Sender;
        private readonly TransNotificationSettings _Settings;
        private readonly IErrorManager _ErrorManager;
        private readonly FeaturesManager _Features;

        public override string TaskName
        {
            get { return "Summary reports sending"; }
        }

        public SummaryNotificationTask(NotificationTextBuilder builder, BaseNotificationSender sender,
            TransNotificationSettings settings, FeaturesManager features, IErrorManager errorManager, ScheduleTime time)
            : base(time)
        {
            _ErrorManager = errorManager;
            _Features = features;
            _Settings = settings;
            _Sender = sender;
            _SummaryBuilder = builder;
        }

        public override ScheduledTaskId TaskId
        {
            get { return ScheduledTaskId.MissedNotificationsResending; }
        }

        /// <summary>
        /// The plan must allow summary reports. A cloud sender also needs the email service
        /// feature, while an SMTP sender does not. Failing either check disables the task.
        /// </summary>
        public override ScheduledTaskResultType Execute()
        {
            if (_Features != null)
            {
                if (!_Features.CanDo(QuotaCanDo.SendSummaryNotification))
                {
                    _ErrorManager.Log("Your subscription plan doesn’t include Summary Reports. " +
                        "Please upgrade your subscription to use this feature.");
                    return ScheduledTaskResultType.DisableTask;
                }
                if (_Sender is CloudNotificationSender && !_Features.CanDo(QuotaCanDo.UseEmailNotificationService))
                {
                    _ErrorManager.Log("Your subscription plan doesn’t allow to use GalviRen Backup notification service. " +
                        "Please upgrade your subscription to use this feature.");
                    return ScheduledTaskResultType.DisableTask;
                }
            }

            _ErrorManager.Log("Отправляем отчет на адрес {0}[msg]", _Settings.SummaryReportsSpecifiedEmailList);
            // Built once, for today's date at midnight, and the same message goes to every
            // recipient.
            var notify = _SummaryBuilder.GetSummaryReport(System.DateTime.Now.Date);
            var sendTo = _Settings.GetSummaryReportRecipients();
            foreach (var email in sendTo)
            {
                // Event id 0, because summary records carry no event; the resend task rebuilds
                // them from their creation date.
                var result = _Sender.SendOrEnqueue(email, NotificationMessageType.SummaryReport, 0, notify);
                if (!string.IsNullOrEmpty(result))
                {
                    _ErrorManager.Log(result);
                }
            }
            // Returns Sleep whether or not any recipient failed.
            return ScheduledTaskResultType.Sleep;
        }
    }

    /// <summary>
    /// Runs the same steps as SummaryNotificationTask but reports a SubsequentAction to its caller
    /// instead of a scheduled task result.
    /// </summary>
    public class SummarySendingExecutor : BaseOperationExecutor
    {
        private readonly NotificationTextBuilder _SummaryBuilder;
        private readonly BaseNotificationSender _Sender;
        private readonly TransNotificationSettings _Settings;
        private readonly IErrorManager _ErrorManager;
        private readonly FeaturesManager _Features;

        public SummarySendingExecutor(NotificationTextBuilder builder, BaseNotificationSender sender,
            TransNotificationSettings settings, FeaturesManager features, IErrorManager errorManager)
        {
            _ErrorManager = errorManager;
            _Features = features;
            _Settings = settings;
            _Sender = sender;
            _SummaryBuilder = builder;
        }

        /// <summary>
        /// Returns Break when the plan lacks summary reports, or when a cloud sender lacks the
        /// email service feature; otherwise ExecuteNextAfterPause after trying every recipient.
        /// </summary>
        public override SubsequentAction Execute()
        {
            if (_Features != null)
            {
                if (!_Features.CanDo(QuotaCanDo.SendSummaryNotification))
                {
                    _ErrorManager.Log("Your subscription plan doesn’t include Summary Reports. " +
                        "Please upgrade your subscription to use this feature.");
                    return SubsequentAction.Break;
                }
                if (_Sender is CloudNotificationSender && !_Features.CanDo(QuotaCanDo.UseEmailNotificationService))
                {
                    _ErrorManager.Log("Your subscription plan doesn’t allow to use GalviRen Backup notification service. " +
                        "Please upgrade your subscription to use this feature.");
                    return SubsequentAction.Break;
                }
            }

            _ErrorManager.Log("Отправляем отчет на адрес {0}[msg]", _Settings.SummaryReportsSpecifiedEmailList);
            // Unlike the scheduled task, passes the current time including the time of day, not
            // just the date.
            var notify = _SummaryBuilder.GetSummaryReport(System.DateTime.Now);
            var sendTo = _Settings.GetSummaryReportRecipients();
            foreach (var email in sendTo)
            {
                var result = _Sender.SendOrEnqueue(email, NotificationMessageType.SummaryReport, 0, notify);
                if (!string.IsNullOrEmpty(result))
                {
                    _ErrorManager.Log(result);
                }
            }
            return SubsequentAction.ExecuteNextAfterPause;
        }
    }
}

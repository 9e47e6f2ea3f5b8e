/*
 * Scheduled task that resends notifications stored after a failed send. Each run loads the pending
 * records, builds one sender from the saved email settings, then rebuilds and sends each message.
 * Success marks the record sent; failure lowers its attempt count and, once that reaches zero,
 * registers an error event. The task disables itself when nothing is pending or email is not
 * configured, and SendOrEnqueue enables it again on the next failure.
 */
using System;
using TalreRix.AgentBLL.DAL;
using TalreRix.AgentBLL.DalFactories;
using TalreRix.AgentBLL.Scheduling;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.SharedLocalBLL.DAL;



namespace TalreRix.AgentBLL.Notifications
{
    public class MissedNotificationsFindingTask : BaseScheduledTask
    {
        private readonly NotificationTextBuilder MessageBuilder;
        private readonly IErrorManager _ErrorManager;
        private readonly SettingsStorage _Settings;

        public override string TaskName
        {
            get { return "Looking for unsent notifications"; }
        }

        public MissedNotificationsFindingTask(NotificationTextBuilder builder, ScheduleTime time,
            SettingsStorage settings, IErrorManager errorManager)
            : base(time)
        {
            MessageBuilder = builder;
            _ErrorManager = errorManager;
            _Settings = settings;
        }

        public override ScheduledTaskId TaskId
        {
            get { return ScheduledTaskId.MissedNotificationsResending; }
        }

        public override ScheduledTaskResultType Execute()
        {

            var missedMessages = _Settings.MissedNotifications.SelectMissedNotifications();
            if (missedMessages == null || missedMessages.Count == 0)
            {
                _ErrorManager.Log("There are no messages to send.");
                return ScheduledTaskResultType.DisableTask;
            }

            const int maxAttemptCount = 5;

            var settingsEmail = _Settings.Notifications.Select(true);
            if (settingsEmail == null)
            {
                _ErrorManager.Log("Email notifications are not configured");
                return ScheduledTaskResultType.DisableTask;
            }

            var factory = new NotificationSenderFactory();
            // No scheduler is given, and Send rather than SendOrEnqueue is called below, so a
            // failed resend updates this record instead of adding another.
            var sender = factory.GetSender(null, settingsEmail.EmailSettings, _Settings, _ErrorManager, false);

            foreach (var missingMessage in missedMessages)
            {
                NotificationMessage message;
                try
                {
                    message = GetMessageForSending(missingMessage);
                }
                catch (Exception ex)
                {
                    // A message that cannot be built, such as one with an unsupported type or an
                    // event id with no value, has its attempt count set to 0 and is skipped.
                    _ErrorManager.Log(ex.Message);
                    _Settings.MissedNotifications.SetAttemptCount(missingMessage.Id, 0);
                    continue;
                }
                var result = sender.Send(missingMessage.ToEmail, message);
                if (!string.IsNullOrEmpty(result))
                {
                    _ErrorManager.Log(result);

                    // Example: a record with AttemptCount 1 fails, is stored with 0, and the error
                    // event is registered; with 3 it is stored with 2 and tried again on a later
                    // run.
                    var attemptCount = missingMessage.AttemptCount - 1;
                    _Settings.MissedNotifications.SetAttemptCount(missingMessage.Id, attemptCount);
                    if (attemptCount <= 0)
                    {
                        var msg = string.Format("{0} was not sent to {1}: {2} attempts failed"
                            , message.Type == NotificationMessageType.SummaryReport ? "Weekly Summary Report" : "Error notification"
                            , missingMessage.ToEmail, maxAttemptCount);
                        _Settings.Events.RegisterError(EventsType.Error, ActionType.Unknown, EventId.NotificationSendingFailedId
                            , msg, 0, ErrorLinkType.WebsiteNotifications, Environment.MachineName, string.Empty);
                    }
                }
                else
                {
                    _Settings.MissedNotifications.MarkAsSent(missingMessage.Id);
                }
            }
            // Returns Sleep after a pass, whatever the individual results.
            return ScheduledTaskResultType.Sleep;
        }

        /// <summary>
        /// Error records are rebuilt from the stored event, loading its revision first when only
        /// RevisionId is set. Summary records are rebuilt for the date they were created. Other
        /// types throw NotSupportedException, which Execute catches, as it does the exception
        /// ErrorId.Value throws when the id is empty.
        /// </summary>
        private NotificationMessage GetMessageForSending(MissedNotification missingMessage)
        {
            switch (missingMessage.Type)
            {
                case NotificationMessageType.Error:
                    var events = _Settings.Events.SelectById(missingMessage.ErrorId.Value);
                    if (events.Revision == null && events.RevisionId > 0)
                        events.Revision = _Settings.Revisions.GetRevisionById(events.RevisionId);
                    return NotificationMessage.CreateErrorReport(events.Id, "Some error[msg]", events.GetEventMessage());
                        
                case NotificationMessageType.SummaryReport:
                    return MessageBuilder.GetSummaryReport(missingMessage.DateCreated);
                default:
                    throw new NotSupportedException(missingMessage.Type.ToString());
            }
        }
    }
}

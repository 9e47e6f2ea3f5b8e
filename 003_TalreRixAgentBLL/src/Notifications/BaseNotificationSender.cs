/*
 * Base for notification senders, where a subclass supplies SendBody, which returns an empty string
 * on success or error text otherwise. Send wraps it, logging the result and turning any exception
 * into its message. SendOrEnqueue adds retry bookkeeping on top.
 */
using TalreRix.AgentBLL.DAL;
using TalreRix.AgentBLL.DalFactories;
using TalreRix.AgentBLL.Scheduling;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.SharedLocalBLL.UmsLight;



namespace TalreRix.AgentBLL.Notifications
{
    public abstract class BaseNotificationSender
    {
        protected readonly IErrorManager _ErrorManager;
        private readonly SettingsStorage _Settings;
        private readonly UniversalScheduler _Scheduler;

        public BaseNotificationSender(Scheduling.UniversalScheduler scheduler , SettingsStorage settings, IErrorManager errorManager)
        {
            _ErrorManager = errorManager;
            _Settings = settings;
            _Scheduler = scheduler;
        }

        /// <summary>
        /// A non-empty result means failure. Failed messages other than download reports are stored
        /// for resending, and the resend task is enabled if a scheduler was given.
        /// </summary>
        public string SendOrEnqueue(string toEmail, NotificationMessageType type, int errorId, NotificationMessage message)
        {
            var result = Send(toEmail, message);
            if (!string.IsNullOrEmpty(result) && type != NotificationMessageType.DownloadReport)
            {
                EnqueueMessage(toEmail, type, errorId, message);
                if (_Scheduler != null)
                {
                    _Scheduler.EnableTask(ScheduledTaskId.MissedNotificationsResending);
                }
            }
            return result;
        }

        /// <summary>
        /// Only the event id, recipient, type and creation time are stored, not the text;
        /// MissedNotificationsFindingTask rebuilds the message from them.
        /// </summary>
        private void EnqueueMessage(string toEmail, NotificationMessageType type, int errorId, NotificationMessage message)
        {
            var missingMessage = new MissedNotification
            {
                ErrorId = errorId
                ,ToEmail = toEmail
, Type = type
                ,DateCreated = System.DateTime.Now
            };
            _Settings.MissedNotifications.Insert(missingMessage);
        }

        public string Send(string toEmail, NotificationMessage message)
        {
            string result;
            try
            {
                result = SendBody(toEmail, message);
                _ErrorManager.Log(result);
            }
            catch (System.Exception ex)
            {
                // The full exception text is logged but only the exception message is returned,
                // which makes the result non-empty.
                var emailBody = ErrorManager.PrepareErrorText(ex, string.Empty);
                _ErrorManager.Log(emailBody);
                result = ex.Message;
            }
            return result;
        }

        protected abstract string SendBody(string toEmail, NotificationMessage message);
    }
}

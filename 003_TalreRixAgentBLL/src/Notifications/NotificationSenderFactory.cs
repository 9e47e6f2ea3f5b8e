/*
 * Chooses the notification sender from the stored delivery mode: SMTP builds an
 * SmtpNotificationSender with server settings read from the stored XML, Cloud builds a
 * CloudNotificationSender, and any other mode throws NotSupportedException. The scheduler may be
 * null, in which case SendOrEnqueue stores failed messages but does not enable the resend task.
 */
using System;
using System.Net.Mail;
using TalreRix.AgentBLL.DalFactories;
using TalreRix.AgentBLL.DAL;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.SharedLocalBLL.Notifications;
using TalreRix.SharedLocalBLL.Ums;
using TalreRix.SharedLocalBLL.UmsLight;



namespace TalreRix.AgentBLL.Notifications
{
    public class NotificationSenderFactory
    {
        public BaseNotificationSender GetSender(Scheduling.UniversalScheduler scheduler, TransEmailSettings settings
            , SettingsStorage settingsStorage, IErrorManager errorManager, bool loadBalancingAllowed)
        {
            switch ((NotificationDeliveryMode)settings.DeliveryMode)
            {
                case NotificationDeliveryMode.SMTP:
                    var smtpSettings = SmtpServerSettings.LoadFromXml(settings.SmtpSettings);
                    var sender = new SmtpNotificationSender(scheduler, settingsStorage, smtpSettings, errorManager);
                    return sender;
                case NotificationDeliveryMode.Cloud:
                    var cloudSender = new CloudNotificationSender(scheduler, settingsStorage, errorManager, loadBalancingAllowed);
                    return cloudSender;
                default:
                    throw new NotSupportedException(settings.DeliveryMode.ToString());
            }
        }
    }
}

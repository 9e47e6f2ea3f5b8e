/*
 * Sends a notification by SMTP with the stored server settings, building the mail from the
 * notification's subject, body and HTML flag.
 */
using System.Net;
using System.Net.Mail;
using TalreRix.AgentBLL.DalFactories;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.SharedLocalBLL.Notifications;



namespace TalreRix.AgentBLL.Notifications
{
    public class SmtpNotificationSender : BaseNotificationSender
    {
        private readonly SmtpServerSettings _SmtpSettings;

        public SmtpNotificationSender(Scheduling.UniversalScheduler scheduler, DAL.SettingsStorage settings,
            SmtpServerSettings smtpSettings, IErrorManager errorManager)
            : base(scheduler, settings, errorManager)
        {
            _SmtpSettings = smtpSettings;
        }

        /// <summary>
        /// Returns an empty string on success. Any failure, from an invalid address to a refused
        /// send, surfaces as an exception that BaseNotificationSender.Send turns into its result
        /// text.
        /// </summary>
        protected override string SendBody(string toEmail, NotificationMessage message)
        {
            var st = _SmtpSettings;
            var from = new MailAddress(st.FromEmail, st.DisplayName);
            var to = new MailAddress(toEmail);
            var mailMessage = new MailMessage(from, to);
            mailMessage.Body = message.Body;
            mailMessage.Subject = message.Subject;
            mailMessage.IsBodyHtml = message.IsHtml;

            // A new client is created for each message, with host and port from the settings.
            var smClient = new SmtpClient(st.Host, st.Port);
            // Without authentication the process's Windows credentials are sent; otherwise the
            // stored login and password are used. The credentials alone say so: Mono's SmtpClient
            // refuses UseDefaultCredentials.
            smClient.DeliveryMethod = SmtpDeliveryMethod.Network;
            if (!st.AuthenticationRequired)
            {
                smClient.Credentials = CredentialCache.DefaultNetworkCredentials;
            }
            else
            {
                smClient.Credentials = new NetworkCredential(st.Login, st.Password);
            }
            smClient.EnableSsl = st.UseSsl;
            // A server that does not answer within 5000 ms makes Send throw, so a slow server
            // fails the notification quickly.
            smClient.Timeout = 5 * 1000; // 5 sec
            smClient.Send(mailMessage);
            return string.Empty;
        }
    }
}

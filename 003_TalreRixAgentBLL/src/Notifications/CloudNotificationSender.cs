/*
 * Sends a notification through the cloud notification service: it logs in and handshakes with a
 * fresh auth adapter, then asks the service to send the email. Up to three tries are made. When
 * login or sending reports LimitsAttemptsExceeded and tries remain, the thread sleeps for the wait
 * the service asked, at least one minute, and starts again from login.
 */
using System;
using TalreRix.AgentBLL.DAL;
using TalreRix.AgentBLL.Scheduling;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.SharedLocalBLL.Ums;
using TalreRix.SharedLocalBLL.UmsLight;
using CloudBLL.BLL;
using UmsForAgent;



namespace TalreRix.AgentBLL.Notifications
{
    public class CloudNotificationSender : BaseNotificationSender
    {
        private readonly SettingsStorage _Settings;
        private readonly bool _loadBalancingAllowed;

        public CloudNotificationSender(UniversalScheduler scheduler, SettingsStorage settings
            , IErrorManager errorManager, bool loadBalancingAllowed)
            : base(scheduler, settings, errorManager)
        {
            _Settings = settings;
            _loadBalancingAllowed = loadBalancingAllowed;
        }
        
        protected override string SendBody(string toEmail, NotificationMessage message)
        {
            var factory = new ServiceFactory();

            var adapter = factory.CreateAuthServiceAdapter(_ErrorManager, _Settings, 0
                , ServiceCore.NotifyAccountInfoTimestamp, ServiceCore.OnDebugInfoRequest);
            // Each pass decrements first, so on the third pass attemptsCount is 0 and any failure
            // returns instead of sleeping; at most two sleeps happen.
            var attemptsCount = 3;
            var ret = string.Empty;
            while (attemptsCount > 0)
            {
                attemptsCount--;
                // loadBalancingAllowed is passed as given; MissedNotificationsFindingTask builds
                // its sender with false.
                var result = adapter.TryLoginAndHandshake(_loadBalancingAllowed, AgentConnectionReason.SendNotification);
                if (result.Type == ResultType.Successful)
                {
                    var native = factory.GetNativeUms(adapter.SessionKey, adapter.UmsUrl);
                    var ums = new UmsNotificationAdapter(_ErrorManager, native);
                    var umsResult = ums.SendEmail(toEmail, message.Subject, message.Body, message.Type);
                    if (umsResult.Type == ResultType.Successful)
                    {
                        _ErrorManager.Log("Отчет на email {0} отправлено.[msg]", toEmail);
                    }
                    else
                    {
                        if (umsResult.FailReason == UmsFailReason.LimitsAttemptsExceeded && attemptsCount > 0)
                        {
                            // Example: MinutesToWait 0 sleeps 1 minute and 5 sleeps 5; the
                            // continue then restarts from login.
                            var minutesSleep = Math.Max(umsResult.MinutesToWait, 1);
                            System.Threading.Thread.Sleep(TimeSpan.FromMinutes(minutesSleep));
                            continue;
                        }
                        else
                        {
                            var err = UmsResultManager.GetShortErrorMessage(umsResult.FailReason);
                            ret = string.Format("Email notification failed to send to {0}: {1}", toEmail, err);
                        }
                    }
                    // Any message from the service is appended on a new line, after success or
                    // failure alike.
                    if (!string.IsNullOrEmpty(umsResult.Message))
                        ret += Environment.NewLine + umsResult.Message;
                    return ret;
                }
                else
                {
                    if (result.FailReason == UmsFailReason.LimitsAttemptsExceeded && attemptsCount > 0)
                    {
                        var minutesSleep = Math.Max(result.MinutesToWait, 1);
                        System.Threading.Thread.Sleep(TimeSpan.FromMinutes(minutesSleep));
                    }
                    else
                    {
                        // Other login failures end at once with a short text for the reason.
                        var err = UmsResultManager.GetShortErrorMessage(result.FailReason);
                        ret = string.Format("Login was failed: {0}", err);
                        return ret;
                    }
                }
            }
            return ret;
        }
    }
}

/*
 * Sends notification e-mail through the user management service, choosing its summary-report or
 * customer-error enqueue call by message type. The call runs inside the base wrapper's UmsDoIt.
 * Whatever it returns is either passed back as an EnqueueEmailResult or turned into a failed
 * result by UmsResultFactory.
 */
using System;
using CloudBLL.BLL;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.SharedLocalBLL;
using TalreRix.SharedLocalBLL.Ums;
using UmsForAgent;

namespace TalreRix.AgentBLL.Notifications
{
	public class UmsNotificationAdapter : BaseUmsWrapper
	{
		readonly ClientUserManagementService _UMS;
		RepoProxy2Common _RepoProxy2Common;
		const int UMS_WAIT_PERIOD = 5;

		public UmsNotificationAdapter(IErrorManager errorManager, ClientUserManagementService ums)
			: base(errorManager, UMS_WAIT_PERIOD, true)
		{
			// Used only to convert the service's result type into the shared EnqueueEmailResult
			// type.
			_RepoProxy2Common = new RepoProxy2Common((IErrorManager)null);
			_UMS = ums;
		}

		public EnqueueEmailResult SendEmail(string addressee, string subject, string body,
			NotificationMessageType messageType)
		{
			// The same value of -1 is passed as the template id for both kinds of e-mail.
			int templateId = -1;
			var baseResult = UmsDoIt(() =>
			{
				EnqueueEmailResultString result;
				switch (messageType)
				{
					case NotificationMessageType.SummaryReport:
					// Download reports use the same service call as summary reports.
					case NotificationMessageType.DownloadReport:
						result = _UMS.EnqueueSummaryReportEmail(addressee, subject, body, templateId);
						break;
					case NotificationMessageType.Error:
						result = _UMS.EnqueueCustomerErrorMessageEmail(addressee, subject, body, templateId);
						break;
					default:
						// Any other message type throws inside the UmsDoIt delegate, so the base
						// wrapper decides how that failure is returned.
						throw new NotSupportedException(messageType.ToString());
				}
				return _RepoProxy2Common.ToSharedType<EnqueueEmailResultString, EnqueueEmailResult>(result);
			});
			// Anything other than an EnqueueEmailResult is passed to UmsResultFactory, which
			// builds the failed result from it.
			if (baseResult is EnqueueEmailResult)
			{
				return (EnqueueEmailResult) baseResult;
			}
			return UmsResultFactory.GetFailedEnqueueEmailResult(baseResult);
		}
	}
}

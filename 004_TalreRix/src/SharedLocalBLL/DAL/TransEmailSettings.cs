/*
 * Serializable e-mail delivery settings. The mode is an int holding a NotificationDeliveryMode
 * value, and both the field defaults and CreateDefault give SMTP with empty strings.
 */
using System;

namespace TalreRix.SharedLocalBLL.DAL
{
	[Serializable]
	public class TransEmailSettings
	{
		public static TransEmailSettings CreateDefault()
		{
			return new TransEmailSettings
			{
				DefaultEmailList = string.Empty,
				DeliveryMode = (int)NotificationDeliveryMode.Smtp,
				SmtpSettings = string.Empty
			};
		}

		public int DeliveryMode = (int)NotificationDeliveryMode.Smtp;
		public string SmtpSettings = string.Empty;
		public string DefaultEmailList = string.Empty;
	}
}

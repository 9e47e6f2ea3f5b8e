/*
 * Serializable notification settings for summary and error reports: flags, recipient lists,
 * schedule XML and e-mail delivery settings. IsEqualsTo compares two settings, and GetSummary
 * renders a Russian text description. The recipient iterators yield the list strings for each kind
 * of report, and the List variants collect them.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace TalreRix.SharedLocalBLL.DAL
{
	[Serializable]
	public class TransNotificationSettings
	{
		/// <summary>
		/// Holds a CommonNotificationStatus value as an int; GetSummary treats only 1 (Enabled) as
		/// switched on.
		/// </summary>
		public int Status;

		public bool SendSummaryReports;
		public bool SummaryReportsUseDefaultEmails;
		public string SummaryReportsSpecifiedEmailList;
		public string SummaryReportsScheduleXml;

		public bool SendErrorReports;
		public bool ErrorReportsIncludeWarnings;
		public bool ErrorReportsUseDefaultEmails;
		public string ErrorReportsSpecifiedEmailList;

		public TransEmailSettings EmailSettings;

		/// <summary>
		/// Compares the status and every report flag and string with ordinal equality.
		/// EmailSettings is not compared, so different delivery settings still count as equal. The
		/// argument must not be null.
		/// </summary>
		public bool IsEqualsTo(TransNotificationSettings settings)
		{
			if (Status != settings.Status)
				return false;

			if (SendSummaryReports != settings.SendSummaryReports)
				return false;

			if (SummaryReportsUseDefaultEmails != settings.SummaryReportsUseDefaultEmails)
				return false;

			if (SummaryReportsSpecifiedEmailList != settings.SummaryReportsSpecifiedEmailList)
				return false;

			if (SummaryReportsScheduleXml != settings.SummaryReportsScheduleXml)
				return false;

			if (SendErrorReports != settings.SendErrorReports)
				return false;

			if (ErrorReportsIncludeWarnings != settings.ErrorReportsIncludeWarnings)
				return false;

			if (ErrorReportsUseDefaultEmails != settings.ErrorReportsUseDefaultEmails)
				return false;

			if (ErrorReportsSpecifiedEmailList != settings.ErrorReportsSpecifiedEmailList)
				return false;

			return true;
		}

		public string GetSummary()
		{
			// Any status other than Enabled returns only the line saying notification is not set
			// up.
			if (Status != (int)CommonNotificationStatus.Enabled)
				return "Нотификация не настроена[msg]";

			var sb = new StringBuilder();

			sb.AppendLine("Настроена отправка отчетов");
			if (EmailSettings != null)
			{
				// Null EmailSettings skips this step, and modes other than Cloud and Smtp add no
				// line.
				switch((NotificationDeliveryMode) EmailSettings.DeliveryMode)
				{
					case NotificationDeliveryMode.Cloud:
						sb.AppendLine("через облако[msg]");
						break;
					case NotificationDeliveryMode.Smtp:
						sb.AppendLine("через SMTP");
						break;
				}
			}

			if (SendSummaryReports)
			{
				sb.AppendLine("периодические отчеты:");
				// The schedule XML is parsed again on each call, and its ToString text is
				// appended.
				var schedule = ScheduleTime.LoadFromXml(SummaryReportsScheduleXml);
				sb.AppendLine(schedule.ToString());
				sb.AppendFormat("на адрес {0}\r\n", SummaryReportsSpecifiedEmailList);
			}

			if (SendErrorReports)
			{
				sb.AppendLine("отчеты об ошибках");
				sb.AppendFormat("на адрес {0}\r\n", ErrorReportsSpecifiedEmailList);
			}

			return sb.ToString();
		}

		/// <summary>
		/// Lazy iterator yielding at most two strings, unchanged: the default list when requested
		/// and non-empty, then the specified list when non-empty. Example: UseDefault true, default
		/// "a" and specified "b" gives "a" then "b". UseDefault false gives "b" only. Duplicates
		/// are not removed.
		/// </summary>
		public IEnumerable<string> GetSummaryReportRecipients()
		{
			if(SummaryReportsUseDefaultEmails && EmailSettings != null && !string.IsNullOrEmpty(EmailSettings.DefaultEmailList))
				yield return EmailSettings.DefaultEmailList;
            if(!string.IsNullOrEmpty(SummaryReportsSpecifiedEmailList))
				yield return SummaryReportsSpecifiedEmailList;
		}

		/// <summary>
		/// Same rules as the summary recipients, driven by the error report fields.
		/// </summary>
		public IEnumerable<string> GetErrorReportRecipients()
		{
			if (ErrorReportsUseDefaultEmails && EmailSettings != null && !string.IsNullOrEmpty(EmailSettings.DefaultEmailList))
				yield return EmailSettings.DefaultEmailList;
			if (!string.IsNullOrEmpty(ErrorReportsSpecifiedEmailList))
				yield return ErrorReportsSpecifiedEmailList;
		}

		/// <summary>
		/// Runs the iterator to the end so the caller gets a full list, which is empty when no
		/// recipient string is set.
		/// </summary>
		public List<string> GetSummaryReportRecipientList()
		{
			var result = new List<string>();
			foreach(var recipient in GetSummaryReportRecipients())
			{
				result.Add(recipient);
			}
			return result;
		}

		public List<string> GetErrorReportRecipientList()
		{
			var result = new List<string>();
			foreach (var recipient in GetErrorReportRecipients())
			{
				result.Add(recipient);
			}
			return result;
		}
	}
}

/*
 * Builds the HTML subject and body text for the agent's notification messages: the weekly backup
 * and scheduled-restore summary, the delivery test message, per-event error reports and download
 * reports. GetSummaryReport reads revision statistics, error counts and, when restore settings
 * were supplied, restore statistics for one seven-day window, then hands them to
 * CreateSummaryReportBody, which lays out one section and table per SQL Server. The size helpers
 * pick one unit per table column so that every row shares it. Error reports take their subject
 * from GetErrorReportSubject and their body from the event and database name.
 */
using System;
using System.Linq;
using System.Text;
using TalreRix.AgentBLL.ContinuousRestore;
using TalreRix.AgentBLL.DAL;
using TalreRix.AgentBLL.DalServiceObjects.ScheduledRestore;
using TalreRix.AgentBLL.OutputListeners;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.Utils;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.SharedLocalBLL.Downloading;
using TalreRix.SharedLocalBLL.Ums;
using TalreRix.SharedLocalBLL.Notifications;

namespace TalreRix.AgentBLL.Notifications
{
	public class NotificationTextBuilder
	{
		/// <summary>
		/// Used only to construct the XmlTaskWorker that reads task sets for download reports.
		/// </summary>
		private readonly IErrorManager _ErrorManager;
		private readonly SettingsStorage _Settings;
		/// <summary>
		/// Optional; when null, GetSummaryReport leaves the scheduled-restore section out of the
		/// report.
		/// </summary>
		private readonly SettingsStorageSR _SettingsSR;

		public NotificationTextBuilder(IErrorManager errorManager, SettingsStorage settings,
			SettingsStorageSR settingsSR = null)
		{
			_ErrorManager = errorManager;
			_Settings = settings;
			_SettingsSR = settingsSR;
		}

		/// <summary>
		/// The window ends one second before beforeDate and starts seven days before it. For
		/// example, a beforeDate at midnight covers midnight seven days earlier through 23:59:59 of
		/// the previous day. The stores are queried in UTC, while the body prints the local dates.
		/// </summary>
		public NotificationMessage GetSummaryReport(DateTime beforeDate)
		{
			DateTime end = beforeDate;
			DateTime start = end.AddDays(-7);
			end = end.AddSeconds(-1);

			// Keys of this result are SQL Server names; CreateSummaryReportBody uses them to look
			// up the matching error summary in name2Summary.
			var infoByName = _Settings.Revisions.GetSummaryReport(start.ToUniversalTime(), end.ToUniversalTime());
			var name2Summary = _Settings.LastErrors.GetStatusesForInstances(start.ToUniversalTime(),
				end.ToUniversalTime());

			var data = new BackupSummaryReportData
			{
				AgentId = _Settings.AgentID,
				BackupStats = infoByName,
				Name2Summary = name2Summary
			};

			ScheduledRestoreSummary restoreSummary = null;

			if (_SettingsSR != null)
			{
				// A restore summary is produced only when restore settings were passed to the
				// constructor.
				var adapter = new ScheduledRestoreSdfAdapter(_Settings, _SettingsSR, null);
				restoreSummary = adapter.GetSummary(start.ToUniversalTime(), end.ToUniversalTime());
			}

			var body = CreateSummaryReportBody(start, end, data, restoreSummary);
			string subject = string.Format("GalviRen Backup Report - {0}", Environment.MachineName);

			// The final true argument is passed the same way by every message built here, each of
			// whose bodies is HTML.
			return NotificationMessage.CreateSummaryReport(
				subject, body, true);
		}

		#region Text Report

		/// <summary>
		/// Writes one heading, status paragraph and backup table per entry in BackupStats, then an
		/// optional restore section, and wraps everything in a single html/body pair.
		/// </summary>
		private string CreateSummaryReportBody(DateTime startDate, DateTime endDate, BackupSummaryReportData backupSummary,
			ScheduledRestoreSummary restoreSummary)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("<html><head></head><body>");
			sb.AppendFormat("<h1>Summary Report for {0}</h1>", Environment.MachineName);
			sb.AppendFormat("<p>AgentID: {0}</p>", backupSummary.AgentId);
			sb.AppendFormat("<p><i>{0} - {1}</i></p>\r\n", startDate.ToLongDateString(), endDate.ToLongDateString());
			sb.AppendLine();
			foreach (var sqlServerInfo in backupSummary.BackupStats)
			{
				sb.AppendFormat("<h2>SQL Server: {0}</h2>\r\n", sqlServerInfo.Key);
				sb.Append("<p>");
				// A server with no entry in Name2Summary is reported as having no errors or
				// warnings, and that text omits the " in the last 7 days." suffix.
				if (backupSummary.Name2Summary.ContainsKey(sqlServerInfo.Key))
				{
					var details = string.Empty;
					var eventsSummary = backupSummary.Name2Summary[sqlServerInfo.Key];
					// Counts of zero or below count as none. A count of exactly 1 takes no plural
					// "s": for example, 1 error and 3 warnings gives "There are 1 error and 3
					// warnings".
					if (eventsSummary.TotalErrorCount <= 0 && eventsSummary.TotalWarningCount <= 0)
					{
						details = "There are no errors and warnings";
					}
					else if (eventsSummary.TotalErrorCount > 0 && eventsSummary.TotalWarningCount > 0)
					{
						details = string.Format("There are {0} error{1} and {2} warning{3}",
							eventsSummary.TotalErrorCount,
							eventsSummary.TotalErrorCount > 1 ? "s" : string.Empty,
							eventsSummary.TotalWarningCount,
							eventsSummary.TotalWarningCount > 1 ? "s" : string.Empty);
					}
					else if (eventsSummary.TotalWarningCount > 0)
					{
						details = string.Format("There are no errors and {0} warning{1}",
							eventsSummary.TotalWarningCount,
							eventsSummary.TotalWarningCount > 1 ? "s" : string.Empty);
					}
					else if (eventsSummary.TotalErrorCount > 0)
					{
						details = string.Format("There are {0} error{1} and no warnings",
							eventsSummary.TotalErrorCount,
							eventsSummary.TotalErrorCount > 1 ? "s" : string.Empty);
					}
					sb.AppendLine(details + " in the last 7 days.");
				}
				else
				{
					sb.AppendLine("There are no errors and warnings");
				}
				sb.Append("</p>");
				sb.AppendLine("<h2>Created backups</h2>");

				sb.Append(
					"\r\n<table width='80%'>\r\n<tr>\r\n\t<th style='text-align:left'>Database</th>\r\n\t<th style='text-align:right'>Backups</th>\r\n\t<th style='text-align:right'>Size</th>\r\n\t<th style='text-align:right'>On Disk</th>\r\n\t<th style='text-align:left;padding-left:20px;'>Upload</th>\r\n</tr>");
				// These hold the largest single database size in each column rather than totals,
				// so the unit is chosen once per server. For example, if the largest backup is 3
				// MB, a 500 KB backup in the same column prints as "0.49 MB".
				long allSize = 0;
				long diskSize = 0;
				foreach (var dbInfo in sqlServerInfo.Value.Databases)
				{
					if (dbInfo.TotalDataSize > diskSize)
						diskSize = dbInfo.TotalDataSize;
					if (dbInfo.TotalBackupSize > allSize)
						allSize = dbInfo.TotalBackupSize;
				}
				int allSizeDevisor = GetDevisor(allSize);
				int diskSizeDevisor = GetDevisor(diskSize);
				foreach (var dbInfo in sqlServerInfo.Value.Databases)
				{
					// Shows uploaded and pending revision counts as "uploaded/needed", for example
					// "4/5".
					var upload = string.Format("{0}/{1}", dbInfo.UploadedRevCount, dbInfo.NeedToUploadRevCount);
					sb.AppendFormat(
						"\r\n<tr>\r\n<td style='text-align:left'>{0}</td>\r\n<td style='text-align:right'>{1}</td>\r\n<td style='text-align:right'>{2}</td>\r\n<td style='text-align:right'>{3}</td>\r\n<td style='text-align:left;padding-left:20px;'>{4}</td>\r\n</tr>",
						dbInfo.DbName, dbInfo.TotalRevCount, FormatSize(dbInfo.TotalBackupSize, allSizeDevisor),
						FormatSize(dbInfo.TotalDataSize, diskSizeDevisor), upload);
				}
				sb.Append("</table>");
			}

			// The restore section appears only when a summary exists and it contains at least one
			// server.
			if (restoreSummary != null && restoreSummary.SqlServer2Stats != null &&
				restoreSummary.SqlServer2Stats.Count > 0)
			{
				sb.AppendFormat("<h1>Scheduled Restore Summary</h1>\r\n");
				foreach (var item in restoreSummary.SqlServer2Stats)
				{
					// A server with an empty name still gets its table, but no heading.
					if (!string.IsNullOrEmpty(item.Key))
					{
						sb.AppendFormat("<h2>SQL Server: {0}</h2>\r\n", item.Key);
					}
					sb.Append(
						"\r\n<table width='60%'>\r\n<tr>\r\n\t<th style='text-align:left'>Database</th>\r\n\t<th style='text-align:right'>Restores</th>\r\n\t<th style='text-align:right'>Successful</th>\r\n\t<th style='text-align:right'>Last Restore</th>\r\n</tr>");

					foreach (var dbInfo in item.Value)
					{
						sb.AppendFormat(
							"\r\n<tr>\r\n<td style='text-align:left'>{0}</td>\r\n<td style='text-align:right'>{1}</td>\r\n<td style='text-align:right'>{2}</td>\r\n<td style='text-align:right'>{3}</td>\r\n</tr>",
							dbInfo.DatabaseName, dbInfo.AllCount, dbInfo.SuccessfulCount,
							dbInfo.LastRestore.HasValue ? dbInfo.LastRestore.ToString() : string.Empty);
					}
					sb.Append("</table>");
				}
			}

			sb.Append("</body></html>");

			return sb.ToString();
		}

		/// <summary>
		/// Counts how many whole times the size can be divided by 1024, which gives an index into
		/// the size suffixes. For example, 3,000,000 gives 2 (MB), anything under 1024 gives 0 (B),
		/// and zero or negative input gives 0.
		/// </summary>
		public int GetDevisor(long dataSize)
		{
			int i = 0;

			while (dataSize / 1024 > 0)
			{
				i++;
				dataSize /= 1024;
			}
			return i;
		}

		/// <summary>
		/// Scales dataSize down by exactly devisor steps, whatever its own magnitude. The last step
		/// divides the truncated integer as a double. For example, 3,000,000 with devisor 2 goes to
		/// 2929, then 2929/1024, which prints "2.86 MB". The devisor must be 0–4 to index the five
		/// suffixes.
		/// </summary>
		public static string FormatSize(long dataSize, int devisor)
		{
			string[] SizeSuffixes = { "B", "KB", "MB", "GB", "TB" };

			double fsize = dataSize;
			int i = 0;

			while (i < devisor)
			{
				fsize = dataSize / 1024d;
				i++;
				dataSize /= 1024;
			}

			return string.Format("{0} {1}", FormatNumber(fsize, "0.00"), SizeSuffixes[devisor]);
		}

		/// <summary>
		/// Same scaling as the overload above, but the unit is chosen from this value alone. For
		/// example, 1536 gives "1.50 KB".
		/// </summary>
		public static string FormatSize(long dataSize)
		{
			string[] SizeSuffixes = { "B", "KB", "MB", "GB", "TB" };

			double fsize = dataSize;
			int i = 0;

			while (dataSize / 1024 > 0)
			{
				fsize = dataSize / 1024d;
				i++;
				dataSize /= 1024;
			}

			return string.Format("{0} {1}", FormatNumber(fsize, "0.00"), SizeSuffixes[i]);
		}

		/// <summary>
		/// With a null format, double.ToString uses its default format; both FormatSize overloads
		/// pass "0.00". The current culture decides the decimal separator.
		/// </summary>
		public static string FormatNumber(double number, string format = null)
		{
			return number.ToString(format);
		}

		#endregion

		#region Messages

		/// <summary>
		/// The subject is built first, but a null emailSettings throws before any body is produced.
		/// The body names the delivery path, and for SMTP it lists the host, port and SSL
		/// requirement parsed from the stored XML settings.
		/// </summary>
		public NotificationMessage GetTestMessage(
			NotificationMessageType messageType, string serverName, TransEmailSettings emailSettings)
		{
			var subject = string.Format("GalviRen Backup test message from {0}", serverName);

			if (emailSettings == null)
				throw new NullReferenceException("EmailSettings");
			// DeliveryMode is stored as an int, so it is compared with the enum's numeric value.
			var useSmtp = emailSettings.DeliveryMode == (int)NotificationDeliveryMode.Smtp;

			StringBuilder sb = new StringBuilder();
			sb.Append("<html><head></head><body>");

			var text = useSmtp ? "SMTP server" : "GalviRen Backup notification service";
			sb.AppendFormat("This message was sent from {0} server through {1}.<br/>",
				serverName, text);

			if (useSmtp)
			{
				var smtpSettings = SmtpServerSettings.LoadFromXml(emailSettings.SmtpSettings);
				sb.AppendFormat("Server: {0}<br/>", smtpSettings.Host);
				sb.AppendFormat("Port: {0}<br/>", smtpSettings.Port);
				if (smtpSettings.UseSsl)
					sb.Append("Server requires a secure connection (SSL)<br/>");
			}

			sb.Append("</body></html>");

			var body = sb.ToString();
			// The 0 fills the same constructor argument that GetErrorReport fills with the event's
			// Id.
			return new NotificationMessage(messageType, 0, subject, body, true);
		}

		#endregion

		#region Error Report

		/// <summary>
		/// Takes the event text and, for a simultaneous-backup conflict that has a revision, adds
		/// advice that names the revision's backup type. The result is placed in a &lt;pre&gt;
		/// block under the agent, server and database lines.
		/// </summary>
		public NotificationMessage GetErrorReport(EventsInfo eventsInfo, DbFullName dbName)
		{
			var message = eventsInfo.GetEventMessage();
			var sqlServerName = dbName.GetExtendedSqlServerName();

			if (eventsInfo.Revision != null)
				if ((int) eventsInfo.EventId == (int) EventId.ConflictWithSimultaneousBackup)
				{
					string type = eventsInfo.Revision.RevBackupType == StorageSharedTypes.RevBackupType.Full
						? "full"
						: "transaction log";
					message += string.Format(
						" Please note that SQL Server does not allow simultaneous {0} backups and reconfigure your backup schedule.",
						type);
				}

			var subject = GetErrorReportSubject(eventsInfo, sqlServerName, dbName.Database);
			StringBuilder sb = new StringBuilder();
			sb.Append("<html><head></head><body>");

			// File create, upload and download events are labelled with a server name; every other
			// action is labelled as a SQL Server instance.
			var serverNameLabel = eventsInfo.Action == ActionType.CreateFile ||
			                      eventsInfo.Action == ActionType.UploadFile ||
			                      eventsInfo.Action == ActionType.DownloadFile
				? "Server name"
				: "SQL Server Instance";

			sb.AppendFormat("AgentID: {0}<br/>\r\n{1}: {2}<br/>\r\nDatabase: {3}<br/>\r\n<br/>\r\n{4}:<br/>\r\n<pre>{5}</pre><br/>\r\n",
				_Settings.AgentID, serverNameLabel, sqlServerName, dbName.Database
				, eventsInfo.Severity == EventsType.Warning ? "Warning" : "Error Message", message);

			sb.Append("</body></html>");

			var body = sb.ToString();

			return new NotificationMessage(NotificationMessageType.Error, eventsInfo.Id, subject, body, true);
		}

		/// <summary>
		/// Picks a subject sentence by action type. File actions leave out the database name, and
		/// unknown or None actions give only "An error occurred" or "A warning occurred". The
		/// revision start appears as a local short time, or "N/A" when the event has no revision.
		/// </summary>
		private string GetErrorReportSubject(EventsInfo eventsInfo, string sqlServerName, string dbName)
		{		
			string sRevStart;
			if (eventsInfo.Revision == null)
			{
				sRevStart = "N/A";
			}
			else
			{
				sRevStart = eventsInfo.Revision.StartCreateTS.Local.ToShortTimeString();
			}
			var type = eventsInfo.Severity == EventsType.Warning ? "A warning" : "An error";
			var subject = string.Empty;
			switch (eventsInfo.Action)
			{
				case ActionType.CreateBackup:
					subject = string.Format("{0}: {1} occurred while backing up the {2} database",
						sqlServerName, type, dbName);
					break;
				case ActionType.UploadBackup:
					subject = string.Format("{0}: {1} occurred while uploading the {2} database backup",
						sqlServerName, type, dbName);
					break;
				case ActionType.CreateFile:
					subject = string.Format("{0}: {1} occurred while preparing file backup",
						sqlServerName, type);
					break;
				case ActionType.UploadFile:
					subject = string.Format("{0}: {1} occurred while uploading backed up files",
						sqlServerName, type);
					break;
				case ActionType.DownloadFile:
					subject = string.Format("{0}: {1} occurred while downloading backed up files",
						sqlServerName, type);
					break;
				case ActionType.CheckDatabase:
				case ActionType.CheckBackup:
					// For check actions, these two event ids mark the backup itself as corrupted;
					// any other check event is reported as a checksum validation problem.
					if ((int)eventsInfo.EventId == (int)EventId.BackupContainsUnsupportedContainedDatabase ||
						(int)eventsInfo.EventId == (int)EventId.BackupContainsCorruptObjects)
					{
						subject = string.Format("{0}: The {1} database backup created on {2} is corrupted",
							sqlServerName, dbName, sRevStart);
					}
					else
					{
						subject = string.Format("{0}: {1} occurred when attempting to validate checksum for {2} database backup created on {3}",
							sqlServerName, type, dbName, sRevStart);
					}
					break;
				case ActionType.None:
				default:
					subject = string.Format("{0} occurred", type);
					break;
			}

			return subject;
		}

		#endregion

		#region Download Report

		/// <summary>
		/// Loads every task in the set rooted at rootTaskId and wraps the combined log in
		/// &lt;pre&gt;. considerEmailAsSent is passed through unchanged to the log builder.
		/// </summary>
		public NotificationMessage CreateDownloadReport(int rootTaskId, bool considerEmailAsSent)
		{
			var tasks = _Settings.TaskQueue.GetAllTasksInSet(rootTaskId);
			var txt = DownloadRestoreLogBuilder.GetTotalLog(new XmlTaskWorker(_ErrorManager), tasks, considerEmailAsSent);
			string subject = string.Format("GalviRen Backup Download Report - {0}", Environment.MachineName);
			var message = NotificationMessage.CreateSummaryReport(subject, "<pre>" + txt + "</pre>", true);
			return message;
		}

		/// <summary>
		/// Returns an empty string when the set has no tasks. Otherwise the summary gets the full
		/// task set, plus a list made of the first task followed by the tasks decoded from its
		/// PostActions XML.
		/// </summary>
		public string GetTaskSetSummary(int rootTaskId)
		{
			var tasks = _Settings.TaskQueue.GetAllTasksInSet(rootTaskId);
			var worker = new XmlTaskWorker(_ErrorManager);
			if (tasks == null || tasks.Count == 0)
				return string.Empty;
			var list = worker.ReadTasks(tasks[0].PostActions);
			list.Insert(0, tasks[0]);
			var resultString = DownloadRestoreLogBuilder.GetTaskSetSummary(tasks, list);
			return resultString;
		}

		#endregion

		#region Utils
		/// <summary>
		/// Ends a line with an HTML break or a plain newline, depending on the output format.
		/// </summary>
		private static void AddLine(bool isHtml, StringBuilder sb)
		{
			if (isHtml)
				sb.AppendLine("<br/>");
			else
				sb.AppendLine();
		}

		#endregion
	}
}

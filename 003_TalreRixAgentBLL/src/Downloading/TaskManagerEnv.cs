/*
 * Supplies the download task manager with agent-side services: UMS connection settings, email and
 * console completion notifications, an FTP downloader and error managers. It keeps the ServiceCore
 * and SettingsStorage passed to the constructor and reads from them on every call instead of
 * caching values. The task-based email overload builds a download report and passes it to the
 * recipient-list overload, which does the sending.
 */
using System;
using System.Linq;
using TalreRix.AgentBLL.DAL;
using TalreRix.AgentBLL.Notifications;
using TalreRix.AgentBLL.Uploading.Ftp;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.ErrorListeners;
using TalreRix.RepositoryBLL.Utils;
using TalreRix.SharedLocalBLL.Downloading;
using TalreRix.SharedLocalBLL.Ums.UmsLight;

namespace TalreRix.AgentBLL.Downloading
{
	public class TaskManagerEnv: ITaskManagerEnv
	{
		private readonly ServiceCore _ServiceCore;
		private readonly SettingsStorage _Settings;

		public TaskManagerEnv(ServiceCore serviceCore, SettingsStorage settings)
		{
			_ServiceCore = serviceCore;
			_Settings = settings;
		}

		public UmsConnectionSettings GetUmsConnectionSettings()
		{
			var res = _Settings.GetUmsConnectionSettings();
			// If the agent has no ID, or FeaturesInfo reports it as Deleted, the stored agent
			// identity is dropped: the ID and token are cleared, and the login and password are
			// taken from ServiceCore instead.
			if (_Settings.AgentID == Guid.Empty || (_ServiceCore.FeaturesInfo != null && _ServiceCore.FeaturesInfo.Info.AgentStatus == CloudBLL.BLL.EntityStatus.Deleted))
			{
                if (_ServiceCore != null)
                {
                    res.Login = _ServiceCore.UmsCredentials_Login;
                    res.Password = _ServiceCore.UmsCredentials_Password;
                }
				
				res.AgentID = Guid.Empty;
				res.Token = string.Empty;
			}
			return res;
		}

		public TaskExecutionResult ExecuteSendEmailTask(EmailNotifyTask task, IErrorManager errorManager)
		{
			var nb = new NotificationTextBuilder(errorManager, _Settings, null);
			var msg = nb.CreateDownloadReport(task.RootTaskId, true);
			return ExecuteSendEmailTask(errorManager, task.AllEmails, msg);
		}

		public TaskExecutionResult ExecuteSendEmailTask(IErrorManager errorManager, string emailRecipients, NotificationMessage message)
		{
            errorManager.Log("Email notification to {0}", emailRecipients);
			
			var res = UniversalTaskStatus.Complete;
			var strErrorResponses = string.Empty;

			var senderFactory = new NotificationSenderFactory();
			var transEmailSettings = _Settings.EmailSettings.Select();
			BaseNotificationSender sender = senderFactory.GetSender(_ServiceCore.OtherTasksScheduler, transEmailSettings, _Settings, errorManager, false);
			// Recipients are separated by semicolons and empty entries are skipped, so "a@x;;b@x"
			// results in two sends.
			var emails = emailRecipients.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
			foreach (var email in emails)
			{
				var response = sender.SendOrEnqueue(email, NotificationMessageType.DownloadReport, 0, message);
				// A non-empty response means this recipient failed. The status becomes TaskFail,
				// but the loop keeps going so the remaining recipients are still tried. Each error
				// line names the whole recipient list, not just this address.
				if (!string.IsNullOrEmpty(response))
				{
					res = UniversalTaskStatus.TaskFail;
					response = string.Format("Email notification failed to send to {0}: {1}\r\n", emailRecipients, response);
					strErrorResponses += response;
				}
			}
			string report;
		    // On success the still-empty error text is replaced by a dated success report. On
		    // failure the result carries the concatenated error lines.
		    if (res == UniversalTaskStatus.Complete)
		    {
                report = string.Format("Email notification was successfully sent to {0}", emailRecipients);
		        strErrorResponses = TextWorker.FormatWithDate(report);
                errorManager.Log(report);
            }
		    else
		    {
                errorManager.Log("Email notification failed.\r\n");
            }

			return new TaskExecutionResult(res, strErrorResponses);
		}

		public Guid GetAgentId ()
		{
			return _Settings.AgentID;
		}

		public bool SupportFtpDownload 
		{
			// Both capabilities are fixed at true.
			get { return true; }
		}
		public bool SupportEmailSending
		{
			get { return true; }
		}
		
		public BaseDownloader GetFtpDownloader (IErrorManager errorManager, FlatSpyListener errorListener)
		{
			return new FtpFileDownloader(errorManager, errorListener, _Settings);
		}

		public IErrorManager CreateErrorManager(string fileName)
		{
			return _ServiceCore.ErrorContext.CreateErrorManager(fileName, true);
		}

		public TaskExecutionResult ExecuteMsgBoxTask(ShowMsgBoxTask task, IErrorManager errorManager)
		{
			errorManager.Log("Completion notification ready to be sent to console");
			// Tells the console through the GUI state saver that the root task's set is finished.
			// This method always reports Complete.
			ServiceManager.InstGuiStateSaver.InformTasksetComplete(task.RootTaskId);
			errorManager.Log("Done.\r\n");
			return new TaskExecutionResult(UniversalTaskStatus.Complete, string.Empty);
		}
	}
}

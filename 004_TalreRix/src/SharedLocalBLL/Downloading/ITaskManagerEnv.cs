/*
 * Gives the task manager what it needs from its host: service connection settings, the agent id,
 * error manager creation, an FTP downloader, and handlers for email and message box tasks. Two
 * flags report whether FTP download and email sending are supported.
 */
using System;
using TalreRix.SharedLocalBLL.Ums.UmsLight;
using TalreRix.RepositoryBLL.ErrorListeners;
using TalreRix.RepositoryBLL.Interfaces;

namespace TalreRix.SharedLocalBLL.Downloading
{
    public interface ITaskManagerEnv
    {
        UmsConnectionSettings GetUmsConnectionSettings();

        TaskExecutionResult ExecuteSendEmailTask(EmailNotifyTask task, IErrorManager errorManager);

        Guid GetAgentId();

        bool SupportFtpDownload { get; }

        bool SupportEmailSending { get;}


        BaseDownloader GetFtpDownloader(IErrorManager errorManager, FlatSpyListener errorListener);

        IErrorManager CreateErrorManager(string fileName);

        TaskExecutionResult ExecuteMsgBoxTask(ShowMsgBoxTask task, IErrorManager errorManager);
    }
}

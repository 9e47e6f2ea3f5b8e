using System;
using CloudBLL.BLL;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.Services;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.SharedLocalBLL.Ums;

namespace TalreRix.AgentBLL.FilesSync
{
    /// <summary>
    /// Runs a SyncFilesUploader in the watcher loop and exposes it through Uploader.
    /// </summary>
    public class SyncFilesUploadWatcher : CommonUsedWatcher
    {
        public readonly SyncFilesUploader Uploader;

        public SyncFilesUploadWatcher(string name, SyncFilesUploader uploader, IErrorManager errorManager, int waitTime)
            : base(name, uploader, errorManager, waitTime)
        {
            Uploader = uploader;
        }

        /// <summary>
        /// After each run, tells the status model how long the watcher will pause before the next
        /// upload pass.
        /// </summary>
        protected override void AfterExecute(SubsequentAction subsequentAction)
        {
            FileBackupStatusModel.Inst.NotifyAboutPause(TimeSpan.FromSeconds(WaitTimeInSeconds));
        }
    }
}

/*
 * Runs a SyncFilesScanner on a timer through the shared CommonUsedWatcher loop, with the wait
 * between scans taken from the task's rescan period in whole seconds. A task update replaces the
 * scanner's task, changes the wait and informs the backup status model, and ScanNow signals the
 * sleep event so the next scan need not wait.
 */
using TalreRix.AgentBLL.DAL;
using TalreRix.AgentBLL.DalServiceObjects.FileUpload;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.Services;
using TalreRix.SharedLocalBLL.DALSerializable;
using System;

namespace TalreRix.AgentBLL.FilesSync
{
    public class SyncFilesScanWatcher : CommonUsedWatcher
    {
        private SyncFilesScanner _Executor;

        public SyncFilesScanWatcher(string name, SyncFilesScanner executor, IErrorManager errorManager, int waitTime)
            : base(name, executor, errorManager, waitTime)
        {
            _Executor = executor;
        }

        /// <summary>
        /// A null task is ignored, so the current settings stay in effect.
        /// </summary>
        public void UpdateSettings(FileSetTask task)
        {
            if (task == null) return;

            _Executor.TaskDetails = task;
            // Convert.ToInt32 rounds the seconds to the nearest integer; a 90-minute period gives
            // 5400.
            WaitTimeInSeconds = Convert.ToInt32(task.GetRescanPeriod().TotalSeconds);
            FileBackupStatusModel.Inst.SetTask(task);
        }

        public void ScanNow()
        {
            SleepManualResetEvent.Set();
        }

        /// <summary>
        /// Returns null for a null task. The scanner and the watcher share one error manager named
        /// uploadFilesScan, and the upload watcher is passed to the scanner so it can start
        /// uploads.
        /// </summary>
        public static SyncFilesScanWatcher CreateSyncFileScanThread(FileSetTask task, SettingsStorage settings, SettingsStorageFU settingsFu, ErrorManagerContext errorContext, CommonUsedWatcher uploadWatcher)
        {
            if (task == null)
            {
                return null;
            }
            TimeSpan span = task.GetRescanPeriod();
            int sec = Convert.ToInt32(span.TotalSeconds);
            var errorManager = errorContext.CreateErrorManager("uploadFilesScan", true);

            SyncFilesScanner executor = new SyncFilesScanner(task, settings, settingsFu, errorManager, uploadWatcher);
            SyncFilesScanWatcher scanner = new SyncFilesScanWatcher("uploadFilesScan", executor, errorManager, sec);
            return scanner;
        }
    }
}

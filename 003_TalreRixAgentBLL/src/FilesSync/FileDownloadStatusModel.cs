/*
 * Tracks download progress in one shared instance and turns it into a FileDownloadStatusInfo
 * snapshot. DownloadFileList installs a task and zeroes the counters, and SetTaskDetails supplies
 * the totals while NeedUpdateTaskDetails reports that they are still wanted. StartDownloadFile,
 * UpdateDownloadProgress and EndDownloadFile then advance per-file progress.
 * GetFileDownloadStatusInfo derives completed bytes, percent, remaining work, speed and time left.
 * Each method after construction locks on Inst.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using TalreRix.SharedLocalBLL.DALSerializable;

namespace TalreRix.AgentBLL.FilesSync
{
    internal class FileDownloadStatusModel
    {
        internal static readonly FileDownloadStatusModel Inst = new FileDownloadStatusModel();

        /// <summary>
        /// DateTime.MinValue means no pass is running; the first StartDownloadFile sets it, and
        /// completion, cancel and pause clear it.
        /// </summary>
        private DateTime _StartDownloadTask;
        /// <summary>
        /// Bytes of files that finished successfully in this pass.
        /// </summary>
        private long _BaseCompletedDataLength;
        /// <summary>
        /// Running byte total of the file in progress; UpdateDownloadProgress replaces it and
        /// EndDownloadFile clears it.
        /// </summary>
        private long _CurrentFileDownloadedDataLength;

        private FileDownloadStatusInfo _Info = new FileDownloadStatusInfo();


        private FileDownloadStatusModel()
        {
            _Info = new FileDownloadStatusInfo();
            // A placeholder task in NotStarted keeps Task non-null before the first
            // DownloadFileList and makes NeedUpdateTaskDetails return true.
            _Info.Task = new DownloadFileSetTask() {Status = DownloadFileSetTaskStatus.NotStarted};
            _Info.CurrentFile = string.Empty;
        }

        internal void DownloadFileList(DownloadFileSetTask task)
        {
            lock (Inst)
            {
                _Info.Task = task;
                // The status is written onto the caller's task object itself.
                _Info.Task.Status = DownloadFileSetTaskStatus.ReceivingFilesInfo;

                _Info.TotalFiles = 0;
                _Info.TotalDataLength = 0;

                _Info.CompletedFiles = 0;
                _BaseCompletedDataLength = 0;
                _CurrentFileDownloadedDataLength = 0;
            }
        }

        internal bool NeedUpdateTaskDetails()
        {
            lock (Inst)
            {
                return _Info.Task.Status == DownloadFileSetTaskStatus.ReceivingFilesInfo ||
                       _Info.Task.Status == DownloadFileSetTaskStatus.NotStarted;
            }

        }

        internal void SetTaskDetails(int fileCount, long totalSize)
        {
            lock (Inst)
            {
                _Info.TotalFiles = fileCount;
                _Info.TotalDataLength = totalSize;
            }
        }

        internal void StartDownloadFile(DownloadTaskFile file)
        {
            lock (Inst)
            {
                // Only the first file after start, pause or completion resets the counters, so
                // counts restart from zero after a pause.
                if (_StartDownloadTask == DateTime.MinValue)
                {
                    _StartDownloadTask = DateTime.Now;

                    _Info.CompletedFiles = 0;
                    _BaseCompletedDataLength = 0;
                    _CurrentFileDownloadedDataLength = 0;
                }

                _Info.Task.Status = DownloadFileSetTaskStatus.DownloadingFiles;
                _Info.CurrentFile = file.TargetPath;
            }
        }

        internal void EndDownloadFile(DownloadTaskFile file, bool success)
        {
            lock (Inst)
            {
                // Partial bytes are cleared on both outcomes; only a success adds the file's size
                // and count.
                _CurrentFileDownloadedDataLength = 0;
                if (success)
                {
                    _Info.CompletedFiles ++;
                    _BaseCompletedDataLength += file.Size;
                }
            }
        }

        internal void DownloadFullCompleted()
        {
            lock (Inst)
            {
                _StartDownloadTask = DateTime.MinValue;
                _Info.Task.Status = DownloadFileSetTaskStatus.Completed;
                _Info.CurrentFile = string.Empty;
                _Info.RemainingFiles = 0;
                _Info.RemainingDataLength = 0;
            }
        }

        internal void CancelDownload()
        {
            lock (Inst)
            {
                _BaseCompletedDataLength = 0;
                _CurrentFileDownloadedDataLength = 0;
                _StartDownloadTask = DateTime.MinValue;

                _Info.Task.Status = DownloadFileSetTaskStatus.Cancelled;
                _Info.CurrentFile = string.Empty;

                // Zero totals make the next status request report 0 percent.
                _Info.TotalDataLength = 0;
                _Info.TotalFiles = 0;

                _Info.RemainingFiles = 0;
                _Info.RemainingDataLength = 0;
            }
        }

        internal void UpdateDownloadProgress(long dataLength)
        {
            lock (Inst)
            {
                _CurrentFileDownloadedDataLength = dataLength;
            }
        }

        internal void NotifyAboutPause(TimeSpan pauseTime)
        {
            lock (Inst)
            {
                _StartDownloadTask = DateTime.MinValue;
                _Info.Task.Status = DownloadFileSetTaskStatus.Paused;
                _Info.ResumeTime = DateTime.UtcNow.Add(pauseTime);
                _Info.DownloadSpeed = 0;
            }

        }

        internal FileDownloadStatusInfo GetFileDownloadStatusInfo()
        {
            lock (Inst)
            {
                // Finished bytes plus the partial file: 3,000 done and 500 in progress gives
                // 3,500.
                _Info.CompletedDataLength = _BaseCompletedDataLength + _CurrentFileDownloadedDataLength;
                if (_Info.TotalDataLength > 0)
                {
                    // Integer percent capped at 100; for example, 3,500 of 7,000 bytes gives 50.
                    _Info.Percent = Math.Min((int)(_Info.CompletedDataLength * 100 / _Info.TotalDataLength), 100);
                }
                else
                {
                    _Info.Percent = 0;
                }

                // Clamped at zero so extra completed files or bytes never produce negative
                // remainders.
                _Info.RemainingFiles = Math.Max(_Info.TotalFiles - _Info.CompletedFiles, 0);
                _Info.RemainingDataLength = Math.Max(_Info.TotalDataLength - _Info.CompletedDataLength, 0);

                DateTime cn = DateTime.Now;
                TimeSpan diffSending = cn.Subtract(_StartDownloadTask);
                var seconds = diffSending.TotalSeconds;
                if (seconds > 0)
                {
                    // Average over the pass in bytes per second; if the elapsed seconds aren't
                    // positive, the previous value stays.
                    _Info.DownloadSpeed = (int) (_Info.CompletedDataLength/seconds);
                }

                if (_Info.DownloadSpeed > 0)
                {
                    // Whole seconds left from integer division, so 7,000 bytes at 1,000 B/s gives
                    // 7 seconds. -1 marks an unknown estimate.
                    _Info.RemainingTimeTicks = TimeSpan.FromSeconds(_Info.RemainingDataLength / _Info.DownloadSpeed).Ticks;
                }
                else
                {
                    _Info.RemainingTimeTicks = -1;
                }
                return _Info;
            }
        }
    }
}

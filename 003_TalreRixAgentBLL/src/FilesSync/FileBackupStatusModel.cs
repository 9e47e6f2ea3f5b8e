/*
 * Tracks backup upload progress in one shared instance and turns it into a FileBackupStatusInfo
 * snapshot. ScanNow rebuilds the root items. ProcessFile then sorts each scanned file: completed
 * files raise a base tally, failed or not uploaded ones join the pending set, and every file adds
 * to the totals of the roots that contain it. StartUpload, UpdateUpload and EndUpload move files
 * from pending to uploaded, and GetFileBackupStatusInfo derives percent, remaining work, speed and
 * completed totals from these collections. Each non-helper method locks on Inst.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.SharedLocalBLL.DALSerializable;

namespace TalreRix.AgentBLL.FilesSync
{
    internal class FileBackupStatusModel
    {
        /// <summary>
        /// Sole instance, built by the private constructor; it is also the monitor that every
        /// method here locks.
        /// </summary>
        public static readonly FileBackupStatusModel Inst = new FileBackupStatusModel();
    
        /// <summary>
        /// Count of files finished outside the current upload set. -1 means not yet known and makes
        /// the completed totals report -1. SetTask(null), ScanNow and CancelUploading set it to 0;
        /// ProcessFile and UploadingFullCompleted then grow it.
        /// </summary>
        private int _BaseCompletedFiles = -1;

        /// <summary>
        /// Byte counterpart of _BaseCompletedFiles, with the same -1 start and the same update
        /// points.
        /// </summary>
        private long _BaseCompletedDataLength =  -1;

        /// <summary>
        /// Updated in place and returned by GetFileBackupStatusInfo, so every caller gets this same
        /// object back.
        /// </summary>
        private FileBackupStatusInfo _Info = new FileBackupStatusInfo();
        /// <summary>
        /// Files still to upload, keyed by FullName without regard to case, so names that differ
        /// only in case share one entry.
        /// </summary>
        private Dictionary<string, FileSetFile> _TotalFilesForUpload;
        /// <summary>
        /// Files uploaded in the current pass; UploadingFullCompleted folds them into the base
        /// totals and then empties this set.
        /// </summary>
        private Dictionary<string, FileSetFile> _UploadedFiles;
        private List<FSItemInfo> _RootItems;

        /// <summary>
        /// Bytes sent so far for the file in flight; EndUpload resets it to 0.
        /// </summary>
        private long _UploadingBytes;
        /// <summary>
        /// DateTime.MinValue means no pass is running; only the first StartUpload of a pass sets
        /// it.
        /// </summary>
        private DateTime _StartUpoadTask;

        /// <summary>
        /// Bytes per second over the current pass, recomputed on each status request and zeroed by
        /// NotifyAboutPause.
        /// </summary>
        public int AverageSpeed { get; private set;} = 0;

    


        private FileBackupStatusModel()
		{
            _Info = new FileBackupStatusInfo();
            _Info.LastScanTime = DateTime.MinValue;
            _Info.Status = UploadProgressStatus.NotStarted;
            _Info.CurrentFile = string.Empty;
            _TotalFilesForUpload = new Dictionary<string, FileSetFile>(StringComparer.InvariantCultureIgnoreCase);
            _UploadedFiles = new Dictionary<string, FileSetFile>(StringComparer.InvariantCultureIgnoreCase);
            _RootItems = new List<FSItemInfo>();
		}

        public FileBackupStatusInfo GetFileBackupStatusInfo()
        {
            lock (Inst)
            {
                var totalSize = 0L;
                foreach (var file in _TotalFilesForUpload.Values)
                {
                    totalSize += file.Size;
                }

                var totalUploadedSize = 0L;
                foreach (var file in _UploadedFiles.Values)
                {
                    totalUploadedSize += file.Size;
                }

                // Counting the partial bytes of the file in flight lets the percent move during a
                // long upload.
                totalUploadedSize += _UploadingBytes;

                if (totalSize > 0)
                {
                    // Integer percent capped at 99, so 100 is never shown while a pass runs; for
                    // example, 500 of 1000 bytes gives 500*100/1000 = 50.
                    _Info.Percent = Math.Min((byte)(totalUploadedSize * 100 / totalSize), (byte)99);
                }
                else
                {
                    _Info.Percent = 0;
                }
               
                _Info.RemainingFiles = _TotalFilesForUpload.Count - _UploadedFiles.Count;
                _Info.RemainingDataLength = totalSize - totalUploadedSize;

                DateTime cn = DateTime.Now;
                TimeSpan diffSending = cn.Subtract(_StartUpoadTask);
                var seconds = diffSending.TotalSeconds;
                if (seconds > 0)
                {
                    // Average over the whole pass: 6,000,000 bytes after 60 seconds gives 100,000
                    // bytes per second. If the elapsed seconds aren't positive, the previous value
                    // stays.
                    AverageSpeed = (int) (totalUploadedSize/seconds);
                }

                if (AverageSpeed > 0)
                {
                    // Integer division gives whole seconds, so 500,000 bytes at 100,000 B/s gives
                    // 5 seconds. -1 marks an unknown estimate.
                    _Info.RemainingTimeTicks = TimeSpan.FromSeconds(_Info.RemainingDataLength / AverageSpeed).Ticks;
                }
                else
                {
                    _Info.RemainingTimeTicks = -1;
                }

                if (_BaseCompletedFiles < 0)
                {
                    _Info.CompletedFiles = -1;
                    _Info.CompletedDataLength = -1;
                }
                else
                {
                    _Info.CompletedFiles = _BaseCompletedFiles + _UploadedFiles.Count;
                    _Info.CompletedDataLength = _BaseCompletedDataLength + totalUploadedSize;
                }

                // Hands out a new array, so later clearing or growth of _RootItems does not change
                // the caller's array.
                _Info.RootItems = _RootItems.ToArray();

                return _Info;
            }
        }

        public void SetTask(FileSetTask task)
        {
            lock (Inst)
            {
                _Info.Task = task;
                // Any assignment, even null, marks the data as loaded. A null task while the base
                // is still unknown fixes the base at zero, so completed totals become reportable.
                _Info.AllDataLoaded = true;
                if (task == null && _BaseCompletedFiles < 0)
                {
                    _BaseCompletedFiles = 0;
                    _BaseCompletedDataLength = 0;
                }
            }
        }



        public void UpdateLastScanTime()
        {
            lock (Inst)
            {
                _Info.LastScanTime = DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Adds or replaces the pending entry. Locking again when called from ProcessFile is
        /// allowed because the monitor is re-entrant.
        /// </summary>
        private void AddFile(FileSetFile file)
        {
            lock (Inst)
            {
                if (_TotalFilesForUpload.ContainsKey(file.FullName))
                {
                    _TotalFilesForUpload[file.FullName] = file;
                }
                else
                {
                    _TotalFilesForUpload.Add(file.FullName, file);
                }

                if (_Info.Status == UploadProgressStatus.NotStarted)
                {
                    _Info.Status = UploadProgressStatus.FilesScanned;
                }
            }
        }

        /// <summary>
        /// Drops the file from both the pending and uploaded sets, so it stops counting toward
        /// progress; root item totals are left as they are.
        /// </summary>
        internal void RemoveFile(FileSetFile file)
        {
            lock (Inst)
            {
                if (_TotalFilesForUpload.ContainsKey(file.FullName))
                {
                    _TotalFilesForUpload.Remove(file.FullName);
                }

                if (_UploadedFiles.ContainsKey(file.FullName))
                {
                    _UploadedFiles.Remove(file.FullName);
                    
                }
            }
            
        }

        internal void PreparingUpload()
        {
            lock (Inst)
            {
                if (_Info.Status == UploadProgressStatus.NotStarted)
                {
                    _Info.Status = UploadProgressStatus.FilesScanned;
                }
            }
        }


        /// <summary>
        /// Only the first file of a pass sets the start time, so the speed averages over the whole
        /// pass.
        /// </summary>
        public void StartUpload(FileSetFile file)
        {
            lock (Inst)
            {
                if (_StartUpoadTask == DateTime.MinValue)
                {
                    _StartUpoadTask = DateTime.Now;
                }

                _Info.CurrentFile = file.FullName;
                _Info.Status = UploadProgressStatus.FilesUploading;
            }
        }

        public void UpdateUpload(long dataLength)
        {
            lock (Inst)
            {
                // Reports are ignored unless a file is current and uploading, so progress arriving
                // after a pause, completion or cancel changes nothing.
                if (!String.IsNullOrEmpty(_Info.CurrentFile) && _Info.Status == UploadProgressStatus.FilesUploading)
                {
                    // The value is kept as the running total for the current file, not added as an
                    // increment.
                    _UploadingBytes = dataLength;
                }
            }
        }

        public void EndUpload(FileSetFile file, bool success)
        {
            lock (Inst)
            {
                // Partial bytes are cleared on both outcomes; a failed file stays pending and is
                // not counted as uploaded.
                _UploadingBytes = 0;
                //File may not found
                FileSetFile f;
                if (success)
                {
                    if (_UploadedFiles.TryGetValue(file.FullName, out f))
                    {
                        _UploadedFiles[file.FullName] = file;
                    }
                    else
                    {
                        _UploadedFiles.Add(file.FullName, file);
                    }
                }


            }

        }

        public void UploadingFullCompleted()
        {
            lock (Inst)
            {
                _StartUpoadTask = DateTime.MinValue;
                _Info.CurrentFile = string.Empty;
                _Info.Status = UploadProgressStatus.NotStarted;
                _Info.Percent = 0;
                _Info.RemainingFiles = 0;
                // Carries this pass's files and bytes into the base totals before both sets are
                // cleared, so the completed totals survive into the next pass.
                _BaseCompletedFiles += _UploadedFiles.Count;
                foreach (var file in _UploadedFiles.Values)
                {
                    _BaseCompletedDataLength += file.Size;
                }

                _UploadedFiles.Clear();
                _TotalFilesForUpload.Clear();
            }
        }

        /// <summary>
        /// Unlike UploadingFullCompleted, this also drops the task and the root items and sets the
        /// base totals to 0.
        /// </summary>
        public void CancelUploading()
        {
            lock (Inst)
            {
                _Info.Task = null;
                _Info.RootItems = new FSItemInfo[0];
                _StartUpoadTask = DateTime.MinValue;
                _Info.CurrentFile = string.Empty;
                _Info.Status = UploadProgressStatus.NotStarted;
                _Info.Percent = 0;
                _Info.RemainingFiles = 0;
                _BaseCompletedFiles = 0;
                _BaseCompletedDataLength = 0;
                _UploadedFiles.Clear();
                _TotalFilesForUpload.Clear();
                _RootItems.Clear();
            }
        }

        internal void NotifyAboutPause(TimeSpan pauseTime)
        {
            lock (Inst)
            {
                // With the start time cleared, the next StartUpload begins a fresh speed
                // measurement after the pause.
                _StartUpoadTask = DateTime.MinValue;
                _Info.Status = UploadProgressStatus.Paused;
                _Info.ResumeTime = DateTime.UtcNow.Add(pauseTime);
                AverageSpeed = 0;
            }
            
        }


        /// <summary>
        /// Caller must hold the Inst lock. A file counts toward every root whose path equals
        /// file.Path or is a parent folder of it. The appended separator makes root C:\Data match
        /// C:\Data\Sub but not C:\Data2, and overlapping roots each get the file.
        /// </summary>
        private void AddToRootItem(FileSetFile file)
        {
            foreach (var item in _RootItems)
            {
                if (string.Compare(file.Path, item.Path, true) == 0 || file.Path.StartsWith(item.Path + Path.DirectorySeparatorChar, StringComparison.InvariantCultureIgnoreCase))
                {
                    item.TotalFiles++;
                    item.TotalSize += file.Size;
                }
            }
        }

        /// <summary>
        /// Begins a new scan with base totals at 0 and no scan time. Each existing file path
        /// becomes a file item with its size and one file. Each existing folder becomes an empty
        /// folder item for ProcessFile to fill. Paths that exist as neither are skipped.
        /// </summary>
        internal void ScanNow(IEnumerable<string> rootPaths)
        {
            lock (Inst)
            {
                _BaseCompletedFiles = 0;
                _BaseCompletedDataLength = 0;
                _Info.LastScanTime = DateTime.MinValue;
                ResetRootItems();
                FileInfo finfo;
                foreach (var path in rootPaths)
                {
                    if (File.Exists(path))
                    {
                        finfo = new FileInfo(path);
                        AddRootItemFile(path, finfo.Length);
                    }
                    else if (Directory.Exists(path))
                    {
                        AddRootItemFolder(path);
                    }
                }
                
            }
        }

        private void ResetRootItems()
        {
            _RootItems.Clear();
        }

        private void AddRootItemFile(string path, long length)
        {
            _RootItems.Add(new FSItemInfo() {Path = path, Type = FileSystemObjectType.File, TotalFiles = 1, TotalSize = length});
        }

        private void AddRootItemFolder(String path)
        {
            _RootItems.Add(new FSItemInfo() { Path = path, Type = FileSystemObjectType.Folder});
        }

        internal void ProcessFile(FileSetFile file, SyncFilesScanner.ChangeType changeType)
        {
            lock (Inst)
            {
                // Completed files go straight into the base totals and failed or not uploaded ones
                // become pending; files with any other status count only toward the root items.
                if (file.Status == FileSetFileStatus.Completed)
                {
                    _BaseCompletedDataLength += file.Size;
                    _BaseCompletedFiles++;
                }
                else if (file.Status == FileSetFileStatus.Failed || file.Status == FileSetFileStatus.NotUploaded)
                {
                    AddFile(file);
                }

                AddToRootItem(file);
            }
        }
    }
}

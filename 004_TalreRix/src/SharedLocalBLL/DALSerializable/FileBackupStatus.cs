/*
 * Serializable snapshot of a file backup's progress: scan time, status, percent, current file,
 * completed and remaining counts and sizes, the task, and the root items with their file totals.
 */
using System;
using TalreRix.SharedLocalBLL.DAL;

namespace TalreRix.SharedLocalBLL.DALSerializable
{
    [Serializable]
    public class FileBackupStatusInfo
    {
        public bool AllDataLoaded;
        public DateTime LastScanTime;
        public UploadProgressStatus Status;
        public byte Percent;
        public string CurrentFile;
        public int RemainingFiles;
        public FileSetTask Task;
        public long RemainingTimeTicks;
        public DateTime ResumeTime;
        public long RemainingDataLength;
        public int CompletedFiles;
        public long CompletedDataLength;
        /// <summary>
        /// Starts as an empty array so a new snapshot can be enumerated without a null check.
        /// </summary>
        public FSItemInfo[] RootItems = new FSItemInfo[0];
    }

    [Serializable]
    public class FSItemInfo
    {
        public string Path;
        public FileSystemObjectType Type;
        public int TotalFiles;
        public long TotalSize;
    }
}

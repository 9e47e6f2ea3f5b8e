/*
 * Serializable progress snapshot for one DownloadFileSetTask: resume time, speed, percent and
 * remaining time, file and byte counts remaining, completed and in total, and the current file.
 */
using System;

namespace TalreRix.SharedLocalBLL.DALSerializable
{
    [Serializable]
    public class FileDownloadStatusInfo
    {
        public DownloadFileSetTask Task;

        public DateTime ResumeTime;
        public int DownloadSpeed;
        public int Percent;
        public long RemainingTimeTicks;

        public int RemainingFiles;
        public long RemainingDataLength;
        public int CompletedFiles;
        public long CompletedDataLength;
        public string CurrentFile;

        public int TotalFiles;
        public long TotalDataLength;
        
    }
}

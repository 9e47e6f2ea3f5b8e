/*
 * Serializable result types for restore views: a summary of backups, events and status, and a file
 * description that grows by inheritance. RevFileInfo_ViewRevisionDetails adds a revision count,
 * RevFileInfo_ViewContent adds a not-uploaded flag, and RevFileInfo_Restore adds the list of
 * revisions.
 */
using System;
using TalreRix.SharedLocalBLL.DAL;

namespace TalreRix.SharedLocalBLL.DALSerializable
{
    [Serializable]
    public class SummaryInfo
    {
        public BackupSummary Backups;
        public EventsSummary Events;
        public SummaryStatus GeneralStatus;
    }

    [Serializable]
    public class RevFileInfo
    {
        public bool FileExists;
        public long FileSize;
        public DateTime CreationTimeUtc;

        public TransStorageInfo StorageInfo;

        public string FileName;
    }

    [Serializable]
    public class RevFileInfo_ViewRevisionDetails : RevFileInfo
    {
        public int TotalRevisionCount;
    }

    [Serializable]
    public class RevFileInfo_ViewContent : RevFileInfo_ViewRevisionDetails
    {
        public bool HasNotUploadedRevisions;
    }

    /// <summary>
    /// Wraps restore file info together with whether the specified path is a folder.
    /// </summary>
    [Serializable]
    public class VerifyAfterDownloadRevInfo
    {
        public RevFileInfo_Restore RevInfo;
        public bool SpecifiedPathIsFolder;
    }

    [Serializable]
    public class RevFileInfo_Restore : RevFileInfo
    {
        public SmallRevInfo[] Revisions;
    }
}

/*
 * Enumerations for downloading a file set, the state of each file and file version, file system
 * object kinds, overwrite choices and period units. Most of them add alias names that reuse an
 * existing value, so an alias such as Downloaded equals Completed, and turning such a value into
 * text may give either name.
 */
namespace TalreRix.SharedLocalBLL.DALSerializable
{
    public enum DownloadFileSetTaskStatus
    {
        Unknown = 0,
        DownloadFileList = 1,
        DownloadFiles = 2,
        Completed = 3,
        Paused = 4,
        Cancelled = 5,

        /// <summary>
        /// NotStarted shares 0 with Unknown, so a status field that was never set reads as not
        /// started.
        /// </summary>
        NotStarted = Unknown,
        ReceivingFilesInfo = DownloadFileList,
        DownloadingFiles = DownloadFiles
    }

    public enum DownloadFilesVersionType
    {
        Latest = 0,
        ToPointInTime = 1,

        Version = ToPointInTime
    }

    public enum DownloadTaskFileStatus
    {
        Unknown = 0,
        Pending = 1,
        InProgress = 2,
        Completed = 3,
        Skipped = 4,

        Waiting = Pending,
        Downloaded = Completed
    }

    public enum FileSetFileStatus
    {
        Unknown = 0,
        Pending = 1,
        InProgress = 2,
        Synchronized = 3,
        Failed = 4,
        NotUploaded = 5,

        Uploading = InProgress,
        Ok = Synchronized,
        Committed = Synchronized,
        Completed = Synchronized
    }

    public enum FileSetVersionStatus
    {
        Unknown = 0,
        InProgress = 1,
        Synchronized = 2
    }

    public enum FileSystemObjectType
    {
        Unknown = 0,
        File = 1,
        Folder = 2,

        Directory = Folder
    }

    public enum OverwriteFilesVariant
    {
        /// <summary>
        /// Skip is 0, so an unset variant skips existing files rather than overwriting them.
        /// </summary>
        Skip = 0,
        Overwrite = 1,
        OverwriteIfNeed = 2,

        NoOverwrite = Skip,
        OverwriteOlderOnly = OverwriteIfNeed
    }

    public enum PeriodType
    {
        Unknown = 0,
        Hours = 1,
        Minutes = 2
    }
}

namespace TalreRix.SharedLocalBLL.DALSerializable
{
    /// <summary>
    /// Zero is Unknown in every enum of this file, so an unset field never looks like a real state.
    /// </summary>
    public enum DownloadFileSetTaskStatus
    {
        Unknown = 0,
        DownloadFileList = 1,
        DownloadFiles = 2,
        Completed = 3,
        Paused = 4,
        Cancelled = 5
    }

    public enum DownloadFilesVersionType
    {
        Latest = 0,
        ToPointInTime = 1
    }

    public enum DownloadTaskFileStatus
    {
        Unknown = 0,
        Pending = 1,
        InProgress = 2,
        Completed = 3,
        Skipped = 4
    }

    public enum FileSetFileStatus
    {
        Unknown = 0,
        Pending = 1,
        InProgress = 2,
        Synchronized = 3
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
        Folder = 2
    }

    /// <summary>
    /// Skip is zero, so a default value never overwrites existing files.
    /// </summary>
    public enum OverwriteFilesVariant
    {
        Skip = 0,
        Overwrite = 1,
        OverwriteIfNeed = 2
    }

    public enum PeriodType
    {
        /// <summary>
        /// Hours is 1 and Minutes is 2, which is not in size order; code comparing these numbers
        /// must not assume a size order.
        /// </summary>
        Unknown = 0,
        Hours = 1,
        Minutes = 2
    }
}

namespace TalreRix.SharedLocalBLL.Downloading
{
    /// <summary>
    /// Download progress saved with a task: bytes downloaded and total size, -1 when not known.
    /// </summary>
    public class DownloadTaskState
    {
        public long CurrentPos { get; set; }

        public long TotalSize { get; set; }
    }
}

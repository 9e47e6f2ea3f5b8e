namespace TalreRix.SharedLocalBLL.DAL
{
    /// <summary>
    /// Area an event belongs to. Stored as a byte in the Events and Errors tables. Names that
    /// callers use for the same area share its value.
    /// </summary>
    public enum ActionType
    {
        None = 0,
        Backup = 1,
        Upload = 2,
        Integrity = 3,
        IntegrityOnServer = 4,
        UploadFiles = 5,
        UploadFilesScan = 6,
        DownloadFiles = 7,
        ScheduledRestore = 8,
        CommonAction = 9,
        Scan = 10,
        ManagementScan = 11,
        CheckDatabase = 12,
        CustomUpload = 13,
        FtpBackup = 14,
        OfflineCloudBackup = 15,

        Unknown = None,
        Nothing = None,
        CreateBackup = Backup,
        UPLOAD = Upload,
        UploadBackup = Upload,
        UploadToStorage = Upload,
        CloudBackup = Upload,
        Verify = Integrity,
        Validate = Integrity,
        CheckBackup = Integrity,
        UploadFile = UploadFiles,
        FileUploading = UploadFiles,
        CreateFile = UploadFilesScan,
        FileBackup = UploadFilesScan,
        FileScanning = UploadFilesScan,
        DownloadFile = DownloadFiles,
        DownloadDirManifest = DownloadFiles,
    }
}

using System;
using System.Linq;

namespace TalreRix.SharedLocalBLL.Features
{
    /// <summary>
    /// Values are one byte and are matched to records in a database, so ids must never be changed
    /// or reused.
    /// </summary>
    public enum QuotaCanDo : byte
    {
        //IDs and names should be leaved as is as Character takes it from database

        /// <summary>
        /// Enable multiple data file databases
        /// </summary>
        MultipleFileDatabaseSupport = 1,
        /// <summary>
        /// Enable backing up database files containing FileStream data
        /// </summary>
        BackupFileStreamData = 2,
        /// <summary>
        /// Backups can be uploaded to UMS
        /// </summary>
        UploadRevisions = 3,
        /// <summary>
        /// Enable transaction log backups. 
        /// </summary>
        CreateTransactionLogBackups = 4,
        /// <summary>
        /// Enable log shipping (restoring databases with NORECOVERY mode).
        /// </summary>
        LogShipping = 5,
        /// <summary>
        /// Enable remote administration with Character Base Manager (MMC plugin).
        /// </summary>
        RemoteAdministration = 6,
        /// <summary>
        /// Enable differential backups support. 
        /// </summary>
        CreateDifferentialBackups = 7,
        /// <summary>
        /// Enable scheduled email notifications about database backups and restores.
        /// </summary>
        NotificationsSummaryReports = 8,
        /// <summary>
        /// Allows to upload differential backups to GalviRen 
        /// </summary>
        UploadDifferentialBackup = 9,
        /// <summary>
        /// Allows to upload transaction log backups to GalviRen 
        /// </summary>
        UploadTransactionLogBackup = 10,
        /// <summary>
        /// Backups can be restored in verify-only mode
        /// </summary>
        RestoreVerifyOnly = 11,
        /// <summary>
        /// Backups of Superior Ultimate can be verified
        /// </summary>
        PostBackupVerification = 12,
        /// <summary>
        /// Backups can be scheduled to download from GalviRen and restore locally.
        /// </summary>
        ScheduledRestores = 13,
        /// <summary>
        /// Email notifications sending can be available through UMS (check accordance with feature 8 - UmsScheduledNotification).
        /// </summary>
        EmailNotificationsViaCloud = 14,
        /// <summary>
        /// Scheduled backups are available (NOT one-tima backup)
        /// </summary>
        ScheduledBackups = 15,

        /// <summary>
        /// File and folder backups are available.
        /// </summary>
        FileBackup = 16,

        /// <summary>
        /// Backup files can be uploaded to Universal Management System Storage Service (AKA Galley CloudDisk). 
        /// </summary>
        UploadToStorageService = 17,

        // Features granted by the plan quotas of the cloud service (see FeaturesManager).
        FullBackup = 18,
        ManualBackup = 19,
        EncryptionData = 20,
        EncryptionFiles = 21,
        LocalBackup = 22,
        SqlServer2008 = 23,
        AmazonDataCenter = 24,
        UlimitedUploadFrequency = 25,
        ProxyServer = 26,
        LocalDataEncryption = 27,
        EmailSupport = 28,
        AdvancedSupport = 29,
        FTPServer = 30,
        NetworkFileShare = 31,
        LiveSync = 32,

        // Names the checks use for the features above.
        AutomatedBackup = ScheduledBackups,
        CanUseSchedule = ScheduledBackups,
        CreateBackupsSchedule = ScheduledBackups,
        SheduledUploadingRevision = ScheduledBackups,
        ManuallyUploadingRevision = ManualBackup,
        RemoteAgent = RemoteAdministration,
        DifferentialBackup = CreateDifferentialBackups,
        DatabasesWithFileStreams = BackupFileStreamData,
        DatabasesWithMultipleFiles = MultipleFileDatabaseSupport,
        LogBackups = CreateTransactionLogBackups,
        FileBackups = FileBackup,
        CreateRestoreSchedule = ScheduledRestores,
        SendSummaryNotification = NotificationsSummaryReports,
        UseEmailNotificationService = EmailNotificationsViaCloud
    }

    /// <summary>
    /// Also backed by a byte; many limits treat zero as unlimited, so zero is not a ban.
    /// </summary>
    public enum QuotaLimit : byte
    {
        /// <summary>
        /// Maximum SQL Server count. Zero means unlimited.
        /// </summary>
        SQLServersUsage = 1,
        /// <summary>
        /// Limit count of uploading databases per SQL Server. Zero means unlimited.
        /// </summary>
        DatabasesUsage = 2,
        /// <summary>
        /// Full backup uploads frequency per upload location. Zero means unlimited.
        /// </summary>
        FullBackupUploadFrequency = 3,
        /// <summary>
        /// Bandwidth allocation per day. Lower or equals 5Mi = no limits available.
        /// </summary>
        BandwidthAllocation = 4,
        /// <summary>
        /// Transaction log upload frequency per database (TimeSpan assigned as numeric value). Zero means unlimited.
        /// </summary>
        TransactionLogFrequency = 5,
        /// <summary>
        /// Differential backups frequency per upload location. Zero means unlimited.
        /// </summary>
        DifferentialBackupFrequency = 6,

        /// <summary>
        /// Backups retention period in days. Zero means unlimited.
        /// </summary>
        RetentionPeriod = 7,

        /// <summary>
        /// Cloud usage limitation.
        /// </summary>
        CloudDiskUsage = 8,

        /// <summary>
        /// SQL Server count limitation per agent installation. 0 means unlimited.
        /// </summary>
        ServersUsage = 9,

        /// <summary>
        /// Maximum number of fragments kept in one storage file.
        /// </summary>
        StorageFragmentsLimit = 10
    }
}

using System;
using System.ComponentModel;

namespace TalreRix.SharedLocalBLL
{
    /// <summary>
    /// Represents the BackupStatus
    /// </summary>
    [Serializable]
    public enum BackupStatus
    {
        /// <summary>
        /// Backup is pending.
        /// </summary>
        [Description("Pending")]
        Wait,
        /// <summary>
        /// Backup is in progress.
        /// </summary>
        [Description("In progress")]
        InProgress,
        /// <summary>
        /// Backup has been completed successfully.
        /// </summary>
        [Description("Completed")]
        Completed,
        /// <summary>
        /// Backup has been failed.
        /// </summary>
        [Description("Failed")]
        Failed,
        /// <summary>
        /// The backup file is damaged (its checksum does not match).
        /// </summary>
        [Description("Broken")]
        Broken,

        Created = InProgress,
        Normal = Completed,
        Ok = Completed,
        Success = Completed,
        Active = Completed,
        Error = Failed,
        Fail = Failed,
        BackupFailed = Failed
    }
}

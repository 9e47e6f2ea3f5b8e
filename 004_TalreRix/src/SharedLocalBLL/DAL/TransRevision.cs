using System;
using TalreRix.StorageSharedTypes;

namespace TalreRix.SharedLocalBLL.DAL
{
    /// <summary>
    /// Upload state of one revision at one storage location.
    /// </summary>
    [Serializable]
    public class TransRev2Location
    {
        public UploadStatus Status;
        public UploadStorageType LocationType;
        public int LocationId;
        public DateTime CloudExpirationDate;
        public bool ChecksumWasSent;
        /// <summary>
        /// The upload start and finish stamps are in local time, unlike the UTC times elsewhere.
        /// </summary>
        public DateTime StartUploadTS; //local
        public DateTime FinishUploadTS; //local
        public string XmlParameters;
    }

    [Serializable]
    public class TransRevisionInfo
    {
        /// <summary>
        /// local trans file Id
        /// </summary>
        public int FileId;

        /// <summary>
        /// Full or transaction log backup or Revision created by "Store revision by file"
        /// </summary>
        public RevBackupType RevBackupType;

        public RevStorageType RevStorageType;
        public string FileName;
        public string Instance;
        /// <summary>
        /// The display name is for UI only. The instance name is the identifier.
        /// </summary>
        public string InstanceDisplayName; // for UI only
        public string Database;

        /// <summary>
        /// local Id on client (not the Id that is used on the server side)
        /// </summary>
        public int Id;
        public Guid Guid;

        /// <summary>
        /// Id in db on the server (notice - not an Id of Instance2Database - it is DatabaseId created on the server side)!
        /// </summary>
        public int DatabaseId;
        public BackupStatus BackupStatus;
        public DateTime StartCreateTS;
        public DateTime FinishCreateTS;
        /// <summary>
        /// The passphrase is held as plain text in this serializable record.
        /// </summary>
        public string PassPhrase;
        public long TimeZoneOffset;
        public int ScheduleGroupId;
        public long ChecksumEnc;
        public ValidationStatus ValidationStatus;
        public long RevisionSize;
        public long BackupSize;
        public TransRev2Location[] Rev2Locs;
        /// <summary>
        /// Defaults to true for a newly constructed instance.
        /// </summary>
        public bool Online = true;
    }
}

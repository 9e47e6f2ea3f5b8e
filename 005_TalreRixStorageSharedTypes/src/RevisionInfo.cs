using System;

namespace TalreRix.StorageSharedTypes
{
    /// <summary>
    /// Byte-backed with explicit values, so the stored numbers must stay fixed when members are
    /// added.
    /// </summary>
    public enum RevBackupType : byte
    {
        Unknown = 0,
        Full = 1,
        Differential = 2,
        TransactionLog = 3,
    }

    public enum RevStorageType: byte
    {
        Unknown = 0,
        AllFragments = 1,
        ChangedFragments = 2,
        Stream = 3
    }

    public enum StreamCompressionType: byte
    {
        Unknown = 0,
        Gzip = 1,
        /// <summary>
        /// This member takes the value 2 implicitly, one more than Gzip.
        /// </summary>
        QuickLz
    }

    /// <summary>
    /// Revision metadata, split into server-side storage fields and fields taken from the backup
    /// itself.
    /// </summary>
    public class RevisionInfo
    {
        // SERVER METADATA ------------------------------------
        public Guid GUID;
        public DateTime StartBackupDate;
        public DateTime EndBackupDate;
        public long DataSize;
        public long EstimatedRevisionSize;
        public long BackupDataSize;
        public Int32 TotalBlockCount;
        public byte[] OriginalBackupTotalHash;
        public RevBackupType RevBackupType;
        public RevStorageType RevStorageType;
        public StreamCompressionType CompressionType;

        // BACKUP METADATA --------------------------------


        public string VirtualDeviceName;        // used to distinguish revision source by user
        public DateTime StartBackupTime;        // to store in table (its metadata can be changed)
        public DateTime EndBackupTime;      
        /// <summary>
        /// Example: a local zone of UTC+2 gives -120.
        /// </summary>
        public long TimeZoneOffset;             // UTC - Local in minutes

        // agent info
        public string AgentVersion;             // version of agent, which has started backup
        public string ComputerName;             // machine name, where backup is done

        // machine info
        public string DBMSEdition;              // DBMS EngineEdition
        public string DBMSVersion;              // DBMS ProductVersion
        public string NetVersion;
        public string OSVersion;

        // range-depended (differential/log types) info
        public Guid PrevFullRevisionId;
    }
}

/*
 * Maps local backup headers and enums onto the repository proxy types before an upload: the
 * storage header, the revision metadata with its times and offset, and the backup, storage and
 * compression kinds. Each Convert overload handles one type, and CreateRevisionInfo calls several
 * of them. Enum mappings go value by value through switches or bit tests, so differing numbers on
 * the two sides never leak through. Only the section conversion goes by name.
 */
using System;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Domain;
using TalreRix.RepositoryBLL.RepoSections;

namespace TalreRix.AgentBLL.Uploading
{
    /// <summary>
    /// Builds the repository service contract objects from the headers of a local backup file.
    /// </summary>
    public static class Repo2Domain
    {
        /// <summary>
        /// Copies the storage header. The proxy keeps the chain bits one by one, since its All is a
        /// bit of its own (8) while the local All is the three bits together.
        /// </summary>
        public static RepositoryCode.StorageInfo Convert(StorageInfo storageInfo)
        {
            // Arrays such as PassPhraseHash are assigned by reference, so the proxy object and the
            // local header share the same byte array.
            return new RepositoryCode.StorageInfo
                       {
                           Instance = storageInfo.Instance,
                           Database = storageInfo.Database,
                           PassPhraseHash = storageInfo.PassPhraseHash,
                           ChainNodes = Convert(storageInfo.ChainNodes),
                           ComputerName = storageInfo.ComputerName,
                           OSVersion = storageInfo.OSVersion,
                           NetVersion = storageInfo.NetVersion,
                           DBMSEdition = storageInfo.DBMSEdition,
                           DBMSVersion = storageInfo.DBMSVersion
                       };
        }

        /// <summary>
        /// Each of the three local bits is tested on its own, and the matching proxy bit is set.
        /// Any other local bit is dropped. For example, the local All (all three bits) yields proxy
        /// Compress | Encrypt | Save, never proxy All.
        /// </summary>
        public static RepositoryCode.ChainNode Convert(ChainNode chainNodes)
        {
            // Starts with no bits set, so an input with none of the three bits gives 0.
            RepositoryCode.ChainNode result = 0;
            if ((chainNodes & ChainNode.Compress) != 0)
                result |= RepositoryCode.ChainNode.Compress;
            if ((chainNodes & ChainNode.Encrypt) != 0)
                result |= RepositoryCode.ChainNode.Encrypt;
            if ((chainNodes & ChainNode.Save) != 0)
                result |= RepositoryCode.ChainNode.Save;
            return result;
        }

        /// <summary>
        /// Revision metadata for StartUploadRevision and StartUploadDebugInfo. Times are sent both
        /// in UTC (…Date) and local (…Time); TimeZoneOffset is UTC minus local time in minutes, so
        /// UTC+2 gives -120.
        /// </summary>
        public static RepositoryCode.RevisionInfo CreateRevisionInfo(Revision revision, long backupSize, int totalBlockCount,
                                                                     byte[] originalBackupCheckSum, RevHeader revHeader,
                                                                     StorageSharedTypes.RevStorageType storageType,
                                                                     long dataSizeForSending, long estimatedRevisionSize)
        {
            // These fields come from the arguments and are always set. Everything read from
            // revHeader stays at its default when the header is null.
            var info = new RepositoryCode.RevisionInfo
                           {
                               GUID = revision.GUID,
                               DataSize = dataSizeForSending,
                               EstimatedRevisionSize = estimatedRevisionSize,
                               BackupDataSize = backupSize,
                               TotalBlockCount = totalBlockCount,
                               OriginalBackupTotalHash = originalBackupCheckSum,
                               RevStorageType = Convert(storageType),
                           };

            if (revHeader != null)
            {
                // Each time is optional: a null StartBackupTime or EndBackupTime leaves both its
                // UTC and its local field at their defaults.
                if (revHeader.StartBackupTime != null)
                {
                    info.StartBackupDate = revHeader.StartBackupTime.Utc;
                    info.StartBackupTime = revHeader.StartBackupTime.Local;
                }
                if (revHeader.EndBackupTime != null)
                {
                    info.EndBackupDate = revHeader.EndBackupTime.Utc;
                    info.EndBackupTime = revHeader.EndBackupTime.Local;
                }
                // TotalMinutes is a double, and the cast truncates toward zero. An offset of 5 h
                // 30 m gives TotalMinutes 330 and a sent value of -330.
                info.TimeZoneOffset = -(long)revHeader.TimeZoneOffset.TotalMinutes;
                // Backup and compression kinds go through the switch-based overloads below, so an
                // unexpected local value becomes Unknown instead of failing.
                info.RevBackupType = Convert(revHeader.RevBackupType);
                info.CompressionType = Convert(revHeader.CompressionType);
                info.VirtualDeviceName = revHeader.VirtualDeviceName;
                info.AgentVersion = revHeader.AgentVersion;
                info.ComputerName = revHeader.ComputerName;
                info.DBMSEdition = revHeader.DBMSEdition;
                info.DBMSVersion = revHeader.DBMSVersion;
                info.NetVersion = revHeader.NetVersion;
                info.OSVersion = revHeader.OSVersion;
                // Only differential and log revisions hang on an earlier one.
                if (revHeader.RevBackupType != StorageSharedTypes.RevBackupType.Full)
                    info.PrevFullRevisionId = revHeader.PrevRevisionId;
            }
            return info;
        }

        /// <summary>
        /// Any local value other than the three listed maps to Unknown instead of throwing.
        /// </summary>
        public static RepositoryCode.RevBackupType Convert(StorageSharedTypes.RevBackupType revBackupType)
        {
            switch (revBackupType)
            {
                case StorageSharedTypes.RevBackupType.Full:
                    return RepositoryCode.RevBackupType.Full;
                case StorageSharedTypes.RevBackupType.Differential:
                    return RepositoryCode.RevBackupType.Differential;
                case StorageSharedTypes.RevBackupType.TransactionLog:
                    return RepositoryCode.RevBackupType.TransactionLog;
                default:
                    return RepositoryCode.RevBackupType.Unknown;
            }
        }

        /// <summary>
        /// Values outside AllFragments, ChangedFragments and Stream become Unknown.
        /// </summary>
        public static RepositoryCode.RevStorageType Convert(StorageSharedTypes.RevStorageType revStorageType)
        {
            switch (revStorageType)
            {
                case StorageSharedTypes.RevStorageType.AllFragments:
                    return RepositoryCode.RevStorageType.AllFragments;
                case StorageSharedTypes.RevStorageType.ChangedFragments:
                    return RepositoryCode.RevStorageType.ChangedFragments;
                case StorageSharedTypes.RevStorageType.Stream:
                    return RepositoryCode.RevStorageType.Stream;
                default:
                    return RepositoryCode.RevStorageType.Unknown;
            }
        }

        /// <summary>
        /// Only Gzip and QuickLz carry over; every other local value is sent as Unknown.
        /// </summary>
        public static RepositoryCode.StreamCompressionType Convert(StorageSharedTypes.StreamCompressionType compressionType)
        {
            switch (compressionType)
            {
                case StorageSharedTypes.StreamCompressionType.Gzip:
                    return RepositoryCode.StreamCompressionType.Gzip;
                case StorageSharedTypes.StreamCompressionType.QuickLz:
                    return RepositoryCode.StreamCompressionType.QuickLz;
                default:
                    return RepositoryCode.StreamCompressionType.Unknown;
            }
        }
    }

    /// <summary>
    /// Converts shared types into the repository proxy types that the older service methods take.
    /// </summary>
    public static class Common2RepoProxy
    {
        /// <summary>
        /// The two enums share their names but not their numbers (the proxy counts from 0), so the
        /// section is matched by name.
        /// </summary>
        public static RepositoryCode.TransmittedSectionType Convert(StorageSharedTypes.TransmittedSectionType section)
        {
            // A name missing from the proxy enum makes Enum.Parse throw ArgumentException. A local
            // value with no name prints as its digits, and Enum.Parse accepts those digits as that
            // raw number on the proxy side.
            return (RepositoryCode.TransmittedSectionType)Enum.Parse(typeof(RepositoryCode.TransmittedSectionType), section.ToString());
        }
    }
}

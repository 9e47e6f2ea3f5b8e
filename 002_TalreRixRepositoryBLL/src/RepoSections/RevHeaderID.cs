/*
 * IDs of the fields in a revision header record, with each field's data type and stored size.
 * GetElementCount maps a header format version to its element count, from 12 in version 1 to 30 in
 * version 6. GetType and GetSize describe one field, and GetSectionMetadataValue combines them
 * into the metadata entry that section readers and writers use. GetSize relies on GetType for
 * every key it does not handle itself.
 */
using System;

namespace TalreRix.RepositoryBLL.RepoSections
{
    public static class RevHeaderID
    {
        /// <summary>
        /// The version written now; GetElementCount(CurrentVersion) equals ElementsCount.
        /// </summary>
        public const byte CurrentVersion = 6;
        public const byte ElementsCount = 30;

        /// <summary>
        /// Field IDs start at 1 and run consecutively.
        /// </summary>
        public const byte SectionRH = 1;
        public const byte BackupSize = 2;
        public const byte FragmentTableStart = 3;
        public const byte FragmentTableLength = 4;
        public const byte ChainTableStart = 5;
        public const byte ChainTableLength = 6;
        public const byte HashLisStart = 7;
        public const byte HashLisLength = 8;
        public const byte FragmentMapStart = 9;
        public const byte FragmentMapLength = 10;
        public const byte RevisionIsCommited = 11;
        public const byte CheckSumAlgorithm = 12;
        public const byte OriginalBackupCheckSum = 13;
        public const byte RevBackupType = 14;
        public const byte RevStorageType = 15;
        public const byte VirtualDeviceName = 16;
        public const byte StartBackupTime = 17;
        public const byte EndBackupTime = 18;
        public const byte TimeZoneOffset = 19;
        public const byte AgentVersion = 20;
        public const byte ComputerName = 21;
        public const byte DBMSEdition = 22;
        public const byte DBMSVersion = 23;
        public const byte NetVersion = 24;
        public const byte OSVersion = 25;
        public const byte CompressionType = 26;
        public const byte RevisionId = 27;
        public const byte PrevRevisionId = 28;
        public const byte DbFileSet = 29;
        public const byte PrevRevisionDateCreatedUtc = 30;
        public const byte PrevRevisionBackupType = 31;

        /// <summary>
        /// Any version outside 1 to 6, including 0, throws NotSupportedException with the version
        /// number as its message.
        /// </summary>
        public static byte GetElementCount(int version)
        {
            switch (version)
            {
                case 1:
                    return 12;
                case 2:
                    return 24;
                case 3:
                    return 25;
                case 4:
                    return 27;
                case 5:
                    return 28;
                case 6:
                    return 30;
                default:
                    throw new NotSupportedException(version.ToString());
            }
        }

        /// <summary>
        /// Unknown keys throw ArgumentException; SectionRH is among them, since it has no case
        /// here.
        /// </summary>
        public static SectionDataType GetType(byte key)
        {
            switch (key)
            {
                // Int64
                case BackupSize:
                case FragmentTableStart:
                case ChainTableStart:
                case HashLisStart:
                case FragmentMapStart:
                case StartBackupTime:
                case EndBackupTime:
                case TimeZoneOffset:
                    return SectionDataType.Int64;
                // Int32
                case FragmentTableLength:
                case ChainTableLength:
                case HashLisLength:
                case FragmentMapLength:
                    return SectionDataType.Int32;
                // Boolean
                case RevisionIsCommited:
                    return SectionDataType.Boolean;
                // Byte
                case CheckSumAlgorithm:
                case OriginalBackupCheckSum:
                case RevBackupType:
                case RevStorageType:
                    return SectionDataType.Byte;
                // String
                case VirtualDeviceName:
                case AgentVersion:
                case ComputerName:
                case DBMSEdition:
                case DBMSVersion:
                case NetVersion:
                case OSVersion:
                    return SectionDataType.String;
                // Byte
                case CompressionType:
                    return SectionDataType.Byte;
                // Guid
                case RevisionId:
                    return SectionDataType.Guid;
                case PrevRevisionId:
                    return SectionDataType.Guid;
                // String
                case DbFileSet:
                    return SectionDataType.String;
                // A DateTime field, which SectionDataWriter stores as 8 bytes of ticks and
                // SectionDataReader reads back.
                case PrevRevisionDateCreatedUtc:
                    return SectionDataType.DateTime;
                case PrevRevisionBackupType:
                    return SectionDataType.Byte;
                default:
                    throw new ArgumentException(string.Format("Unknown section data type: {0}", key));
            }
        }

        /// <summary>
        /// Fixed-size types take their SectionFormat.Convert size, and strings take 0 because
        /// BinaryWriter stores a length prefix with each string. CheckSumAlgorithm and
        /// OriginalBackupCheckSum are set here directly.
        /// </summary>
        public static byte GetSize(byte key)
        {
            switch (key)
            {
                case CheckSumAlgorithm: return 1;
                // Byte-typed but CHECK_SUM_SIZE wide; when that is above 1, SectionDataReader
                // reads it as a byte array and SectionDataWriter writes that many bytes.
                case OriginalBackupCheckSum: return (byte)CheckSumCalculator.CHECK_SUM_SIZE;
                default:
                    SectionDataType type = GetType(key);
                    // For example, FragmentTableStart is Int64 and so has size 8, while
                    // ComputerName is String and so has size 0.
                    return SectionFormat.Convert(type);
            }
        }

        /// <summary>
        /// Unknown keys throw through GetType.
        /// </summary>
        public static SectionMetadataValue GetSectionMetadataValue(byte key)
        {
            return new SectionMetadataValue(key, (byte)GetType(key), GetSize(key));
        }
    }
}

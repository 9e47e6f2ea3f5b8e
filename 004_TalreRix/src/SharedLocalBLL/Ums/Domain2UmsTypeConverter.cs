/*
 * Translates the shared backup and storage type enums into the matching UmsForAgent enums, member
 * by member; any value without its own case becomes Unknown.
 */
using UmsForAgent;

namespace TalreRix.SharedLocalBLL.Ums
{
    public static class Domain2UmsTypeConverter
    {
        public static RevBackupType ConvertBackupType(TalreRix.StorageSharedTypes.RevBackupType revBackupType)
        {
            switch (revBackupType)
            {
                case StorageSharedTypes.RevBackupType.Full:
                    return RevBackupType.Full;
                case StorageSharedTypes.RevBackupType.Differential:
                    return RevBackupType.Differential;
                case StorageSharedTypes.RevBackupType.TransactionLog:
                    return RevBackupType.TransactionLog;
                // Unknown shares the default branch, so it and any value added to the shared enum
                // later map to Unknown.
                case StorageSharedTypes.RevBackupType.Unknown:
                default:
                    return RevBackupType.Unknown;
            }
        }

        public static RevStorageType ConvertStorageType(TalreRix.StorageSharedTypes.RevStorageType revStorageType)
        {
            switch (revStorageType)
            {
                case StorageSharedTypes.RevStorageType.AllFragments:
                    return RevStorageType.AllFragments;
                case StorageSharedTypes.RevStorageType.ChangedFragments:
                    return RevStorageType.ChangedFragments;
                case StorageSharedTypes.RevStorageType.Stream:
                    return RevStorageType.Stream;
                // There is no explicit Unknown case here; it and every other unlisted value fall
                // through to default.
                default:
                    return RevStorageType.Unknown;
            }
        }
    }
}

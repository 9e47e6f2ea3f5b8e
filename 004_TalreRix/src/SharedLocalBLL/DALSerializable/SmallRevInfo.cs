/*
 * Compact serializable description of one revision: file, UTC creation time, backup and storage
 * types, size, guid and IdInFile.
 */
using System;
using TalreRix.StorageSharedTypes;

namespace TalreRix.SharedLocalBLL.DALSerializable
{
    [Serializable]
    public class SmallRevInfo
    {
        public string FileName;
        public DateTime DateCreatedUtc;
        public RevBackupType BackupType;
        public RevStorageType StorageType;
        public long BackupSize;
        public Guid RevisionGuid;
        public int IdInFile;
    }
}

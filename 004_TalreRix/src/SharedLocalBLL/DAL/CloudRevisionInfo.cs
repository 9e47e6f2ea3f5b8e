/*
 * Serializable description of one stored revision, built from RevisionInfoAD records.
 * CreateFromUmsType copies the id, start time, size, storage id and blob id, and converts the
 * backup and storage type enums through EnumConvertor. CreateFromUmsTypeArray applies it to each
 * list element in order.
 */
using System;
using System.Collections.Generic;
using CloudBLL.BLL;
using TalreRix.StorageSharedTypes;
using RevBackupType = TalreRix.StorageSharedTypes.RevBackupType;
using RevStorageType = TalreRix.StorageSharedTypes.RevStorageType;

namespace TalreRix.SharedLocalBLL.DAL
{
    [Serializable]
    public class CloudRevisionInfo
    {
        public Guid RevisionId { get; set; }

        public DateTime BackupCreationStarted { get; set; }

        public RevBackupType BackupType { get; set; }

        public RevStorageType StorageType { get; set; }

        public long BackupSize { get; set; }

        public bool NeedDecrypt { get; set; }

        public int StorageId { get; set; }

        public string BlobId { get; set; }

        /// <summary>
        /// BackupSize takes the source's VisibleDataSize. NeedDecrypt is set to true for every
        /// revision built here, whatever the source says.
        /// </summary>
        public static CloudRevisionInfo CreateFromUmsType(RevisionInfoAD umsType)
        {
            return new CloudRevisionInfo
            {
                RevisionId = umsType.RevisionId,
                BackupCreationStarted = umsType.BackupCreationStarted,
                BackupSize = umsType.VisibleDataSize,
                BackupType = EnumConvertor.ConvertBackupType(umsType.BackupType),
                StorageType = EnumConvertor.ConvertStorageType(umsType.StorageType),
                NeedDecrypt = true,
                StorageId = umsType.StorageId,
                BlobId = umsType.BlobId
            };
        }

        /// <summary>
        /// The output array keeps list order and length; an empty list gives an empty array, and a
        /// null list throws.
        /// </summary>
        public static CloudRevisionInfo[] CreateFromUmsTypeArray(List<RevisionInfoAD> list)
        {
            var revs = new CloudRevisionInfo[list.Count];
            for (int i = 0; i < list.Count; i++)
            {
                revs[i] = CreateFromUmsType(list[i]);
            }
            return revs;
        }
    }
}

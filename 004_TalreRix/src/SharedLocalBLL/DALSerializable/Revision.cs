/*
 * Builds a serializable summary of one revision from either a local revision record or a
 * repository revision with its header. FileAndRevisionInfo pairs that summary with the file's view
 * details.
 */
using System;
using TalreRix.RepositoryBLL.Domain;
using TalreRix.RepositoryBLL.RepoSections;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.StorageSharedTypes;

namespace TalreRix.SharedLocalBLL.DALSerializable
{
    [Serializable]
    public class RevisionDetails
    {
        public RevBackupType RevBackupType;
        public DateTime BackupStartedUtc;
        public DateTime BackupEndedUtc;
        public long BackupSize;
        public long RevisionSize;
        public ValidationStatus ValidationStatus;
        public string Database;
        public string SqlServerName;
        public Rev2UploadLocation[] UploadLocations;

        /// <summary>
        /// Leaves every field at its default value.
        /// </summary>
        public RevisionDetails()
        {
        }

        /// <summary>
        /// Uses the instance's display name when one is set, otherwise the raw instance name. Both
        /// timestamps are taken through their Utc property.
        /// </summary>
        public RevisionDetails(LocalRevisionInfo revision)
        {
            Database = revision.Database;
            if (!String.IsNullOrEmpty(revision.InstanceDisplayName))
            {
                SqlServerName = revision.InstanceDisplayName;
            }
            else
            {
                SqlServerName = revision.Instance;
            }
            RevBackupType = revision.RevBackupType;
            BackupStartedUtc = revision.StartCreateTS.Utc;
            BackupEndedUtc = revision.FinishCreateTS.Utc;
            BackupSize = revision.BackupSize;
            RevisionSize = revision.RevisionSize;
            ValidationStatus = revision.ValidationStatus;
            UploadLocations = revision.UploadLocations;
        }

        /// <summary>
        /// The repository inputs supply no database, server name, upload locations or validation
        /// result, so those stay null and ValidationStatus starts as Initial. RevisionSize comes
        /// from the revision's Length.
        /// </summary>
        public RevisionDetails(Revision revision, RevHeader revHeader)
        {
            Database = null;
            SqlServerName = null;
            RevBackupType = revHeader.RevBackupType;
            BackupStartedUtc = revHeader.StartBackupTime.Utc;
            BackupEndedUtc = revHeader.EndBackupTime.Utc;
            BackupSize = revHeader.BackupSize;
            RevisionSize = revision.Length;
            ValidationStatus = ValidationStatus.Initial;
            UploadLocations = null;
        }
    }

    public class FileAndRevisionInfo
    {
        public RevisionDetails Revision;
        public RevFileInfo_ViewRevisionDetails FileInfo;
    }    

}

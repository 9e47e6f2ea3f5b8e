using System;
using System.Text;
using TalreRix.AgentBLL.DAL;
using TalreRix.AgentBLL.Uploading;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.SharedLocalBLL.Features;
using TalreRix.StorageSharedTypes;

namespace TalreRix.AgentBLL
{
    /// <summary>
    /// Builds the message the GUI shows before the upload of a revision is skipped: which backups
    /// are skipped along with it and what happens to the next uploads of the database. The plan
    /// itself comes from RevisionInfoDbFactory.GetInfoForUploadSkip, the same one SkipRevision
    /// carries out.
    /// </summary>
    public class SkipMessageBuilder
    {
        private readonly IErrorManager _ErrorManager;
        private readonly SettingsStorage _Settings;

        public SkipMessageBuilder(IErrorManager errorManager, SettingsStorage settings)
        {
            _ErrorManager = errorManager;
            _Settings = settings;
        }

        /// <summary>
        /// Error when there is nothing left to skip (no revision, or every upload location is
        /// already Completed); Warning when other backups are skipped too or the next uploads of
        /// the database are affected; Info otherwise.
        /// </summary>
        public TypedMessage CanSkipUploadRevision(SkipPrepareResult skipInfo, FeaturesManager features)
        {
            if (skipInfo == null || skipInfo.Revision == null)
            {
                return new TypedMessage
                           {
                               Type = EventsType.Error,
                               Message = "The backup is not waiting for upload any more: it was uploaded or skipped already."
                           };
            }

            LocalRevisionInfo revision = skipInfo.Revision;
            int dependentCount = skipInfo.RevisionsForSkipping != null ? skipInfo.RevisionsForSkipping.Count : 0;
            EventsType type = EventsType.Info;

            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("The upload of the {0} backup of the {1}.{2} database made on {3} will be skipped.",
                BackupTypeToText(revision.RevBackupType), revision.InstanceDisplayName ?? revision.Instance,
                revision.Database, revision.StartCreateTS.Local);

            if (dependentCount > 0)
            {
                type = EventsType.Warning;
                sb.AppendLine();
                sb.AppendFormat("{0} later backup(s) that depend on it will not be uploaded either.", dependentCount);
            }

            if (skipInfo.NextFullRevision == null)
            {
                type = EventsType.Warning;
                sb.AppendLine();
                if (revision.RevBackupType == RevBackupType.Full)
                {
                    sb.Append("New backups of this database will not be uploaded until the next full backup is made.");
                }
                else
                {
                    sb.Append("New differential and transaction log backups of this database will not be uploaded until the next full or differential backup is made.");
                }
            }

            _ErrorManager.Log("Skip check for the {0} revision: {1} dependent revision(s), next boundary revision {2}.",
                revision.Guid, dependentCount, skipInfo.NextFullRevision != null ? skipInfo.NextFullRevision.Guid.ToString() : "none");

            return new TypedMessage { Type = type, Message = sb.ToString() };
        }

        private static string BackupTypeToText(RevBackupType backupType)
        {
            switch (backupType)
            {
                case RevBackupType.Full:
                    return "full";
                case RevBackupType.Differential:
                    return "differential";
                case RevBackupType.TransactionLog:
                    return "transaction log";
                default:
                    return backupType.ToString();
            }
        }
    }
}

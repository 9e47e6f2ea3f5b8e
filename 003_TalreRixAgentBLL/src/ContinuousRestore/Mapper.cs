using System;
using System.Collections.Generic;
using System.Linq;
using LinqToSql;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.StorageSharedTypes;

namespace TalreRix.AgentBLL.ContinuousRestore
{
    /// <summary>
    /// Turns the rows of the scheduled restore storage into the RestoredRevision objects handed to
    /// the GUI.
    /// </summary>
    internal static class Mapper
    {
        public static RestoredRevision RevisionToClientRevision(SchRestore_Revision revision)
        {
            return new RestoredRevision
                       {
                           Id = revision.Id,
                           TaskId = revision.TaskId,
                           Guid = revision.Guid,
                           Filename = revision.FileName,
                           BackupType = (RevBackupType)revision.RevBackupType,
                           StorageType = (RevStorageType)revision.RevStorageType,
                           BackupStartedUtc = revision.BackupCreationStarted,
                           DownloadStatus = revision.DownloadStatus,
                           RevisionSize = revision.RevisionSize,
                           SizeToDownload = revision.SizeToDownload
                       };
        }

        /// <summary>
        /// The revision's own fields come from the linked revision row; DatabaseId is the target
        /// database the revision was restored to.
        /// </summary>
        public static RestoredRevision Rev2TargetDbToClientRestoreInfo(SchRestore_Rev2TargetDb rev2TargetDb)
        {
            RestoredRevision result = rev2TargetDb.SchRestore_Revision != null
                                          ? RevisionToClientRevision(rev2TargetDb.SchRestore_Revision)
                                          : new RestoredRevision { Id = rev2TargetDb.RevisionId };
            result.DatabaseId = rev2TargetDb.TargetDatabaseId;
            result.RestoreStartedUtc = rev2TargetDb.DateStarted;
            result.RestoreStatus = rev2TargetDb.RestoreStatus;
            return result;
        }

        public static void TargetDbToClientRestoreInfo(SchRestore_TargetDatabase targetDb, RestoredRevision info)
        {
            info.TargetDbName = targetDb.DatabaseName;
        }

        /// <summary>
        /// Completes each item with the target database whose Id equals its DatabaseId; items whose
        /// database is not found are returned unchanged.
        /// </summary>
        public static IEnumerable<RestoredRevision> WithDbList(this IEnumerable<RestoredRevision> items,
            IQueryable<SchRestore_TargetDatabase> targetDbs, Action<SchRestore_TargetDatabase, RestoredRevision> fill)
        {
            foreach (RestoredRevision item in items)
            {
                int databaseId = item.DatabaseId;
                SchRestore_TargetDatabase targetDb = targetDbs.FirstOrDefault(x => x.Id == databaseId);
                if (targetDb != null)
                    fill(targetDb, item);
                yield return item;
            }
        }
    }
}

/*
 * Builds the list of restored revisions for one target database on one SQL Server from the
 * scheduled-restore local store. It first looks up the matching target database rows. It then
 * narrows the revision-to-database links by history range, restore failure and backup type, and
 * joins them to the revision rows. The newest entries are projected into RestoredRevision objects,
 * and the id-to-name dictionary from the first query supplies each result's database name.
 */
using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.Data.SqlServerCe;
using System.Linq;
using System.Linq.Expressions;
using LinqToSql;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.StorageSharedTypes;
using UMS.SharedTypes;

namespace TalreRix.AgentBLL.ContinuousRestore
{
    public partial class ScheduledRestoreSdfAdapter : IScheduledRestoreSdfAdapter
    {
        public RestoredRevision[] GetRevisions(
            int sqlServerId,
            string databaseName,
            HistoryRange range,
            bool onlyFail,
            RevBackupTypeFlags backupTypes)
        {
            RestoredRevision[] revisions;

            // The name match ignores case, and several rows can match under different ids, so
            // results are keyed by id.
            var databases = Context.SchRestore_TargetDatabases
                .Where(x => x.SqlServerId == sqlServerId &&
                    (string.Compare(x.DatabaseName, databaseName, true) == 0))
                .Select(x => new {x.Id, x.DatabaseName}).ToDictionary(x => x.Id, x => x.DatabaseName);
            var databaseIds = databases.Select(x => x.Key).ToArray();

            if (databases == null)
            {
                revisions = new RestoredRevision[0];
                return revisions;
            }

            // GetRangeConditionFunc supplies the date filter for the requested range, and it is
            // applied inside the query.
            var revenues = Context.SchRestore_Rev2TargetDbs

                .Where(r2d => databaseIds.Contains(r2d.TargetDatabaseId))
                .Where(GetRangeConditionFunc(range));

            // Only links whose restore status is InstallationFailed remain.
            if (onlyFail)
                revenues = revenues.Where(r2d => r2d.RestoreStatus == (int)RevisionInstallStatus.InstallationFailed);

            var joined = revenues
                .Join(Context.SchRestore_Revisions, r2d => r2d.RevisionId, r => r.Id, (r2d, r) => new {r, r2d});

            List<short> types = null;
            // None means no type filter. Otherwise each set flag adds its stored type code; for
            // example, Diff|LogBackup adds the Diff and Log codes, so Full revisions drop out.
            if (backupTypes != RevBackupTypeFlags.None)
            {
                types = new List<short>();

                if ((backupTypes & RevBackupTypeFlags.Diff) == RevBackupTypeFlags.Diff)
                    types.Add((short) RevBackupType.Diff);

                if ((backupTypes & RevBackupTypeFlags.Full) == RevBackupTypeFlags.Full)
                    types.Add((short) RevBackupType.Full);

                if ((backupTypes & RevBackupTypeFlags.LogBackup) == RevBackupTypeFlags.LogBackup)
                    types.Add((short) RevBackupType.Log);

                joined = joined.Where(x => types.Contains(x.r.RevBackupType));
            }

            // Newest backup start comes first and the result is capped at 1000 entries. The stored
            // status, type and storage codes are cast back to their enums.
            revisions = joined
                .OrderByDescending(x => x.r.BackupCreationStarted).Take(1000)
                .Select(x => new RestoredRevision
                {
                    TaskId = x.r.TaskId,
                    Guid = x.r.Guid,
                    DatabaseId = x.r2d.TargetDatabaseId,
                    Filename = x.r.FileName,
                    TargetDbName = databases[x.r2d.TargetDatabaseId],
                    RestoreStatus = (RevisionInstallStatus)x.r2d.RestoreStatus,
                    DownloadStatus = (RevDownloadStatus)x.r.DownloadStatus,
                    RestoreStartedUtc = x.r2d.DateStarted,
                    RevisionSize = x.r.RevisionSize,
                    SizeToDownload = x.r.SizeToDownload,
                    BackupStartedUtc = x.r.BackupCreationStarted,
                    BackupType = (RevBackupType)x.r.RevBackupType,
                    StorageType = (RevStorageType)x.r.RevStorageType,
                }).ToArray();

            return revisions;
        }
    }
}

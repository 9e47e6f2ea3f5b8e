/*
 * Reads and resets scheduled-restore records in a local SQL Server Compact database. It summarizes
 * restore runs per target database, sets a task's status, deletes a task with its dependent rows,
 * removes a per-target marker row, and rewinds restore progress either to a given position or back
 * to the start. Lookups and single-row edits go through the LINQ data context. Multi-statement
 * deletes and updates run as SQL text inside one engine transaction, so they apply together or not
 * at all.
 */
namespace TalreRix.AgentBLL.ContinuousRestore
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlServerCe;
    using System.Linq;

    using TalreRix.AgentBLL.DAL;
    using TalreRix.SharedLocalBLL.DAL;

    public partial class ScheduledRestoreSdfAdapter : IScheduledRestoreSdfAdapter
    {
        #region

        /// <summary>
        /// Only databases with at least one run started inside the inclusive range appear, so the
        /// list can be empty. For example, three runs of one database with two marked Restored give
        /// SuccessfulCount 2, AllCount 3, and LastRestore set to the latest DateStarted.
        /// </summary>
        public List<ScheduledRestoreSummaryItem> GetSummary(int sqlServerId, DateTime fromDate, DateTime toDate)
        {
            // Link rows are filtered by date before the join to target databases. Grouping by
            // server and name then gives one summary item per database.
            List<ScheduledRestoreSummaryItem> items = (from r2d in this.Context.SchRestore_Rev2TargetDbs
                                                       where r2d.DateStarted >= fromDate && r2d.DateStarted <= toDate
                                                       join d in this.Context.SchRestore_TargetDatabases on r2d.TargetDatabaseId equals d.Id
                                                       where d.SqlServerId == sqlServerId
                                                       select new { d.SqlServerId, d.DatabaseName, r2d.RestoreStatus, r2d.DateStarted }).GroupBy(x => new { x.SqlServerId, x.DatabaseName }).Select(x => new ScheduledRestoreSummaryItem { DatabaseName = x.Key.DatabaseName, SuccessfulCount = x.Count(a => a.RestoreStatus == RestoredRevisionStatus.Restored), LastRestore = x.Max(a => a.DateStarted), AllCount = x.Count() }).ToList();

            return items;
        }

        public void SetTaskStatus(int taskId, CommonStatus status)
        {
            // SingleOrDefault throws if more than one task row has this id. When no row matches,
            // the method returns without saving anything.
            var task = this.Context.SchRestore_Tasks.SingleOrDefault(x => x.Id == taskId);

            if (task != null)
            {
                task.Status = status.GetHashCode();
                this.Context.SubmitChanges();
            }
        }

        public void TaskDelete(int taskId)
        {
            int iTargetDbCount = 0;

            // The ids are read through the context before the transaction opens. This lets the
            // first delete name them in an IN list.
            var targetDatabaseIds =
                this.Context.SchRestore_TargetDatabases.Where(x => x.TaskId == taskId).Select(x => x.Id).Distinct().ToArray();

            this._SettingsSR.Engine.ExecuteInTransaction(transaction =>
            {
                // With no target databases the IN list would be empty, so that delete is skipped.
                if (targetDatabaseIds.Length > 0)
                {
                    IDbCommand cmdRemoveContext = this._SettingsSR.Engine.CreateCommand(transaction, $"DELETE FROM SchRestore_Rev2TargetDbs WHERE TargetDatabaseId in ({string.Join(", ", targetDatabaseIds)})");
                    cmdRemoveContext.ExecuteNonQuery();
                }

                // Deletes run from dependent tables toward the task row itself: link rows,
                // revisions, source databases, target databases, then the task.
                IDbCommand cmdRemoveContext2 = this._SettingsSR.Engine.CreateCommand(transaction, $"DELETE FROM SchRestore_Revisions WHERE TaskId = {taskId}");
                cmdRemoveContext2.ExecuteNonQuery();

                IDbCommand cmdRemoveContext3 = this._SettingsSR.Engine.CreateCommand(transaction, $"DELETE FROM SchRestore_SourceDatabases WHERE TaskId = {taskId}");
                cmdRemoveContext3.ExecuteNonQuery();

                IDbCommand cmdRemoveContext4 = this._SettingsSR.Engine.CreateCommand(transaction, $"DELETE FROM SchRestore_TargetDatabases WHERE TaskId = {taskId}");
                iTargetDbCount = cmdRemoveContext4.ExecuteNonQuery();

                IDbCommand cmdRemoveContext5 = this._SettingsSR.Engine.CreateCommand(transaction, $"DELETE FROM SchRestore_Tasks WHERE Id = {taskId}");
                cmdRemoveContext5.ExecuteNonQuery();
            });
        }

        /// <summary>
        /// Returns true only when a marker row for the target database existed and was deleted;
        /// otherwise nothing is saved and it returns false.
        /// </summary>
        public bool SetDatana(int targetDatabaseId)
        {
            bool bWereChanges = false;

            var tdb = this.Context.SchRestoreDATANAs.SingleOrDefault(x => x.TargetDatabaseId == targetDatabaseId);

            if (tdb != null)
            {
                this.Context.SchRestoreDATANAs.DeleteOnSubmit(tdb);
                this.Context.SubmitChanges();
                bWereChanges = true;
            }

            return bWereChanges;
        }

        public void ResetRestoreStatuses(int taskId, long fromPosition)
        {
            // Only link rows whose TargetPositionAfter lies beyond fromPosition are reset. With
            // fromPosition 500, a row ending at 600 is reset and a row ending at 500 keeps its
            // status.
            this._SettingsSR.Engine.ExecuteInTransaction(transaction =>
            {
                // reset pos in source file
                IDbCommand cmdUpdateStatus = this._SettingsSR.Engine.CreateCommand(transaction, $"UPDATE SchRestore_Rev2TargetDbs SET RestoreStatus = {0} WHERE (TargetDatabaseId IN(SELECT Id FROM SchRestore_TargetDatabases AS SchRestore_TargetDatabases_1 WHERE(TaskId = {taskId}))) AND(TargetPositionAfter > {fromPosition})");
                // The {0} in the interpolated text writes a literal 0 as the new RestoreStatus.
                cmdUpdateStatus.ExecuteNonQuery();

                // Moving the source position back to fromPosition and clearing RevisionId makes
                // later reading resume from that point.
                cmdUpdateStatus = this._SettingsSR.Engine.CreateCommand(transaction, $"UPDATE SchRestore_SourceDatabases SET Position = {fromPosition}, RevisionId = '' WHERE TaskId = {taskId}");
                cmdUpdateStatus.ExecuteNonQuery();

            });
        }

        public void ResetRestoreStatusesToFullBackup(int taskId)
        {
            // Returns the task to a state where restoring starts again from the full backup.
            // Revisions are removed, applied-revision markers are cleared, and every position is
            // rewound.
            this._SettingsSR.Engine.ExecuteInTransaction(transaction =>
            {
                // remove revisions
                IDbCommand cmdRemoveRevisions = this._SettingsSR.Engine.CreateCommand(transaction, $"DELETE FROM SchRestore_Revisions WHERE TargetDatabaseId IN (SELECT Id FROM SchRestore_TargetDatabases WHERE TaskId = {taskId})");
                cmdRemoveRevisions.ExecuteNonQuery();

                IDbCommand cmdUpdateStatus = this._SettingsSR.Engine.CreateCommand(transaction, $"UPDATE SchRestore_TargetDatabases SET LastAppliedRevision = '' WHERE (TaskId = {taskId})");
                cmdUpdateStatus.ExecuteNonQuery();

                IDbCommand cmdResetRev2TargetDbs = this._SettingsSR.Engine.CreateCommand(transaction, $@"
                    UPDATE SchRestore_Rev2TargetDbs SET RestoreStatus = {((int)RestoredRevisionStatus.Invalid)}, TargetPositionAfter = 1, SourcePositionAt = 0, TargetPositionBefore = 0 WHERE (TargetDatabaseId IN (SELECT Id FROM SchRestore_TargetDatabases WHERE (TaskId = {taskId})))
                    DELETE FROM SchRestore_Revisions WHERE (TargetDatabaseId IN (SELECT Id FROM SchRestore_TargetDatabases WHERE (TaskId = {taskId})))
                ");
                // This command text holds an UPDATE followed by a DELETE. Link rows become
                // Invalid, with TargetPositionAfter 1 and both other positions 0.
                cmdResetRev2TargetDbs.ExecuteNonQuery();

                // reset pos in source file
                IDbCommand cmdUpdatePosInSourceFile = this._SettingsSR.Engine.CreateCommand(transaction, $"UPDATE SchRestore_SourceDatabases SET Position = 1, RevisionId = '' WHERE TaskId = {taskId}");
                // Source databases restart at position 1 with RevisionId cleared. This matches the
                // TargetPositionAfter of 1 written above.
                cmdUpdatePosInSourceFile.ExecuteNonQuery();

            });
        }
        #endregion
    }
}

/*
 * Declares the local store behind scheduled restore tasks. It saves, reads, pauses and removes
 * tasks, and tracks each revision through download and restore. It also reports summaries,
 * per-database summaries and revision history, and prunes old history. The Before… methods take
 * the task and revision details and return a StartRestoreInfoSet or a revision record. The After…
 * methods and ChangeRevisionRestoreStatus take a download or restore status for a revision that is
 * already identified.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CloudBLL.BLL;
using LinqToSql;
using TalreRix.AgentBLL.DAL;
using TalreRix.AgentBLL.DAL.Factories;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.SharedLocalBLL.Ums.UmsLight;
using System.Data.SqlServerCe;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.RepoSections;
using TalreRix.RepositoryBLL.Domain;

namespace TalreRix.AgentBLL.ContinuousRestore
{
    public interface IScheduledRestoreSdfAdapter
    {
        void SaveTask(ScheduledRestoreTask task);
        List<ScheduledRestoreTask> SelectAllTasks(IErrorManager errorManager);
        ScheduledRestoreTask SelectTaskById(int taskId, IErrorManager errorManager);
        ScheduledRestoreTaskWithDetails[] SelectTasksForSqlServer(int sqlServerId, IErrorManager errorManager);
        SchRestore_Revision GetRevision(int taskId, Guid revisionId);
        UmsConnectionSettings GetUmsConnectionSettings();
        Guid GetAgentId();
        void ResetIncompleteItems();
        void TakeNewAttemptForFailedItem(int taskId);
        void DeleteAllObjects();
        /// <summary>
        /// onlyActive decides whether the targets listed for this SQL Server id are narrowed to
        /// active ones.
        /// </summary>
        List<SchRestore_TargetDatabase> GetTargetDatabases(int sqlServerId, bool onlyActive);
        DateTime GetLastRestoredRevDateCreated(int taskId);
        /// <summary>
        /// One task's map from an int key to the last restored cloud backup timestamp.
        /// </summary>
        Dictionary<int, DateTime> GetLastRestoredCloudBackupTimestamps(int taskId);
        StartRestoreInfoSet BeforeRevisionDownload(ScheduledRestoreTask task, RevisionInfoAD2 revisionInfo, long sizeToDownload);
        StartRestoreInfoSet BeforeRevisionRestore(ScheduledRestoreTask task, FileInfo fileInfo, StorageInfo fileHeader, Revision revisionEntry, RevHeader revHeader);
        void AfterRestoreCompleted(SchRestore_Rev2TargetDb r2targetDb, RestoredRevisionStatus status);
        SchRestore_Revision BeforePureDownload(int taskId, int cloudDbId, string filename, Rev2Blob blobInfo);
        void AfterRevDownload(SchRestore_Revision revision, RestoredRevisionDownloadStatus status);
        /// <summary>
        /// Overload that names the revision by task id and revision Guid instead of passing a
        /// SchRestore_Revision.
        /// </summary>
        void AfterRevDownload(int taskId, Guid revisionId, RestoredRevisionDownloadStatus status);
        bool RevisionWasRestored(int targetDatabaseId, Guid revisionId);
        void ChangeRevisionRestoreStatus(int taskId, Guid revisionId, RestoredRevisionStatus status);
        /// <summary>
        /// Returns pairs of a target-database link and its revision for one cloud database, bounded
        /// by a backup creation start time in UTC.
        /// </summary>
        List<KeyValuePair<SchRestore_Rev2TargetDb, SchRestore_Revision>> GetPrevOnlineRevs(int cloudDatabaseId, DateTime backupCreationStartedUtc);
        void MarkRevAsDeleted(int taskId, Guid revisionGuid);
        void ChangeTaskStatus(int taskId, CommonStatus status);
        /// <summary>
        /// Returns an int result for the removal rather than void.
        /// </summary>
        int RemoveTask(int taskId);
        ScheduledRestoreSummary GetSummary(DateTime fromDate, DateTime toDate);
        List<ScheduledRestoreSummaryItem> GetDbSummary(int sqlServerId, DateTime fromDate, DateTime toDate);
        bool DeleteDbFromRestoringHistory(int targetDatabaseId);
        void DeleteOldHistory(DateTime boundDate);
        /// <summary>
        /// Filters one database's history by range and by the backup-type flags, and to failures
        /// only when onlyFail is true.
        /// </summary>
        RestoredRevision[] GetRevisionHistoryForDb(int sqlServerId, string databaseName, HistoryRange range, bool onlyFail, RevBackupTypeFlags backupTypes);
        RestoringLogInfo[] GetRevisionsAndTasksByGuid(int targetDatabaseId, Guid revisionId);
    }
}

/*
 * Deletes the revision files of earlier restores once they are no longer needed, and only for
 * Metadb storage. Before a new revision is downloaded, the adapter lists earlier revisions of the
 * same database. Those whose restore has ended (Done, Stopped, Error or RestoringEnded) are
 * deleted at once, and the rest are remembered. AfterRevisionRestore deletes a remembered revision
 * when its own restore reports success.
 */
using System;
using System.Collections.Generic;
using CloudBLL.BLL;
using TalreRix.AgentBLL.DAL;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.Utils;
using TalreRix.SharedLocalBLL.DAL;

// ReSharper disable InheritdocConsiderUsage

namespace TalreRix.AgentBLL.ContinuousRestore
{
    /// <summary>
    /// Removes old revision files that are need no longer.
    /// </summary>
    public class ScheduledRestoreCleaner
    {
        private readonly IErrorManager _ErrorManager;
        private readonly IScheduledRestoreSdfAdapter SdfAdapter;
        /// <summary>
        /// Ids whose restore had not ended when the list was taken; an id leaves this set only
        /// after its file is deleted successfully.
        /// </summary>
        private readonly HashSet<Guid> RevisionsThatCanBeDeleted;

        private readonly int TaskId;

        public ScheduledRestoreCleaner(IErrorManager errorManager,
            IScheduledRestoreSdfAdapter sdfAdapter, 
            int taskId)
        {
            TaskId = taskId;
            _ErrorManager = errorManager;
            SdfAdapter = sdfAdapter;
            RevisionsThatCanBeDeleted = new HashSet<Guid>();
        }

        /// <summary>
        /// Revisions are removed after this method is called
        /// </summary>
        /// <param name="revision"></param>
        public void BeforeRevisionDownload(Rev2Blob revision)
        {
            if (revision.StorageType != RevStorageType.Metadb)
                return; //only if folder

            // For each pair, the key carries the restore status checked below, and the value
            // carries the id and file name of the revision to delete.
            var revsThatCanBeDeleted = SdfAdapter.GetPrevOnlineRevs(revision.DatabaseId, revision.BackupCreationStarted);
            foreach (var pair in revsThatCanBeDeleted)
            {
                if (pair.Key.RestoreStatus == RestoredRevisionStatus.Done
                    || pair.Key.RestoreStatus == RestoredRevisionStatus.Stopped
                    || pair.Key.RestoreStatus == RestoredRevisionStatus.Error
                    || pair.Key.RestoreStatus == RestoredRevisionStatus.RestoringEnded)
                {
                    DeleteFile(pair.Value.Guid, pair.Value.FileName);
                }
                else
                {
                    //will be deleted after this restoration
                    RevisionsThatCanBeDeleted.Add(pair.Value.Guid);
                }
            }
        }

        /// <summary>
        /// Delete attached revision files after transaction log was successfully restored
        /// </summary>
        /// <param name="restoreResult"></param>
        public void AfterRevisionRestore(RestoreResult restoreResult)
        {
            // A failed restore keeps its file. The file deleted is the one named in the restore
            // result, not a name stored earlier.
            if (restoreResult.Success && RevisionsThatCanBeDeleted.Contains(restoreResult.Header.RevisionId))
            {
                DeleteFile(restoreResult.Header.RevisionId, restoreResult.Filename);
            }
        }

        private void DeleteFile(Guid revisionId, string filename)
        {
            var errMsg = IoWorker.DeleteFile(filename);
            // A non-empty message from IoWorker counts as a failure. The row is left unmarked and
            // the id stays queued, so a later successful restore of that revision tries the delete
            // again.
            if (!string.IsNullOrEmpty(errMsg))
                _ErrorManager.Log("[Clearner] Deleting {0}: {1}", filename, errMsg);
            else
            {
                SdfAdapter.MarkRevAsDeleted(TaskId, revisionId);
                RevisionsThatCanBeDeleted.Remove(revisionId);
                _ErrorManager.Log("[Clearner] File {0} was deleted.", filename);                
            }
        }

    }
}

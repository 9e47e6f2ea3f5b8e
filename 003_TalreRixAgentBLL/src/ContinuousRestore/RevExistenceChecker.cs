/*
 * Tracks, per restore task, which revisions are already downloaded, so that a revision counts as
 * downloaded only while its file still holds it. Revision rows are read through the SDF adapter
 * and cached by revision id. Each read re-checks the file on disk with DbViewer and marks the row
 * NotStarted when the file is missing or lacks that revision. BeforeRevisionDownload registers and
 * caches a row, and AfterRevisionDownload marks that cached row Downloaded, so they act as a pair
 * on the same revision id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CloudBLL.BLL;
using TalreRix.AgentBLL.DAL;
using TalreRix.AgentBLL.DalServiceObjects.ScheduledRestore;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.RepoSections;
using TalreRix.RepositoryBLL.Utils;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.SharedLocalBLL.Downloading;

namespace TalreRix.AgentBLL.ContinuousRestore
{
    public class RevExistenceChecker : IRevExistenceChecker
    {
        protected readonly IErrorManager _ErrorManager;
        private readonly IScheduledRestoreSdfAdapter _SdfAdapter;
        private readonly int TaskId;
        /// <summary>
        /// Set only through SetCurrentCloudDatabaseId and passed with each BeforePureDownload call;
        /// it stays 0 until that setter runs.
        /// </summary>
        private int CloudDatabaseId;
        /// <summary>
        /// Revision rows keyed by revision id, including null for ids the adapter did not find; the
        /// size is bounded by the clear in BeforeRevisionDownload.
        /// </summary>
        private readonly Dictionary<Guid, LinqToSql.SchRestore_Revision> DictRevisions;

        public RevExistenceChecker(IErrorManager errorManager, IScheduledRestoreSdfAdapter sdfAdapter, int taskId)
        {
            _ErrorManager = errorManager;
            _SdfAdapter = sdfAdapter;
            TaskId = taskId;
            DictRevisions = new Dictionary<Guid, LinqToSql.SchRestore_Revision>();
        }

        public void SetCurrentCloudDatabaseId(int cloudDatabaseId)
        {
            CloudDatabaseId = cloudDatabaseId;
        }

        public string GetRevisionFilename(Guid revisionId)
        {
            var revision = GetRevision(TaskId, revisionId);
            // Only a Downloaded row yields a file name. GetRevision has already set the status to
            // NotStarted if the file no longer holds the revision, so a deleted file gives null
            // here.
            if (revision == null || revision.DownloadStatus != RestoredRevisionDownloadStatus.Downloaded) return null;
            return revision.FileName;
        }

        public LinqToSql.SchRestore_Revision GetRevision(int taskId, Guid revisionId)
        {
            LinqToSql.SchRestore_Revision revision;
            if (!DictRevisions.TryGetValue(revisionId, out revision))
            {
                revision = _SdfAdapter.GetRevision(TaskId, revisionId);
                DictRevisions[revisionId] = revision; //caches null too
            }
            //so we can return downloaded revision again and again
            if (revision != null && !IsRevisionAlreadyExist(revision.FileName, revisionId))
                revision.DownloadStatus = RestoredRevisionDownloadStatus.NotStarted;
            return revision;
        }

        public void BeforeRevisionDownload(string filename, Rev2Blob blobInfo)
        {
            var revision = _SdfAdapter.BeforePureDownload(TaskId, CloudDatabaseId, filename, blobInfo);
            // Above 1000 entries the whole cache is dropped rather than trimmed, and later lookups
            // go back to the adapter. The new row is added after the clear, so the cache restarts
            // with one entry.
            if (DictRevisions.Count > 1000)
            {
                DictRevisions.Clear(); //everything else will be created from scratch
            }
            DictRevisions[blobInfo.RevisionId] = revision;
        }

        public void AfterRevisionDownload(Guid revisionId)
        {
            LinqToSql.SchRestore_Revision revision;
            DictRevisions.TryGetValue(revisionId, out revision);
            // An id with no cached row, such as one never passed to BeforeRevisionDownload, is
            // ignored.
            if (revision == null) return;
            _SdfAdapter.AfterRevDownload(revision, RestoredRevisionDownloadStatus.Downloaded);
        }

        private bool IsRevisionAlreadyExist(string fileName, Guid revisionId)
        {
            try
            {
                // Returns true only when the file exists and holds revision info for this id. Any
                // exception, for example from an unreadable file, is logged and counts as not
                // existing.
                if (File.Exists(fileName))
                {
                    using (var dbViewer = new DbViewer(fileName, _ErrorManager))
                    {
                        RevHeader revHeader = dbViewer.GetRevisionInfo(revisionId);
                        if (revHeader != null) return true;
                    }
                }
            }
            catch (Exception ex)
            {
                var info = ExceptionProcessing.GetFriendlyMessage(ex);
                _ErrorManager.Log(info.Message);
            }
            return false;
        }
    }
}

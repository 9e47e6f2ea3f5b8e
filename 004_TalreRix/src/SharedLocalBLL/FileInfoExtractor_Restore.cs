/*
 * Fills the revision list for a restore. A file that holds many revisions lists them directly. For
 * a file holding a single revision, the first revision's header decides the result: a revision
 * that points to a previous one has its chain resolved across files, a changed-fragments revision
 * with no predecessor fails through Error, and any other revision is listed alone.
 */
using System.Collections.Generic;
using System.Linq;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Domain;
using TalreRix.RepositoryBLL.RepoSections;
using TalreRix.SharedLocalBLL.DALSerializable;
using TalreRix.StorageSharedTypes;

namespace TalreRix.SharedLocalBLL
{
    public class FileInfoExtractor_Restore : BaseFileInfoExtractor<RevFileInfo_Restore>
    {
        #region Overrides of BaseFileInfoExtractor<RevFileInfo_Restore>

        /// <summary>
        /// Gets the details.
        /// </summary>
        /// <param name="result">The result.</param>
        protected override void GetDetails(RevFileInfo_Restore result)
        {
            // Setting Error here makes GetStorageFileInfo return a failure, with the partial
            // revision list still attached to the result.
            if (_StorageInfo.SingleRevisionInFile)
            {
                List<SmallRevInfo> resultList = new List<SmallRevInfo>();
                Error = GetRevChainInLocalFolder(resultList);
                result.Revisions = resultList.ToArray();
                if (!string.IsNullOrEmpty(Error))
                    return;
            }
            else
            {
                result.Revisions = GetRevisionsFromCurrentFile();
                return;
            }
        }

        private string GetRevChainInLocalFolder(List<SmallRevInfo> resultList)
        {
            var db = _DbViewer;
            var revList = db.GetRevisions();
            // Only the first revision is examined. An empty list throws here, and
            // GetStorageFileInfo catches that and reports it as an error.
            RevHeader revisionInfo = db.GetRevisionInfo(revList[0].GUID);
            // An unreadable header gives an empty list and no error.
            if (revisionInfo == null)
                return string.Empty;
            if (_StorageInfo.SingleRevisionInFile && revisionInfo.RevStorageType == RevStorageType.ChangedFragments
                && revisionInfo.PrevRevisionId == System.Guid.Empty)
            {
                // A changed-fragments revision needs an earlier backup to restore, and none is
                // recorded, so the lookup fails with this message.
                return "The required backup cannot be found in the specified folder. This backup is required to restore the specified backup.";
            }
            else if (revisionInfo.PrevRevisionId != System.Guid.Empty)
            {
                var listByGuid = new List<RevisionForRestore>();
                // A second viewer is opened on the same file by name for the resolver, apart from
                // the base class's viewer; the resolver fills listByGuid from the revision id down
                // the chain.
                using (var db2 = new DbViewer(FileName, _ErrorManager))
                {
                    var resolver = new RevListForRestoreResolver(_ErrorManager, db2, listByGuid, true);
                    resolver.Resolve(revisionInfo.RevisionId);
                    resultList.Clear();
                    resultList.AddRange(listByGuid.Select(x => new SmallRevInfo
                    {
                        RevisionGuid = x.Header.RevisionId,
                        BackupSize = x.Header.BackupSize,
                        FileName = x.FileName,
                        BackupType = x.Header.RevBackupType,
                        StorageType = x.Header.RevStorageType,
                        DateCreatedUtc = x.Header.StartBackupTime.Utc,
                        IdInFile = x.Id
                    }));
                }
            }
            else
            {
                // A revision with no predecessor that is not changed-fragments is listed alone,
                // with id 1 in its file.
                resultList.Add(new SmallRevInfo
                {
                    RevisionGuid = revisionInfo.RevisionId,
                    BackupSize = revisionInfo.BackupSize,
                    FileName = FileName,
                    BackupType = revisionInfo.RevBackupType,
                    StorageType = revisionInfo.RevStorageType,
                    DateCreatedUtc = revisionInfo.StartBackupTime.Utc,
                    IdInFile = 1
                });
            }

            return string.Empty;
        }

        #endregion
    }
}

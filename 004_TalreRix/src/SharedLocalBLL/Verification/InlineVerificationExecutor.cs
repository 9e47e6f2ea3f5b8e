/*
 * Checks backup revision files in-process. ValidateRevision runs an integrity task through
 * InTaskValidator and turns a failed run into an error result. GetRevFileInfo resolves a file or
 * folder path to one file and reads its storage info. When given a folder, FindRevisionInFolder
 * opens each candidate file with DbViewer to look for the revision's GUID. Errors from the folder
 * scan go to the shared IErrorManager rather than out of the method.
 */
using System;
using System.IO;
using System.Linq;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.SharedLocalBLL.DALSerializable;
using TalreRix.SharedLocalBLL.Downloading;

namespace TalreRix.SharedLocalBLL.Verification
{
    public class InlineVerificationExecutor: IVerificationExecutor
    {
        readonly IErrorManager _ErrorManager;
        public InlineVerificationExecutor(IErrorManager errorManager)
        {
            _ErrorManager = errorManager;
        }

        /// <summary>
        /// If the integrity check failed - returns a result with an error.
        /// If integrity check completed - returns an empty result.        
        /// </summary>
        public ServiceQueryResult ValidateRevision(string filename, string passphrase)
        {
            // Only a Failed status becomes an error; any other status returns an empty result with
            // no Error set.
            var task = new ValidateIntegrityTask(filename, passphrase);
            var validator = new InTaskValidator(null, _ErrorManager, false);
            var executionResult = validator.ExecuteValidateTask(task);
            if (executionResult.Status == UniversalTaskStatus.Failed)
            {
                return new ServiceQueryResult()
                {
                   Error = executionResult.Message,
                   FailReason = ServiceFailReason.Error
                };
            }
            return new ServiceQueryResult();           
        }

        /// <summary>
        /// If path is folder - will try to find revision there by id. Revision Id will be ignored for files.
        /// </summary>
        public ServiceQueryResult<VerifyAfterDownloadRevInfo> GetRevFileInfo(string path, Guid revisionId)
        {
            string filename = null;
            bool specifiedPathIsFolder;
            if (Directory.Exists(path))
            {
                specifiedPathIsFolder = true;
                // With an empty revision ID nothing is searched, so filename stays null and the
                // extractor receives null.
                if (revisionId != Guid.Empty)
                {
                    filename = FindRevisionInFolder(path, revisionId);
                }                
            }
            else
            {
                specifiedPathIsFolder = false;
                filename = path;
            }

            var extractor = new FileInfoExtractor_Restore();
            var resultRaw = extractor.GetStorageFileInfo(filename);
            // A non-empty Error from the extractor is passed on together with its FailReason and a
            // null Value.
            if (!String.IsNullOrEmpty(resultRaw.Error))
            {
                return new ServiceQueryResult<VerifyAfterDownloadRevInfo>()
                    {
                        Error = resultRaw.Error,
                        FailReason = resultRaw.FailReason,
                        Value = null
                    };
            }

            var fileInfo = new VerifyAfterDownloadRevInfo()
                {
                    RevInfo = resultRaw.Value,
                    SpecifiedPathIsFolder = specifiedPathIsFolder,
                };
            return new ServiceQueryResult<VerifyAfterDownloadRevInfo>()
                {
                    Value = fileInfo
                };          
        }

        string FindRevisionInFolder(string path, Guid revisionId)
        {
            try
            {
                string extensionFilter
                    = String.Format("*.{0}", AppInfo.Extension);
                // Files matching the extension are tried in order of oldest last write time first,
                // so when several files hold the same revision, the oldest one wins.
                var files = new DirectoryInfo(path).GetFileSystemInfos(extensionFilter).OrderBy(x => x.LastWriteTimeUtc);
                foreach (FileSystemInfo fileSystemInfo in files)
                {
                    // Each viewer is disposed before the next file opens, including when a match
                    // returns early from inside the using block.
                    using (var viewer = new DbViewer(fileSystemInfo.FullName, _ErrorManager))
                    {
                        var revisions = viewer.GetRevisions();
                        var revision = revisions.FirstOrDefault(x => x.GUID == revisionId);
                        if (revision != null)
                        {
                            return fileSystemInfo.FullName;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The try wraps the whole loop, so an exception on any file ends the search, is
                // logged, and falls through to the empty result.
                _ErrorManager.AddError(ex);
            }
            // String.Empty stands for both "not found" and "failed", and GetRevFileInfo passes it
            // to the extractor like any other path.
            return String.Empty;
        }        
    }    
}

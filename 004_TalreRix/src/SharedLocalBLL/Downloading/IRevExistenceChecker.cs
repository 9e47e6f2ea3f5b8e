using System;
using CloudBLL.BLL;

namespace TalreRix.SharedLocalBLL.Downloading
{
    /// <summary>
    /// Interface that can be used by Revision Downloader (or other proces) 
    /// to determine if we already have a download revision file locally.
    /// </summary>
    public interface IRevExistenceChecker
    {

        /// <summary>
        /// Returns the local file name for a revision so a downloader can skip files it already
        /// has.
        /// </summary>
        string GetRevisionFilename(Guid revisionId);
        /// <summary>
        /// Called before the download and after it, so the pair brackets the moment the file is
        /// written.
        /// </summary>
        void BeforeRevisionDownload(string filename, Rev2Blob blobInfo);
        void AfterRevisionDownload(Guid revisionId);

        void SetCurrentCloudDatabaseId(int cloudDbId);
    }
}

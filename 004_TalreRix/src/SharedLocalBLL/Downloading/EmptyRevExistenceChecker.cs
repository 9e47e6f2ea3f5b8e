/*
 * A no-op IRevExistenceChecker that never reports an existing file for a revision
 * (GetRevisionFilename returns null) and ignores database selection and the before/after download
 * notifications.
 */
using System;
using CloudBLL.BLL;

namespace TalreRix.SharedLocalBLL.Downloading
{
    public class EmptyRevExistenceChecker : IRevExistenceChecker
    {
        #region IRevExistenceChecker Members

        public string GetRevisionFilename( Guid revisionId ) => null;

        public void SetCurrentCloudDatabaseId( int cloudDbId )
        {
        }

        public void BeforeRevisionDownload( string filename, Rev2Blob blobInfo )
        {
        }

        public void AfterRevisionDownload( Guid revisionId )
        {
        }
        #endregion
    }
}

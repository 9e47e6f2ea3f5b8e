/*
 * Queries the management service for uploaded SQL servers, the revisions of a database and the
 * data files of a revision, and checks a revision's passphrase hash. Revisions can be listed by an
 * explicit date range and maximum count, or by a QuickFilter with a custom date. Both ways also
 * filter by backup type.
 */
using System;

using TalreRix.SharedLocalBLL.DAL;
using TalreRix.RepositoryBLL.RepoSections;

namespace TalreRix.SharedLocalBLL.Downloading
{
    public interface IUmsRevBrowser
    {
        ServiceQueryResult<UmsSqlServerInfo[]> GetAvailableSqlServers();

        ServiceQueryResult<CloudRevisionInfo[]> GetUploadedRevisions(
            int databaseId, int maxRevCount, DateTime startDate,
            DateTime endDate, BackupTypeFilter backupType);
        
        ServiceQueryResult<CloudRevisionInfo[]> GetAvailableRevisions(
            int databaseId, QuickFilter filter, DateTime customDate, BackupTypeFilter backupTypeFilter);

        ServiceQueryResult<bool> ValidateRevisionPassphrase(Guid revisionId, string passphraseHash);

        ServiceQueryResult<BackupFileInfo[]> GetRevisionDataFiles(UploadStorageType locationType, Guid revisionId);
    }
}

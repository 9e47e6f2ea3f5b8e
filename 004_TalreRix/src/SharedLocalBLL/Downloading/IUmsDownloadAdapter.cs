/*
 * Defines the service calls for downloading revisions. They prepare a backup, the next revision or
 * the first revision after a date, check a backup's preparation, list SQL servers and revisions,
 * fetch container, blob and bulk download data, log in with a handshake, and get notification hub
 * details. Every call returns an OperationResult, typed where it carries data.
 */
using System;
using System.Collections.Generic;
using CloudBLL.BLL;
using TalreRix.SharedLocalBLL.DAL;
using UmsForAgent;
using RevRetrievingMode = CloudBLL.BLL.RevRetrievingMode;

namespace TalreRix.SharedLocalBLL.Downloading
{
    /// <summary>
    /// This interface is used to provide revision download operations
    /// </summary>
    public interface IUmsDownloadAdapter
    {
        OperationResult<DownloadListInfo> PrepareBackup(Guid revisionId, RevRetrievingMode downloadMode);
        /// <summary>
        /// Takes the same revision id and retrieving mode as PrepareBackup and returns the same
        /// DownloadListInfo type.
        /// </summary>
        OperationResult<DownloadListInfo> CheckBackupPreparation(Guid revisionId, RevRetrievingMode downloadMode);
        OperationResult<DownloadListInfo> PrepareNextRevision(string instance, string db, Guid revisionId);
        /// <summary>
        /// Chooses the revision by instance and database name plus a start date, not by a revision
        /// id.
        /// </summary>
        OperationResult<DownloadListInfo> PrepareRevisionAfterDate(string instance, string db, DateTime startDate);
        OperationResult<List<SqlServerInfoAD>> GetAvailableSqlServers();
        OperationResult<List<RevisionInfoAD>> GetAvailableRevisions(int databaseId, int pageSize, DateTime startDate, DateTime endDate, BackupTypeFilter backupType);
        OperationResult<ContainerInfo> GetContainerInfo(Guid agentId, int storageId);
        OperationResult<Rev2Blob[]> GetRevisionInfoForRestore(Guid revisionId, RevRetrievingMode downloadMode);
        /// <summary>
        /// The dictionary maps int keys to DateTime values. onlyLast is passed on as given.
        /// </summary>
        OperationResult<BulkDownloadRevsData> GetRevisionsForDownload(Dictionary<int, DateTime> dictionary, bool onlyLast);

        OperationResult LoginAndHandshake(AgentConnectionReason connectionReason);

        OperationResult<HubDetailsString> GetNotificationHubDetails();
    }

}

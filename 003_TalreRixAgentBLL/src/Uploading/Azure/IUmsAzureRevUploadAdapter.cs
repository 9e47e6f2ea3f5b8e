/*
 * Declares the user management calls around a revision upload to Azure storage. They cover login,
 * revision registration, progress reports and checksums. They also cover committing with length
 * and checksum, rolling back incomplete revisions, and excluding databases from the schedule.
 */
using System;
using CloudBLL.BLL;
using TalreRix.RepositoryBLL.RepoSections;
using TalreRix.SharedLocalBLL.DAL;
using UmsForAgent;

namespace TalreRix.AgentBLL.Uploading.Azure
{
    public interface IUmsAzureRevUploadAdapter
    {
        OperationResult LoginAndHandshake(AgentConnectionReason connectionReason);
        OperationResult<RegisterRevisionAResponse> StartUploadRevision(LocalRevisionInfo revision, TalreRix.RepositoryBLL.RepoSections.StorageInfo storageInfo, RevHeader revHeader);
        /// <summary>
        /// Reports transferred bytes and duration for one revision Guid.
        /// </summary>
        OperationResult UpdateUploadProgress(Guid revisionGuid, long numberOfTransferredBytes, long duration);
        OperationResult SendChecksums(ChecksumInfo[] checksums);
        OperationResult<CommitRevData> CommitRevision(Guid revisionGuid, long revisionLength, long checksum);
        OperationResult RollbackIncompleteRevisions(string sqlServerName, string databaseName);
        OperationResult ExcludeDatabasesFromBackupSchedule(string sqlServerName, string[] databases);
    }
}

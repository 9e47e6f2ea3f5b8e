/*
 * Extends fragment receiving with the storage service's checksum and revision upload calls, most
 * of them keyed by a session Guid. Checksums are sent and then confirmed. A revision is prepared
 * and started, then committed or rolled back.
 */
using System;
using RepositoryCode;
using RevisionInfo = RepositoryCode.RevisionInfo;
using TalreRix.RepositoryBLL;
using TalreRix.StorageSharedTypes;

namespace TalreRix.AgentBLL.Interfaces
{
    public interface IRepositoryService : IDataReceiveService
    {
        RevisionUploadResult SendChecksums(Guid sessionKey, ChecksumInfo[] checksums);
        OperationResult ConfirmChecksums(Guid sessionKey, Guid[] revisionCheckResults);
        PrepareUploadResult PrepareUploadRevision(Guid sessionKey, StorageInfo header, Guid revisionId, bool resume);
        BinaryMethodResult GetHashHashList(Guid sessionKey, Guid revisionId);
        /// <summary>
        /// The only member here with no session key and no result; it takes a downloaded file name
        /// and a revision Guid.
        /// </summary>
        void DownloadHashList(string downloadedFilename, Guid revisionId);
        OperationResult StartUploadRevision(Guid sessionKey, StorageInfo header, RevisionInfo revision, string agentVersion);
        OperationResult CommitRevision(Guid sessionKey, Guid revisionId);
        OperationResult RollbackRevision(Guid sessionKey, string instanceName, string databaseName, Guid revisionId);
    }
}

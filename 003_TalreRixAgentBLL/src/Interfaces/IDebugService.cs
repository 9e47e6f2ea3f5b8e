/*
 * Declares two debug-upload contracts, each run as start, commit and rollback keyed by a session
 * Guid. The first builds on fragment receiving and passes checksums. The second works per revision
 * with a storage header.
 */
using System;
using RepositoryCode;
using RevisionInfo = RepositoryCode.RevisionInfo;
using TalreRix.StorageSharedTypes;
using TalreRix.RepositoryBLL;

namespace TalreRix.AgentBLL.Interfaces
{
    public interface IDebugInfoErrorService : IDataReceiveService
    {
        PrepareDebugInfoUploadResult StartUploadDebugInfo(Guid sessionKey, byte[] checksum);
        OperationResult CommitDebugInfo(Guid sessionKey, byte[] checksum);
        OperationResult RollbackDebugInfo(Guid sessionKey, string message);
    }

    public interface IDebugStorageService
    {
        /// <summary>
        /// Unlike the other start call, this one takes a storage header, revision info, debug flags
        /// and a resume flag.
        /// </summary>
        PrepareUploadResult StartUploadDebugInfo(Guid sessionKey, StorageInfo header, RevisionInfo revisionInfo, DebugFlagsForUpload debugMode, bool resume);
        OperationResult CommitDebugInfo(Guid sessionKey, Guid revisionId, byte[] checksum);
        OperationResult RollbackDebugInfo(Guid sessionKey, Guid revisionId, string message);
    }
}

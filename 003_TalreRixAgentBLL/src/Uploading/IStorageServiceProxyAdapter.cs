/*
 * Declares an internal adapter mirroring the storage service calls, returning String-variant
 * results. It covers prepare, start, hash list fetches, fragment set fixing, commit, rollback and
 * checksum exchange, each keyed by a session Guid.
 */
using System;
using RepositoryCode;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.SharedLocalBLL.UmsLight;

namespace TalreRix.AgentBLL.Uploading
{
    interface IStorageServiceProxyAdapter
    {
        PrepareUploadResultString PrepareUploadRevision(Guid sessionKey, Guid revisionId, StorageInfo header, bool resumeUpload);
        OperationResultString StartUploadRevision(Guid sessionKey, StorageInfo header, RevisionInfo revisionInfo, string agentVersion);
        BinaryMethodResultString GetHashHashList(Guid sessionKey, Guid revisionId);
        /// <summary>
        /// Same session and revision keys as GetHashHashList, plus an int tailNumber.
        /// </summary>
        BinaryMethodResultString GetTailHashList(Guid sessionKey, Guid revisionId, int tailNumber);
        /// <summary>
        /// Names StorageSharedTypes.TransmittedSectionType in full, because RepositoryCode, which
        /// is also imported, declares a type of the same name.
        /// </summary>
        OperationResultString FixFragmentSet(Guid sessionKey, Guid revisionId, byte[] expectedTotalHash, TalreRix.StorageSharedTypes.TransmittedSectionType nextSection, long timestamp);
        OperationResultString RollbackRevision(Guid sessionKey, string instanceName, string databaseName, Guid revisionId);
        OperationResultString CommitRevision(Guid sessionKey, Guid revisionId);
        RevisionUploadResultString SendChecksums(Guid sessionKey, ChecksumInfo[] checksums);
        OperationResultString ConfirmChecksums(Guid sessionKey, Guid[] confirmedRevisions);
    }
}

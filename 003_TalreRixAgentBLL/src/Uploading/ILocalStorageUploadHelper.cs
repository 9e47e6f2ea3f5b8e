/*
 * Declares an internal helper that looks up a revision in a local repository file. It exposes that
 * revision's storage info, revision, header and backup size, plus checksum sending and the
 * validation results from the server.
 */
using System;
using System.Collections.Generic;
using RepositoryCode;
using TalreRix.RepositoryBLL.Domain;
using TalreRix.RepositoryBLL.RepoSections;
using TalreRix.SharedLocalBLL.DAL;

namespace TalreRix.AgentBLL.Uploading
{
    interface ILocalStorageUploadHelper
    {
        RepositoryCode.StorageInfo StorageInfo { get; }
        Revision RevisionForUpload { get; }
        RevHeader RevisionInfo { get; }
        long BackupSize { get; }
        bool HaveCorruptedRevisionsOnServer { get; }
        /// <summary>
        /// Returns a bool from the lookup; it takes the repo file, server instance, database and
        /// passphrase.
        /// </summary>
        bool FindRevision(Guid revisionGuid, string repoFile, string sqlServerInstance, string database, string passphrase);
        ChecksumInfo[] GetChecksumsForSending();
        void MarkChecksumsAsSent(ChecksumInfo[] checksums, bool isSentSuccess);
        List<Guid> SetValidationResultFromServer(List<StorageSharedTypes.RevisionCheckResult> revList);
    }
}

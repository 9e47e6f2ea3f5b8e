/*
 * Declares the local checksum workflow. It fetches the first revision lacking checksums and stores
 * a checksum and validation status per revision Guid. It also gathers checksums to send, marks
 * them sent, and records cloud validation results.
 */
using System;
using LinqToSql;
using TalreRix.AgentBLL.DAL;
using TalreRix.AgentBLL.DAL.Factories;
using TalreRix.AgentBLL.IntegrityValidation;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.StorageSharedTypes;
using UmsForAgent;

namespace TalreRix.AgentBLL.DalFactories.SpecificWorkers
{
    public interface ISdfChecksumWorker
    {
        LocalRevisionInfo GetFirstRevisionWithoutChecksums();
        void SetRevisionChecksum(Guid revisionGuid, ValidationStatus validationStatus, long checksum);
        void MarkRevisionAndFollowedAsCorrupted(LocalRevisionInfo revision);
        ChecksumInfo[] GetChecksumsForSending();
        void MarkChecksumsAsSent(Guid[] revisionGuids);
        void MarkAsCorruptedInCloud(string corruptedRevisionIds, bool needUpload);
        /// <summary>
        /// Takes a raw string named where, unlike the Guid- and revision-based markers.
        /// </summary>
        void MarkAsValidInCloud(string where);
        void MarkAsErrorOnValidation(Guid revisionGuid);
        void MarkRevisionAndFollowedAsAbsent(LocalRevisionInfo revision);
        int GetMaxCpuUsage();
    }
}

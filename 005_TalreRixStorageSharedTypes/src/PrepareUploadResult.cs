/*
 * Result of preparing an upload. It reports whether an upload is already in progress and, if so,
 * where it stopped, by section, chunk and block counts. TransmittedSectionType names the upload
 * sections and UploadStatus the progress states, and the failure factories fill both with
 * defaults. PrepareUploadResultString mirrors it with the enums as strings.
 */
using System;

namespace TalreRix.StorageSharedTypes
{
    /// <summary>
    /// Numbered from 1, so the default value 0 matches no member.
    /// </summary>
    public enum TransmittedSectionType
    {
        BackupMetadata = 1,
        BackupData = 2,
        BackupFilestreamMetadata = 3,
        BackupFilestreamData = 4,
        BackupLogAndMetadata = 5,
        Chains = 6,
        Fragments = 7,
        HashList = 8,
        Finish = 9,
        RevisionHeader = 10
    }

    public enum UploadStatus
    {
        NotStarted = 0,
        InProgressCurrent,
        InProgressAnotherDb,
        InProgressSameDbAnotherRev,
    }

    public class PrepareUploadResult : OperationResult
    {
        public UploadStatus Status { get; set; }
        //
        // if upload is started
        public TransmittedSectionType Section { get; set; }
        public int ChunkIndex { get; set; }
        //
        public long UploadedBlockCount { get; set; }
        public long ExpectedTotalBlockCount { get; set; }
        public long TotalBytesCountForUpload { get; set; }
        public RevStorageType RevStorageType { get; set; }

        /// <summary>
        /// Not marked new because its signature differs from the base overloads. Section is set to
        /// BackupMetadata, the first section, rather than left at the undefined 0.
        /// </summary>
        public static PrepareUploadResult GetFailed(UploadStatus uploadStatus, FaultReaction reaction,
                                                     RepoFailReason reason, int minutesToWait)
        {
            return new PrepareUploadResult
            {
                Type = ResultType.Fail,
                FaultReaction = reaction,
                MinutesToWait = minutesToWait,
                Status = uploadStatus,
                FailReason = reason,
                Section = TransmittedSectionType.BackupMetadata
            };
        }

        /// <summary>
        /// Gives status NotStarted, reaction ReplayFromStartWithRollback and reason None from the
        /// base defaults, with the given wait.
        /// </summary>
        public static PrepareUploadResult GetDefaultFailed(int minutesToWait)
        {
            return GetFailed(DefaultUploadStatus, DefaultFaultReaction, DefaultFailReason, minutesToWait);
        }


        /// <summary>
        /// Logs every progress field; e.g. status InProgressCurrent, section Chains and chunk 3
        /// give "...success (status=InProgressCurrent, section=Chains, chunk=3, ...".
        /// </summary>
        protected override string GetSuccessfulMessageForLog(string operation)
        {
            var message = string.Format("{0}-result: success (status={1}, section={2}, chunk={3}, UploadedBlockCount={4}, ExpectedTotalBlockCount={5}, TotalBytesCountForUpload={6}, RevStorageType={7})",
                operation, Status, Section, ChunkIndex, UploadedBlockCount, ExpectedTotalBlockCount, TotalBytesCountForUpload, RevStorageType);
            return message;
        }
    }

    // -- serilizable version --

    [Serializable]
    public class PrepareUploadResultString : OperationResultString
    {
        public string Status { get; set; }
        //
        // if upload is started
        public string Section { get; set; }
        public int ChunkIndex { get; set; }
        //
        public long UploadedBlockCount { get; set; }
        public long ExpectedTotalBlockCount { get; set; }
        public long TotalBytesCountForUpload { get; set; }
        public string RevStorageType { get; set; }
    }
}

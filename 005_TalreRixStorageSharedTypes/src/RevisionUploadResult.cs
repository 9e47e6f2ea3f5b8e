/*
 * Result of uploading revisions, carrying a per-revision check list that says whether each
 * revision needs re-upload or is corrupted. The factories set the status fields and give the list
 * an empty default, except the clone, which leaves it null. The log override counts the list and
 * treats null as zero. RevisionUploadResultString uses RevisionCheckResult directly, since that
 * class is already serializable.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TalreRix.StorageSharedTypes
{
    public class RevisionUploadResult : OperationResult
    {
        public List<RevisionCheckResult> RevisionCheckResults { get; set; }

        /// <summary>
        /// The failure and no-argument success factories start with an empty list, so Count and
        /// foreach work without a null check.
        /// </summary>
        public static new RevisionUploadResult GetFailed(FaultReaction reaction, int minutesToWait)
        {
            return new RevisionUploadResult { Type = ResultType.Fail, FaultReaction = reaction, MinutesToWait = minutesToWait,
                RevisionCheckResults = new List<RevisionCheckResult>()};
        }

        public static new RevisionUploadResult GetFailed(FaultReaction reaction, RepoFailReason reason,
            int minutesToWait)
        {
            return new RevisionUploadResult
            {
                Type = ResultType.Fail,
                FaultReaction = reaction,
                MinutesToWait = minutesToWait,
                FailReason = reason,
                RevisionCheckResults = new List<RevisionCheckResult>()
            };
        }


        public static new RevisionUploadResult GetSuccessful()
        {
            return new RevisionUploadResult
                       { 
                           Type = ResultType.Success, 
                           MinutesToWait = 0, 
                           FaultReaction = FaultReaction.None, 
                            RevisionCheckResults = new List<RevisionCheckResult>() };
        }

        /// <summary>
        /// Stores the caller's list reference as it is, so later changes to that list show in the
        /// result.
        /// </summary>
        public static RevisionUploadResult GetSuccessful(List<RevisionCheckResult> revisionCheckResults)
        {
            return new RevisionUploadResult
            {
                Type = ResultType.Success,
                MinutesToWait = 0,
                FaultReaction = FaultReaction.None,
                RevisionCheckResults = revisionCheckResults
            };
        }

        /// <summary>
        /// Copies only the status fields; RevisionCheckResults stays null, which the log override
        /// below handles.
        /// </summary>
        public static RevisionUploadResult GetClone(OperationResult source)
        {
            return new RevisionUploadResult
            {
                FailReason = source.FailReason,
                FaultReaction = source.FaultReaction,
                MinutesToWait = source.MinutesToWait,
                Type = source.Type
            };
        }

        /// <summary>
        /// E.g. a list of 3 gives "Op-result: success (revisions count=3)"; a null list gives
        /// count=0.
        /// </summary>
        protected override string GetSuccessfulMessageForLog(string operation)
        {
            var message = string.Format("{0}-result: success (revisions count={1})", 
                operation,
                RevisionCheckResults == null ? 0 : RevisionCheckResults.Count);
            return message;
        }
    }

    [Serializable]
    public class RevisionCheckResult
    {
        public Guid RevisionID;
        public bool NeedReUpload;
        public bool IsCorrupted;

        public RevisionCheckResult()
        {
        }

        /// <summary>
        /// Each argument maps onto the field of the same name, in the same order.
        /// </summary>
        public RevisionCheckResult(Guid revisionId, bool needReUpload, bool isCorrupted)
        {
            RevisionID = revisionId;
            NeedReUpload = needReUpload;
            IsCorrupted = isCorrupted;
        }
    }

    // -- serilizable version --

    [Serializable]
    public class RevisionUploadResultString : OperationResultString
    {
        public List<RevisionCheckResult> RevisionCheckResults { get; set; }
    }
}

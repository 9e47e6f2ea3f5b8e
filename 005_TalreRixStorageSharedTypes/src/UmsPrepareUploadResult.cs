/*
 * Result of the UMS upload preparation step, carrying the database id, disk id, last committed
 * revision and whether the next revision must be full.
 */
using System;

namespace TalreRix.StorageSharedTypes
{
    public class UmsPrepareUploadResult : OperationResult
    {
        public int DatabaseId { get; set; }
        public long DebugInfo { get; set; }
        public bool NextRevMustBeFull { get; set; }
        public Guid DiskId { get; set; }
        public Guid LastCommitedRevisionId { get; set; }

        /// <summary>
        /// Copies only the status fields; the payload properties stay 0, false or Guid.Empty.
        /// </summary>
        public static UmsPrepareUploadResult GetResult(OperationResult result)
        {
            return new UmsPrepareUploadResult
            {
                FailReason = result.FailReason,
                FaultReaction = result.FaultReaction,
                MinutesToWait = result.MinutesToWait,
                Type = result.Type
            };
        }
    }
}

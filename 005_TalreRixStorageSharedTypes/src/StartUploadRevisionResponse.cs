/*
 * Result of starting a revision upload, carrying server, database and backupset ids, a
 * first-revision flag and the repository disks. It has no log override, so success logs use the
 * base text.
 */
using System;

namespace TalreRix.StorageSharedTypes
{
    public class StartUploadRevisionResponse: OperationResult
    {
        public bool IsFirstRevisionInDb { get; set; }
        public int SqlServerId { get; set; }
        public int DatabaseId { get; set; }
        public int BackupsetId { get; set; }
        public DiskInfo[] RepositoryDiskIds { get; set; }

        /// <summary>
        /// Both factories start RepositoryDiskIds as an empty array and leave the id fields at 0.
        /// </summary>
        public static new StartUploadRevisionResponse GetSuccessful()
        {
            return new StartUploadRevisionResponse { Type = ResultType.Success, RepositoryDiskIds = new DiskInfo[0] };
        }

        public static StartUploadRevisionResponse GetResult(OperationResult result)
        {
            return new StartUploadRevisionResponse
            {
                FailReason = result.FailReason,
                FaultReaction = result.FaultReaction,
                MinutesToWait = result.MinutesToWait,
                Type = result.Type,
                RepositoryDiskIds = new DiskInfo[0]
            };
        }
    }
}

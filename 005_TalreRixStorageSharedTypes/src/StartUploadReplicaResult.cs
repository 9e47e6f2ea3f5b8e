/*
 * Result of starting a replica upload, listing the target disk ids. Every factory sets DiskIds to
 * an empty array, and the success log line prints the ids in brackets.
 * StartUploadReplicaResultString is its serializable form.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TalreRix.StorageSharedTypes
{
    public class StartUploadReplicaResult: OperationResult
    {
        public Guid[] DiskIds { get; set; }

        /// <summary>
        /// FaultReaction and FailReason stay at None, their 0 values.
        /// </summary>
        public static new StartUploadReplicaResult GetSuccessful()
        {
            return new StartUploadReplicaResult { Type = ResultType.Success, DiskIds = new Guid[0] };
        }

        /// <summary>
        /// Copies the four status fields and starts with no disk ids.
        /// </summary>
        public static StartUploadReplicaResult GetResult(OperationResult result)
        {
            return new StartUploadReplicaResult
            {
                FailReason = result.FailReason,
                FaultReaction = result.FaultReaction,
                MinutesToWait = result.MinutesToWait,
                Type = result.Type,
                DiskIds = new Guid[0]
            };
        }

        /// <summary>
        /// Delegates to the longer overload with FailReason None.
        /// </summary>
        public static new StartUploadReplicaResult GetFailed(FaultReaction reaction, int minutesToWait)
        {
            return GetFailed(reaction, RepoFailReason.None, minutesToWait);
        }

        public static new StartUploadReplicaResult GetFailed(FaultReaction reaction, RepoFailReason reason, int minutesToWait)
        {
            return new StartUploadReplicaResult
            {
                Type = ResultType.Fail,
                FaultReaction = reaction,
                FailReason = reason,
                MinutesToWait = minutesToWait,
                DiskIds = new Guid[0]
            };
        }

        /// <summary>
        /// Reads DiskIds.Length, so DiskIds must not be null; every factory here sets it. E.g. two
        /// ids give "Op-result: success (DiskIds=[id1, id2])" and none give "DiskIds=[]".
        /// </summary>
        protected override string GetSuccessfulMessageForLog(string operation)
        {
            List<string> diskGuids = new List<string>(DiskIds.Length);

            foreach (Guid diskId in DiskIds)
                diskGuids.Add(diskId.ToString());

            var message = string.Format("{0}-result: success (DiskIds=[{1}])", operation, string.Join(", ", diskGuids.ToArray()));
            return message;
        }
    }


    // -- serilizable version --

    [Serializable]
    public class StartUploadReplicaResultString: OperationResultString
    {
        public Guid[] DiskIds { get; set; }
    }
}

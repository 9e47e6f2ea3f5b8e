/*
 * Operation result naming one repository disk, with factories and a success log line that includes
 * the disk id; the String class below is its serializable twin.
 */
using System;

namespace TalreRix.StorageSharedTypes
{
    public class DiskForRevisionResponse: OperationResult
    {
        public Guid RepositoryDiskId { get; set; }

        /// <summary>
        /// Leaves RepositoryDiskId as Guid.Empty until it is assigned.
        /// </summary>
        public static new DiskForRevisionResponse GetSuccessful()
        {
            return new DiskForRevisionResponse {Type = ResultType.Success};
        }

        /// <summary>
        /// Copies all four status fields from a plain result and leaves RepositoryDiskId empty.
        /// </summary>
        public static DiskForRevisionResponse GetResult(OperationResult result)
        {
            return new DiskForRevisionResponse
            {
                FailReason = result.FailReason,
                FaultReaction = result.FaultReaction,
                MinutesToWait = result.MinutesToWait,
                Type = result.Type
            };
        }

        protected override string GetSuccessfulMessageForLog(string operation)
        {
            var message = string.Format("{0}-result: success ({1})", operation, RepositoryDiskId); ;
            return message;
        }
    }
}

// -- serilizable version --

namespace TalreRix.StorageSharedTypes
{
    [Serializable]
    public class DiskForRevisionResponseString: OperationResultString
    {
        public Guid RepositoryDiskId { get; set; }
    }
}

/*
 * Operation result carrying a byte array payload, built through static factories that fill in the
 * shared status fields from OperationResult. The failure factories hide the base ones with new, so
 * callers get the derived type. A separate serializable class mirrors it with string status
 * fields.
 */
using System;

namespace TalreRix.StorageSharedTypes
{
    public class BinaryMethodResult : OperationResult
    {
        public byte[] Data { get; set; }

        /// <summary>
        /// Failed results carry an empty array rather than null, so callers can read Data.Length
        /// without a check.
        /// </summary>
        public static new BinaryMethodResult GetFailed(FaultReaction reaction, int minutesToWait)
        {
            return new BinaryMethodResult { Type = ResultType.Fail, FaultReaction = reaction, MinutesToWait = minutesToWait,
                Data = new byte[0] };
        }

        public static new BinaryMethodResult GetFailed(FaultReaction reaction, RepoFailReason reason, int minutesToWait)
        {
            return new BinaryMethodResult
                       {
                           Type = ResultType.Fail, 
                           FaultReaction = reaction, 
                           FailReason = reason, 
                           MinutesToWait = minutesToWait,
                        Data = new byte[0]
                       };
        }

        /// <summary>
        /// Copies Type, FaultReaction and MinutesToWait from a plain result, and sets Data to an
        /// empty array even when that result was a success.
        /// </summary>
        public static BinaryMethodResult GetByResult(OperationResult result)
        {
            return new BinaryMethodResult
            {
                Type = result.Type,
                FaultReaction = result.FaultReaction,
                MinutesToWait = result.MinutesToWait,
                Data = new byte[0]
            };
        }

        public static BinaryMethodResult GetSuccessful(byte[] data)
        {
            return new BinaryMethodResult { 
                Type = ResultType.Success, 
                MinutesToWait = 0, FaultReaction = FaultReaction.None, Data = data  
            };
        }

        /// <summary>
        /// Uses the inherited default reaction, ReplayFromStartWithRollback, and leaves FailReason
        /// at None.
        /// </summary>
        public static new BinaryMethodResult GetDefaultFailed(int minutesToWait)
        {
            return GetFailed(DefaultFaultReaction, minutesToWait);
        }
    }
}

// -- serilizable version --

namespace TalreRix.StorageSharedTypes
{
    [Serializable]
    public class BinaryMethodResultString: OperationResultString
    {
        public Byte[] Data { get; set; }
    }  
}

/*
 * Operation result carrying one Guid, created through static factories that set the status fields;
 * failed results carry Guid.Empty. Its log override adds the Guid on success, and
 * GuidMethodResultString is the serializable form.
 */
using System;

namespace TalreRix.StorageSharedTypes
{
    public class GuidMethodResult : OperationResult
    {
        public Guid GUID { get; set; }


        public static new GuidMethodResult GetFailed(FaultReaction reaction, int minutesToWait)
        {
            return new GuidMethodResult { Type = ResultType.Fail, FaultReaction = reaction, MinutesToWait = minutesToWait, 
                GUID = Guid.Empty };
        }


        /// <summary>
        /// Same as the shorter overload, but also records which RepoFailReason caused the failure;
        /// the shorter one leaves it at None.
        /// </summary>
        public static new GuidMethodResult GetFailed(FaultReaction reaction, RepoFailReason reason, int minutesToWait)
        {
            return new GuidMethodResult
                       {
                           Type = ResultType.Fail,
                           FaultReaction = reaction,
                           MinutesToWait = minutesToWait,
                           GUID = Guid.Empty,
                           FailReason = reason
                       };
        }

        /// <summary>
        /// Sets MinutesToWait to 0 and FaultReaction to None, the same values the base success
        /// factory uses.
        /// </summary>
        public static GuidMethodResult GetSuccessful(Guid guid)
        {
            return new GuidMethodResult
                       {
                           Type = ResultType.Success,
                           MinutesToWait = 0,
                           FaultReaction = FaultReaction.None,
                           GUID = guid
                       };
        }

        /// <summary>
        /// Reached through GetMessageForLog only when Type is Success; e.g. operation "GetId" gives
        /// "GetId-result: success (Guid=...)".
        /// </summary>
        protected override string GetSuccessfulMessageForLog(string operation)
        {
            var message = string.Format("{0}-result: success (Guid={1})", operation, GUID);
            return message;
        }
    }
}

// -- serilizable version --

namespace TalreRix.StorageSharedTypes
{
    [Serializable]
    public class GuidMethodResultString : OperationResultString
    {
        public Guid GUID { get; set; }
    }
}

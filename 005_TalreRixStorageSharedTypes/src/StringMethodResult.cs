/*
 * Operation result carrying a string ID, with factories that set the shared status fields and give
 * an empty ID on failure. The success log line includes the ID, and StringMethodResultString is
 * its serializable form.
 */
using System;

namespace TalreRix.StorageSharedTypes
{
    public class StringMethodResult : OperationResult
    {
        public string ID { get; set; }


        /// <summary>
        /// Failed results carry string.Empty rather than null, so ID can be used without a null
        /// check.
        /// </summary>
        public static new StringMethodResult GetFailed(FaultReaction reaction, int minutesToWait)
        {
            return new StringMethodResult { Type = ResultType.Fail, FaultReaction = reaction, MinutesToWait = minutesToWait, 
                ID = string.Empty };
        }


        public static new StringMethodResult GetFailed(FaultReaction reaction, RepoFailReason reason, int minutesToWait)
        {
            return new StringMethodResult
                       {
                           Type = ResultType.Fail,
                           FaultReaction = reaction,
                           MinutesToWait = minutesToWait,
                           ID = string.Empty,
                           FailReason = reason
                       };
        }

        /// <summary>
        /// Stores id as given, so a null id passes through unchanged.
        /// </summary>
        public static StringMethodResult GetSuccessful(string id)
        {
            return new StringMethodResult
                       {
                           Type = ResultType.Success,
                           MinutesToWait = 0,
                           FaultReaction = FaultReaction.None,
                           ID = id
                       };
        }

        /// <summary>
        /// Copies all four status fields, FailReason included, and sets ID to empty even when the
        /// result was a success.
        /// </summary>
        public static StringMethodResult GetResult(OperationResult result)
        {
            return new StringMethodResult {
                Type = result.Type,
                MinutesToWait = result.MinutesToWait,
                FaultReaction = result.FaultReaction,
                FailReason = result.FailReason,
                ID = string.Empty
            };
        }

        /// <summary>
        /// E.g. operation "Create" with ID "abc" gives "Create-result: success (abc)".
        /// </summary>
        protected override string GetSuccessfulMessageForLog(string operation)
        {
            var message = string.Format("{0}-result: success ({1})", operation, ID); ;
            return message;
        }
    }
}

// -- serilizable version --

namespace TalreRix.StorageSharedTypes
{
    [Serializable]
    public class StringMethodResultString : OperationResultString
    {
        public string ID { get; set; }
    }
}

/*
 * Holds the result of preparing a debug info upload. On success it carries a writer position,
 * which the success log line includes. On failure it carries the fault reaction, reason and wait
 * time, with the position set to 0. GetDefaultFailed takes the reaction and reason from the base
 * class defaults.
 */
using TalreRix.StorageSharedTypes;

namespace TalreRix.AgentBLL.Interfaces
{
    public class PrepareDebugInfoUploadResult : OperationResult
    {
        public long WriterPosition { get; set; }

        protected override string GetSuccessfulMessageForLog(string operation)
        {
            // Example: operation "upload" with WriterPosition 42 logs "upload-result: success
            // (writerPosition=42)".
            return string.Format("{0}-result: success (writerPosition={1})", operation, WriterPosition);
        }
        public static PrepareDebugInfoUploadResult GetFailed(FaultReaction reaction, RepoFailReason reason, int minutesToWait)
        {
            var result = new
                PrepareDebugInfoUploadResult
            {
                Type = ResultType.Fail,
                FaultReaction = reaction,
                MinutesToWait = minutesToWait,
                FailReason = reason,
                WriterPosition = 0
            };
            return result;
        }

        public static PrepareDebugInfoUploadResult GetDefaultFailed(int minutesToWait)
        {
            return GetFailed(DefaultFaultReaction, DefaultFailReason, minutesToWait);
        }
    }
}

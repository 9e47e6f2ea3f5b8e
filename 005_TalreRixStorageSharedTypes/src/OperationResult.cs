/*
 * Defines the status model that every result type here shares: a ResultType, a RepoFailReason
 * saying what went wrong, a FaultReaction saying what the client does next, and a wait in minutes.
 * OperationResult builds these through static factories. It formats a log line by dispatching to
 * virtual success and failure formatters, which subclasses override to add their payload.
 * Subclasses reuse its protected default values in their default-failed factories.
 * OperationResultString is the serializable counterpart and holds the enums as strings.
 */
using System;
using System.Linq;

namespace TalreRix.StorageSharedTypes
{
    /// <summary>
    /// Success is 0, so a result created with new and no initializer reports Success.
    /// </summary>
    public enum ResultType
    {
        Success,
        Fail
    }

    /// <summary>
    /// Reason of fail operation result, used to select corresponding client action.
    /// </summary>
    public enum RepoFailReason
    {
        /// <summary>
        /// None is 0, the value a result has when no reason is set.
        /// </summary>
        None = 0,

        ExceptionOnServer,  // an internal server unexpected exception occured

        // session expired. It can occur when long operation executed, 
        // for ex. during revision uploading. 
        SessionExpired,

        // UMS errors
        UmsDatabaseOnService,
        UmsInternalError,
        UmsLoginAccountDisabled,
        UmsLoginEmailOrPasswordDoNotMatch,
        UmsLoginIncorrectAgentId,

        // revision data errors
        RevisionNotFound,
        RevisionCorrupted,
        RevisionAlreadyExists,
        ProgressStateLoadingFail,
        ProgressStateSavingFail,
        ProgressStateNotFound,
        AnotherRevInProgress,
        AnotherDbInProgress,

        // another
        RepositoryDiskNotFound,

        // different timeline detected related errors
        DifferentStorageInfo,

        // input data is wrong
        IncorrectData,

        // user account quota errors
        QuotaServersLimit,                          
        QuotaSQLServersLimit,
        QuotaDatabasesLimit,                        
        QuotaDiskUsageLimit,
        QuotaBackupFrequencyLimit,

        RequestedObjectNotFound,

        RevUploadStatusMoreResentWasUploaded,

        IncorrectInputData,

        RevisionCorrutpedOnServer,

        // revision is marked for deletion, so operation cannot be completed
        RevisionMarkedForDeletion,
        UmsHandshakeNeedDownloadUpdate,

        FirstRevisionShouldBeFull,

        UploadWasInterrupted
    }

    /// <summary>
    /// The success factories use None; the failure factories take the reaction from the caller.
    /// </summary>
    public enum FaultReaction
    {
        None,
        // succeessfully finished
        ReplayFromStart,                    // ignore (update local data) and run this operation from staring point
        ReplayFromStartWithRollback,
        ReplayTheSame,
        PlayNext,                           // ignore and switch to the next operation
        Skip                               // skip all this operations (this)?
    }

    public class OperationResult
    {
        /// <summary>
        /// Defaults used by the GetDefaultFailed factories here and in subclasses. They are static,
        /// so changing one affects every later default-failed result.
        /// </summary>
        protected static FaultReaction DefaultFaultReaction = FaultReaction.ReplayFromStartWithRollback;
        protected static RepoFailReason DefaultFailReason = RepoFailReason.None;
        protected static UploadStatus DefaultUploadStatus = UploadStatus.NotStarted;

        public int MinutesToWait { get; set; }
        public FaultReaction FaultReaction { get; set; }
        public RepoFailReason FailReason { get; set; }
        public ResultType Type { get; set; }

        public OperationResult()
        {
        }

        public OperationResult(OperationResultString serializeResult)
        {
        }

        public static OperationResult GetFailed(FaultReaction reaction, int minutesToWait)
        {
            return new OperationResult { Type = ResultType.Fail, FaultReaction = reaction, MinutesToWait = minutesToWait };
        }

        public static OperationResult GetFailed(FaultReaction reaction, RepoFailReason reason, int minutesToWait)
        {
            return new OperationResult { Type = ResultType.Fail, FaultReaction = reaction, FailReason = reason, MinutesToWait = minutesToWait };
        }

        public static OperationResult GetSuccessful()
        {
            return new OperationResult { Type = ResultType.Success, MinutesToWait = 0, FaultReaction = FaultReaction.None };
        }

        /// <summary>
        /// An interrupted upload is reported as a failure with the Skip reaction and no wait,
        /// because MinutesToWait stays 0.
        /// </summary>
        public static OperationResult GetInterruptResult()
        {
            return new OperationResult { Type = ResultType.Fail, FailReason = RepoFailReason.UploadWasInterrupted, FaultReaction = FaultReaction.Skip };
        }

        /// <summary>
        /// Copies the four status fields into a new base instance, so the copy is a plain
        /// OperationResult even when source is a subclass.
        /// </summary>
        public static OperationResult GetClone(OperationResult source)
        {
            return new OperationResult
                {
                    FailReason = source.FailReason,
                    FaultReaction = source.FaultReaction,
                    MinutesToWait = source.MinutesToWait,
                    Type = source.Type
                };
        }

        /// <summary>
        /// E.g. GetDefaultFailed(5) gives Fail, ReplayFromStartWithRollback, FailReason None and a
        /// wait of 5.
        /// </summary>
        public static OperationResult GetDefaultFailed(int minutesToWait)
        {
            return GetFailed(DefaultFaultReaction, minutesToWait);
        }

        /// <summary>
        /// Picks the formatter by Type; subclasses change the text by overriding the two virtual
        /// methods, not this one.
        /// </summary>
        public string GetMessageForLog(string operation)
        {
            if (Type == ResultType.Success)
                return GetSuccessfulMessageForLog(operation);
            else
                return GetFailMessageForLog(operation);
        }


        protected virtual string GetSuccessfulMessageForLog(string operation)
        {
            var message = string.Format("{0}-result: success", operation);
            return message;
        }


        /// <summary>
        /// E.g. operation "Upload" with SessionExpired and ReplayTheSame gives "Upload-result: fail
        /// (reason-SessionExpired, reaction-ReplayTheSame)". No subclass here overrides it.
        /// </summary>
        protected virtual string GetFailMessageForLog(string operation)
        {
            var message = string.Format("{0}-result: fail (reason-{1}, reaction-{2})",
                                        operation, FailReason, FaultReaction);
            return message;
        }
    }

    // -- serilizable version --

    [Serializable]
    public class OperationResultString
    {
        /// <summary>
        /// The enum-valued fields are strings here, so they carry the member name rather than the
        /// number.
        /// </summary>
        public int MinutesToWait { get; set; }
        public string FaultReaction { get; set; }
        public string FailReason { get; set; }
        public string Type { get; set; }
    }
}

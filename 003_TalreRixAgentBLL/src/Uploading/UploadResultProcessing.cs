/*
 * Turns the outcome of a revision upload into a local upload status and an event id. Both methods
 * give the agent's own problem precedence over the service's fail reason. GetUploadStatus first
 * treats success and SameBackup as loaded, then checks agent problems, then the fault reaction,
 * then specific fail reasons, and falls back to Failed.
 */
namespace TalreRix.AgentBLL.Uploading
{
    using global::CloudBLL.BLL;

    using global::TalreRix.SharedLocalBLL;
    using global::TalreRix.SharedLocalBLL.DAL;
    using global::TalreRix.SharedLocalBLL.Ums;
    using global::TalreRix.StorageSharedTypes;
    using ResultType = global::CloudBLL.BLL.ResultType;

    public static class UploadResultProcessing
    {
        public static RevisionUploadStatus GetUploadStatus(UploadResult result, AgentUploadProblemType agentProblem)
        {
            // A SameBackup failure counts as loaded, since the service already holds this backup.
            if (result.Type == ResultType.Succeeded ||
                result.FailReason == UmsFailReason.SameBackup)
            {
                return RevisionUploadStatus.Loaded;
            }
            // Agent-side problems are checked before any service reason, so an exception maps to
            // CommonError whatever the service replied.
            switch (agentProblem)
            {
                case AgentUploadProblemType.ThinningError:
                    return RevisionUploadStatus.LastRevIsTooSmall;
                case AgentUploadProblemType.Exception:
                    return RevisionUploadStatus.CommonError;
                case AgentUploadProblemType.RevisionNotFound:
                    return RevisionUploadStatus.RevisionStorageFileNotFound;
            }
            // The fault reaction is checked before the fail reason. A ReplayTheSame or PlayNext
            // reaction decides the status even when a later fail reason would match.
            switch (result.FaultReaction)
            {
                case FaultReaction.ReplayTheSame:
                    return RevisionUploadStatus.CommonError;
                case FaultReaction.PlayNext:
                    return RevisionUploadStatus.RevisionStorageFileNotFound;
            }

            if (result.FailReason == UmsFailReason.NoFreeSpaceOnUserHost)
            {
                return RevisionUploadStatus.CommonError;
            }

            if (result.FailReason == UmsFailReason.DoesntForbidDelete ||
                result.FailReason == UmsFailReason.DeletesAreAllowedByLicense ||
                result.FailReason == UmsFailReason.CantDeleteRevisionOnThisLicense)
            {
                return RevisionUploadStatus.CantDeleteOnThisLicense;
            }
            if (result.FailReason == UmsFailReason.DbXMLNotFound ||
                result.FailReason == UmsFailReason.InvalidXML)
            {
                return RevisionUploadStatus.InvalidOrNotFoundDatabaseXml;
            }
            if (result.FailReason == UmsFailReason.FileNotFound)
            {
                return RevisionUploadStatus.CantDeleteOnThisLicense;
            }
            if (result.FailReason == UmsFailReason.AzNotConnected)
            {
                return RevisionUploadStatus.NotConnectedToAzureDatabase;
            }

            // Any reason not matched above, including unknown agent problems with no fault
            // reaction, ends as Failed.
            return RevisionUploadStatus.Failed;
        }

        public static EventId GetEventId(AgentUploadProblemType agentProblem, UmsFailReason failReason)
        {
            switch (agentProblem)
            {
                case AgentUploadProblemType.ThinningError:
                    return EventId.UploadAllThinnigFailed;
                case AgentUploadProblemType.Exception:
                    return EventId.UploadThreadException;
                case AgentUploadProblemType.RevisionNotFound:
                    return EventId.UploadRevisionNotFound;
            }
            // Without an agent-side problem, the event id depends only on the service's fail
            // reason.
            return UmsResultManager.GetEventIdByFailReason(failReason);
        }
    }
}

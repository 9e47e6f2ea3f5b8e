/*
 * Converts failure and result codes from RepoFailReason and StorageSharedTypes.ResultType to the
 * CloudBLL.BLL enums. From a UmsFailReason it then derives a FaultReaction, an EventId, a short
 * user message and whether the reason counts as known, and it also parses a severity word.
 * ConvertFailReason matches enum names first and uses an explicit table only after that.
 * GetShortErrorMessage and IsKnownFailReason both go through GetEventIdByFailReason, so a reason
 * added to that switch becomes known and gets EventIdInformer's message. The only state is a
 * cached list of enum names, and every method is static.
 */
using System;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.StorageSharedTypes;

namespace TalreRix.SharedLocalBLL.Ums
{
    public class UmsResultManager
    {
        /// <summary>
        /// Names of every UmsFailReason member, read once, so each conversion is a plain string
        /// lookup.
        /// </summary>
        private static readonly string[] UmsReasonStrings = Enum.GetNames(typeof(CloudBLL.BLL.UmsFailReason));

        public static CloudBLL.BLL.UmsFailReason ConvertFailReason(RepoFailReason repoFailReason)
        {
            // A matching name wins: a repository reason whose name also exists in UmsFailReason
            // converts by name, so the switch below runs only for names UmsFailReason lacks. A
            // numeric value with no defined name prints as digits, matches no name, and ends at
            // default.
            string repoReason = repoFailReason.ToString();
            int idx = Array.IndexOf(UmsReasonStrings, repoReason);
            if (idx >= 0)
            {
                try
                {
                    return (CloudBLL.BLL.UmsFailReason)Enum.Parse(typeof (CloudBLL.BLL.UmsFailReason), repoReason);
                }
                catch
                {
                    return CloudBLL.BLL.UmsFailReason.Unknown;
                }
            }
            // Explicit table for repository reasons whose names have no UmsFailReason counterpart;
            // anything not listed becomes Unknown. Cases commented out name reasons RepoFailReason lacks.
            switch (repoFailReason)
            {
                // case RepoFailReason.DAL: return CloudBLL.BLL.UmsFailReason.UmsDatabaseOnService;
                // case RepoFailReason.CannotConnectService: return CloudBLL.BLL.UmsFailReason.UploadStorageServerError;
                // case RepoFailReason.CannotConnectSqlServer: return CloudBLL.BLL.UmsFailReason.UmsLoginAccountDisabled;
                case RepoFailReason.UmsLoginIncorrectAgentId: return CloudBLL.BLL.UmsFailReason.UmsLoginEmailOrPasswordDoNotMatch;
                // case RepoFailReason.DatabaseNotFound: return CloudBLL.BLL.UmsFailReason.UmsLoginIncorrectAgentId;
                case RepoFailReason.RevisionCorrupted: return CloudBLL.BLL.UmsFailReason.UmsHandshakeNeedDownloadUpdate;
                // case RepoFailReason.CantCreateUploadRevStructure: return CloudBLL.BLL.UmsFailReason.ParentRevisionNotFound;
                // case RepoFailReason.InvalidPassphrase: return CloudBLL.BLL.UmsFailReason.UmsRevisionNotExists;
                case RepoFailReason.RevisionCorrutpedOnServer: return CloudBLL.BLL.UmsFailReason.SplitStorageRevision;
                // case RepoFailReason.ServiceOverloaded: return CloudBLL.BLL.UmsFailReason.UmsBackupNotActive;
                case RepoFailReason.QuotaDiskUsageLimit: return CloudBLL.BLL.UmsFailReason.UmsBackupNotFound;
                // QuotaBackupFrequencyLimit and QuotaServersLimit share one result, UploadFailed.
                case RepoFailReason.QuotaBackupFrequencyLimit:
                // case RepoFailReason.ForbiddenBackup:
                case RepoFailReason.QuotaServersLimit: return CloudBLL.BLL.UmsFailReason.UploadFailed;
                case RepoFailReason.RequestedObjectNotFound: return CloudBLL.BLL.UmsFailReason.UmsDataNotFound;
                // case RepoFailReason.DATABASE_EXISTS: return CloudBLL.BLL.UmsFailReason.UmsInvalidArgument;
                case RepoFailReason.UploadWasInterrupted: return CloudBLL.BLL.UmsFailReason.UmsUploadNotCompleted;
                default:
                    return CloudBLL.BLL.UmsFailReason.Unknown;
            }
        }


        /// <summary>
        /// Success and Fail map one to one; every other value becomes Unknown.
        /// </summary>
        public static CloudBLL.BLL.ResultType ConvertResultType(StorageSharedTypes.ResultType resultType)
        {
            switch (resultType)
            {
                case StorageSharedTypes.ResultType.Success: return CloudBLL.BLL.ResultType.Success;
                // Fail becomes Error, because the member names differ between the two enums.
                case StorageSharedTypes.ResultType.Fail: return CloudBLL.BLL.ResultType.Error;    
                default: return CloudBLL.BLL.ResultType.Unknown;
            }
        }

        /// <summary>
        /// Tells the caller how to react to a failure. Anything not listed falls to ReplayFromStart, so a new
        /// fail reason retries by default.
        /// </summary>
        public static FaultReaction GetFaultReactionFromFailReason(CloudBLL.BLL.UmsFailReason umsFailReason)
        {
            // The four results returned are Skip, PlayNext, ReplayTheSame and ReplayFromStart.
            switch (umsFailReason)
            {
                // These eight reasons return Skip, and UmsRevisionIsNotActive below returns Skip
                // as well.
                case CloudBLL.BLL.UmsFailReason.UploadStatusMoreRecentWasUploaded:
                case CloudBLL.BLL.UmsFailReason.DataNoLongerAvailable:
                case CloudBLL.BLL.UmsFailReason.UploadQuotaBackupFrequencyLimit:
                case CloudBLL.BLL.UmsFailReason.UploadQuotaTransactionLogFrequencyLimit:
                case CloudBLL.BLL.UmsFailReason.UploadQuotaDifferentialBackupFrequencyLimit:
                case CloudBLL.BLL.UmsFailReason.UmsBackupNotActive:
                case CloudBLL.BLL.UmsFailReason.UmsNextRevMustBeFull:
                case CloudBLL.BLL.UmsFailReason.AgentTrialNotActive:
                    return FaultReaction.Skip;

                // These three quota reasons return PlayNext.
                case CloudBLL.BLL.UmsFailReason.UploadQuotaSQLServersLimit2:
                case CloudBLL.BLL.UmsFailReason.UploadQuotaSQLServersLimit:
                case CloudBLL.BLL.UmsFailReason.UploadQuotaDatabasesLimit:
                    return FaultReaction.PlayNext;

                // Listed on its own, but gives the same result as default.
                case CloudBLL.BLL.UmsFailReason.CloudConnectionProblem:
                    return FaultReaction.ReplayFromStart;

                case CloudBLL.BLL.UmsFailReason.UmsRevisionIsNotActive:
                    return FaultReaction.Skip;

                // The only reason that returns ReplayTheSame.
                case CloudBLL.BLL.UmsFailReason.ServerIsOverloaded:
                    return FaultReaction.ReplayTheSame;

                default:
                    return FaultReaction.ReplayFromStart;
            }
        }

        public static int GetMinutesToWaitFromFailReason(CloudBLL.BLL.UmsFailReason umsFailReason)
        {
            // Every reason gets the same 5 minutes, whatever failReason is.
            const int result = 5;
            return result;
        }

        public static bool IsKnownFailReason(CloudBLL.BLL.UmsFailReason failReason)
        {
            // A reason is known when its EventId passes IsKnownEventId. A reason that falls to the
            // default of GetEventIdByFailReason, such as UmsInvalidPassphrase, maps to
            // UploadUnknownError and so is unknown.
            EventId eventId = GetEventIdByFailReason(failReason);
            return IsKnownEventId(eventId);
        }

        public static bool IsKnownEventId(EventId eventId)
        {
            // Exactly three ids are unknown: UnknownError, UploadUnknownError and
            // UploadUmsInternalError. Every other id counts as known.
            switch (eventId)
            {
                case EventId.UnknownError:
                case EventId.UploadUnknownError:
                    return false;
                default:
                    return eventId != EventId.UploadUmsInternalError;
            }
        }

        public static EventId GetEventIdByFailReason(CloudBLL.BLL.UmsFailReason failReason)
        {
            // Most reasons map to the EventId with the same name. The renamed or shared cases are
            // these: both storage reasons, both login-token reasons, UmsUploadNotCompleted to
            // UploadWasInterrupted, UploadQuotaSQLServersLimit2 to QuotaServersLimit, and the two
            // backup reasons to revision ids. UploadUmsInternalError maps to its own id, which
            // IsKnownEventId still rejects.
            switch (failReason)
            {
                case CloudBLL.BLL.UmsFailReason.UmsDatabaseOnService:
                    return EventId.UmsDatabaseOnService;

                case CloudBLL.BLL.UmsFailReason.UmsHandshakeNeedDownloadUpdate:
                    return EventId.UmsHandshakeNeedDownloadUpdate;

                case CloudBLL.BLL.UmsFailReason.UploadStorageServerError:
                    return EventId.UploadStorageServerError;

                case CloudBLL.BLL.UmsFailReason.UploadUmsInternalError:
                    return EventId.UploadUmsInternalError;

                case CloudBLL.BLL.UmsFailReason.UmsNextRevMustBeFull:
                    return EventId.UmsNextRevMustBeFull;

                case CloudBLL.BLL.UmsFailReason.UmsNextRevMustBeFullOrDifferential:
                    return EventId.UmsNextRevMustBeFullOrDifferential;

                case CloudBLL.BLL.UmsFailReason.UploadStatusMoreRecentWasUploaded:
                    return EventId.UploadStatusMoreRecentWasUploaded;

                case CloudBLL.BLL.UmsFailReason.UmsLoginAccountDisabled:
                    return EventId.UmsLoginAccountDisabled;

                case CloudBLL.BLL.UmsFailReason.UmsLoginEmailOrPasswordDoNotMatch:
                    return EventId.UmsLoginEmailOrPasswordDoNotMatch;

                case CloudBLL.BLL.UmsFailReason.UmsLoginIncorrectAgentId:
                    return EventId.UmsLoginIncorrectAgentId;

                case CloudBLL.BLL.UmsFailReason.AgentDeactivated:
                    return EventId.AgentDeactivated;

                case CloudBLL.BLL.UmsFailReason.UploadQuotaBackupOff:
                    return EventId.UploadQuotaBackupOff;

                case CloudBLL.BLL.UmsFailReason.UploadQuotaDifferentialBackupOff:
                    return EventId.UploadQuotaDifferentialBackupOff;

                case CloudBLL.BLL.UmsFailReason.UploadQuotaTransactionLogOff:
                    return EventId.UploadQuotaTransactionLogOff;

                case CloudBLL.BLL.UmsFailReason.UploadQuotaBackupFrequencyLimit:
                    return EventId.UploadQuotaBackupFrequencyLimit;

                case CloudBLL.BLL.UmsFailReason.UploadQuotaDifferentialBackupFrequencyLimit:
                    return EventId.UploadQuotaDifferentialBackupFrequencyLimit;

                case CloudBLL.BLL.UmsFailReason.UploadQuotaTransactionLogFrequencyLimit:
                    return EventId.UploadQuotaTransactionLogFrequencyLimit;

                case CloudBLL.BLL.UmsFailReason.UploadQuotaDatabasesLimit:
                    return EventId.UploadQuotaDatabasesLimit;

                case CloudBLL.BLL.UmsFailReason.UploadQuotaSQLServersLimit:
                    return EventId.UploadQuotaSQLServersLimit;

                case CloudBLL.BLL.UmsFailReason.UploadQuotaDiskUsageLimit:
                    return EventId.UploadQuotaDiskUsageLimit;

                case CloudBLL.BLL.UmsFailReason.ServerIsOverloaded:
                    return EventId.ServerIsOverloaded;

                case CloudBLL.BLL.UmsFailReason.UmsStorageNotFound:
                case CloudBLL.BLL.UmsFailReason.UmsStorageForRevisionIsNotActive:
                    return EventId.UmsSelectedStorageNotFound;

                case CloudBLL.BLL.UmsFailReason.UmsUploadNotCompleted:
                    return EventId.UploadWasInterrupted;

                case CloudBLL.BLL.UmsFailReason.AccountAlreadyExists:
                    return EventId.AccountAlreadyExists;

                case CloudBLL.BLL.UmsFailReason.AccountNotExists:
                    return EventId.AccountNotExists;

                case CloudBLL.BLL.UmsFailReason.CloudConnectionProblem:
                    return EventId.CloudConnectionProblem;

                case CloudBLL.BLL.UmsFailReason.UmsDataNotFound:
                    return EventId.UmsDataNotFound;

                case CloudBLL.BLL.UmsFailReason.UmsInvalidArgument:
                    return EventId.UmsInvalidArgument;

                case CloudBLL.BLL.UmsFailReason.LoginTokenIsNotCorrect:
                case CloudBLL.BLL.UmsFailReason.LoginTokenIsNotExists:
                    return EventId.LoginTokenDoesNotMatch;

                case CloudBLL.BLL.UmsFailReason.UploadQuotaSQLServersLimit2:
                    return EventId.QuotaServersLimit;

                case CloudBLL.BLL.UmsFailReason.UmsRevisionIsNotActive:
                    return EventId.UmsRevisionIsNotActive;

                case CloudBLL.BLL.UmsFailReason.UmsBackupNotActive:
                    return EventId.UmsRevisionIsNotActive;

                case CloudBLL.BLL.UmsFailReason.UmsBackupNotFound:
                    return EventId.UmsRevisionNotExists;

                default:
                    // UploadUnknownError marks the reason as unknown for both IsKnownEventId and
                    // GetShortErrorMessage.
                    return EventId.UploadUnknownError;
            }
        }

        public static string GetShortErrorMessage(CloudBLL.BLL.UmsFailReason failReason)
        {
            switch (failReason)
            {
                // These three reasons get fixed text before any EventId lookup. CloudDB returns
                // the same passphrase text as UmsInvalidPassphrase.
                case CloudBLL.BLL.UmsFailReason.UmsInvalidPassphrase:
                    return "The passphrase is not valid.";

                case CloudBLL.BLL.UmsFailReason.CloudDB:
                    return "The passphrase is not valid.";

                case CloudBLL.BLL.UmsFailReason.BackupAgentDoesNotSupportFileBackup:
                    return "The File Backup feature is not available in your subscription.";

                default:
                    {
                        // Any other reason uses EventIdInformer's message for its event id. A
                        // reason whose id is unknown gets a generic text whose code is
                        // failReason.GetHashCode(), a number rather than the enum name.
                        EventId eventId = GetEventIdByFailReason(failReason);
                        if (!IsKnownEventId(eventId))
                            return string.Format("Internal server error occurred, error code {0}.", failReason.GetHashCode());
                        return EventIdInformer.GetEventMessage(eventId);
                    }
            }
        }

        public static BannerSeverity GetVersionApplicabilitySeverityFromString(string text)
        {
            // Null, empty, or any word other than the three below gives Unknown. The comparison
            // ignores case, so WARNING yields Warning, and Critical maps to Error.
            if (!string.IsNullOrEmpty(text))
            {
                if (string.Compare(text, "Information", true) == 0)
                    return BannerSeverity.Information;
                if (string.Compare(text, "Warning", true) == 0)
                    return BannerSeverity.Warning;
                if (string.Compare(text, "Critical", true) == 0)
                    return BannerSeverity.Error;
            }
            return BannerSeverity.Unknown;
        }
    }
}

/*
 * Turns stored events into user-facing text. GetEventMessage(EventsInfo) first asks
 * GetSuccessfulEventMessage about success and informational ids. It then formats failure ids that
 * need the revision's instance, database and start time, and sends everything else to
 * GetDefaultMessage. GetDefaultMessage relies on the per-id texts of the EventId extension: a text
 * beginning with the error prefix means there is no fixed wording, so the event's severity and its
 * own message decide the output. All methods are static and share only that prefix constant.
 */
using System;
using TalreRix.RepositoryBLL;  
using TalreRix.RepositoryBLL.Utils;  
  
namespace TalreRix.SharedLocalBLL.DAL
{
    public static class EventIdInformer
    {
        /// <summary>
        /// Shared by StandardErrorString and GetDefaultMessage as a sentinel: any per-id text
        /// starting with these characters is treated as the generic fallback and rebuilt. A fixed
        /// message must therefore never begin with it.
        /// </summary>
        private const string ERROR_MSG_PREFIX = "Error 0x";

        /// <summary>
        /// A null event throws ArgumentNullException. A null Revision fails only for ids whose text
        /// reads revision fields, and it surfaces as an exception carrying the EventId in its Data.
        /// </summary>
        public static string GetEventMessage(EventsInfo eventInfo)
        {
            if (null == eventInfo)  throw new ArgumentNullException("eventInfo");

            var revisionInfo = eventInfo.Revision;
                        
            try
            {
                // The success lookup runs first, so an id it handles never reaches the failure
                // switch. When it reports false, its returned default text is discarded here and
                // recomputed at the end if no failure case returns.
                bool isSuccessful;
                var successMessage = GetSuccessfulEventMessage(eventInfo, out isSuccessful);
                if (isSuccessful)
                    return successMessage;

                // Failure ids needing revision context; most read Instance, Database and
                // StartCreateTS.Local, so Revision must be set for them.
                switch (eventInfo.EventId)
                {
                    case EventId.BackupProcessedException:
                    case EventId.BackupUnknownException:
                        return string.Format(
                            "An error occurred when attempting to back up the {0}.{1} database.\r\n\r\n{2}",
                            revisionInfo.Instance, revisionInfo.Database, eventInfo.Message);

                    case EventId.BackupErrorIncompletedRevision:
                        return string.Format("The {0}.{1} database backup on {2} was unsuccessful.", 
                            revisionInfo.Instance, revisionInfo.Database, revisionInfo.StartCreateTS.Local);
                        
                    case EventId.BackupDeniedDiffBackup:
                        return string.Format("The {0}.{1} database backup on {2} was unsuccessful. Your subscription plan doesn’t allow to perform differential backups. Please upgrade your subscription.", 
                            revisionInfo.Instance, revisionInfo.Database, revisionInfo.StartCreateTS.Local);
                        
                    case EventId.BackupDeniedLogBackup:
                        return string.Format("The {0}.{1} database backup on {2} was unsuccessful. Your subscription plan doesn’t allow to backup transaction logs. Please upgrade your subscription.",
                            revisionInfo.Instance, revisionInfo.Database, revisionInfo.StartCreateTS.Local);
                        
                    case EventId.BackupDeniedFileStreamDatabase:
                        return string.Format("The {0}.{1} database backup on {2} was unsuccessful. Your subscription plan doesn’t allow to backup FILESTREAM data. Please upgrade your subscription to backup such databases.",
                            revisionInfo.Instance, revisionInfo.Database, revisionInfo.StartCreateTS.Local);
                        
                    case EventId.BackupDeniedMultiFileDatabase:
                        return string.Format("The {0}.{1} database backup on {2} was unsuccessful. Your subscription plan doesn’t allow to backup multi-file databases. Please upgrade your subscription to backup such databases.",
                            revisionInfo.Instance, revisionInfo.Database, revisionInfo.StartCreateTS.Local);

                    // These ids return the raw event message when one exists; otherwise they break
                    // to the default message. For example, UnknownError with no message and Error
                    // severity becomes the standard error string with an empty tail.
                    case EventId.AutoDeleteStorageFilesFailed:
                    case EventId.UnknownError:
                    {
                        if (!string.IsNullOrEmpty(eventInfo.Message))
                            return eventInfo.Message;
                    }
                    break;
                    
                    case EventId.ChangeScheduleFailed:
                        return string.Format("The error occurred when saving the schedule: {0}", 
                            eventInfo.Message);
                        
                    // With no event message, the short per-id text is appended: empty for
                    // UploadUmsInternalError, and the standard error string for ids without fixed
                    // wording. Otherwise the message is wrapped, so an id with integer value 10
                    // and message "timeout" gives Error 0x0A(10). timeout.
                    case EventId.UploadUnknownError:
                    case EventId.UploadAgentException:
                    case EventId.UploadRevisionIsNotAccessableForAgent:
                    case EventId.UploadThinningError:
                    case EventId.UploadUmsInternalError:
                    case EventId.UploadStorageServerError:
                        return string.Format("An error occurred while attempting to upload to the Cloud Storage database {0}.{1}\r\n{2}",
                            revisionInfo.Instance, revisionInfo.Database, string.IsNullOrEmpty(eventInfo.Message)
                                ? GetEventMessage(eventInfo.EventId)
                                : StandardErrorString(eventInfo.EventId, eventInfo.Message));

                    case EventId.UploadStatusMoreRecentWasUploaded:
                        return string.Format("The backup of the {0}.{1} database created on {2} was not uploaded to the Cloud Storage, because more recent backup is uploaded to the Cloud Storage.",
                            revisionInfo.Instance, revisionInfo.Database, revisionInfo.StartCreateTS.Local);

                    // The quota cases differ only in the reason clause; each places the revision's
                    // local start time in the {2} slot.
                    case EventId.UploadQuotaBackupFrequencyLimit:
                        return string.Format("The backup of the {0}.{1} database created on {2} was not uploaded to the Cloud Storage, because upload frequency quota was exceeded.",
                            revisionInfo.Instance, revisionInfo.Database, revisionInfo.StartCreateTS.Local);

                    case EventId.UploadQuotaDifferentialBackupFrequencyLimit:
                        return string.Format("The backup of the {0}.{1} database created on {2} was not uploaded to the Cloud Storage, because differential backup upload frequency quota was exceeded.",
                            revisionInfo.Instance, revisionInfo.Database, revisionInfo.StartCreateTS.Local);

                    case EventId.UploadQuotaTransactionLogFrequencyLimit:
                        return string.Format("The backup of the {0}.{1} database created on {2} was not uploaded to the Cloud Storage, because transaction log backup upload frequency quota was exceeded.",
                            revisionInfo.Instance, revisionInfo.Database, revisionInfo.StartCreateTS.Local);

                    case EventId.UploadQuotaSQLServersLimit:
                        return string.Format("The backup of the {0}.{1} database created on {2} was not uploaded to the Cloud Storage, because SQL Server quantity quota was exceeded.",
                            revisionInfo.Instance, revisionInfo.Database, revisionInfo.StartCreateTS.Local);

                    case EventId.UploadQuotaDatabasesLimit:
                        return string.Format("The backup of the {0}.{1} database created on {2} was not uploaded to the Cloud Storage, because database quantity quota was exceeded.",
                            revisionInfo.Instance, revisionInfo.Database, revisionInfo.StartCreateTS.Local);

                    // Reads no revision fields, so it works even when Revision is null; a null
                    // Message leaves just the prefix.
                    case EventId.UploadFtpUnknownError:
                        return "FTP upload error: " + eventInfo.Message;
                        
                    // The only case here that includes both the revision's start time and the
                    // event's own message.
                    case EventId.IntegrityCheckException:
                        return string.Format("An error occurred when attempting to validate checksum for {0}.{1} database backup created on {2}:\r\n{3}",
                            revisionInfo.Instance, revisionInfo.Database, revisionInfo.StartCreateTS.Local, eventInfo.Message);

                    case EventId.IntegrityCheckFailedOnAgent:
                        return string.Format("Checksum error occurred when validating the {0}.{1} database backup created on {2}. Database backup is corrupted.",
                            revisionInfo.Instance, revisionInfo.Database, revisionInfo.StartCreateTS.Local);
                        
                    case EventId.IntegrityCheckFailedOnServer:
                        return string.Format("Checksum error occurred when validating the {0}.{1} database backup created on {2} in cloud. Uploaded database backup is corrupted.",
                            revisionInfo.Instance, revisionInfo.Database, revisionInfo.StartCreateTS.Local);
                
                    // Same wording as the EventId extension gives for this id.
                    case EventId.UmsHandshakeNeedDownloadUpdate:
                        return "You must update the program to upload database backups to the Cloud Storage.";
                }
            }
            catch (Exception e)
            {
                // Adds the numeric event id and, when available, the revision id to the
                // exception's Data. The bare throw then rethrows with the original stack trace, so
                // logs can tell which record failed.
                if (eventInfo != null)
                    e.Data.Add("EventId", ((int)eventInfo.EventId).ToString());
                if (revisionInfo != null)
                    e.Data.Add("RevId", revisionInfo.Id.ToString());
                throw;
            }

            // Reached when a failure case breaks, or when the id has no case in either switch.
            return GetDefaultMessage(eventInfo);
        }

        /// <summary>
        /// Extension on EventId that gives short text needing no context. ServerIsOverloaded and
        /// any id without its own wording return StandardErrorString with an empty message, which
        /// starts with ERROR_MSG_PREFIX. GetDefaultMessage tests that prefix to tell fixed wording
        /// from the fallback.
        /// </summary>
        public static string GetEventMessage(this EventId eventId)
        {
            switch (eventId)
            {
                case EventId.BackupDeniedDiffBackup:
                    return "Your subscription plan doesn’t allow to perform differential backups. Please upgrade your subscription.";

                case EventId.BackupDeniedLogBackup:
                    return "Your subscription plan doesn’t allow to backup transaction logs. Please upgrade your subscription.";

                case EventId.BackupDeniedFileStreamDatabase:
                    return "Your subscription plan doesn’t allow to backup FILESTREAM data. Please upgrade your subscription to backup such databases.";

                case EventId.BackupDeniedMultiFileDatabase:
                    return "Your subscription plan doesn’t allow to backup multi-file databases. Please upgrade your subscription to backup such databases.";

                case EventId.BackupFailedDatabaseBeingBackedUpByAnotherApp:
                    return "Backup failed. The database is being backed up by another application.";

                case EventId.BackupFailedDbDoesNotExist:
                    return "Database does not exist. Make sure that the name is entered correctly.";

                case EventId.BackupFailedDiskIsFull:
                    return "There is not enough space on the disk.";

                case EventId.BackupFailedFullWasExpected:
                    return "Database backup was skipped. Backupset should be started from full non-deduplicated backup.";

                case EventId.UploadRevisionIsNotAccessableForAgent:
                    return "Backup was not found.";

                case EventId.UploadStatusMoreRecentWasUploaded:
                    return "The backup was not uploaded to the Cloud Storage, because more recent backup is uploaded to the Cloud Storage.";

                case EventId.UploadQuotaSQLServersLimit:
                    return "SQL Server quantity quota exceeded.";

                case EventId.UploadQuotaDatabasesLimit:
                    return "Database quantity quota exceeded.";

                case EventId.UploadQuotaBackupFrequencyLimit:
                    return "Upload frequency quota exceeded.";

                case EventId.UploadQuotaDifferentialBackupFrequencyLimit:
                    return "Differential backup upload frequency quota was exceeded.";

                case EventId.UploadQuotaTransactionLogFrequencyLimit:
                    return "Transaction log backup upload frequency quota was exceeded.";

                case EventId.UploadQuotaBackupOff:
                    return "Your subscription plan doesn’t allow to upload backups. Please upgrade your subscription.";

                case EventId.UploadQuotaDifferentialBackupOff:
                    return "Your subscription plan doesn’t allow to upload differential backups. Please upgrade your subscription.";

                case EventId.UploadQuotaTransactionLogOff:
                    return "Your subscription plan doesn’t allow to upload transaction log backups. Please upgrade your subscription.";

                case EventId.UploadQuotaDiskUsageLimit:
                    return "Unable to upload backup to the Cloud Storage: Storage space quota was exceeded.";

                case EventId.UploadWasInterrupted:
                    return "Upload was interrupted";

                // An empty string does not start with the prefix, so GetDefaultMessage returns
                // empty text for this id instead of building one from severity and message.
                case EventId.UploadUmsInternalError:
                    return string.Empty;

                case EventId.UmsInvalidArgument:
                    return "Incorrect parameters were passed to the method";

                case EventId.UmsDatabaseOnService:
                    return "Database is on maintenance.";

                case EventId.UmsHandshakeNeedDownloadUpdate:
                    return "You must update the program to upload database backups to the Cloud Storage.";

                case EventId.UmsRevisionNotExists:
                    return "The specified backup does not exist in the GalviRen Backup web storage";

                case EventId.UmsRevisionIsNotActive:
                    return "The requested backup cannot be processed.";

                case EventId.UploadStorageServerError:
                    return "Internal Storage Server Error";

                case EventId.UmsLoginAccountDisabled:
                    return "Account is locked out.";

                case EventId.UmsNextRevMustBeFull:
                    return "Unable to upload the backup to the Cloud Storage: full database backup is expected.";

                case EventId.UmsNextRevMustBeFullOrDifferential:
                    return "Unable to upload the backup to the Cloud Storage: full or differential database backup is expected.";
                    
                // Built from the enum's hash code with no "0x", so it is not recognised as the
                // fallback and GetDefaultMessage returns it unchanged.
                case EventId.UmsDataNotFound:
                    return "Error " + eventId.GetHashCode();

                case EventId.UmsLoginEmailOrPasswordDoNotMatch:
                    return "Login and password do not match.";

                case EventId.UmsLoginIncorrectAgentId:
                    return "Invalid Agent ID.";

                case EventId.UmsSelectedStorageNotFound:
                    return "Storage region was not configured, upload failed.";

                case EventId.CloudConnectionProblem:
                    return "Unable to connect to the GalviRen Backup cloud service. Please try again later.";

                case EventId.QuotaServersLimit:
                    return "The GalviRen Backup agent quota reached. Please login to the Customer Portal to deactivate unused agents or upgrade your account.";

                case EventId.AccountAlreadyExists:
                    return "The specified e-mail address is already in use.";

                case EventId.AccountNotExists:
                    return "The specified e-mail address was not found.";

                case EventId.AgentDeactivated:
                    return "The GalviRen Backup agent was deactivated.";

                case EventId.LoginTokenDoesNotMatch:
                    return "An authentication error occurred. Your computer time is wrong. Please update the time or set proper time zone.";

                case EventId.UploadFtpInvalidParameters:
                    return "FTP upload configuration error.";

                case EventId.ServerIsOverloaded:
                default:
                    return StandardErrorString(eventId, string.Empty);
            }
        }
        
        /// <summary>
        /// Formats the id twice: in hex padded to at least two digits, then in decimal. An id with
        /// integer value 255 and message "x" gives Error 0xFF(255). x, and an empty message leaves
        /// a trailing ". ".
        /// </summary>
        private static string StandardErrorString(EventId eventId, string message)
        {
            return string.Format("{0}{1:X2}({1}). {2}", ERROR_MSG_PREFIX, (int)eventId, message);
        }

        /// <summary>
        /// Returns true for ids whose displayed text can depend on the event's own message and
        /// false for all others. Every listed id except AutoDeleteCorruptedRevision embeds or
        /// returns eventInfo.Message somewhere in this class.
        /// </summary>
        public static bool IsUseAdditionalMessage(EventId eventId)
        {
            switch (eventId)
            {
                case EventId.UnknownEvent:
                case EventId.ChangeScheduleFailed:
                case EventId.AutoDeleteStorageFilesFailed:
                case EventId.UnknownError:
                case EventId.AutoDeleteCorruptedRevision:
                case EventId.BackupUnknownException:
                case EventId.BackupProcessedException:
                case EventId.IntegrityCheckException:
                case EventId.UploadUnknownError:
                case EventId.UploadAgentException:
                case EventId.UploadRevisionIsNotAccessableForAgent:
                case EventId.UploadUmsInternalError:
                case EventId.UploadStorageServerError:
                case EventId.UploadFtpUnknownError:
                    return true;
                default:
                    return false;
            }
        } 

        /// <summary>
        /// Does not check eventInfo for null, and it reads Revision for the backup and checksum
        /// ids, so those need a non-null Revision. The out flag starts true and is cleared only on
        /// fall-through, so true means a final text was chosen here. UnknownEvent counts as handled
        /// only when it carries a message.
        /// </summary>
        public static string GetSuccessfulEventMessage(EventsInfo eventInfo, out bool isSuccessfulEvent)
        {
            var revisionInfo = eventInfo.Revision;
            
            isSuccessfulEvent = true;

            switch (eventInfo.EventId)
            {
                case EventId.UnknownEvent:
                {
                    if (!string.IsNullOrEmpty(eventInfo.Message))
                        return eventInfo.Message;
                }
                break;

                case EventId.ChangeScheduleSuccess:
                    return "The schedule was successfully modified.";
                
                case EventId.AutoDeleteStorageFilesSuccess:
                    return "The file was automatically deleted.";

                case EventId.AutoDeleteCorruptedRevision:
                    return "The corrupted revision was automatically deleted.";

                case EventId.BackupSuccess:
                {
                    // The backup type text is used as-is here but lower-cased in the checksum
                    // messages below.
                    var rbt = StorageSharedEnumConvertor.RevBackupTypeToString(revisionInfo.RevBackupType);
                    return string.Format("The {0}.{1} database is backed up.\r\n{2} backup is created.\r\nBackup Id: {3}",
                        revisionInfo.Instance, revisionInfo.Database, rbt, revisionInfo.Guid);
                }

                case EventId.UploadSuccess:
                    return "The database backup was successfully uploaded to the GalviRen Backup web storage.";

                case EventId.UploadFtpSuccess:
                    return "The database backup was successfully uploaded to the FTP server.";

                case EventId.IntegrityCheckSuccess:
                {
                    // BitConverter lays out ChecksumEnc's bytes in the machine's byte order,
                    // little-endian on common hardware, before ByteArray renders them.
                    var rbt = StorageSharedEnumConvertor.RevBackupTypeToString(revisionInfo.RevBackupType).ToLower();
                    return string.Format("CRC-64 checksum of the {0} backup was successfully validated.\r\nChecksum: {1}",
                        rbt, TalreRix.RepositoryBLL.Utils.ByteArray.BytesToString(
                            BitConverter.GetBytes(revisionInfo.ChecksumEnc))
                    );
                }
                
                case EventId.IntegrityCheckSuccessOnServer:
                {
                    var rbt = StorageSharedEnumConvertor.RevBackupTypeToString(revisionInfo.RevBackupType).ToLower();
                    return string.Format("CRC-64 checksum of the {0} backup was successfully validated in the GalviRen Backup web storage.", rbt);
                }
            }

            // On fall-through the default message is returned too, but GetEventMessage(EventsInfo)
            // ignores it when the flag is false.
            isSuccessfulEvent = false;
            return GetDefaultMessage(eventInfo);
        }

        /// <summary>
        /// Keeps the short per-id text when it is real wording; only the prefixed fallback is
        /// rebuilt by severity. For an unlisted id 7 with message "disk full", a warning gives
        /// Warning 7. disk full, an error gives Error 0x07(7). disk full, and information or any
        /// other severity gives Event 7. disk full.
        /// </summary>
        private static string GetDefaultMessage(EventsInfo eventInfo)
        {
            var message = GetEventMessage(eventInfo.EventId);
            if (!message.StartsWith(ERROR_MSG_PREFIX))
                return message;

            // Warning and information texts show the id in decimal only; the error branch adds the
            // hex form through StandardErrorString.
            var intErrorId = (int)eventInfo.EventId;

            switch (eventInfo.Severity)
            {
                case EventsType.Warning:
                    return string.Format("Warning {0}. {1}", intErrorId, eventInfo.Message);

                case EventsType.Error:
                    return StandardErrorString(eventInfo.EventId, eventInfo.Message);
                
                case EventsType.Information:
                default:
                    return string.Format("Event {0}. {1}", intErrorId, eventInfo.Message);
            }
        }
    }
}

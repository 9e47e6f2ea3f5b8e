/*
 * Runs an upload of one local backup revision with retries, records each outcome on the revision's
 * upload location, and logs success, skip or failure events. StartUpload drives the loop: each
 * attempt marks the revision in progress, hands it to the uploader chosen by storage type, and
 * adjusts the result by elapsed time and attempt number. It then persists the status through
 * UpdateRevisionStatus, drops temp files and registers an event, in that order. Every status
 * change is saved through SettingsStorage and followed by a GUI refresh for the revision's
 * database. Any exception leaves the revision Released and is rethrown.
 */
using System;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.ErrorListeners;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.Utils;
using TalreRix.SharedLocalBLL;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.AgentBLL.DAL;
using TalreRix.StorageSharedTypes;
using UploadStatus = TalreRix.SharedLocalBLL.DAL.UploadStatus;

namespace TalreRix.AgentBLL.Uploading
{
    /// <summary>
    /// Keeps per-call state in _FirstAttemptUpload, so one instance should run one StartUpload at a
    /// time.
    /// </summary>
    public class UploadEventDbRegistrator
    {
        private readonly RevUploaderRegistry _UploaderRegistry;
        private readonly IErrorManager _ErrorManager;
        /// <summary>
        /// The listener is registered with the error manager once, here. It collects error text
        /// that RegisterFailedEvent may attach to failure events.
        /// </summary>
        private readonly OperationErrorListener _ErrorListener;
        private readonly SettingsStorage _SettingsStorage;
        /// <summary>
        /// Reset at the start of each StartUpload call. It is read only when a success event
        /// decides whether to dismiss earlier upload errors.
        /// </summary>
        private bool _FirstAttemptUpload;

        /// <summary>
        /// Holds the uploader used by the most recent attempt. It stays null until the first
        /// attempt picks one from the registry.
        /// </summary>
        public IRevUploader Uploader { get; private set; }

        public UploadEventDbRegistrator(SettingsStorage settingsStorage, IErrorManager errorManager, RevUploaderRegistry uploaderRegistry)
        {
            _UploaderRegistry = uploaderRegistry;
            _ErrorManager = errorManager;
            _ErrorListener = new OperationErrorListener();
            _ErrorManager.AddListener(_ErrorListener);
            _SettingsStorage = settingsStorage;
        }

        public RevisionUploadStatus StartUpload(LocalRevisionInfo revision, UploadStorageType locationType)
        {
            try
            {
                // Both are cleared so that error text from earlier uploads cannot end up in this
                // revision's failure events.
                _ErrorManager.Clear();
                _ErrorListener.Clear();

                // If the setting is zero or negative the loop never runs, and the method returns
                // Failed without touching the revision.
                int attemptCount = _SettingsStorage.AttemptCount;
                // Captured once for the whole call. The one-day check below measures from here,
                // not from the current attempt.
                DateTime attemptDateTime = DateTime.UtcNow;
                _FirstAttemptUpload = false;
                for (int i = 0; i < attemptCount; i++)
                {
                    _ErrorManager.Log("Starting upload to the Cloud Storage database {0} on the {1} server.\r\nRevision Id: {2} "
                                      + "(file='{3}', date created-{4}, backup type-{5}, storage type-{6})",
                                      revision.Database, revision.Instance, revision.Guid, revision.FileName,
                                      revision.StartCreateTS.Local, revision.RevBackupType, revision.RevStorageType);
                    // An expired cloud copy is checked only for differential revisions that have a
                    // location. The revision is skipped before any upload starts and before any
                    // event is registered.
                    if (revision.RevBackupType == RevBackupType.Differential && revision.HasRev2Loc &&
                        !revision.UploadLocation.CloudExpirationDate.IsNull && revision.UploadLocation.CloudExpirationDate.Utc < DateTime.UtcNow)
                    {
                        _ErrorManager.Log("ExpirationDate={0}", revision.UploadLocation.CloudExpirationDate.Utc);
                        MarkRevisionAsSkipped(revision);
                        return RevisionUploadStatus.Skipped;
                    }

                    // Every attempt marks the revision InProgress; _FirstAttemptUpload stays set
                    // once any attempt of this call starts from NotStarted.
                    MarkRevisionAsInProgress(revision);

                    Uploader = _UploaderRegistry[locationType];
                    UploadStatusAndReason operationResult = Uploader.UploadRevision(revision);

                    //if this last attempt then set status to UploadStatus.Skipped
                    bool lastAttempt = (i == attemptCount - 1);
                    // A Delayed result more than a day after the call began is turned into Failed
                    // on any attempt but the last. For example, with three attempts and 25 hours
                    // elapsed at attempt one, the status becomes Failed, UpdateRevisionStatus
                    // marks it Delayed and returns false, and the loop retries.
                    if (operationResult.Status == RevisionUploadStatus.Delayed && !lastAttempt
                        && DateTime.UtcNow - attemptDateTime > TimeSpan.FromDays(1))
                    {
                        operationResult = new UploadStatusAndReason(RevisionUploadStatus.Failed, operationResult.EventId, operationResult.MinutesToWait, false);
                    }
                    // On the last attempt a corrupt-file conversion is reported as Skipped. This
                    // registers a skip event, drops temp files and avoids the sleep, but the saved
                    // status is still Released, because UpdateRevisionStatus checks lastAttempt
                    // first.
                    if (lastAttempt && operationResult.EventId == EventId.FailEventConversionCorruptFile)
                    {
                        operationResult = new UploadStatusAndReason(RevisionUploadStatus.Skipped, operationResult.EventId, operationResult.MinutesToWait, false);
                    }

                    //Update revision status in data base, get a flag
                    bool updateRevisionStatus = UpdateRevisionStatus(revision, operationResult, lastAttempt);

                    // Temp files are kept for Failed and Delayed results, so that a later attempt
                    // can reuse them.
                    bool needDropTempFiles = NeedDropTempFiles(operationResult);
                    if (needDropTempFiles)
                        Uploader.DropTempFiles();

                    // Runs after the status is saved. For a successful upload with an unsupported
                    // storage type, RegisterSuccessfulEvent throws after the revision was marked
                    // Completed, and the catch block then changes it to Released.
                    RegisterEvent(revision, operationResult, locationType);

                    // A stopped service overrides whatever status was just saved. The revision is
                    // skipped and the call ends without sleeping.
                    if (operationResult.EventId == EventId.FailServiceStopped ||
                        operationResult.EventId == EventId.FailEventProcessStoppedWhenCreatingTempFile)
                    {
                        MarkRevisionAsSkipped(revision);
                        return RevisionUploadStatus.Skipped;
                    }
                    // The wait happens even when this attempt is about to return. For example, a
                    // Failed result with MinutesToWait 5 on a middle attempt sleeps five minutes
                    // before the next try.
                    if (operationResult.MinutesToWait > 0 && operationResult.Status != RevisionUploadStatus.Skipped)
                    {
                        _ErrorManager.Sleep(TimeSpan.FromMinutes(operationResult.MinutesToWait));
                    }
                    // Only the default branch of UpdateRevisionStatus returns false. Failed,
                    // Delayed and Cancelled results on non-final attempts therefore loop again.
                    if (updateRevisionStatus)
                        return operationResult.Status;
                }

                // The last attempt always makes UpdateRevisionStatus return true, so this line is
                // reached only when attemptCount is zero or less.
                return RevisionUploadStatus.Failed;
            }
            catch 
            {
                // Any exception leaves the revision Released instead of stuck in InProgress, and
                // the caller still receives the exception.
                MarkRevisionAsDelayed(revision, true);

                throw;
            }
        }

        /// <summary>
        /// Results that end the upload for this revision release the temp files. Cancelled,
        /// NotStarted and any unlisted status keep them.
        /// </summary>
        private bool NeedDropTempFiles(UploadStatusAndReason statusAndFailReason)
        {
            switch (statusAndFailReason.Status)
            {
                case RevisionUploadStatus.Successful:
                case RevisionUploadStatus.Conflict:
                case RevisionUploadStatus.Skipped:
                    return true;
                case RevisionUploadStatus.Failed:
                case RevisionUploadStatus.Delayed:
                default:
                    return false;
            }
        }

        /// <summary>
        /// Returns true when the result is final and StartUpload should return it, and false when
        /// another attempt should follow.
        /// </summary>
        private bool UpdateRevisionStatus(LocalRevisionInfo revision, UploadStatusAndReason uploadStatusObject, bool lastAttempt)
        {
            if (uploadStatusObject.Status == RevisionUploadStatus.Successful)
            {
                MarkAsSuccessful(revision);
                return true;
            }

            // Any status other than Successful on the final attempt releases the revision,
            // whatever the uploader reported.
            if (lastAttempt)
            {
                MarkRevisionAsDelayed(revision, true);
                return true;
            }

            // The Successful case below is never reached, because success is handled above.
            switch (uploadStatusObject.Status)
            {
                case RevisionUploadStatus.Skipped:
                    MarkRevisionAsSkipped(revision);
                    return true;
                case RevisionUploadStatus.Conflict:
                    MarkAsRevisionCorrupted(revision);
                    return true;
                case RevisionUploadStatus.Successful:
                    MarkAsSuccessful(revision);
                    return true;
                case RevisionUploadStatus.NotStarted:
                    MarkRevisionAsDelayed(revision, false);
                    return true;
                // Covers Failed, Delayed, Cancelled and any other status. The revision is parked
                // as Delayed, and false asks the caller to retry.
                default:
                    MarkRevisionAsDelayed(revision, false);
                    return false;
            }
        }

        /// <summary>
        /// NotStarted and unlisted statuses register no event. Failure-like statuses are skipped
        /// when the result asks to suppress error registration.
        /// </summary>
        private void RegisterEvent(LocalRevisionInfo revision, UploadStatusAndReason uploadStatusObject, UploadStorageType locationType)
        {
            switch (uploadStatusObject.Status)
            {
                case RevisionUploadStatus.Successful:
                    RegisterSuccessfulEvent(revision, locationType);
                    break;
                case RevisionUploadStatus.Skipped:
                    RegisterSkippedEvent(revision, uploadStatusObject.EventId);
                    break;
                case RevisionUploadStatus.Failed:
                case RevisionUploadStatus.Delayed:
                case RevisionUploadStatus.Conflict:
                case RevisionUploadStatus.Cancelled:
                    if (!uploadStatusObject.SupressErrorRegistration)
                        RegisterFailedEvent(uploadStatusObject.EventId, revision);
                    break;
            }
        }

        private void MarkRevisionAsInProgress(LocalRevisionInfo revision)
        {
            // An upload that starts from NotStarted counts as a first upload.
            // RegisterSuccessfulEvent uses this flag to decide whether to dismiss old errors.
            _FirstAttemptUpload |= revision.UploadLocation.UploadStatus == UploadStatus.NotStarted;

            revision.UploadLocation.UploadStatus = UploadStatus.InProgress;
            // Stored in local time, like the other timestamps written by this class.
            revision.UploadLocation.StartUploadTS = new DateTimeController(DateTime.Now);
            _SettingsStorage.Revisions.Update(revision, true);
            NotifyServiceManagerHasChanges(revision);
        }

        /// <summary>
        /// Sets FinishUploadTS, which RegisterSuccessfulEvent later uses as the event date.
        /// </summary>
        private void MarkAsSuccessful(LocalRevisionInfo revision)
        {
            revision.UploadLocation.UploadStatus = UploadStatus.Completed;
            revision.UploadLocation.FinishUploadTS = new DateTimeController(DateTime.Now);
            _SettingsStorage.Revisions.Update(revision, true);
            NotifyServiceManagerHasChanges(revision);
        }

        /// <summary>
        /// Marks both the backup and its upload as Failed, so a conflict fails the revision as a
        /// whole and not just this upload.
        /// </summary>
        private void MarkAsRevisionCorrupted(LocalRevisionInfo revision)
        {
            _ErrorManager.Log("An error occurred when attempting to prepare for upload the {0}.{1} database backup created on " +
                              "{2} stored in {3}. Revision marked as failed.",
                              revision.Instance, revision.Database, revision.StartCreateTS.Local, revision.FileName);

            revision.BackupStatus = BackupStatus.Failed;
            revision.UploadLocation.UploadStatus = UploadStatus.Failed;
            _SettingsStorage.Revisions.Update(revision, true);
            NotifyServiceManagerHasChanges(revision);
        }

        /// <summary>
        /// Passing true stores Released, used on the final attempt and on exceptions. Passing false
        /// stores Delayed, used between retries.
        /// </summary>
        internal void MarkRevisionAsDelayed(LocalRevisionInfo revision, bool releaseRevision)
        {
            if (releaseRevision)
                revision.UploadLocation.UploadStatus = UploadStatus.Released;
            else
                revision.UploadLocation.UploadStatus = UploadStatus.Delayed;
            _SettingsStorage.Revisions.Update(revision, true);
            _ErrorManager.Log("The {0}.{1} database backup. Status is {2}.", revision.Instance, revision.Database, revision.UploadLocation.UploadStatus);
            NotifyServiceManagerHasChanges(revision);
        }

        /// <summary>
        /// The skip is delegated to the revisions store together with the location id and the
        /// database list. The in-memory revision fields are not changed here.
        /// </summary>
        private void MarkRevisionAsSkipped(LocalRevisionInfo revision)
        {
            _ErrorManager.Log("Revision will be skipped.\nRevision Id: {0}", revision.Guid);
            _SettingsStorage.Revisions.SkipRevision(revision.Guid, revision.UploadLocation.LocationId, _SettingsStorage.Databases);
            NotifyServiceManagerHasChanges(revision);
        }

        /// <summary>
        /// The event id depends on the storage type. The event date falls back to DateTime.MinValue
        /// when the revision has no upload locations.
        /// </summary>
        private void RegisterSuccessfulEvent(LocalRevisionInfo revision, UploadStorageType locationType)
        {        
            EventId eventId;
            switch (locationType)
            {
                case UploadStorageType.Auto:
                    eventId = EventId.LocalBackupSucceded;
                    break;
                case UploadStorageType.Cloud:
                    eventId = EventId.SuccessEventCopyIntoCloud;
                    break;
                // Types other than Auto and Cloud throw. This happens after the revision was
                // already saved as Completed.
                default:
                    throw new NotSupportedException(locationType.ToString());
            }
           
            //Get date time for event
            DateTime eventDateTime;
            if (revision.UploadLocations.Length == 0)
                eventDateTime = DateTime.MinValue;
            else
                eventDateTime = revision.UploadLocation.FinishUploadTS.Local;

            EventsInfo evUploadSucceed = new EventsInfo
            {
                EventId = eventId,
                RevisionId = revision.Id,
                Revision = revision,
                Message = null,
                Action = ActionType.UPLOAD,
                Severity = EventsType.Success,
                Date = new DateTimeController(eventDateTime)
            };
            _SettingsStorage.Events.RegisterEvent(evUploadSucceed);
			
            bool dismissNotifications;
            // Earlier upload errors are dismissed for re-uploads, or for first uploads whose
            // server validation reached Revision3TagValidated. Otherwise they are dismissed only
            // before a fixed cutoff date.
            if (!_FirstAttemptUpload || (revision.HasRev2Loc && revision.UploadLocation.ValidationStatusOnServer == ValidationStatus.Revision3TagValidated))
                dismissNotifications = true;
            else if (DateTime.UtcNow < new DateTime(2013, 9, 18))
                dismissNotifications = true;
            else
                dismissNotifications = false;
            
            // Clears the database's stored upload errors, then asks the GUI to reload its
            // last-errors view.
            if (dismissNotifications)
            {
                _SettingsStorage.LastErrors.DismissUploadErrors(revision.DatabaseId);
                ServiceManager.InstGuiStateSaver.SetGuiState(EGuiState.InvalidateLastErrors);
            }
        }

        /// <summary>
        /// Reinit events are dropped without any record.
        /// </summary>
        private void RegisterFailedEvent(EventId eventId, LocalRevisionInfo revision)
        {
            if (eventId == EventId.FailEventReinitRevUploading)
                return;
            // Listener text is attached only to event ids that EventIdInformer marks as using an
            // extra message.
            string additionalMessage = EventIdInformer.IsUseAdditionalMessage(eventId) ? _ErrorListener.Error : null;
            EventsInfo evFailInfo = new EventsInfo
            {
                EventId = eventId,
                RevisionId = revision.Id,
                Revision = revision,
                Message = additionalMessage,
                Action = ActionType.UPLOAD,
                Severity = EventsType.Fail,
                Date =  new DateTimeController(DateTime.Now)
            };
            _SettingsStorage.Events.RegisterEvent(evFailInfo);
        }

        /// <summary>
        /// A skip is stored with Fail severity and no message. The event id comes from the upload
        /// result.
        /// </summary>
        private void RegisterSkippedEvent(LocalRevisionInfo revision, EventId eventId)
        {
            string additionalMessage = null;
            EventsInfo evSkippedInfo = new EventsInfo
            {
                EventId = eventId,
                Message = additionalMessage,
                RevisionId = revision.Id,
                Revision = revision,
                Date = new DateTimeController(DateTime.Now),
                Action = ActionType.UPLOAD,
                Severity = EventsType.Fail
            };
            _SettingsStorage.Events.RegisterEvent(evSkippedInfo);
        }

        /// <summary>
        /// Looks up the revision's database to pass both its instance id and database id, so the
        /// GUI can refresh that entry in the instances list.
        /// </summary>
        private void NotifyServiceManagerHasChanges(LocalRevisionInfo revision)
        {
            DatabaseInfo db = _SettingsStorage.Databases.GetDatabaseBy(revision.DatabaseId);
            ServiceManager.InstGuiStateSaver.SetGuiState(EGuiState.InstancesListChanged, db.InstanceId, db.Id);
        }
    }
}

/*
 * Uploads stored backup revisions to the cloud storage and records the outcome of each one.
 * UploadNextRevision first resumes a revision that storage reports as in progress; otherwise it
 * keeps asking storage for a revision while it excludes the database ids collected in a skip list.
 * UploadRevision checks that the revision is not older than the last one uploaded for its
 * database, marks it InProgress, calls Uploader with retries, and then saves a final status,
 * raises GUI change flags and records an event. The error listener registered in the constructor
 * supplies the error text that failure events carry.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using TalreRix.AgentBLL.DAL;
using TalreRix.AgentBLL.EventLogs;
using TalreRix.AgentBLL.OutputListeners;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.ErrorListeners;
using TalreRix.RepositoryBLL.Utils;
using TalreRix.SharedLocalBLL;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.StorageSharedTypes;
using UMS.Rest.Agent;
using UMS.SharedTypes;
using TalreRix.AgentBLL.Providers;
using UploadStatus = TalreRix.SharedLocalBLL.DAL.UploadStatus;

namespace TalreRix.AgentBLL.Uploading
{
    public class UploadStarter
    {
        /// <summary>
        /// Cached revision list, loaded in the constructor and reloaded by GetNextUploadRevision.
        /// HasDelayedRevisions and FilterUploadOnlyLastRevision read this cache, not storage.
        /// </summary>
        private List<LocalRevisionInfo> Revisions;

        private readonly Uploader _Uploader;
        private readonly SettingsStorage _SettingsStorage;
        private readonly IErrorManager _ErrorManager;
        /// <summary>
        /// Registered on the error manager in the constructor. Both are cleared before each upload,
        /// so the Error text put into failed and ForbiddenByStrategy events comes from that upload
        /// only.
        /// </summary>
        private readonly OperationErrorListener _ErrorListener;
        private readonly UploadProgressState UploadProgress;

        /// <summary>
        /// Set only on the loop path of UploadNextRevision; resuming an in-progress revision leaves
        /// it unchanged.
        /// </summary>
        public string ProcessedFileName { get; private set; }

        public bool UploadOnlyLastRevision {
            get { return _SettingsStorage.UploadOnlyLastRevision; }
        }

        public UploadStarter(SettingsStorage settingsStorage, IErrorManager errorManager)
        {
            UploadProgress = UploadProgressState.GetSingletonProgress();


            _SettingsStorage = settingsStorage;
            Revisions = _SettingsStorage.Revisions.GetRevisions(true);

            _ErrorManager = errorManager;
            _ErrorListener = new OperationErrorListener();
            _ErrorManager.AddListener(_ErrorListener);

            // The Uploader gets the same progress singleton that UploadRevision starts and
            // finishes around each upload.
            _Uploader = new Uploader(_ErrorManager, settingsStorage, new CloudServiceFactory(_ErrorManager), new AgentUmsAdapterFactory()) { UploadProgress = UploadProgress };
        }

        /// <summary>
        /// Returns true only when a revision found in progress uploads with Ok. The loop path
        /// returns false once storage offers no further revision, however many uploads succeeded in
        /// it.
        /// </summary>
        public bool UploadNextRevision()
        {
            _ErrorManager.Log("GetRevisionForUploadInProgress-start");
            var revision = _SettingsStorage.Revisions.GetRevisionForUploadInProgress();
            _ErrorManager.Log("GetRevisionForUploadInProgress-end");
            if (revision != null)
            {
                return UploadRevision(revision) == RevisionUploadStatus.Ok;
            }

            RevisionUploadStatus result;
            var skippedDatabases = new List<int>();
            // Loops until storage has no candidate left: quota failures move on to a revision of
            // another database, successes keep the same database eligible while nothing is skipped,
            // and any other outcome excludes that database for the rest of this call.
            while (true)
            {
                _ErrorManager.Log("GetRevisionForUpload-start");
                // The skip list grows within this call only; each call starts with it empty.
                revision = _SettingsStorage.Revisions.GetRevisionForUpload(skippedDatabases);
                _ErrorManager.Log("GetRevisionForUpload-end");

                if (revision == null)
                    return false;

                ProcessedFileName = revision.FileName;
                result = UploadRevision(revision);
                // if quota exceeded, find another revision
                if (result == RevisionUploadStatus.QuotaExceeded)
                {
                    skippedDatabases.Add(revision.DatabaseId);
                    continue;
                }

                // if file was uploaded correctly and nothing was skipped yet, find this database in the next iteration
                if (result == RevisionUploadStatus.Ok)
                {
                    // Example: database A succeeds with an empty list and can be offered again. B
                    // then hits the quota and is added. If A succeeds after that, A is added too,
                    // because the list is no longer empty.
                    if (skippedDatabases.Count <= 0)
                        continue;
                }

                // in other cases don't find this database
                skippedDatabases.Add(revision.DatabaseId);
            }
        }

        /// <summary>
        /// Returns the uploader's final status, or returns UploadAlreadyExceeded without calling
        /// the uploader when the revision is too old.
        /// </summary>
        public virtual RevisionUploadStatus UploadRevision(LocalRevisionInfo revision)
        {
            _ErrorManager.Log("GetLastUploadedRevision-start");
            var lastUploadedRevision = _SettingsStorage.Revisions.GetLastUploadedRevision(revision.DatabaseId);
            _ErrorManager.Log("GetLastUploadedRevision-end");
            // Creation times are compared in UTC. A revision created strictly before the last
            // uploaded one of the same database is skipped with BackupTooOld; equal times go on to
            // upload.
            if (lastUploadedRevision != null && lastUploadedRevision.StartCreateTS.Utc > revision.StartCreateTS.Utc)
            {
                MarkRevisionAsSkipped(revision);
                RegisterSkippedEvent(revision, RepoFailReason.BackupTooOld);
                return RevisionUploadStatus.UploadAlreadyExceeded;
            }

            // The InProgress state is saved before the upload starts, and this is the state
            // UploadNextRevision looks for first.
            MarkRevisionAsInProgress(revision);
            if (UploadProgress != null)
                UploadProgress.Start(revision);


            // prepare for logging errors
            _ErrorManager.Clear();
            _ErrorListener.Clear();

            // AttemptCount is the total number of calls allowed for FailWithAttempts. With 3, the
            // first two failures retry and the third gives up and delays the revision; with 0 or
            // 1, the first failure gives up.
            var attemptsLeft = _SettingsStorage.AttemptCount;
            UploadStatusAndReason uploadResult;
            // The loop repeats only through the continue in FailWithAttempts; every other status
            // reaches the break after the switch.
            while (true)
            {
                uploadResult = _Uploader.StartUpload(revision);
                switch (uploadResult.Status)
                {
                    // No retry here: the revision is delayed at once.
                    case RevisionUploadStatus.FailWithoutAttempts:
                        MarkDbRevisionsAsDelayed(revision);
                        RegisterFailedEvent(uploadResult.FailReason, revision);
                        break;
                    case RevisionUploadStatus.FailWithAttempts:
                        attemptsLeft--;
                        if (attemptsLeft > 0)
                            continue;
                        MarkDbRevisionsAsDelayed(revision);
                        RegisterFailedEvent(uploadResult.FailReason, revision);
                        break;
                    // A corrupted revision is recorded as a failed backup and is taken out of
                    // further uploads.
                    case RevisionUploadStatus.FailRevisionCorrupted:
                        MarkAsRevisionCorrupted(revision);
                        RegisterFailedEvent(uploadResult.FailReason, revision);
                        break;
                    case RevisionUploadStatus.UploadAlreadyExceeded:
                        MarkRevisionAsSkipped(revision);
                        RegisterSkippedEvent(revision, uploadResult.FailReason);
                        break;
                    // UploadNextRevision reacts to this returned status by excluding the database
                    // and trying another one.
                    case RevisionUploadStatus.QuotaExceeded:
                        MarkRevisionAsPending(revision);
                        RegisterFailedEvent(uploadResult.FailReason, revision);
                        break;
                    case RevisionUploadStatus.Ok:
                        MarkAsSuccessful(revision);
                        RegisterSuccessfulEvent(revision);
                        break;
                }
                break;
            }

            // Finish runs once per upload, after all retries, whatever the final status.
            if (UploadProgress != null)
                UploadProgress.Finish();

            return uploadResult.Status;
        }

        /// <summary>
        /// Each Mark method sets the revision's fields, saves the revision through storage and then
        /// raises the GUI change flags.
        /// </summary>
        private void MarkRevisionAsPending(LocalRevisionInfo revision)
        {
            _ErrorManager.Log("The {3} attempt(s) to upload to the Cloud Storage the {1}.{2} database backup were unsuccessful.", revision.Guid, revision.Instance, revision.Database, _SettingsStorage.AttemptCount);
            revision.UploadStatus = UploadStatus.Pending;
            _SettingsStorage.Revisions.Update(revision);
            NotifyServiceManagerHasChanges(revision);
        }

        private void MarkRevisionAsSkipped(LocalRevisionInfo revision)
        {
            _ErrorManager.Log("The multiple attempts to upload to the Cloud Storage the {1}.{2} database backup was unsuccessful. Revision will be skipped.\nRevision Id: {0}", revision.Guid, revision.Instance, revision.Database);
            revision.UploadStatus = UploadStatus.Skipped;
            // Skipping also clears NeedUpload, which Pending and Delayed leave as they are.
            revision.NeedUpload = false;
            _SettingsStorage.Revisions.Update(revision);
            NotifyServiceManagerHasChanges(revision);
        }

        /// <summary>
        /// Picks from a freshly loaded list: first any InProgress revision, then a Pending one
        /// whose instance and database have no Delayed revision, then any Delayed one; it returns
        /// null if none match. With A.db1 both Pending and Delayed and B.db2 Pending, B.db2 is
        /// returned.
        /// </summary>
        private LocalRevisionInfo GetNextUploadRevision()
        {
            Revisions = _SettingsStorage.Revisions.GetRevisions(true);

            if (Revisions.Count == 0)
            {
                _ErrorManager.Log("0 database backup(s) for upload were found.");
                return null;
            }

            if (UploadOnlyLastRevision && Revisions.Count > 1)
            {
                FilterUploadOnlyLastRevision();
                // Reloaded so that the count and the passes below reflect what the filter saved.
                Revisions = _SettingsStorage.Revisions.GetRevisions(true);

                if (Revisions.Count == 0)
                {
                    _ErrorManager.Log("0 database backup(s) for upload were found.");
                    return null;
                }
            }

            _ErrorManager.Log("{0} database backup(s) for upload were found.", Revisions.Count);

            foreach (LocalRevisionInfo revision in Revisions)
            {
                if (revision.UploadStatus == UploadStatus.InProgress)
                    return revision;
            }

            foreach (LocalRevisionInfo revision in Revisions)
            {
                if (revision.UploadStatus == UploadStatus.Pending
                    && !HasDelayedRevisions(revision.Instance, revision.Database))
                    return revision;
            }

            foreach (LocalRevisionInfo revision in Revisions)
            {
                if (revision.UploadStatus == UploadStatus.Delayed)
                    return revision;
            }

            return null;
        }

        /// <summary>
        /// Orders by UTC upload start. A null first argument sorts first, even against another
        /// null.
        /// </summary>
        private static int CompareByStartUploadDate(LocalRevisionInfo r1, LocalRevisionInfo r2)
        {
            if (r1 == null)
                return -1;
            if (r2 == null)
                return 1;
            return r1.StartUploadTS.Utc.CompareTo(r2.StartUploadTS.Utc);
        }

        /// <summary>
        /// Clears NeedUpload on every entry that has a later entry with the same instance and
        /// database, compared case-insensitively, so only the last one in list order keeps the
        /// flag. For A.db1, B.db2, a.DB1, only the first entry is cleared.
        /// </summary>
        private void FilterUploadOnlyLastRevision()
        {
            for (int i = 0; i < Revisions.Count - 1; i++)
            {
                for (int j = i + 1; j < Revisions.Count; j++)
                {
                    if (String.Compare(Revisions[i].Instance, Revisions[j].Instance, true) == 0
                        && String.Compare(Revisions[i].Database, Revisions[j].Database, true) == 0)
                    {
                        Revisions[i].NeedUpload = false;
                        _SettingsStorage.Revisions.Update(Revisions[i]);
                        break;
                    }
                }
            }
        }

        private void MarkRevisionAsInProgress(LocalRevisionInfo revision)
        {
            _ErrorManager.Log("Starting upload to the Cloud Storage database {2} on the {1} server.\nRevision Id: {0}", revision.Guid, revision.Instance, revision.Database);
            revision.UploadStatus = UploadStatus.InProgress;
            revision.StartUploadTS = new DateTimeController(DateTime.Now);
            _SettingsStorage.Revisions.Update(revision);
            NotifyServiceManagerHasChanges(revision);
        }

        private void MarkAsSuccessful(LocalRevisionInfo revision)
        {
            revision.UploadStatus = UploadStatus.Successful;
            revision.FinishUploadTS = new DateTimeController(DateTime.Now);
            _SettingsStorage.Revisions.Update(revision);
            NotifyServiceManagerHasChanges(revision);
        }

        /// <summary>
        /// Only the given revision's status changes. While it stays Delayed, GetNextUploadRevision
        /// passes over Pending revisions of the same instance and database.
        /// </summary>
        private void MarkDbRevisionsAsDelayed(LocalRevisionInfo revision)
        {
            _ErrorManager.Log("The {3} attempt(s) to upload to the Cloud Storage the {1}.{2} database backup were unsuccessful.", revision.Guid, revision.Instance, revision.Database, _SettingsStorage.AttemptCount);
            revision.UploadStatus = UploadStatus.Delayed;
            _SettingsStorage.Revisions.Update(revision);
            NotifyServiceManagerHasChanges(revision);
        }

        private void MarkAsRevisionCorrupted(LocalRevisionInfo revision)
        {
            _ErrorManager.Log("An error occurred when attempting to prepare for upload the {0}.{1} database backup created at {2} stored in {3}. Revision marked as failed.", revision.Instance, revision.Database, revision.StartCreateTS.Local, revision.FileName);

            revision.BackupStatus = BackupStatus.BackupFailed;
            revision.UploadStatus = UploadStatus.Skipped;
            revision.NeedUpload = false;
            _SettingsStorage.Revisions.Update(revision);
            NotifyServiceManagerHasChanges(revision);
        }

        private bool HasDelayedRevisions(string instance, string database)
        {
            // Reads the cached Revisions, so it sees storage as of the last reload.
            foreach (LocalRevisionInfo revisionFromAgent in Revisions)
            {
                if (String.Compare(revisionFromAgent.Instance, instance, true) == 0
                    && String.Compare(revisionFromAgent.Database, database, true) == 0
                    && revisionFromAgent.UploadStatus == UploadStatus.Delayed)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Looks the database up by id, then raises an instance-wide change flag followed by one
        /// scoped to that instance and database.
        /// </summary>
        private void NotifyServiceManagerHasChanges(LocalRevisionInfo revision)
        {
            DatabaseInfo db = _SettingsStorage.Databases.GetDatabaseBy(revision.DatabaseId);
            ServiceManager.InstGuiStateSaver.SetGuiState(EGuiState.InstancesGUIChanged);
            ServiceManager.InstGuiStateSaver.SetGuiState(EGuiState.DatabasesGUIChanged, db.InstanceId, db.Id);
        }

        /// <summary>
        /// The event is dated with FinishUploadTS, so MarkAsSuccessful must run before this call,
        /// as it does in UploadRevision. The Windows event log entry is written whatever
        /// RegisterEvent returns.
        /// </summary>
        private void RegisterSuccessfulEvent(LocalRevisionInfo revision)
        {
            string message = string.Format("The {1}.{2} database uploaded to the Cloud Storage.", revision.Guid, revision.Instance, revision.Database);
            var EventParam = new EventsInfo()
            {
                RevisionId = revision.Id,
                Message = message,
                Action = ActionType.Upload,
                EventType = EventsType.Informational,
                Date = new DateTimeController(revision.FinishUploadTS.Local)
            };
            _SettingsStorage.Events.RegisterEvent(EventParam);
            AgentEventLog.Inst.WriteEntry(message, EventLogEntryType.Information, EventId.UploadSuccess, TaskCategory.Upload);
        }

        private void RegisterFailedEvent(RepoFailReason failReason, LocalRevisionInfo revision)
        {
            // The message carries the fail reason and the listener's collected error text,
            // separated by a line break.
            string message = string.Format("An error occurred while attempting to upload to the Cloud Storage database {2} on the {1} server\r\nRevision Id: {0}\r\n{3}"
                , revision.Guid
                , revision.Instance
                , revision.Database
                , failReason + "\r\n" + _ErrorListener.Error
            );
            var EventParam = new EventsInfo()
                                 {
                                     RevisionId = revision.Id,
                                     Message = message,
                                     Action = ActionType.Upload,
                                     EventType = EventsType.Warning,
                                     Date = new DateTimeController(DateTime.Now)
                                 };

            bool result = _SettingsStorage.Events.RegisterEvent(EventParam);
            // The Windows event log entry is written only when the event was stored.
            if (result)
            {
                AgentEventLog.Inst.WriteEntry(message, EventLogEntryType.Warning, EventId.UploadFailed, TaskCategory.Upload);
            }
        }

        private void RegisterSkippedEvent(LocalRevisionInfo revision, RepoFailReason failReason)
        {
            string message;
            switch (failReason)
            {
                case RepoFailReason.QuotaUploadFrequency:
                    message = string.Format("The backup of the {0}.{1} database created at {2} will be skipped, because upload frequency quota was exceeded.", revision.Instance, revision.Database, revision.StartCreateTS.Local);
                    break;
                case RepoFailReason.QuotaSqlServers:
                    message = string.Format("The backup of the {0}.{1} database created at {2} will be skipped, because SQL Server quantity quota was exceeded.", revision.Instance, revision.Database, revision.StartCreateTS.Local);
                    break;
                case RepoFailReason.QuotaDatabases:
                    message = string.Format("The backup of the {0}.{1} database created at {2} will be skipped, because database quantity quota was exceeded.", revision.Instance, revision.Database, revision.StartCreateTS.Local);
                    break;
                case RepoFailReason.BackupTooOld:
                    message = string.Format("The backup of the {0}.{1} database created at {2} will be skipped, because more recent backup is uploaded to the Cloud Storage.", revision.Instance, revision.Database, revision.StartCreateTS.Local);
                    break;
                case RepoFailReason.ForbiddenByStrategy:
                    // ForbiddenByStrategy uses the listener's error text as the whole message.
                    message = _ErrorListener.Error;
                    break;
                default:
                    // Any reason other than the five above throws NotSupportedException before an
                    // event is recorded.
                    throw new NotSupportedException(failReason.ToString());
            }

            var eventParam = new EventsInfo
            {
                Message = message,
                RevisionId = revision.Id,
                Date = new DateTimeController(DateTime.Now),
                Action = ActionType.Upload,
                EventType = EventsType.Warning
            };
            var result = _SettingsStorage.Events.RegisterEvent(eventParam);
            if (result)
            {
                AgentEventLog.Inst.WriteEntry(message, EventLogEntryType.Warning, EventId.UploadFailed, TaskCategory.Upload);
            }
        }
    }
}

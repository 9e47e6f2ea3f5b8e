/*
 * Carries out uploads for one thread owned by UploadThreadManager. The constructor builds a
 * registry that maps the cloud storage type to a cloud uploader and the AzureIIS type to an FTP
 * uploader, and wraps it in UploadEventDbRegistrator. DoWork loops: it takes the next revision not
 * on the manager's black list, occupies its database, uploads through the registrator by the
 * location's storage type, and reports the outcome to the manager. The loop ends only when the
 * manager's AfterUpload says so.
 */
using System;
using TalreRix.AgentBLL.DAL;
using TalreRix.AgentBLL.Uploading;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.SharedLocalBLL;
using TalreRix.AgentBLL.Uploading.Ftp;
using TalreRix.SharedLocalBLL.Features;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.SharedLocalBLL.Downloading;

namespace TalreRix.AgentBLL.Uploading
{
    public class UploadThreadWorker
    {
        protected readonly int ThreadId;
        private readonly UploadThreadManager _ThreadManager;
        private LockedDbInfoCollector _LockedDbInfoCollector;
        private readonly SettingsStorage _SettingsStorage;

        private readonly UploadEventDbRegistrator _DbProxy;
        private readonly IErrorManager _ErrorManager;

        public UploadThreadWorker(SettingsStorage settings, FeaturesManager featureManager, IErrorManager errorManager, LockedDbInfoCollector lockedDbInfoCollector, UploadThreadManager threadManager, int threadId)
        {
            this.ThreadId = threadId;
            this._ThreadManager = threadManager;
            this._LockedDbInfoCollector = lockedDbInfoCollector;
            this._SettingsStorage = settings;

            this._ErrorManager = errorManager;

            var uploadersRegistry = new RevUploaderRegistry();

            var cloudUploader = new FacadeCloudUploader(this._ErrorManager, settings, featureManager, new CloudServiceFactory(this._ErrorManager), new AgentUmsAdapterFactory());
            // A web error in the cloud uploader signals the manager's event. That restarts Run's
            // timeout, so it holds off starting an extra thread.
            cloudUploader.OnWebException += (sender, e) => this._ThreadManager.EventUploadStateChanged.Set();
            uploadersRegistry.AddUploader(UploadStorageType.CloudStorage, cloudUploader);
            
            var ftp = new FtpUploader(this._ErrorManager, this._SettingsStorage);
            uploadersRegistry.AddUploader(UploadStorageType.AzureIIS, ftp);
            
            _DbProxy = new UploadEventDbRegistrator(settings, errorManager, uploadersRegistry);
        }

        public void DoWork()
        {
            for (; ; )
            {
                try
                {
                    // Marks this thread as busy so that AfterUpload calls from other threads see a
                    // recent start.
                    _ThreadManager.BeforeUpload(ThreadId);
                    var uploaded = UploadNextRevision();
                    // After a failed or empty attempt, wait one UploadErrorTimeout before asking
                    // for another revision.
                    if (!uploaded)
                        _ErrorManager.Sleep(this._ThreadManager.UploadErrorTimeout);

                    // This is the only way out of the loop.
                    var continue_ = _ThreadManager.AfterUpload(ThreadId);
                    if (!continue_)
                        break;
                }
                catch (System.Threading.ThreadAbortException)
                {
                }
                catch (Exception ex)
                {
                    // Other exceptions are logged as critical, and the loop goes straight to the
                    // next attempt without the sleep or AfterUpload.
                    _ErrorManager.AddError(ErrorSeverityType.Сritical, ex);
                }
            }
        }

        /// <returns>true-success, false-fail</returns>
        protected virtual bool UploadNextRevision()
        {
            //получить ревизию
            _ErrorManager.Log("GetRevisionForUpload-start");
            // Revisions for the black-listed database/location pairs are held back from selection.
            var revision = _SettingsStorage.Revisions.GetRevisionForUpload2(this._ThreadManager.GetBlackList());
            _ErrorManager.Log("GetRevisionForUpload-end");
            // With nothing left to upload, the black list is cleared so delayed databases are
            // offered again on the next pass, and the caller sleeps.
            if (revision == null)
            {
                _ThreadManager.ResetBlackList();
                return false;
            }
            var status = UploadRevision(revision);
            this._ThreadManager.RegisterDbUploadResult(revision.DatabaseId, revision.UploadLocation.LocationId, status);
            // A local error counts as handled, so no sleep follows. Delayed and the other statuses
            // count as failures.
            return status == RevisionUploadStatus.Success || status == RevisionUploadStatus.SkipByLocalError;
        }

        private RevisionUploadStatus UploadRevision(LocalRevisionInfo revision)
        {
            // The lock owner ID is derived from this thread's number.
            var threadId = LockedDbInfoCollector.GetUploaderBlockerId(this.ThreadId);
            var needUnlock = true;
            try
            {
                if (_LockedDbInfoCollector != null)
                {
                    var lockReason = _LockedDbInfoCollector.OccupyDb(threadId, revision.Instance, revision.Database, revision.FileName, ThreadType.Upload);
                    //Если блокировка не удалась, то ничего не делаем, чтобы следующий тред не смог взять ту же базу.
                    if (lockReason != LockFailReason.None)
                    {
                        // A database held by another thread is marked delayed. The Delayed result
                        // makes the manager black-list the pair until a clear.
                        _DbProxy.MarkRevisionAsDelayed(revision, true);
                        return RevisionUploadStatus.Delayed;
                    }
                }

                var locations = this._SettingsStorage.UploadLocations.GetUploadLocations();
                BaseUploadStorage location;
                // An unknown location ID skips the revision as a local error.
                if (!locations.TryGetValue(revision.UploadLocation.LocationId, out location))
                {
                    this._ErrorManager.AddError("Location with id={0} was not found.", revision.UploadLocation.LocationId);
                    return RevisionUploadStatus.SkipByLocalError;
                }

                var result = _DbProxy.StartUpload(revision, location.Type);
                return result;

            }
            finally
            {
                // needUnlock is always true, so the database release runs on every exit path,
                // exceptions included.
                if (needUnlock)
                {
                    if (_LockedDbInfoCollector != null)
                        _LockedDbInfoCollector.ReleaseDb(threadId, revision.Instance, revision.Database, revision.FileName, ThreadType.Upload);
                }
            }
        }
        /// <summary>
        /// Forwards to the uploader currently held by the registrator.
        /// </summary>
        public void BreakAndSkip()
        {
            this._DbProxy.Uploader.BreakAndSkip();
        }

        /// <summary>
        /// Returns Guid.Empty when there is no uploader or it has no revision, so BreakAndSkip
        /// never matches such a worker.
        /// </summary>
        public Guid RevisionId
        {
            get
            {
                if (this._DbProxy == null || this._DbProxy.Uploader == null || this._DbProxy.Uploader.RevisionInfo == null)
                    return Guid.Empty;
                return this._DbProxy.Uploader.RevisionInfo.Guid;
            }
        }

    }
}

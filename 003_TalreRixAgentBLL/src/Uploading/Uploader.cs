/*
 * Uploads one locally stored backup revision to the cloud repository and turns the outcome into a
 * RevisionUploadStatus. StartUpload runs StartUpload_Body, whose steps must run in order, because
 * each one fills fields that later steps read. FindRevision loads the revision and its headers
 * from the local file; ConnectToUms gets a session key and service URLs and creates RepoService;
 * pending checksums are sent. Then the server prepares the upload, the hash list is downloaded,
 * the revision is thinned, the revision is started with a block count, and RevisionDataSender
 * sends the data. A failure that asks for rollback makes StartUpload roll the server revision
 * back.
 */
using System;
using System.IO;
using System.Threading;
using TalreRix.AgentBLL.DalFactories.SpecificWorkers;
using TalreRix.AgentBLL.Interfaces;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Domain;
using TalreRix.RepositoryBLL.Domain.Client;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.RepoSections;
using TalreRix.SharedLocalBLL;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.StorageSharedTypes;
using Revision = TalreRix.RepositoryBLL.Domain.Revision;
using UploadStatus = TalreRix.StorageSharedTypes.UploadStatus;

namespace TalreRix.AgentBLL.Uploading
{
    public class Uploader : ServiceRequestExecutor
    {
        /// <summary>
        /// Upper limit, in minutes, for the back-off after failed UMS connections.
        /// </summary>
        const int I_MAX_UMS_TIMEOUT = 60;
        private IRepositoryService RepoService;
        private RevisionThinnerManager _RevisionThinnerManager;
        private Guid _SessionKey;
        private string RepositoryServiceUrl;
        private string RepositoryUploadUrl;

        /// <summary>
        /// Set only when a UMS connection succeeds, and passed on to the hash list download.
        /// </summary>
        public bool IsFirstRevisionOnUms;
        /// <summary>
        /// Chooses whether block counts and progress come from the server's saved state or from
        /// this run's thinning.
        /// </summary>
        private bool ResumeUpload;
        private readonly ICloudServiceFactory ServiceFactory;
        private readonly IAgentUmsAdapterFactory UmsAdapterFactory;
        private string PassPhrase;
        private RepositoryCode.StorageInfo RepoHeader;
        private Revision RevisionForUpload;
        private RevHeader LocalRevHeader;
        private long BackupSize;
        private LocalRevisionInfo _LocalRevisionInfo;


        public Uploader(IErrorManager errorManager, DAL.SettingsStorage settingsStorage, ICloudServiceFactory serviceFactory, IAgentUmsAdapterFactory umsAdapterFactory) : base(errorManager, settingsStorage)
        {
            ServiceFactory = serviceFactory;
            UmsAdapterFactory = umsAdapterFactory;
        }

        /// <summary>
        /// Counts UMS connection failures in a row over all StartUpload calls on this instance; a
        /// success sets it back to zero.
        /// </summary>
        private int UmsFailConnectAttemptCount;

        public UploadStatusAndReason StartUpload(LocalRevisionInfo revision)
        {
            // Stored because ConnectToUms reads it later instead of taking it as a parameter.
            _LocalRevisionInfo = revision;
            _ErrorManager.Log("StartUpload: RevID - {0}", revision.Guid);
            bool isRevisionCorrupted = false;
            PassPhrase = revision.PassPhrase;
            OperationResult result;

            try
            {
                result = StartUpload_Body(revision.Guid, revision.FileName, revision.Instance, revision.Database);

                // Only a failure that asks for Rollback triggers the server rollback; the
                // rollback's own result is not checked, so the first failure is still what gets
                // reported.
                if (result.Type == ResultType.Failed && result.FaultReaction == FaultReaction.Rollback)
                {
                    if (RepoService != null)
                    {
                        var rollback = RepoDoIt("RollbackRevision", () => RepoService.RollbackRevision(_SessionKey));
                    }
                    else
                        _ErrorManager.Log("UMS doesn’t return storage server entry point.");
                    
                }
            }
            catch (ThinRevisionException e)
            {
                // Thinning errors mark the revision as corrupted, so GetUploadStatus reports
                // BackupCorrupted.
                _ErrorManager.AddError(e);
                result = RepoResultFactory.GetFailed(FaultReaction.FixBackup, 0);
                isRevisionCorrupted = true;
            }
            catch (Exception e)
            {
                // A thread abort is not logged as an error; any exception still gives a FixBackup
                // failure.
                if (!(e is ThreadAbortException))
                    _ErrorManager.AddError(e);
                result = RepoResultFactory.GetFailed(FaultReaction.FixBackup, 0);
            }

            _ErrorManager.Log(result.GetMessageForLog("StartUpload"));

            var status = GetUploadStatus(result, isRevisionCorrupted);
            return new UploadStatusAndReason(status, result.FailReason);
        }

        /// <summary>
        /// Checks run in a fixed order, and the first match wins. A failure with NeedRetryUpload
        /// and FixBackup, as a missing revision gives, yields UploadImpossible, because reasons are
        /// checked before reactions. A NeedData failure counts as Success.
        /// </summary>
        private RevisionUploadStatus GetUploadStatus(OperationResult result, bool revisionCorrupted)
        {
            if (result.Type == ResultType.Success || result.FailReason == RepoFailReason.NeedData)
                return RevisionUploadStatus.Success;

            if (revisionCorrupted)
                return RevisionUploadStatus.BackupCorrupted;

            if (result.FailReason == RepoFailReason.OtherRevisionAlreadyUploading ||
                result.FailReason == RepoFailReason.PendingRevision ||
                result.FailReason == RepoFailReason.AlreadyExists ||
                result.FailReason == RepoFailReason.UnsufficientUploadSize ||
                result.FailReason == RepoFailReason.NeedRetryUpload
                )
                return RevisionUploadStatus.UploadImpossible;

            if (result.FaultReaction == FaultReaction.FixBackup)
                return RevisionUploadStatus.LocalProblem;

            // An auth refusal becomes NeedSyncWithUms only when its fault reaction is not
            // FixBackup, since that check comes first.
            if (result is FailedAuthServiceRefusalResult)
                return RevisionUploadStatus.NeedSyncWithUms;

            return RevisionUploadStatus.Failed;
        }

        /// <summary>
        /// Virtual, so a subclass can replace the whole upload sequence.
        /// </summary>
        protected virtual OperationResult StartUpload_Body(Guid revisionGuid, string repoFile, string sqlServerInstance, string database)
        {
            // A missing file or revision returns NeedRetryUpload, which GetUploadStatus maps to
            // UploadImpossible.
            if (!FindRevision(revisionGuid, repoFile, sqlServerInstance, database))
            {
                var result2 = RepoResultFactory.GetFailed(FaultReaction.FixBackup, 0);
                result2.FailReason = RepoFailReason.NeedRetryUpload;
                return result2;
            }

            var result = ConnectToUms(revisionGuid, repoFile);
            if (result.Type == ResultType.Failed)
                return result;

            // Checksum upload failures are only logged and do not stop the revision upload.
            FindAndSendChecksums();

            result = TryPrepareUpload(RepoHeader, RevisionForUpload.GUID, ResumeUpload);
            if (result.Type == ResultType.Failed)
                return result;

            // Any result that did not fail is expected to be a PrepareUploadResult; an
            // InvalidCastException here would be caught by StartUpload and reported as FixBackup.
            var state = (PrepareUploadResult)result;

            // The hash list file name depends on the instance and database, not on the revision.
            var downloadedFile = HashListDownloader.GetCloudHashListFileName(sqlServerInstance, database);

            result = TryDownloadHashList(downloadedFile);
            if (result.Type == ResultType.Failed)
                return result;

            var fileNameProvider = new FilesForUpload(revisionGuid);

            _ErrorManager.Log("Revision thinning-start");

            _RevisionThinnerManager = new RevisionThinnerManager(downloadedFile, fileNameProvider, _ErrorManager);
            _RevisionThinnerManager.PrepareRevisionForUpload(repoFile, RevisionForUpload, RepoHeader, state);


            _ErrorManager.Log("Revision thinning-end");
            // Corrupted prepared data returns a Rollback failure, so StartUpload rolls back the
            // server revision and a later attempt prepares it again.
            if (_RevisionThinnerManager.NeedRollback)
            {
                _ErrorManager.Log("Previously prepared revision map and hashtable were corrupted. Data will be prepared again.", result.Type, result.FaultReaction);
                return RepoResultFactory.GetFailed(FaultReaction.Rollback, 0);
            }

            // When resuming, the server's expected total wins over this run's count: with
            // ExpectedTotalBlockCount 500, 500 is sent even if thinning counted another number.
            // The long is narrowed to int.
            long blockCount = ResumeUpload ? state.ExpectedTotalBlockCount : _RevisionThinnerManager.TotalCountChuncksSendToServer;
            result = TryStartRevision(revisionGuid, RepoHeader.Instance, RepoHeader.Database, (int)blockCount);
            // Any result other than Success stops the upload, not only Failed.
            if (result.Type != ResultType.Success)
                return result;

            var sender = new RevisionDataSender(_ErrorManager, _SettingsStorage, _SessionKey, RepoService, downloadedFile, PassPhrase, fileNameProvider)
                {
                    UploadProgress = UploadProgress,
                };

            // Total block count must be the same as in the StartUploadRevision
            if (UploadProgress != null)
            {
                // A resumed upload starts the progress at the blocks the server already has; a
                // fresh one starts at zero with the totals from thinning.
                if (ResumeUpload)
                {
                    UploadProgress.Init(state.UploadedBlockCount,
                                        state.ExpectedTotalBlockCount,
                                        0L,
                                        state.TotalBytesCountForUpload);
                }
                else
                {
                    // Reconsider blocks total count
                    UploadProgress.Init(0,
                                        _RevisionThinnerManager.TotalCountChuncksSendToServer,
                                        0L,
                                        _RevisionThinnerManager.TotalCountSendedBytes);
                }
            }

            // The sender's result becomes the result of the whole upload.
            return sender.SendData(repoFile,
                                   _RevisionThinnerManager.FragmentReaderGetter,
                                   _RevisionThinnerManager.HashesFromClient,
                                   revisionGuid,
                                   RepoHeader,
                                   state);
        }

        private void FindAndSendChecksums()
        {
            // Checksums come from the local revision storage, not from the revision being
            // uploaded.
            var worker = new SdfChecksumWorker(_SettingsStorage.Revisions);

            var service = RepoService;
            var checksums = worker.GetChecksumsForSending();

            // Nothing is sent when there are no pending checksums.
            if (checksums.Length == 0) return;

            var result = RepoDoIt("SendChecksums", () => service.SendChecksums(_SessionKey, checksums));
            var revisions = new string[checksums.Length];
            for (int i = 0; i < revisions.Length; i++)
            {
                revisions[i] = checksums[i].RevisionGuid.ToString();
            }
            var revisionIDsString = string.Join(", ", revisions);

            if (result.Type == ResultType.Success)
            {
                _ErrorManager.Log("CRC-64 checksums for encrypted database backups was successfully uploaded to the Cloud Storage.\r\nRevision Id(s): {0}", revisionIDsString);

                // Checksums are marked as sent only when the call succeeds, so after a failure
                // they stay unmarked.
                worker.MarkChecksumsAsSent(checksums);
            }
            else
                _ErrorManager.Log("An error occurred when attempting to upload CRC-64 checksums to the Cloud Storage.\r\nRevision Id(s): {0}", revisionIDsString);
        }

        private OperationResult TryPrepareUpload(RepositoryCode.StorageInfo header, Guid revisionId, bool ResumeUpload)
        {
            // this.ResumeUpload reads the field, because the parameter of the same name hides it
            // here.
            var result = RepoDoIt("PrepareUploadRevision", () => RepoService.PrepareUploadRevision(_SessionKey, RepoHeader, RevisionForUpload.GUID, this.ResumeUpload));
            var state = result as PrepareUploadResult;
            if (state == null) return result;

            // A mismatch, or a server revision waiting for rollback, is forced to Rollback, so
            // StartUpload will call RollbackRevision.
            if (state.Status == UploadStatus.DoNotMatch || state.Status == UploadStatus.WaitingForRollback)
                state.FaultReaction = FaultReaction.Rollback;
            return state;
        }

        /// <summary>
        /// Fills RevisionForUpload, LocalRevHeader, RepoHeader and BackupSize; every later step
        /// reads these fields.
        /// </summary>
        private bool FindRevision(Guid revisionGuid, string repoFile, string sqlServerInstance, string database)
        {
            if (!File.Exists(repoFile))
            {
                _ErrorManager.AddError("The {0} containing backups of the {1}.{2} database was not found.", repoFile, sqlServerInstance, database);
                return false;
            }

            using (var dbViewer = new DbViewer(repoFile, _ErrorManager))
            {
                RevisionForUpload = dbViewer.GetRevision(revisionGuid);

                if (RevisionForUpload == null)
                {
                    _ErrorManager.AddError("The {2}.{3} database backup created at {4} was not found in the {1} file.\r\nRevision Id: {0}",
                                  revisionGuid, repoFile, sqlServerInstance, database, String.Empty);
                    return false;
                }

                LocalRevHeader = dbViewer.GetRevisionInfo(RevisionForUpload.Offset);

                StorageInfo headerInfo = dbViewer.GetStatistics();
                RepoHeader = Repo2Domain.Convert(headerInfo);
                // Compress and Encrypt are always added to the chain flags, and the passphrase is
                // removed from the header sent to the server; the sender gets the passphrase
                // separately.
                RepoHeader.ChainNodes = RepoHeader.ChainNodes | RepositoryCode.ChainNode.Compress | RepositoryCode.ChainNode.Encrypt;
                RepoHeader.PassPhrase = null;
                BackupSize = dbViewer.GetRevisionInfo(revisionGuid).BackupSize;
            }

            return true;
        }

        private OperationResult ConnectToUms(Guid revisionGuid, string repoFile)
        {
            _ErrorManager.Log("ConnectToUms: revId-{0}, file-'{1}'", revisionGuid, repoFile);
            // Cleared first so that URLs from an earlier attempt are not reused after a failed
            // connection.
            RepositoryServiceUrl = String.Empty;
            RepositoryUploadUrl = String.Empty;

            // In test mode the UMS is skipped: a random session key is made and the service is
            // created with empty URLs.
            if (!ServiceFactory.TestMode)
            {
                var umsAdapter = UmsAdapterFactory.CreateAdapter(_SettingsStorage.Login, _SettingsStorage.Password, ServiceFactory, _ErrorManager);
                var result = umsAdapter.PrepareForUpload(_LocalRevisionInfo, repoFile, _LocalRevisionInfo.TimeZoneOffset);
                RepositoryServiceUrl = umsAdapter.RepositoryServiceUrl;
                RepositoryUploadUrl = umsAdapter.RepositoryUploadUrl;
                _SessionKey = umsAdapter.SessionKey;

                if (result.Type == ResultType.Success)
                {
                    IsFirstRevisionOnUms = umsAdapter.IsFirstRevisionUms;
                    ResumeUpload = umsAdapter.ResumeUpload;
                    // Only a successful connection updates the first-revision and resume flags;
                    // after a failure they keep their old values.
                    UmsFailConnectAttemptCount = 0;
                }
                else
                {
                    UmsFailConnectAttemptCount += 1;
                    // When the UMS gives no wait time, the wait grows by 10 minutes per failure in
                    // a row, up to 60: the third failure waits min(30, 60) = 30 minutes, and the
                    // seventh waits 60.
                    if (result.MinutesToWait < 1)
                        result.MinutesToWait = Math.Min(UmsFailConnectAttemptCount * 10, I_MAX_UMS_TIMEOUT);

                    if (!String.IsNullOrEmpty(umsAdapter.MessageForUser))
                        _ErrorManager.AddError(umsAdapter.MessageForUser);

                    if (UploadProgress != null)
                        UploadProgress.NotifyAboutPause(TimeSpan.FromMinutes(result.MinutesToWait));
                    // The thread blocks for the whole wait before the failure is returned.
                    _ErrorManager.Sleep(TimeSpan.FromMinutes(result.MinutesToWait));
                }

                // RepoService is created only when both URLs were returned; otherwise it is
                // cleared to null.
                if (!String.IsNullOrEmpty(RepositoryServiceUrl) && !String.IsNullOrEmpty(RepositoryUploadUrl))
                    RepoService = ServiceFactory.CreateRepositoryService(RepositoryServiceUrl, RepositoryUploadUrl, _SessionKey);
                else
                    RepoService = null;

                return result;
            }

            _SessionKey = Guid.NewGuid();
            var success = new OperationResult { Type = ResultType.Success };

            RepoService = ServiceFactory.CreateRepositoryService(RepositoryServiceUrl, RepositoryUploadUrl, _SessionKey);
            return success;
        }

        private OperationResult TryStartRevision(Guid revisionGuid, string sqlServerInstance, string database, int totalBlockCount)
        {
            // The block count given here must match the total that the progress reporter is set up
            // with later.
            RepositoryCode.RevisionInfo revisionInfo = Repo2Domain.CreateRevisionInfo(RevisionForUpload, BackupSize, totalBlockCount, LocalRevHeader.OriginalBackupCheckSum);
            var result = RepoDoIt("StartUploadRevision", () => RepoService.StartUploadRevision(_SessionKey, RepoHeader, revisionInfo, AppInfo.Version));
            if (result.Type == ResultType.Failed)
                return result;

            return result;
        }


        private OperationResult TryDownloadHashList(string downloadedFile)
        {
            var getHashList = new HashListDownloader(_ErrorManager, _SettingsStorage, downloadedFile);
            // The first-revision flag from the UMS is passed on so the downloader can treat a
            // first upload differently.
            var result = getHashList.DownloadHashList(RepoService, _SessionKey, IsFirstRevisionOnUms);
            return result;
        }

        /// <summary>
        /// Only works after StartUpload_Body has created the thinner manager; before that the field
        /// is null and a NullReferenceException is thrown.
        /// </summary>
        public bool ValidateMetadata(PrepareUploadResult state)
        {
            return _RevisionThinnerManager.ValidateMetadata(state);
        }
    }
}

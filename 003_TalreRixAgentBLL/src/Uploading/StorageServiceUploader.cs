/*
 * Uploads one local backup revision to a remote repository service reached through a UMS
 * connection, and keeps a small registry of uploaders by storage type. UploadRevision first checks
 * the revision locally, then StartUpload_Body connects to UMS through the connector. The connector
 * supplies the session key, repository service and resume/debug flags that every later repository
 * call reads. After checksums are sent, the upload goes down a stream path or a data path (hash
 * list, thinning, start, send). Each step's OperationResult is turned into an UploadResult, and a
 * ReplayFromStartWithRollback reaction makes UploadRevision roll the revision back on the server.
 * BreakAndSkip sets a flag that the data path checks between steps, and it stops the current
 * sender.
 */
using System;
using System.Collections.Generic;
using CloudBLL.BLL;
using RepositoryCode;
using RepositoryCode.HashListsUtils.Client;
using TalreRix.AgentBLL.Uploading.DataSending;
using TalreRix.AgentBLL.Uploading.LogSending;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.Utils;
using TalreRix.SharedLocalBLL;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.StorageSharedTypes;
using OperationResult = TalreRix.StorageSharedTypes.OperationResult;
using ResultType = CloudBLL.BLL.ResultType;
using RevStorageType = TalreRix.StorageSharedTypes.RevStorageType;
using AppInfo = TalreRix.RepositoryBLL.AppInfo;

namespace TalreRix.AgentBLL.Uploading
{
    /// <summary>
    /// Per-upload state (RevisionInfo, ShouldBeSkipped, the current sender and thinner) lives in
    /// fields that each UploadRevision call overwrites.
    /// </summary>
    public class StorageServiceUploader : ServiceRequestExecutor, ICloudRevUploader
    {
        /// <summary>
        /// SessionKey, RepoService, ResumeUpload and DebugMode on this connector are filled by
        /// ConnectToUms, so they are valid only after StartUpload_Body has called it.
        /// </summary>
        IUmsConnector _UmsConnector;

        /// <summary>
        /// FindRevision goes through this helper, and later steps read RevisionInfo, StorageInfo,
        /// RevisionForUpload and BackupSize from it.
        /// </summary>
        LocalStorageUploadHelper _UploadHelper;
        /// <summary>
        /// Created anew by each StartUploadData call; it stays null until the first data upload.
        /// </summary>
        RevisionThinnerManager _RevisionThinnerManager;

        /// <summary>
        /// Created on the first debug-mode upload and reused by later ones.
        /// </summary>
        DebugInfoUploader _DebugUploader;

        public SharedLocalBLL.DAL.LocalRevisionInfo RevisionInfo { get; private set; }


        /// <summary>
        /// Set by BreakAndSkip and cleared at the start of every UploadRevision; CheckCanContinue
        /// turns it into an interrupt result.
        /// </summary>
        public bool ShouldBeSkipped { get; private set; }

        /// <summary>
        /// Passes straight through to the connector; ConnectToUms sets it on success, and
        /// TryDownloadHashList reads it.
        /// </summary>
        public bool IsFirstRevisionOnUms
        {
            get { return _UmsConnector.IsFirstRevisionOnUms; }
            set { _UmsConnector.IsFirstRevisionOnUms = value; }
        }

        public CloudBLL.BLL.StorageType StorageType
        {
            get { return StorageType.AmazonS3; }
        }

        /// <summary>
        /// Kept so that BreakAndSkip and DropTempFiles can reach the sender; it is not cleared when
        /// an upload ends.
        /// </summary>
        private BaseRevisionSender _RevDataSender;


        /// <summary>
        /// Builds its own UmsConnector from the service and adapter factories.
        /// </summary>
        public StorageServiceUploader(IErrorManager errorManager, DAL.SettingsStorage settingsStorage, ICloudServiceFactory serviceFactory, 
                                      IAgentUmsAdapterFactory umsAdapterFactory) : base(errorManager, settingsStorage)
        {
            _UmsConnector = new UmsConnector(serviceFactory, umsAdapterFactory, settingsStorage, errorManager);
            _UploadHelper = new LocalStorageUploadHelper(_ErrorManager, _SettingsStorage);
        }

        /// <summary>
        /// Uses a connector supplied by the caller instead of building one.
        /// </summary>
        public StorageServiceUploader(IErrorManager errorManager, DAL.SettingsStorage settingsStorage, IUmsConnector umsConnector)
            : base(errorManager, settingsStorage)
        {
            _UmsConnector = umsConnector;
            _UploadHelper = new LocalStorageUploadHelper(_ErrorManager, _SettingsStorage);
        }

        /// <summary>
        /// Every path ends in one UploadResult plus a local problem type, and these two are mapped
        /// to the returned status and event id. For example, a RevisionNotFoundException gives
        /// ReplayFromStartWithRollback with RevisionNotFound, while an unexpected exception gives
        /// ReplayFromStart with Exception.
        /// </summary>
        public UploadStatusAndReason UploadRevision(SharedLocalBLL.DAL.LocalRevisionInfo revision)
        {
            // Clearing the flag keeps a BreakAndSkip from an earlier upload from stopping this
            // one.
            ShouldBeSkipped = false;
            RevisionInfo= revision;
            UploadResult res;

            string revInfoStr = string.Format("revisionId={0}, database={1}.{2}", RevisionInfo.Guid, RevisionInfo.Instance, RevisionInfo.Database);
            _ErrorManager.Log("UploadRevision: {0}", revInfoStr);

            AgentUploadProblemType lastLocalProblemType = AgentUploadProblemType.None;

            try
            {
                // A revision missing locally fails before any server contact, so no rollback is
                // tried.
                if (!FindRevision(RevisionInfo))
                {
                    res = UploadResult.GetFailed(FaultReaction.ReplayFromStart, 0);
                    lastLocalProblemType = AgentUploadProblemType.RevisionNotFound;
                }
                else
                {
                    res = StartUpload_Body(RevisionInfo.Guid, RevisionInfo.FileName, RevisionInfo.Instance, RevisionInfo.Database);

                    if (res.Type == ResultType.Fail)
                    {
                        // Only this reaction rolls the revision back on the server; a plain
                        // ReplayFromStart leaves it as is.
                        if (res.FaultReaction == FaultReaction.ReplayFromStartWithRollback)
                        {
                            // RepoService is null when ConnectToUms did not get all three storage
                            // URLs; in that case the rollback cannot be sent and is only logged.
                            if (_UmsConnector.RepoService != null)
                                RepoDoIt("RollbackRevision", delegate
                                {
                                    return _UmsConnector.RepoService.RollbackRevision(_UmsConnector.SessionKey, RevisionInfo.Instance, RevisionInfo.Database, RevisionInfo.Guid);
                                });
                            else
                                _ErrorManager.Log("UMS doesn’t return storage server entry point.");
                        }
                    }
                }
            } // try to upload revision
            catch (ThinRevisionException e)
            {
                _ErrorManager.AddError(e);
                res = UploadResult.GetFailed(FaultReaction.ReplayFromStart, 0);
                lastLocalProblemType = AgentUploadProblemType.ThinningError;
            }
            catch (RevisionNotFoundException e)
            {
                _ErrorManager.AddError(e);
                // A revision that disappears mid-upload asks for a rollback, unlike the
                // other caught errors.
                res = UploadResult.GetFailed(FaultReaction.ReplayFromStartWithRollback, 0);
                lastLocalProblemType = AgentUploadProblemType.RevisionNotFound;
            }
            catch (Exception e)
            {
                // A ThreadAbortException is not passed to AddError, but it is otherwise handled
                // like any other exception here.
                if (!(e is System.Threading.ThreadAbortException))
                    _ErrorManager.AddError(e);
                lastLocalProblemType = AgentUploadProblemType.Exception;
                res = UploadResult.GetFailed(FaultReaction.ReplayFromStart, 0);
            }
            _ErrorManager.Log(res.GetMessageForLog(string.Format("UploadRevision ({0})", revInfoStr)));

            // The status combines the server-side result with the local problem type; the event id
            // uses the local problem type and the server fail reason.
            RevisionUploadStatus status = UploadResultProcessing.GetUploadStatus(res, lastLocalProblemType);
            EventId eventId = UploadResultProcessing.GetEventId(lastLocalProblemType, res.FailReason);

            return new UploadStatusAndReason(status, eventId, res.MinutesToWait, false);
        }



        /// <summary>
        /// Prefers the passphrase stored with the revision; otherwise it uses the encrypt-on-fly
        /// passphrase from the upload location XML, which may be an empty string.
        /// </summary>
        protected virtual bool FindRevision(SharedLocalBLL.DAL.LocalRevisionInfo revisionInfo)
        {
            string passphrase;
            if (!string.IsNullOrEmpty(revisionInfo.PassPhrase))
                passphrase = revisionInfo.PassPhrase;
            else passphrase = GetPassphraseOnFly(revisionInfo);
            return _UploadHelper.FindRevision(revisionInfo.Guid, revisionInfo.FileName, revisionInfo.Instance, revisionInfo.Database, passphrase);
        }

        /// <summary>
        /// The order is fixed: connect, take the debug branch, send checksums, then choose stream
        /// or data upload from the local revision's storage type. The connection must come first
        /// because every later call uses the session key and RepoService.
        /// </summary>
        protected virtual UploadResult StartUpload_Body(Guid revisionGuid, string localStorageFile, string instanceName, string database)
        {
            UploadResult res = _UmsConnector.ConnectToUms(RevisionInfo, _UploadHelper.RevisionInfo);
            if (res.Type == ResultType.Fail)
                return res;

            // Any debug flag other than Unknown replaces the whole normal upload with a debug-info
            // upload.
            if (_UmsConnector.DebugMode != DebugFlagsForUpload.Unknown)
            {
                if (_DebugUploader == null)
                    _DebugUploader = new DebugInfoUploader(_ErrorManager, _SettingsStorage, _UmsConnector, _UploadHelper);
                return _DebugUploader.UploadDebugInfo(RevisionInfo);
            }

            // Checksums go before any data, so corrupted revisions already on the server stop this
            // upload and trigger a rollback.
            if (!FindAndSendChecksums())
            {
                _ErrorManager.Log("Checksum error occurred when validating backup integrity in the GalviRen Backup web storage.");
                return new UploadResult() { Type = ResultType.Fail, FailReason = UmsFailReason.ChecksumError, FaultReaction = FaultReaction.ReplayFromStartWithRollback };
            }

            UploadResult uploadResult;
            if (_UploadHelper.RevisionInfo.RevStorageType == RevStorageType.Stream)
                uploadResult = StartUploadStream(revisionGuid, localStorageFile, instanceName, database);
            else
                uploadResult = StartUploadData(revisionGuid, localStorageFile, instanceName, database);
            return uploadResult;
        }

        /// <summary>
        /// Data path: prepare on the server, download the hash list, thin the revision into chunks,
        /// check the thinning output, start the revision, then send. The storage type from the
        /// server's prepare result, not the local one, decides whether the hash list is fetched.
        /// </summary>
        private UploadResult StartUploadData(Guid revisionGuid, string repoFile, string sqlServerInstance, string database)
        {
            UploadResult res;

            OperationResult operationRes = TryPrepareUpload(_UploadHelper.StorageInfo, revisionGuid, _UmsConnector.ResumeUpload);
            res = CheckCanContinue(operationRes);
            if (res.Type == ResultType.Fail)
                return res;

            PrepareUploadResult prepareUploadResult = (PrepareUploadResult)operationRes;
            RevStorageType revStorageType = prepareUploadResult.RevStorageType;
            string downloadedFile = string.Empty;
            // The hash list file name is computed even when no download happens, because the
            // thinner and the sender both receive it.
            downloadedFile = HashListDownloader.GetCloudHashListFileName(sqlServerInstance, database);
            if (revStorageType != RevStorageType.Stream)
            {
                operationRes = TryDownloadHashList(downloadedFile);
                res = CheckCanContinue(operationRes);
                if (res.Type == ResultType.Fail)
                    return res;
            }

            FilesForUpload filesForUpload = new FilesForUpload(revisionGuid, "cloud");

            _ErrorManager.Log("Revision thinning-start");
            _RevisionThinnerManager = new RevisionThinnerManager(downloadedFile, 
                filesForUpload, _ErrorManager, revStorageType);
            ThinningResult thinningResult = _RevisionThinnerManager.PrepareRevisionForUpload(repoFile, _UploadHelper.RevisionForUpload, _UploadHelper.StorageInfo, _UploadHelper.RevisionInfo, prepareUploadResult);
            _ErrorManager.Log("Revision thinning-end");

            // Passing a synthetic success makes CheckCanContinue test only ShouldBeSkipped, so a
            // break during thinning stops the upload before the revision is started on the server.
            res = CheckCanContinue(new OperationResult() { Type = StorageSharedTypes.ResultType.Success });
            if (res.Type == ResultType.Fail)
                return res;
            // Corrupted prepared metadata is answered with ReplayFromStartWithRollback, so the caller rolls back
            // and the next attempt prepares everything again.
            if (thinningResult.NeedRollback)
            {
                _ErrorManager.Log("Previously prepared revision map and hashtable were corrupted. Data will be prepared again.",
                                   operationRes.Type, operationRes.FaultReaction);
                return UploadResult.GetFailed(FaultReaction.ReplayFromStartWithRollback, 0);
            }

            // Both counts must be positive; for example 0 chunks with an estimated size of 5000
            // still fails with a rollback.
            if (thinningResult.TotalCountChunksForSending <= 0 || thinningResult.EstimatedDataSize <= 0)
            {
                _ErrorManager.AddError("Rev {0}. block count={1}, appr rev len={2}, data size for sending={3}, resuming={4}, metadataWasRecreated={5}",
                               revisionGuid, thinningResult.TotalCountChunksForSending, thinningResult.EstimatedDataSize, thinningResult.DataSizeForSending, _UmsConnector.ResumeUpload, thinningResult.MetadataWasRecreated);
                return UploadResult.GetFailed(FaultReaction.ReplayFromStartWithRollback, 0);
            }

            operationRes = TryStartRevision(sqlServerInstance, database, revisionGuid, revStorageType, thinningResult.TotalCountChunksForSending, thinningResult.DataSizeForSending, thinningResult.EstimatedDataSize);
            res = CheckCanContinue(operationRes);
            if (res.Type == ResultType.Fail)
                return res;

            CloudUploadLocationProxy cloudUploadLocationProxy = CreateCloudLocationProxy();

            string passphraseOnFly = GetPassphraseOnFly(RevisionInfo);
            // The sender gets the hash list file, the encrypt-on-fly passphrase and the thinner's
            // file list, and it reports progress through the same UploadProgress.
            RevisionDataSender sender = new RevisionDataSender(_ErrorManager, _SettingsStorage, cloudUploadLocationProxy, downloadedFile, passphraseOnFly, filesForUpload)
                {UploadProgress = UploadProgress};
            if (UploadProgress != null)
            {

                // A resumed upload starts its progress from the server's counts, for example 40 of
                // 100 blocks already uploaded. A fresh upload starts at 0 of the thinning totals.
                if (_UmsConnector.ResumeUpload)
                {
                    UploadProgress.Init(prepareUploadResult.UploadedBlockCount, prepareUploadResult.ExpectedTotalBlockCount, 
                                               0, prepareUploadResult.TotalBytesCountForUpload);
                }
                else
                {
                    UploadProgress.Init(0, thinningResult.TotalCountChunksForSending,
                                               0, thinningResult.DataSizeForSending);
                }
            }
            _RevDataSender = sender;
            operationRes = sender.SendData(repoFile, _RevisionThinnerManager.FragmentReaderGetter, revisionGuid, prepareUploadResult);

            res = UploadResult.ConvertFrom(operationRes);
            return res;
        }

        /// <summary>
        /// Returns the XML's passphrase only when the XML parses and EncryptOnFly is set; otherwise
        /// it returns an empty string.
        /// </summary>
        private string GetPassphraseOnFly(SharedLocalBLL.DAL.LocalRevisionInfo revisionInfo)
        {
            Rev2UploadLocation uploadLocation = revisionInfo.UploadLocation;
            var uploadLocationXml = SharedLocalBLL.Downloading.GalviRenTaskInfo.CreateFromXml(uploadLocation.XmlParameters);
            string passphraseOnFly = uploadLocationXml != null && uploadLocationXml.EncryptOnFly ? uploadLocationXml.Passphrase : string.Empty;
            return passphraseOnFly ;
        }

        /// <summary>
        /// The revision guid is passed for both guid arguments.
        /// </summary>
        private CloudUploadLocationProxy CreateCloudLocationProxy()
        {
            CloudUploadLocationProxy cloudUploadLocationProxy = new CloudUploadLocationProxy(_ErrorManager, _SettingsStorage, _UmsConnector.RepoService, _UmsConnector.SessionKey,
                                                                                                RevisionInfo.Guid, RevisionInfo.Guid);
            return cloudUploadLocationProxy;
        }

        /// <summary>
        /// A failure is returned unchanged. Any other result becomes an interrupt result when
        /// ShouldBeSkipped is set, so a break shows up at the next checkpoint rather than replacing
        /// an existing failure.
        /// </summary>
        private UploadResult CheckCanContinue(OperationResult result)
        {
            UploadResult res = UploadResult.ConvertFrom(result);
            if (result.Type == StorageSharedTypes.ResultType.Fail)
                return res;
            if (ShouldBeSkipped)
            {
                _ErrorManager.Log("Upload was broken.");
                res = UploadResult.ConvertFrom(OperationResult.GetInterruptResult());
            }
            return res;
        }

        /// <summary>
        /// Stream path: no hash list or thinning. The block count comes from the helper's log block
        /// count, and both size arguments are the revision length. Steps are checked with
        /// ConvertFrom alone rather than with CheckCanContinue.
        /// </summary>
        protected virtual UploadResult StartUploadStream(Guid revisionGuid, string storageFile, string sqlServerInstance, string database)
        {
            UploadResult res;

            OperationResult operationRes = TryPrepareUpload(_UploadHelper.StorageInfo, revisionGuid, _UmsConnector.ResumeUpload);
            res = UploadResult.ConvertFrom(operationRes);
            if (res.Type == ResultType.Fail)
                return res;
            PrepareUploadResult prepareUploadResult = (PrepareUploadResult)operationRes;
            

            int logSize = _UploadHelper.GetTotalBlockCountForSendingLog();
            operationRes = TryStartRevision(sqlServerInstance,
                                        database, revisionGuid, RevStorageType.Stream, logSize, _UploadHelper.RevisionForUpload.Length, _UploadHelper.RevisionForUpload.Length);
            res = UploadResult.ConvertFrom(operationRes);
            if (res.Type == ResultType.Fail)
                return res;

            CloudUploadLocationProxy cloudUploadLocationProxy = CreateCloudLocationProxy();

            string passphraseOnFly = GetPassphraseOnFly(RevisionInfo);
            RevisionStreamSender sender = new RevisionStreamSender(cloudUploadLocationProxy, storageFile, RevisionInfo.Guid, passphraseOnFly, _SettingsStorage, _ErrorManager);
            _RevDataSender = sender;

            operationRes = sender.SendData(_UploadHelper.RevisionForUpload.ID, _UploadHelper.RevisionInfo.RevBackupType, prepareUploadResult);
            res = UploadResult.ConvertFrom(operationRes);
            return res;
        }

        /// <summary>
        /// Returns false when the server reports corrupted revisions, and the caller then answers
        /// with a checksum error and ReplayFromStartWithRollback.
        /// </summary>
        private bool FindAndSendChecksums()
        {
            // Captured once; it must be set by ConnectToUms before this runs.
            Interfaces.IRepositoryService oRepoService = _UmsConnector.RepoService;

            ChecksumInfo[] allChecksums = _UploadHelper.GetChecksumsForSending();
            List<ChecksumInfo> filteredChecksums = new List<ChecksumInfo>();
            // A checksum is kept if it is marked corrupted or is non-empty, so an empty,
            // uncorrupted checksum is dropped, but a corrupted one is sent even when empty.
            foreach (ChecksumInfo info in allChecksums)
            {
                if (info.Corrupted || !ByteArray.IsEmpty(info.Checksum))// не отсылаем пустые чексуммы
                    filteredChecksums.Add(info);
            }

            OperationResult res = RepoDoIt("SendChecksums", () => oRepoService.SendChecksums(_UmsConnector.SessionKey, filteredChecksums.ToArray()));
            // All checksums are marked, including the dropped ones, and they count as sent only
            // when SendChecksums succeeded.
            _UploadHelper.MarkChecksumsAsSent(allChecksums, res.Type == StorageSharedTypes.ResultType.Success);

            RevisionUploadResult revUploadRes = res as RevisionUploadResult;
            // When the server returns per-revision check results, they are applied locally and the
            // revisions the helper reports back are confirmed to the server.
            if (revUploadRes != null && revUploadRes.RevisionCheckResults != null && revUploadRes.RevisionCheckResults.Count != 0)
            {
                List<Guid> confirmedRevisions = _UploadHelper.SetValidationResultFromServer(revUploadRes.RevisionCheckResults);
                res = RepoDoIt("ConfirmChecksums", () => oRepoService.ConfirmChecksums(_UmsConnector.SessionKey, confirmedRevisions.ToArray()));
            }
            
            // The return value depends only on the helper's corrupted-on-server flag, which
            // SetValidationResultFromServer may have just updated.
            bool canUpload = !_UploadHelper.HaveCorruptedRevisionsOnServer;
            return canUpload;

        }



        /// <summary>
        /// Results that are not a PrepareUploadResult are returned as they are; the two server
        /// corruption reasons are raised to a rollback reaction.
        /// </summary>
        private OperationResult TryPrepareUpload(StorageInfo storageInfo, Guid revisionId, bool ResumeUpload)
        {
            OperationResult prepUploadResult = RepoDoIt("PrepareUploadRevision",
                () => _UmsConnector.RepoService.PrepareUploadRevision(_UmsConnector.SessionKey, storageInfo, revisionId, _UmsConnector.ResumeUpload));
            PrepareUploadResult rslt = prepUploadResult as PrepareUploadResult;
            if (rslt == null)
                return prepUploadResult;
            // Corrupted or broken server-side data is turned into ReplayFromStartWithRollback so the upload is
            // rolled back and prepared again.
            if (rslt.FailReason == RepoFailReason.RevisionCorrupted || rslt.FailReason == RepoFailReason.RevisionCorrutpedOnServer)
                rslt.FaultReaction = FaultReaction.ReplayFromStartWithRollback;

            return rslt;
        }

        /// <summary>
        /// Builds the server revision record from the helper's revision, backup size, original
        /// checksum and storage info, together with the given block count and sizes, and sends it
        /// with the application version.
        /// </summary>
        private OperationResult TryStartRevision(string sqlServerInstance, string database, Guid revisionGuid,
                                                 RevStorageType storageType,
                                                 int totalBlockCount, long dataSizeForSending, long estimatedRevisionSize)
        {
            RepositoryCode.RevisionInfo oRevisionInfo = Repo2Domain.CreateRevisionInfo(_UploadHelper.RevisionForUpload, _UploadHelper.BackupSize, totalBlockCount, _UploadHelper.RevisionInfo.OriginalBackupCheckSum, _UploadHelper.RevisionInfo, storageType, dataSizeForSending, estimatedRevisionSize);

            OperationResult res = RepoDoIt("StartUploadRevision",
                                           () => _UmsConnector.RepoService.StartUploadRevision(_UmsConnector.SessionKey, _UploadHelper.StorageInfo, oRevisionInfo, AppInfo.Version));
            if (res.Type == StorageSharedTypes.ResultType.Fail)
                return res;

            return res;
        }

        /// <summary>
        /// Writes the server's hash list into the given file; the first-revision flag from UMS is
        /// passed to the download.
        /// </summary>
        private OperationResult TryDownloadHashList(string downloadedFile)
        {
            HashListDownloader downloader = new HashListDownloader(_ErrorManager, _SettingsStorage, downloadedFile);
            OperationResult res = downloader.DownloadHashList(_UmsConnector.RepoService, _UmsConnector.SessionKey, RevisionInfo.Guid, _UmsConnector.IsFirstRevisionOnUms);
            return res;
        }


        /// <summary>
        /// Needs a prior StartUploadData call, because _RevisionThinnerManager is null until then.
        /// </summary>
        public bool ValidateMetadata(PrepareUploadResult state)
        {
            return _RevisionThinnerManager.ValidateMetadata(state).SuccessfullyValidated;
        }

        /// <summary>
        /// The flag is set before the sender is stopped, so the next CheckCanContinue reports an
        /// interrupt. The sender may be one left over from an earlier upload.
        /// </summary>
        public void BreakAndSkip()
        {
            ShouldBeSkipped = true;
            if (_RevDataSender != null)
                _RevDataSender.Break();
        }

        /// <summary>
        /// Does nothing if no sender has been created yet.
        /// </summary>
        public void DropTempFiles()
        {
            if (_RevDataSender != null)
                _RevDataSender.DropTempFiles();
        }

      
    }


    /// <summary>
    /// Holds one uploader per storage type. Dictionary semantics apply: AddUploader throws on a
    /// type that is already registered, and the indexer throws on a type that is missing.
    /// </summary>
    public class RevUploaderRegistry
    {
        Dictionary<UploadStorageType, IRevUploader> _Dict;

        public RevUploaderRegistry()
        {
            _Dict = new Dictionary<UploadStorageType, IRevUploader>();
        }

        public IRevUploader this[UploadStorageType storageType] { get{ return _Dict[storageType]; } }

        public void AddUploader(UploadStorageType storageType, IRevUploader uploader)
        {
            _Dict.Add(storageType, uploader);
        }

    }



}

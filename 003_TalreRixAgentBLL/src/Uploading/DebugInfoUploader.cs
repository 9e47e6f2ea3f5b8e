/*
 * Uploads either a whole local storage file or one revision's byte range inside it to a debug
 * storage service, with retries. UploadDebugInfo calls Upload_Body up to AttemptCount times and
 * rolls back the debug info after each failed attempt. Upload_Body picks the file and range with
 * PrepareSource, starts the upload, and sends the bytes past the resume point through SendData. It
 * then commits with a checksum from GetCheckSum. The file name and range are kept in fields
 * between these calls, so PrepareSource runs first in every attempt. The caller always receives a
 * Peremission-type result whose fail reason is NoRequest.
 */
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.SharedLocalBLL.Ums;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.AgentBLL.DAL;
using TalreRix.AgentBLL.Uploading.DataSending;
using TalreRix.AgentBLL.Interfaces;
using CloudBLL.BLL;
using System;
using System.IO;
using TalreRix.StorageSharedTypes;
using OperationResult = TalreRix.StorageSharedTypes.OperationResult;

namespace TalreRix.AgentBLL.Uploading
{
    class DebugInfoUploader : ServiceRequestExecutor
    {
        #region Nested classes

        /// <summary>
        /// Upload body result
        /// </summary>
        class BodyResult
        {
            /// <summary>
            /// Type
            /// </summary>
            public StorageSharedTypes.ResultType Type { get; private set; }

            /// <summary>
            /// Whether can retry
            /// </summary>
            public bool CanRetry { get; private set; }

            /// <summary>
            ///  String errorMessage
            /// </summary>
            public string ErrorMessage { get; private set; }

            /// <summary>
            /// Get successful result
            /// </summary>
            public static BodyResult GetSuccessful()
            {
                return new BodyResult { Type = StorageSharedTypes.ResultType.Success };
            }

            /// <summary>
            /// Get failed result
            /// </summary>
            /// <param name="canRetry">Whether can retry</param>
            /// <param name="errorMessage">Error message</param>
            /// <returns>Failed result</returns>
            public static BodyResult GetFail(bool canRetry, string errorMessage)
            {
                // Only failures carry CanRetry and a message; a successful result leaves them
                // false and null.
                return new BodyResult { Type = StorageSharedTypes.ResultType.Fail, CanRetry = canRetry, ErrorMessage = errorMessage };
            }
        }

        #endregion


        /// <summary>
        /// This is the read chunk size of each FileDataPresenter and also the unit of the resume
        /// offset, so the service's chunk index counts 2 MB portions. For example, index 3 gives
        /// offset 6,291,456.
        /// </summary>
        private const int PORTION_SIZE = 1024 * 1024 * 2; // размер порции - 2 мегабайта

        private readonly IUmsConnector _UmsConnector;
        private readonly IDebugStorageService _StorageService;
        private readonly LocalStorageUploadHelper _UploadHelper;
        /// <summary>
        /// Set by Upload_Body. SendData reads it as the upload id, and the bounds error message
        /// reads its Guid.
        /// </summary>
        private LocalRevisionInfo _LocalRevisionInfo;

        private string SourceFileName;

        /// <summary>
        /// PrepareSource sets these two fields to describe the byte range from StartUploadOffset to
        /// StartUploadOffset + UploadLength within SourceFileName.
        /// </summary>
        private long StartUploadOffset;
        private long UploadLength;


        public DebugInfoUploader(IErrorManager errorManager, SettingsStorage settings, IUmsConnector umsConnector, LocalStorageUploadHelper uploadHelper)
            : base(errorManager, settings)
        {
            _UmsConnector = umsConnector;
            _UploadHelper = uploadHelper;

            // The cast happens at construction, so a connector whose RepoService does not
            // implement IDebugStorageService throws InvalidCastException here.
            _StorageService = (IDebugStorageService)_UmsConnector.RepoService;
        }


        public UploadResult UploadDebugInfo(LocalRevisionInfo revision)
        {
            UploadResult oResult = null;

            // If AttemptCount is zero or less, no attempt is made and the standard response is
            // returned.
            for (int iAttempt = 0; iAttempt < _SettingsStorage.AttemptCount; iAttempt++)
            {
                var oBodyResult = Upload_Body(revision);
                if (oBodyResult.Type == StorageSharedTypes.ResultType.Success)
                    break;

                // Upload failed
                _ErrorManager.AddError(oBodyResult.ErrorMessage);

                // Each failed attempt is rolled back on the service with its message. A failed
                // rollback stops retrying, and its result becomes the candidate response.
                var operationResult = _StorageService.RollbackDebugInfo(_UmsConnector.SessionKey, revision.Guid, oBodyResult.ErrorMessage);
                if (operationResult.Type == TalreRix.StorageSharedTypes.ResultType.Fail)
                {
                    oResult = UploadResult.ConvertFrom(operationResult);
                    break;
                }
            }

            // Send default response
            if ((oResult == null) || oResult.Type != CloudBLL.BLL.ResultType.Peremission)
                oResult = GetStandardResponse();

            // Если сервис в результате аварии забыл указать причину отказа аплоада, то это приводит к падению всех пользователей.
            // Поэтому укажем любую причину отказа, лишь бы не наказывали.
            if (oResult.FailReason != UmsFailReason.NoRequest)
                oResult.FailReason = UmsFailReason.NoRequest;

            // After a successful attempt oResult is still null, so the standard response is
            // returned here as well.
            return oResult;
        }

        private BodyResult Upload_Body(LocalRevisionInfo revision)
        {
            _LocalRevisionInfo = revision;

            // Source errors return before any service call, so nothing has been started. The
            // caller still issues a rollback.
            var sError = PrepareSource(revision.Guid);
            if (!string.IsNullOrEmpty(sError))
                return BodyResult.GetFail(false, sError);

            var iSourceAdded = (int)UploadLength;

            #region StartUploadDebugInfo

            var oRevForUpload = _UploadHelper.RevisionForUpload;
            var oRevisionInfo = Repo2Domain.CreateRevisionInfo(oRevForUpload, _UploadHelper.BackupSize, iSourceAdded,
                _UploadHelper.RevisionInfo.OriginalBackupCheckSum, _UploadHelper.RevisionInfo, _UploadHelper.RevisionInfo.RevStorageType, UploadLength, UploadLength);

            var oUploadResult = RepoDoIt("StartUploadDebugInfo", () => _StorageService.StartUploadDebugInfo(_UmsConnector.SessionKey, _UploadHelper.StorageInfo,
                oRevisionInfo, _UmsConnector.DebugMode, _UmsConnector.ResumeUpload));

            // The resume offset is measured from StartUploadOffset, not from the start of the
            // file.
            var iResumeOffset = GetResumeOffset(oUploadResult);
            // A resume offset beyond start plus length marks the start result as failed, so no
            // data is sent and the attempt counts as a retryable failure. For example, start 0 and
            // length 1 MB with chunk index 1 give an offset of 2 MB, which fails.
            if (StartUploadOffset + UploadLength - iResumeOffset < 0)
            {
                _ErrorManager.AddError("Revision {0}, start = {1}, length = {2}, resume offset = {3}", _LocalRevisionInfo.Guid, StartUploadOffset, UploadLength, iResumeOffset);
                oUploadResult.Type = StorageSharedTypes.ResultType.Fail;
            }

            #endregion

            if (oUploadResult.Type == TalreRix.StorageSharedTypes.ResultType.Success)
            {
                #region перенос данных

                oUploadResult = SendData(oUploadResult, iResumeOffset);
                if (oUploadResult.Type == TalreRix.StorageSharedTypes.ResultType.Success)
                {
                    // The checksum covers the whole range from StartUploadOffset, including any
                    // part sent before a resume, and it rereads the file after sending.
                    var oCheckSum = GetCheckSum();
                    #region CommitUpload

                    // The commit is keyed by the revision Guid, which is the same value SendData
                    // uses as the upload id.
                    oUploadResult = RepoDoIt("CommitDebugInfo", () => _StorageService.CommitDebugInfo(_UmsConnector.SessionKey, revision.Guid, oCheckSum));
                    _ErrorManager.Log(oUploadResult.GetMessageForLog("CommitDebugInfo"));
    
                    #endregion
                }

                #endregion
            }

            // Any non-success result becomes a retryable failure. Its message is the event text
            // looked up from the fail reason, not the service's own message.
            var oResult = UploadResult.ConvertFrom(oUploadResult);
            // Every result other than success counts as a retryable failure.
            if (oResult.Type != CloudBLL.BLL.ResultType.Success)
            {
                var eventId = UmsResultManager.GetEventIdByFailReason(oResult.FailReason);
                var strEventDesctiption = EventIdInformer.GetEventMessage(eventId);
                return BodyResult.GetFail(true, strEventDesctiption);
            }

            return BodyResult.GetSuccessful();
        }

        private UploadResult GetStandardResponse()
        {
            // UploadDebugInfo returns this response in every case except a rollback failure whose
            // result is already of type Peremission.
            return new UploadResult
            {
                Type = CloudBLL.BLL.ResultType.Peremission,
                FailReason = UmsFailReason.NoRequest,
                FaultReaction = FaultReaction.Skip,
                MinutesToWait = 1
            };
        }

        /// <summary>
        /// Prepare source file for sending. Set value of nessesary properties
        /// </summary>
        /// <param name="revisionId">Revision id</param>
        /// <returns>Empty string if prepating is successfull, else - error message</returns>
        private string PrepareSource(Guid revisionId)
        {
            // Reset first, so that an unknown mode leaves no file name from an earlier attempt.
            SourceFileName = string.Empty;
            switch (_UmsConnector.DebugMode)
            {
                case DebugFlagsForUpload.UploadWholeFile:
                // Any other mode (DebugFlagsForUpload has no corrupted-source value) hits default
                // and is reported as unknown.
                case DebugFlagsForUpload.UploadWholeRevision:
                case DebugFlagsForUpload.UploadRevisionMetadata:
                    // All three accepted modes read the helper's local storage file and differ
                    // only in the range chosen below.
                    SourceFileName = _UploadHelper.LocalStorageFile;
                    break;

                default:
                    // For an int-based enum, GetHashCode returns the underlying value, so the
                    // message shows the mode as a number.
                    return string.Format("Unknown debug mode: {0}", _UmsConnector.DebugMode.GetHashCode());
            }

            if (!File.Exists(SourceFileName))
                return string.Format("File {0} does not exist.", SourceFileName);

            switch (_UmsConnector.DebugMode)
            {
                case DebugFlagsForUpload.UploadWholeFile:
                    // Whole-file mode sends from offset 0 up to the file's current length.
                    UploadLength = (new FileInfo(SourceFileName)).Length;
                    StartUploadOffset = 0;
                    break;

                case DebugFlagsForUpload.UploadWholeRevision:
                case DebugFlagsForUpload.UploadRevisionMetadata:
                    UploadLength = _UploadHelper.RevisionForUpload.Length;
                    // Both revision modes take the same offset and length from RevisionForUpload.
                    StartUploadOffset = _UploadHelper.RevisionForUpload.Offset;

                    var iSourceLength = (new FileInfo(SourceFileName)).Length;
                    // A range that falls outside the file is rejected with its bounds in the
                    // message. For example, offset 900 with length 200 in a 1000-byte file fails
                    // because 1100 > 1000.
                    if ((StartUploadOffset < 0) || (UploadLength < 0) || (StartUploadOffset + UploadLength > iSourceLength))
                        return string.Format("DebugMode={0}, file={1} (length={2}), bounds=({3}, {4})",
                            _UmsConnector.DebugMode, SourceFileName, iSourceLength, StartUploadOffset, UploadLength
                            );

                    break;
            }

            return string.Empty;
        }


        /// <summary>
        /// Get checksum for debug info
        /// </summary>
        /// <returns>Checksum</returns>
        private byte[] GetCheckSum()
        {
            // посчитать чек-сумму
            var oCalculator = CheckSumCalculatorFactory.GetCalculator();
            // This presenter starts at StartUploadOffset regardless of any resume offset. Its
            // constructor checks the range against the file length again and throws if the range
            // no longer fits.
            using (var oPresenter = new FileDataPresenter(SourceFileName, StartUploadOffset, UploadLength, PORTION_SIZE))
            {
                _ErrorManager.Log("Checksum calculating ({0}-{1})...", StartUploadOffset, UploadLength);
                while (true)
                {
                    var bytes = oPresenter.GetNextChunk();
                    // A DataLength of 0 means the end of the range has been reached or the read
                    // returned nothing, and either one ends the loop.
                    if (oPresenter.DataLength == 0)
                        break;

                    oCalculator.AddData(bytes, 0, oPresenter.DataLength);
                }
            }

            return oCalculator.GetResult();
        }



        /// <summary>
        /// Get offset of resume
        /// </summary>
        /// <param name="prepareUploadResult">Result of resume</param>
        /// <returns></returns>
        private long GetResumeOffset(OperationResult prepareUploadResult)
        {
            long iResumeOffset = 0;

            // Only a PrepareUploadResult carries a chunk index. Any other result type, or
            // ResumeUpload being off, resumes from 0.
            if (prepareUploadResult is PrepareUploadResult)
            {
                var result = (PrepareUploadResult)prepareUploadResult;
                if (_UmsConnector.ResumeUpload)
                    iResumeOffset = result.ChunkIndex * (long)PORTION_SIZE;
            }

            return iResumeOffset;
        }



        /// <summary>
        /// Send data to storage
        /// </summary>
        /// <param name="prepareUploadResult">Result of PrepareUpload operation</param>
        /// <param name="resumeOffset">Offset to resume upload</param>
        /// <returns>Result of data uploading</returns>
        private OperationResult SendData(OperationResult prepareUploadResult, long resumeOffset)
        {
            // Both disposables are owned and released here. The presenter starts resumeOffset
            // bytes into the range and covers only what remains of it.
            using (var oUploadImpl = new SectionSender(_ErrorManager, _SettingsStorage, _UmsConnector.RepoService, _UmsConnector.SessionKey, _LocalRevisionInfo.Guid,
                BaseRevisionSender.PacketCountInSet, BaseRevisionSender.PacketSize))
            using (var oPresenter = new TalreRix.AgentBLL.Uploading.DataSending.FileDataPresenter(SourceFileName, StartUploadOffset + resumeOffset, UploadLength - resumeOffset, PORTION_SIZE))
            {
                #region UploadData

                // The result variable is reused to hold the upload outcome, which is logged and
                // returned unchanged.
                prepareUploadResult = oUploadImpl.UploadData(oPresenter, null, null);
                _ErrorManager.Log(prepareUploadResult.GetMessageForLog("UploadDebugData"));

                #endregion

                return prepareUploadResult;
            }
        }
    }
}

using System;
using System.Diagnostics;
using System.IO;
using CloudBLL.BLL;
using TalreRix.AgentBLL.DAL;
using TalreRix.AgentBLL.DalFactories.SpecificWorkers;
using TalreRix.AgentBLL.Uploading.Ftp;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Domain;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.RepoSections;
using TalreRix.SharedLocalBLL;
using TalreRix.SharedLocalBLL.Azure;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.SharedLocalBLL.Downloading;
using UmsForAgent;

using AgentConnectionReason = UmsForAgent.AgentConnectionReason;
using OperationResult = CloudBLL.BLL.OperationResult;
using ResultType = CloudBLL.BLL.ResultType;
using StorageInfo = TalreRix.RepositoryBLL.RepoSections.StorageInfo;
using StorageType = CloudBLL.BLL.StorageType;

namespace TalreRix.AgentBLL.Uploading.Azure
{
    /// <summary>
    /// Uploads one revision to the user's Azure blob container: the account service registers
    /// the revision and names the container (with its shared access signature) and the blob, the
    /// revision goes there as a storage file of its own (see BaseUploadAzureStream), and the
    /// account service then commits it with its length and checksum.
    /// </summary>
    public class AzureDbUploader : ServiceRequestExecutor, ICloudRevUploader
    {
        private readonly IUmsAzureRevUploadAdapter _UmsAdapter;
        private readonly IAzureCore _AzureCore;

        public LocalRevisionInfo RevisionInfo { get; private set; }

        public bool ShouldBeSkipped { get; private set; }

        public StorageType StorageType
        {
            get { return StorageType.AzureBlob; }
        }

        public AzureDbUploader(IErrorManager errorManager, SettingsStorage settings, IUmsAzureRevUploadAdapter umsAdapter, IAzureCore azureCore)
            : base(errorManager, settings)
        {
            _UmsAdapter = umsAdapter;
            _AzureCore = azureCore;
        }

        /// <summary>
        /// Every failure ends in a status and event id; no exception escapes.
        /// </summary>
        public UploadStatusAndReason UploadRevision(LocalRevisionInfo revision)
        {
            // A break asked for during the previous revision does not stop this one.
            ShouldBeSkipped = false;
            RevisionInfo = revision;

            string revInfoStr = string.Format("revisionId={0}, database={1}.{2}", revision.Guid, revision.Instance, revision.Database);
            _ErrorManager.Log("UploadRevision to Azure storage: {0}", revInfoStr);

            AgentUploadProblemType problemType = AgentUploadProblemType.None;
            UploadResult res;
            try
            {
                res = Upload_Body(revision, ref problemType);
            }
            catch (Exception e)
            {
                if (ShouldBeSkipped)
                {
                    _ErrorManager.Log("Upload was broken. Revision should be skipped.");
                    return new UploadStatusAndReason(RevisionUploadStatus.SkippedError, EventId.RevisionSkippedBecauseOfBroken);
                }
                // A thread abort is not recorded as an error but still ends as a failed upload.
                if (!(e is System.Threading.ThreadAbortException))
                    _ErrorManager.AddError(e);
                problemType = e is FileNotFoundException || e is RevisionNotFoundException
                    ? AgentUploadProblemType.RevisionNotFound
                    : AgentUploadProblemType.Exception;
                res = UploadResult.GetFailed(StorageSharedTypes.FaultReaction.None, 0);
            }
            _ErrorManager.Log(res.GetMessageForLog(string.Format("UploadRevision ({0})", revInfoStr)));

            if (ShouldBeSkipped && res.Type != ResultType.Succeeded)
            {
                return new UploadStatusAndReason(RevisionUploadStatus.SkippedError, EventId.RevisionSkippedBecauseOfBroken);
            }

            RevisionUploadStatus status = UploadResultProcessing.GetUploadStatus(res, problemType);
            EventId eventId = UploadResultProcessing.GetEventId(problemType, res.FailReason);
            // The wait that ConvertFrom puts on every account service answer is for failures: a
            // committed revision lets the next one go at once.
            return new UploadStatusAndReason(status, eventId, res.Type == ResultType.Succeeded ? 0 : res.MinutesToWait, false);
        }

        private UploadResult Upload_Body(LocalRevisionInfo revision, ref AgentUploadProblemType problemType)
        {
            if (!File.Exists(revision.FileName))
            {
                _ErrorManager.AddError("The {0} containing backups of the {1}.{2} database was not found.", revision.FileName, revision.Instance, revision.Database);
                problemType = AgentUploadProblemType.RevisionNotFound;
                return UploadResult.GetFailed(StorageSharedTypes.FaultReaction.None, 0);
            }

            StorageInfo storageInfo;
            RevHeader revHeader;
            using (var dbViewer = new DbViewer(revision.FileName, _ErrorManager))
            {
                storageInfo = dbViewer.GetFileHeader();
                Revision localRevision = dbViewer.GetRevision(revision.Guid);
                if (localRevision == null)
                {
                    _ErrorManager.AddError("The {0}.{1} database backup was not found in the {2} file.\r\nRevision Id: {3}",
                        revision.Instance, revision.Database, revision.FileName, revision.Guid);
                    problemType = AgentUploadProblemType.RevisionNotFound;
                    return UploadResult.GetFailed(StorageSharedTypes.FaultReaction.None, 0);
                }
                revHeader = dbViewer.GetRevisionInfo(localRevision.Offset);
            }

            OperationResult result = _UmsAdapter.LoginAndHandshake(AgentConnectionReason.BackupUpload);
            if (result.Type != ResultType.Succeeded)
                return UploadResult.ConvertFrom(result);

            SendChecksums();

            OperationResult<RegisterRevisionAResponse> registerResult = _UmsAdapter.StartUploadRevision(revision, storageInfo, revHeader);
            if (registerResult.Type != ResultType.Succeeded)
                return UploadResult.ConvertFrom(registerResult);
            RegisterRevisionAResponse target = registerResult.Data;
            if (target == null || string.IsNullOrEmpty(target.SasKey) || string.IsNullOrEmpty(target.BlobId))
            {
                _ErrorManager.AddError("Revision {0}: the account service gave no blob to upload to.", revision.Guid);
                return UploadResult.ConvertFrom(OperationResult.GetFailed(UmsFailReason.InternalError, _SettingsStorage.DefaultServiceExceptionTimeout));
            }
            _ErrorManager.Log("Revision {0} goes to blob {1} (storage {2}, resume={3}).", revision.Guid, target.BlobId, target.StorageId, target.Resume);

            long uploadedLength;
            long checksum;
            try
            {
                UploadToBlob(revision, target, out uploadedLength, out checksum);
            }
            catch (Exception)
            {
                // Blocks already put stay for a resumed upload; a revision that will not be sent
                // again is dropped on the account service.
                if (ShouldBeSkipped)
                    RollbackRevision(storageInfo);
                throw;
            }

            result = _UmsAdapter.CommitRevision(revision.Guid, uploadedLength, checksum);
            return UploadResult.ConvertFrom(result);
        }

        /// <summary>
        /// Sends the revision as it would lie in a file of its own. The stream is the one FTP
        /// uploads use; it is passed through a counter that gives the length and CRC-64 of what
        /// was sent and stops the upload once BreakAndSkip is called.
        /// </summary>
        private void UploadToBlob(LocalRevisionInfo revision, RegisterRevisionAResponse target, out long uploadedLength, out long checksum)
        {
            var taskInfo = GalviRenTaskInfo.CreateFromXml(revision.UploadLocation.XmlParameters);
            bool encryptOnFly = taskInfo != null && taskInfo.EncryptOnFly;
            string passphrase = encryptOnFly ? taskInfo.Passphrase : revision.PassPhrase;

            Stopwatch stopwatch = Stopwatch.StartNew();
            using (BaseUploadAzureStream revisionStream = BaseFlatUploader.CreateRevisionStream(_ErrorManager, revision, passphrase, encryptOnFly, false))
            using (var countingStream = new CountingStream(revisionStream, this))
            {
                revisionStream.Progress.ProgressChanged += delegate(object sender, UploadProgressEventArgs e)
                    {
                        ProgressListener listener = (ProgressListener)sender;
                        _ErrorManager.Log("Upload progress: portion={0}, duration={1}, percents={2}%", e.Size, e.DurationMs / 1000, listener.Percent);
                        OperationResult progressResult = _UmsAdapter.UpdateUploadProgress(revision.Guid, listener.ProcessedDataSize, stopwatch.ElapsedMilliseconds);
                        if (progressResult.Type != ResultType.Succeeded)
                            _ErrorManager.Log("UpdateUploadProgress: {0}", progressResult.FailReason);
                    };

                _AzureCore.UploadFromStream(countingStream, revision.RevisionSize, target.SasKey, target.BlobId, target.Resume);

                uploadedLength = countingStream.Length;
                checksum = BitConverter.ToInt64(countingStream.GetChecksum(), 0);
            }
            _ErrorManager.Log("Revision {0}: {1} bytes were put to blob {2} in {3}.", revision.Guid, uploadedLength, target.BlobId, stopwatch.Elapsed);
        }

        /// <summary>
        /// Checksums of revisions validated since the last upload go first, as for the storage
        /// service; a failure here does not stop the upload.
        /// </summary>
        private void SendChecksums()
        {
            ISdfChecksumWorker worker = new SdfChecksumWorker(_SettingsStorage);
            ChecksumInfo[] checksums = worker.GetChecksumsForSending();
            if (checksums.Length == 0)
                return;

            OperationResult result = _UmsAdapter.SendChecksums(checksums);
            if (result.Type != ResultType.Succeeded)
            {
                _ErrorManager.Log("An error occurred when attempting to upload CRC-64 checksums to the Cloud Storage: {0}", result.FailReason);
                return;
            }

            var guids = new Guid[checksums.Length];
            for (int i = 0; i < checksums.Length; i++)
                guids[i] = checksums[i].RevisionId;
            worker.MarkChecksumsAsSent(guids);
        }

        private void RollbackRevision(StorageInfo storageInfo)
        {
            try
            {
                OperationResult result = _UmsAdapter.RollbackIncompleteRevisions(storageInfo.Instance, storageInfo.Database);
                if (result.Type != ResultType.Succeeded)
                    _ErrorManager.Log("RollbackIncompleteRevisions: {0}", result.FailReason);
            }
            catch (Exception ex)
            {
                _ErrorManager.AddError(ex);
            }
        }

        /// <summary>
        /// May be called from another thread while a revision is being sent: the next read of
        /// the upload stream then throws and the revision is reported as skipped.
        /// </summary>
        public void BreakAndSkip()
        {
            ShouldBeSkipped = true;
        }

        /// <summary>
        /// Nothing is written locally for an Azure upload.
        /// </summary>
        public void DropTempFiles()
        {
        }

        /// <summary>
        /// Read-through stream that counts and checksums the bytes read from the revision stream.
        /// </summary>
        private class CountingStream : Stream
        {
            private readonly Stream _Source;
            private readonly AzureDbUploader _Owner;
            private readonly ICheckSumCalculator _Calculator;
            private long _Length;

            public CountingStream(Stream source, AzureDbUploader owner)
            {
                _Source = source;
                _Owner = owner;
                _Calculator = CheckSumCalculatorFactory.GetCalculator();
            }

            public byte[] GetChecksum()
            {
                return _Calculator.GetResult();
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                if (_Owner.ShouldBeSkipped)
                    throw new UploadAbortException("Upload was broken.");
                int read = _Source.Read(buffer, offset, count);
                if (read > 0)
                {
                    _Calculator.AddData(buffer, offset, read);
                    _Length += read;
                }
                return read;
            }

            public override bool CanRead
            {
                get { return true; }
            }

            public override bool CanSeek
            {
                get { return false; }
            }

            public override bool CanWrite
            {
                get { return false; }
            }

            /// <summary>
            /// Bytes read so far; the whole length once the upload is through.
            /// </summary>
            public override long Length
            {
                get { return _Length; }
            }

            public override long Position
            {
                get { return _Length; }
                set { throw new NotSupportedException(); }
            }

            public override void Flush()
            {
            }

            public override long Seek(long offset, SeekOrigin origin)
            {
                throw new NotSupportedException();
            }

            public override void SetLength(long value)
            {
                throw new NotSupportedException();
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                throw new NotSupportedException();
            }
        }
    }
}

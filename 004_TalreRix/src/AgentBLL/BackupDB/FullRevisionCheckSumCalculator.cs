/*
 * Computes checksums of one stored file revision by reading its fragments in order and pushing
 * each one through chains of writable streams that end in checksum streams. The constructor reads
 * the storage header to learn which chain operations (compress, encrypt) were applied. It then
 * builds one chain that undoes them, so the original data reaches CheckSumStreamOriginal. When the
 * storage is encrypted or a passphrase is supplied, it builds a second chain that feeds
 * CheckSumStreamEncrypted. Calculate must run to the end of the data before the checksum getters
 * are read, and it sleeps periodically to cap CPU use; Dispose releases the reader and both
 * checksum streams.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using TalreRix.AgentBLL.BackupDB.Streams;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Domain;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.IO;
using TalreRix.RepositoryBLL.RepoSections;
using TalreRix.RepositoryBLL.RepoSections.Readers;
using TalreRix.RepositoryBLL.Streams;
using TalreRix.RepositoryBLL.Utils;
using TalreRix.SharedLocalBLL;
using TalreRix.SharedLocalBLL.Crypting;
using AppInfo = TalreRix.SharedLocalBLL.AppInfo;

namespace TalreRix.AgentBLL.BackupDB
{
    public class FullRevisionCheckSumCalculator : TalreRix.SharedLocalBLL.BackupDB.Integrity.ICheckSumsCalculator, IDisposable
    {
        protected readonly IErrorManager _ErrorManager;
        /// <summary>
        /// Heads of the two chains; fragments are written here, and each wrapper passes its output
        /// on to the stream it wraps.
        /// </summary>
        protected readonly IWritableStream StreamToOriginal;
        protected readonly IWritableStream StreamToEncrypted;
        /// <summary>
        /// Tails of the chains that hold the actual checksums; the encrypted one is null when no
        /// encrypted chain is needed.
        /// </summary>
        protected CheckSumStream CheckSumStreamOriginal;
        protected CheckSumStream CheckSumStreamEncrypted;

        private readonly RepoReadingStream2 _ReadingStream;

        /// <summary>
        /// Percentage of CPU time the calculation may take; only values from 1 to 99 cause
        /// throttling in Calculate.
        /// </summary>
        private readonly int MaxCpuUsage;

        /// <summary>
        /// Содержит кол-во обработанных фрагментов
        /// DebugInfo
        /// </summary>
        private int[] _ReadFragmentsCount = null;

        public FullRevisionCheckSumCalculator(int revisionId, string storagePath, IErrorManager errorManager, string passPhrase, int maxCpuUsage)
        {
            _ErrorManager = errorManager;

            MaxCpuUsage = maxCpuUsage;
            var info = GetStorageInfo(storagePath);
            var storageOperations = info.ChainNodes;
            // A passphrase alone is enough to request an encrypted checksum, even for storage that
            // was not encrypted; the data is then encrypted on the fly.
            var isEncrypted = (storageOperations & ChainNode.Encrypt) > 0 || !String.IsNullOrEmpty(passPhrase);
            IErrorListener checkSumLogger;
            var checkSumLogging = RegistryWorker.Instance.InternalVariables.ChecksumLogging;
            string missingDataLogPath = null;
            string missingHashesLogPath = null;
            HashSetKeeper clientHashes = null;
            // With checksum logging enabled in the registry, a DbViewer supplies the revision GUID
            // and client hashes, and the GUID names both missing-data log files; otherwise the
            // original checksum stream gets a null logger, null hashes and null paths.
            if (checkSumLogging)
            {
                checkSumLogger = new WinServiceLogWriter(Path.Combine(AppInfo.AppDataLocal, "Logs"), "checkums_validating.log");
                checkSumLogger.Log(string.Format("File={0}, revisionId={1}, operations: {2}", storagePath, revisionId, storageOperations));
                Guid revisionGuid;
                using (var dbViewer = new DbViewer(storagePath, _ErrorManager))
                {
                    var revision = dbViewer.GetRevision(revisionId);
                    revisionGuid = revision.GUID;
                    clientHashes = dbViewer.GetClientHashes(revisionId);
                }
                missingDataLogPath = Path.Combine(AppInfo.AppLogFolder, string.Format("validate_missing_data_{0}.log", revisionGuid));
                missingHashesLogPath = Path.Combine(AppInfo.AppLogFolder, string.Format("validate_missing_hashes_{0}.log", revisionGuid));
            }
            else
            {
                checkSumLogger = null;
            }
            CheckSumStreamOriginal = new CheckSumStream(checkSumLogger, clientHashes, missingDataLogPath, missingHashesLogPath);
            CheckSumStreamEncrypted = (isEncrypted ? new CheckSumStream() : null);
            StreamToOriginal = CheckSumStreamOriginal;
            StreamToEncrypted = CheckSumStreamEncrypted;
            _ReadingStream = new RepoReadingStream2(errorManager, storagePath, revisionId, true);


            // Each Create call puts a new stream in front of the current head, so the last wrapper
            // added sees the data first. Traced cases: storage Compress+Encrypt gives original =
            // Decrypt, then Decompress, then checksum, while the encrypted chain is the checksum
            // stream alone. Storage Encrypt only gives original = Decrypt, then checksum, and
            // encrypted = Compress, then checksum. With no operations but a passphrase, encrypted
            // = Compress, then Encrypt, then checksum.
            if ((storageOperations & ChainNode.Compress) > 0)
            {
                StreamToOriginal = CreateCompressStream(StreamToOriginal, CompressOperation.Decompress);
            }
            else if ((storageOperations & ChainNode.Encrypt) > 0)
            {
                StreamToEncrypted = CreateCompressStream(StreamToEncrypted, CompressOperation.Compress);
            }

            if ((storageOperations & ChainNode.Encrypt) > 0)
            {
                // Encrypted storage cannot be decrypted without a passphrase, so construction
                // fails, naming the instance and database from the header.
                if (String.IsNullOrEmpty(passPhrase))
                    throw new ArgumentException($"{info.Instance}.{info.Database}: The passphrase is missed.");

                StreamToOriginal = CreateCryptoStream(passPhrase, StreamToOriginal, CryptoOperation.Decrypt);
            }
            else if (isEncrypted)
            {
                StreamToEncrypted = CreateCryptoStream(passPhrase, StreamToEncrypted, CryptoOperation.Encrypt);
                if ((storageOperations & ChainNode.Compress) == 0)
                    StreamToEncrypted = CreateCompressStream(StreamToEncrypted, CompressOperation.Compress);
            }
        }

        private RepositoryBLL.RepoSections.StorageInfo GetStorageInfo(string storagePath)
        {
            // The file stream is closed on return; only the header info read by the
            // format-specific reader is kept.
            using (FileStream fs = StreamCreator.GetReadStream(storagePath))
            {
                var storageFormatFactory = StorageFormatFactoryCreator.CreateFactory(_ErrorManager);
                var storageInfoReader = storageFormatFactory.CreateStorageInfoReader(new BinaryReader(fs));
                return storageInfoReader.ReadInfo();
            }
        }

        public void Calculate()
        {
            _ErrorManager.Log("CPU usage limit: {0}", MaxCpuUsage);

            // Throttling is checked once per 100 written fragments.
            const int limit = 100;
            var mod  = 0;

            // Saving the start time to calculate actual usage of system resources
            var startTime = DateTime.Now;

            while (true)
            {
                var fd = _ReadingStream.ReadFragment();
                // The section is taken from the first read, so a fragment obtained by a retry
                // below is counted under Unknown.
                var section = fd != null ? fd.BlockType : BackupSectionType.Unknown;
                // A null or empty fragment is retried up to two more times, with reader debug info
                // captured around each read. If a retry yields data, a message with that info is
                // added as an error. The error manager is then cleared if it had no errors before.
                // Exceptions during retries are only logged.
                if (fd == null || fd.Length <= 0)
                {
                    try
                    {
                        // debug info
                        var debugInfoBeforeSecondRead = _ReadingStream.GetDebugInfo();
                        fd = _ReadingStream.ReadFragment();
                        if (fd != null && fd.Length > 0)
                        {
                            var errWasBefore = _ErrorManager.HasErrors;
                            var message =
                                $"Second read: before: {debugInfoBeforeSecondRead}.\r\nSecond read: after: {_ReadingStream.GetDebugInfo()}.";
                            _ErrorManager.AddError(message);
                            if (!errWasBefore)
                            {
                                _ErrorManager.Clear();
                            }
                        }
                        else
                        {
                            var debugInfoAfterSecondRead = _ReadingStream.GetDebugInfo();
                            fd = _ReadingStream.ReadFragment();
                            if (fd != null && fd.Length > 0)
                            {
                                var errWasBefore = _ErrorManager.HasErrors;
                                var message = $"Second read: before: {debugInfoBeforeSecondRead}\r\nSecond read: before: {debugInfoAfterSecondRead}\r\nSecond read: after: {_ReadingStream.GetDebugInfo()}";
                                _ErrorManager.AddError(message);
                                if (!errWasBefore)
                                {
                                    _ErrorManager.Clear();
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        _ErrorManager.Log(ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }

                // Reading stops on null, meaning no more data, or on a zero-length fragment that
                // remains after the retries.
                if (fd == null) //end of data
                    return;

                // empty file
                if (fd.Length == 0)
                    return;

                #region debug info START
                CalculateDebugInfo(section);
                #endregion debug info START

                // нужно создавать Зашифрованный поток, если у нас файл еще и сжатый
                if(StreamToEncrypted != null)
                    StreamToEncrypted.WriteFragment(fd);

                // Every fragment goes to both chains: first to the encrypted chain when it exists,
                // then to the original.
                StreamToOriginal.WriteFragment(fd);

                // если наступило кратное пороговому значению, приостанавливаем обработку
                if (limit > 0 && ++mod >= limit)
                {
                    mod = 0;

                    var now     = DateTime.Now;
                    var usedMs  = (now - startTime).TotalMilliseconds;
                    // Elapsed time since the last check, rounded to whole milliseconds.
                    var uses    = Convert.ToInt32(usedMs);
                    var relaxMs = 0;

                    // Sleep time makes work a MaxCpuUsage share of the wall time. Example: 100
                    // fragments took 300 ms with a limit of 25, so 300 × 75 / 25 = 900 ms of
                    // sleep, and 300 of 1200 ms is 25%.
                    if (MaxCpuUsage > 0 && MaxCpuUsage < 100)
                        relaxMs = (uses * (100 - MaxCpuUsage)) / MaxCpuUsage;

                    // Sleep is used to relax the system resources (cpu)
                    if (relaxMs > 0)
                        Thread.Sleep(relaxMs);

                    // Reset after sleeping so that the sleep is not counted as work in the next
                    // interval.
                    startTime = DateTime.Now;
                }
            }
        }

        /// <summary>
        /// Собирает debugInformation
        /// </summary>
        /// <param name="section"></param>
        private void CalculateDebugInfo(BackupSectionType section)
        {
            // Created on the first counted fragment; until then GetDebugInfo reports that it is
            // empty.
            if (_ReadFragmentsCount == null)
                _ReadFragmentsCount = new int[5];
            // Slots: 0 Unknown/Metadata, 1 Data, 2 Filestream metadata, 3 Filestream data, 4 both
            // log-and-metadata types; other section types are not counted.
            switch (section)
            {
                case BackupSectionType.Unknown:
                case BackupSectionType.Metadata:
                    _ReadFragmentsCount[0]++;
                    return;
                case BackupSectionType.Data:
                    _ReadFragmentsCount[1]++;
                    return;
                case BackupSectionType.FilestreamMetadata:
                    _ReadFragmentsCount[2]++;
                    return;
                case BackupSectionType.Filesream:
                    _ReadFragmentsCount[3]++;
                    return;
                case BackupSectionType.LogAndMetadata:
                case BackupSectionType.LogAndMetadataEnd:
                    _ReadFragmentsCount[4]++;
                    break;
            }
        }

        /// <summary>
        /// Создает поток, выполняющий сжатие
        /// </summary>
        /// <returns></returns>
        private IWritableStream CreateCompressStream(IWritableStream baseStream, CompressOperation operation)
        {
            baseStream = new CompressWritingStream(_ErrorManager, baseStream, operation, false);
            return baseStream;
        }

        /// <summary>
        /// Создает поток, выполняющий шифрование
        /// </summary>
        /// <returns></returns>
        private  IWritableStream CreateCryptoStream(string passPhrase, IWritableStream baseStream, CryptoOperation operation)
        {
            // Rejects an empty passphrase, then derives the key from the default crypto parameters
            // for that passphrase.
            if (string.IsNullOrEmpty(passPhrase))
            {
                throw new ArgumentException("Empty passphrase.");
            }

            var key = CryptoParamsLoader.GetDefaultCryptoParams(passPhrase);
            baseStream = new CryptoWritingStream(baseStream, key, operation, _ErrorManager);
            return baseStream;
        }

        /// <summary>
        /// Checksum of everything that reached the end of the original chain.
        /// </summary>
        public byte[] GetOriginalCheckSum()
        {
            return CheckSumStreamOriginal.GetCheckSum();
        }
        public byte[] GetEncryptedCheckSum()
        {
            // Returns an empty array when no encrypted chain was built, that is, with no Encrypt
            // flag and no passphrase.
            return CheckSumStreamEncrypted == null ? new byte[0] : CheckSumStreamEncrypted.GetCheckSum();
        }

        public void Dispose()
        {
            _ReadingStream.Dispose();
            // Passed by ref, so MemoryWorker receives the field itself rather than a copy of its
            // value.
            MemoryWorker.Dispose(ref CheckSumStreamOriginal);
            MemoryWorker.Dispose(ref CheckSumStreamEncrypted);
        }

        /// <summary>
        /// Возвращает debug info в текстовом виде
        /// </summary>
        /// <returns></returns>
        public string GetDebugInfo()
        {
            // Total bytes comes from the original checksum stream, and ?? 0 covers a null stream.
            return _ReadFragmentsCount == null ? 
                "DebugInfo is empty." :
                $"Metadata: {_ReadFragmentsCount[0]}; Data: {_ReadFragmentsCount[1]}; FileStreamMetadata: {_ReadFragmentsCount[2]}; FileStreamData: {_ReadFragmentsCount[3]}; LogAndMetadata: {_ReadFragmentsCount[4]}; Total bytes: {CheckSumStreamOriginal?.DataLength ?? 0}.";
        }
    }
}

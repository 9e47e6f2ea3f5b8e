/*
 * Computes two checksums over a stored revision's transaction log: one over the data in its
 * encrypted form and one over its original form. The constructor reads the storage header for the
 * chain flags and builds two write chains, each ending in a TransactionLogCheckSumStream. In front
 * of each it wraps compression, encryption, decompression or decryption streams as the flags and
 * passphrase require. Calculate then reads the log in 512 KiB chunks and writes each chunk into
 * both chains. After that the two Get methods return the results, and Dispose releases the chains
 * and the reader.
 */
using System;
using System.IO.Compression;
using System.Security.Cryptography;
using TalreRix.AgentBLL.BackupDB;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.RepoSections;
using TalreRix.RepositoryBLL.RepoSections.Readers;
using TalreRix.RepositoryBLL.Utils;
using TalreRix.SharedLocalBLL.BackupDB.Streams;
using TalreRix.SharedLocalBLL.Crypting;
using TalreRix.StorageSharedTypes;
using StreamReadingStream = TalreRix.SharedLocalBLL.BackupDB.Streams.StreamReadingStreamOld;

namespace TalreRix.SharedLocalBLL.BackupDB.Integrity
{
    public class StreamCheckSumCalculator : ICheckSumsCalculator
    {
        #region Fields

        private readonly StreamReadingStream _LogReadingStream;
        private byte[] _Buffer;
        private BaseStream StreamToOriginal;
        private BaseStream StreamToEncrypted;
        protected TransactionLogCheckSumStream CheckSumStreamOriginal;
        protected TransactionLogCheckSumStream CheckSumStreamEncrypted;
        protected readonly IErrorManager _ErrorManager;
        #endregion

        #region Constructors

        /// <summary>
        /// The log reader is created before the storage info is read, and both chains are built
        /// from the same ChainNode flags.
        /// </summary>
        public StreamCheckSumCalculator(int revisionId, string storagePath, IErrorManager errorManager, string passPhrase, RevBackupType revBackupType, StreamCompressionType compressionType)
        {
            _ErrorManager = errorManager;
            _Buffer = new byte[512 * 1024];
            _LogReadingStream = new StreamReadingStream(new LogStreamChainState(), storagePath, revisionId, false, errorManager, revBackupType);
            var storageInfo = GetStorageInfo(storagePath);
            CreateStreamToCalcEncDataChecksum(storageInfo.ChainNodes, passPhrase);
            CreateStreamToCalcOriginalDataChecksum(storageInfo.ChainNodes, passPhrase, storageInfo.Instance, storageInfo.Database, compressionType);
        }

        /// <summary>
        /// Builds the chain whose checksum covers the encrypted form. With neither the Encrypt flag
        /// nor a passphrase, stored bytes go straight to the checksum stream. Each wrapper is
        /// placed in front of the previous one, so with no flags and a passphrase a write passes
        /// through compression, then encryption, then the checksum.
        /// </summary>
        private void CreateStreamToCalcEncDataChecksum(ChainNode chainNodes, string passPhrase)
        {
            var hasCustomCrypt = (chainNodes & ChainNode.Encrypt) > 0
                                 || String.IsNullOrEmpty(passPhrase) == false;
            var state = new LogStreamChainState
            {
                CurrentSection = BackupSectionType.LogAndMetadata
            };
            CheckSumStreamEncrypted = new TransactionLogCheckSumStream(state);
            StreamToEncrypted = CheckSumStreamEncrypted;
            if (hasCustomCrypt == false) return;
            // Data stored without encryption is encrypted here with the passphrase.
            if ((chainNodes & ChainNode.Encrypt) <= 0)
            {
                StreamToEncrypted = CreateCryptoStream(passPhrase, StreamToEncrypted, CryptoOperation.Encrypt, state);
            }
            // Compression is added only when storage did not already compress the data.
            if ((chainNodes & ChainNode.Compress) <= 0)
            {
                StreamToEncrypted = CompressingStreamFactory.CreateWritingStream(StreamToEncrypted, state);
            }
        }

        /// <summary>
        /// Maps Encrypt to a write-mode crypto stream and anything else to read mode. The key is
        /// derived from the passphrase, and a null or empty passphrase throws ArgumentException.
        /// </summary>
        private BaseStream CreateCryptoStream(string passPhrase, BaseStream baseStream, CryptoOperation cryptoOperation, LogStreamChainState state)
        {
            var cryptoStreamMode = (cryptoOperation == CryptoOperation.Encrypt ? CryptoStreamMode.Write : CryptoStreamMode.Read);

            if (String.IsNullOrEmpty(passPhrase))
                throw new ArgumentException("Empty passphrase.");

            CryptoKey cryptoKey = CryptoParamsLoader.GetDefaultCryptoParams(passPhrase);
            return new CryptingStream(baseStream, cryptoKey, cryptoStreamMode, state);
        }

        /// <summary>
        /// Builds the chain whose checksum covers the original data. dontNeedCrypt is false only
        /// when the storage is encrypted and no passphrase was given; the stored bytes are then
        /// checksummed unchanged. Otherwise decompression and then decryption are wrapped in front,
        /// so a write is decrypted first, then decompressed, then checksummed.
        /// </summary>
        private void CreateStreamToCalcOriginalDataChecksum(ChainNode chainNodes, string passPhrase, string instance, string database, StreamCompressionType compressionType)
        {
            var dontNeedCrypt = (chainNodes & ChainNode.Encrypt) == 0 || String.IsNullOrEmpty(passPhrase) == false;
            var state = new LogStreamChainState
            {
                CurrentSection = BackupSectionType.LogAndMetadata
            };
            CheckSumStreamOriginal = new TransactionLogCheckSumStream(state);
            StreamToOriginal = CheckSumStreamOriginal;
            if (dontNeedCrypt == false) return;
            if ((chainNodes & ChainNode.Compress) > 0)
            {
                // compressionType selects the decompressor for compressed storage.
                StreamToOriginal = CompressingStreamFactory.CreateDecompressAndWriteStream(compressionType, StreamToOriginal, state);
            }
            if ((chainNodes & ChainNode.Encrypt) > 0)
            {
                if (string.IsNullOrEmpty(passPhrase))
                {
                    throw new ArgumentException("Empty passphrase.");
                }
                var cryptoKey = CryptoParamsLoader.GetDefaultCryptoParams(passPhrase);
                StreamToOriginal = new TalreRix.SharedLocalBLL.BackupDB.Streams.DecryptAndWriteStream(StreamToOriginal, cryptoKey, state);
            }
        }

        #endregion

        #region Methods

        private StorageInfo GetStorageInfo(string storagePath)
        {
            using (var readStream = StreamCreator.GetReadStream(storagePath))
            {
                var factory = StorageFormatFactoryCreator.CreateFactory(_ErrorManager);
                var infoReader = factory.CreateStorageInfoReader(new System.IO.BinaryReader(readStream));
                var result = infoReader.ReadInfo();
                return result;
            }
        }

        /// <summary>
        /// Holds the full result only after Calculate has fed the whole log.
        /// </summary>
        public byte[] GetOriginalCheckSum()
        {
            return CheckSumStreamOriginal.GetCheckSum();
        }

        public byte[] GetEncryptedCheckSum()
        {
            // Returns an empty array when no encrypted checksum stream exists.
            return CheckSumStreamEncrypted == null ? new byte[] { } : CheckSumStreamEncrypted.GetCheckSum();
        }

        /// <summary>
        /// Both chains are started before any data is written. The loop ends on the first zero-byte
        /// read. When the reader reports the final block, both chain states are flagged before that
        /// chunk is written, so each chain processes the last chunk knowing it is final.
        /// </summary>
        public void Calculate()
        {
            StreamToOriginal.StartProccess();
            if (StreamToEncrypted != null) StreamToEncrypted.StartProccess();
            while (true)
            {
                var readResult = _LogReadingStream.Read(_Buffer, 0, _Buffer.Length);
                if (readResult == 0) break;
                if (_LogReadingStream.State.FinalBlock)
                {
                    StreamToEncrypted.State.FinalBlock = true;
                    StreamToOriginal.State.FinalBlock = true;
                }
                // Both chains receive the same bytes, the encrypted chain first.
                calcForEncrypted(_Buffer, readResult);
                calcForOriginal(_Buffer, readResult);
            }
        }

        /// <summary>
        /// Writes the chunk, then signals AfterWrite for the LogAndMetadata section.
        /// </summary>
        private void calcForEncrypted(byte[] data, int length)
        {
            if (StreamToEncrypted == null) return;
            StreamToEncrypted.Write(data, 0, length);
            StreamToEncrypted.AfterWrite(BackupSectionType.LogAndMetadata);
        }

        private void calcForOriginal(byte[] data, int length)
        {
            if (StreamToOriginal == null) return;
            StreamToOriginal.Write(data, 0, length);
            StreamToOriginal.AfterWrite(BackupSectionType.LogAndMetadata);
        }

        /// <summary>
        /// The chains are released before the log reader.
        /// </summary>
        public void Dispose()
        {
            MemoryWorker.Dispose(ref StreamToEncrypted);
            MemoryWorker.Dispose(ref StreamToOriginal);
            _LogReadingStream.Dispose();
        }
        #endregion
    }
}

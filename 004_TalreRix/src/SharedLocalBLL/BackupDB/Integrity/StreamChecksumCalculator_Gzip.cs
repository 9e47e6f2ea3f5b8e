/*
 * Computes the same pair of checksums over a stored revision's transaction log, using gzip
 * compression, the CryptingStream type and a 64 KiB read buffer. The encrypted-form chain is a
 * write chain ending in a TransactionLogCheckSumStream. The original-form chain pulls data instead
 * of pushing it: each chunk is written into a BufferStreamForLog, read back through optional
 * decryption and decompression, and consumed by a TransactionLogCheckSumStream built over that
 * chain. The constructor builds both chains from the storage header flags, and Calculate feeds
 * every chunk to both before the Get methods are called.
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
using CryptingStreamOld = TalreRix.SharedLocalBLL.BackupDB.Streams.CryptingStream;

namespace TalreRix.SharedLocalBLL.BackupDB.Integrity
{
    public class StreamChecksumCalculator_Gzip : ICheckSumsCalculator
    {
        #region Fields

        private readonly StreamReadingStreamOld _LogReadingStream;
        private byte[] _Buffer;
        private BaseStream StreamToOriginal;
        private BaseStream StreamToEncrypted;
        protected TransactionLogCheckSumStream CheckSumStreamOriginal;
        /// <summary>
        /// Entry point of the original-data chain: raw chunks are written here and read out through
        /// the wrappers.
        /// </summary>
        private BufferStreamForLog _ReadData;
        protected TransactionLogCheckSumStream CheckSumStreamEncrypted;
        protected readonly IErrorManager _ErrorManager;
        #endregion

        #region Constructors

        public StreamChecksumCalculator_Gzip(int revisionId, string storagePath, IErrorManager errorManager, string passPhrase, RevBackupType revBackupType)
        {
            _ErrorManager = errorManager;
            _Buffer = new byte[64 * 1024];
            _LogReadingStream = new StreamReadingStreamOld(new LogStreamChainState(), storagePath, revisionId, false, errorManager, revBackupType);
            var storageInfo = GetStorageInfo(storagePath);
            CreateStreamToGetEncryptedData(storageInfo.ChainNodes, passPhrase);
            CreateStreamToGetOriginalData(storageInfo.ChainNodes, passPhrase, storageInfo.Instance, storageInfo.Database);
        }

        /// <summary>
        /// With neither the Encrypt flag nor a passphrase, stored bytes are checksummed directly.
        /// Otherwise encryption is added for unencrypted storage and compression for uncompressed
        /// storage. Wrappers stack in front, so a write passes gzip compression, then encryption,
        /// then the checksum.
        /// </summary>
        private void CreateStreamToGetEncryptedData(ChainNode chainNodes, string passPhrase)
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

            if ((chainNodes & ChainNode.Encrypt) <= 0)
            {
                StreamToEncrypted = CreateCryptoStream(passPhrase, StreamToEncrypted, CryptoOperation.Encrypt, state);
            }
            if ((chainNodes & ChainNode.Compress) <= 0)
            {
                StreamToEncrypted = CreateCompressStream(StreamToEncrypted, CompressionMode.Compress, state);
            }
        }

        /// <summary>
        /// The mode decides whether the gzip stream compresses what is written to it or
        /// decompresses what is read from it.
        /// </summary>
        private BaseStream CreateCompressStream(BaseStream baseStream, CompressionMode compressMode, LogStreamChainState state)
        {
            return new GzipCompressingStream(baseStream, compressMode, state);
        }

        /// <summary>
        /// Encrypt gives a write-mode crypto stream and anything else read mode. A null or empty
        /// passphrase throws ArgumentException.
        /// </summary>
        private BaseStream CreateCryptoStream(string passPhrase, BaseStream baseStream, CryptoOperation cryptoOperation, LogStreamChainState state)
        {
            var cryptoStreamMode = (cryptoOperation == CryptoOperation.Encrypt ? CryptoStreamMode.Write : CryptoStreamMode.Read);

            if (String.IsNullOrEmpty(passPhrase))
                throw new ArgumentException("Empty passphrase.");

            CryptoKey cryptoKey = CryptoParamsLoader.GetDefaultCryptoParams(passPhrase);
            return new CryptingStreamOld(baseStream, cryptoKey, cryptoStreamMode, state);
        }

        /// <summary>
        /// Requires a passphrase whenever the storage is encrypted, and throws with the instance
        /// and database names if it is missing. Wrappers stack over the buffer, so reading the
        /// outermost stream first decrypts bytes taken from the buffer and then decompresses them.
        /// </summary>
        private void CreateStreamToGetOriginalData(ChainNode chainNodes, string passPhrase, string instance, string database)
        {
            var state = new LogStreamChainState
            {
                CurrentSection = BackupSectionType.LogAndMetadata
            };

            _ReadData = new BufferStreamForLog(state);
            StreamToOriginal = _ReadData;
            if ((chainNodes & ChainNode.Encrypt) > 0)
            {
                if (string.IsNullOrEmpty(passPhrase))
                {
                    throw new ArgumentException($"{instance}.{database}: The passphrase is missed.");
                }
                StreamToOriginal = CreateCryptoStream(passPhrase, StreamToOriginal, CryptoOperation.Decrypt, state);
            }
            if ((chainNodes & ChainNode.Compress) > 0)
            {
                StreamToOriginal = CreateCompressStream(StreamToOriginal, CompressionMode.Decompress, state);
            }
            // The checksum stream receives the whole chain as its second argument and becomes the
            // outer end, so StreamToOriginal ends up referring to the checksum stream rather than
            // the buffer.
            CheckSumStreamOriginal = new TransactionLogCheckSumStream(state, StreamToOriginal);
            StreamToOriginal = CheckSumStreamOriginal;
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
        /// Starts both chains, then reads until the first zero-byte read, giving every chunk to the
        /// encrypted chain and then to the original chain.
        /// </summary>
        public void Calculate()
        {
            StreamToOriginal.StartProccess();
            if (StreamToEncrypted != null) StreamToEncrypted.StartProccess();

            while (true)
            {
                var readResult = _LogReadingStream.Read(_Buffer, 0, _Buffer.Length);
                if (readResult == 0) break;
                calcForEncrypted(_Buffer, readResult);
                calcForOriginal(_Buffer, readResult);
            }
        }

        private void calcForEncrypted(byte[] data, int length)
        {
            if (StreamToEncrypted == null) return;
            var quantityForRead = length;
            StreamToEncrypted.Write(data, 0, quantityForRead);
            StreamToEncrypted.AfterWrite(BackupSectionType.LogAndMetadata);
        }

        /// <summary>
        /// Pushes the chunk into the buffer, then calls BeforeRead and Read on the checksum stream,
        /// which pulls the new bytes through decryption and decompression.
        /// </summary>
        private void calcForOriginal(byte[] data, int length)
        {
            var quantityForRead = length;
            _ReadData.Write(data, 0, quantityForRead);
            CheckSumStreamOriginal.BeforeRead();
            CheckSumStreamOriginal.Read();
        }

        /// <summary>
        /// Releases the encrypted chain, then the original chain through its outer checksum stream,
        /// and finally the log reader.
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

/*
 * Decodes stored fragments back into original data through a chain of writing streams that ends in
 * an in-memory DataSavingStream. Fragments given to WriteFragment pass through decryption when
 * enabled, then decompression when enabled. The result is exposed through Data and DataLength, and
 * the DeltaDataWriter passed in is only kept in Writer.
 */
using TalreRix.AgentBLL.BackupDB.Streams;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.Streams;
using TalreRix.RepositoryBLL.Utils;
using TalreRix.SharedLocalBLL.Crypting;
using TalreRix.StorageSharedTypes;
using System;

namespace TalreRix.SharedLocalBLL.BackupDB {
        public class ReverseDataGetter : IDataGetter, IWritableStream, IBaseStream, IDisposable {
                protected IWritableStream StreamToOriginal;
                protected DataSavingStream DataSavingStreamOriginal;
                public byte[] Data { get { return DataSavingStreamOriginal.Data; } }
                public int DataLength { get { return DataSavingStreamOriginal.DataLength; } }

                public DeltaDataWriter Writer { get; private set; }
                private readonly IErrorManager _ErrorManager;

                /// <summary>
                /// The compress stage is wrapped first and the crypto stage around it, so the
                /// outermost stage decrypts, reversing the writers' compress-then-encrypt order.
                /// Example: Compress|Encrypt gives decrypt, then decompress, then DataSavingStream.
                /// </summary>
                public ReverseDataGetter(DeltaDataWriter deltaDataWriter, IErrorManager errorManager, string storagePath, string passPhrase, ChainNode chainNodes, string virtualDeviceName, RevBackupType revBackupType) {
                        Writer = deltaDataWriter;
                        _ErrorManager = errorManager;
                        DataSavingStreamOriginal = new DataSavingStream();
                        StreamToOriginal = DataSavingStreamOriginal;
                        if((chainNodes & ChainNode.Compress) != 0) {
                                StreamToOriginal = CreateCompressStream(StreamToOriginal, CompressOperation.Decompress);
                        }
                        if((chainNodes & ChainNode.Encrypt) != 0) {
                                StreamToOriginal = CreateCryptoStream(passPhrase, StreamToOriginal, CryptoOperation.Decrypt);
                        }
                }

                private IWritableStream CreateCompressStream(IWritableStream baseStream, CompressOperation operation) {
                        baseStream = new TalreRix.AgentBLL.BackupDB.Streams.CompressWritingStream(_ErrorManager, baseStream, operation, true);
                        return baseStream;
                }

                /// <summary>
                /// Throws ArgumentException for a null or empty passphrase before the key is
                /// loaded.
                /// </summary>
                private IWritableStream CreateCryptoStream(string passPhrase, IWritableStream baseStream, CryptoOperation operation) {
                        if(string.IsNullOrEmpty(passPhrase)) {
                                throw new ArgumentException("Empty passphrase.");
                        }
                        var cryptoKey = CryptoParamsLoader.GetDefaultCryptoParams(passPhrase);
                        baseStream = new CryptoWritingStream(baseStream, cryptoKey, operation, _ErrorManager);
                        return baseStream;
                }

                public void WriteFragment(FragmentData fragmentData) {
                        StreamToOriginal.WriteFragment(fragmentData);
                }

                /// <summary>
                /// Disposes the chain through its outermost stream via MemoryWorker, passing the
                /// field by reference.
                /// </summary>
                public void Dispose() {
                        MemoryWorker.Dispose(ref StreamToOriginal);
                }
        }
}

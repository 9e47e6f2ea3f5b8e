/*
 * Opens one stored revision for reading and yields its original bytes. The constructor reads the
 * storage header and the revision's info. It then builds a reading chain from the inside out, as
 * enabled by the header's chain flags: a storage reader, then a decrypting stream, then a
 * decompressing stream, each wrapping TopChainNode. The revision's compression type selects the
 * stream classes. ProcessData pulls data section by section, calling BeforeRead on the chain to
 * move into the next section. Read wraps ProcessData for callers that want a fixed-size array, and
 * Dispose closes the chain through its outermost node.
 */
using System;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.SharedLocalBLL.BackupDB.Streams;
using TalreRix.SharedLocalBLL.Crypting;
using System.Security.Cryptography;
using TalreRix.AgentBLL.BackupDB;
using TalreRix.RepositoryBLL.RepoSections;
using TalreRix.StorageSharedTypes;
using StreamReadingStream = TalreRix.SharedLocalBLL.BackupDB.Streams.StreamReadingStreamOld;
using CryptingStreamOld = TalreRix.SharedLocalBLL.BackupDB.Streams.CryptingStream;


namespace TalreRix.SharedLocalBLL.BackupDB {
        public class BackupStreamReader : IBackupDataHandler, ITransferDatabaseInfo, IDisposable {
                private BaseStream TopChainNode;
                /// <summary>
                /// Byte count of the latest ProcessData call. If a read throws, the call returns
                /// the value set before the failure.
                /// </summary>
                private int _ProcessedCount;
                /// <summary>
                /// Section entered at the last BeforeRead. After a Metadata section, the next call
                /// skips the plain read and moves straight on to the following section.
                /// </summary>
                private BackupSectionType previousSection;
                private readonly ITransferDatabaseInfo TransferInfo;
                private readonly IErrorManager _ErrorManager;
                private readonly RevBackupType _RevBackupType;
                public bool NeedTransfer { get { return true; } }

                /// <summary>
                /// Forwards to the storage reader when it implements ITransferDatabaseInfo;
                /// otherwise does nothing.
                /// </summary>
                public void TransmitInfo(StorageInfo info, RevHeader revHeader) {
                        if(TransferInfo == null) {
                                return;
                        }
                        TransferInfo.TransmitInfo(info, revHeader);
                }

                public BackupStreamReader(int revision, string storagePath, IErrorManager errorManager, string passPhrase, RevBackupType revBackupType) {
                        _RevBackupType = revBackupType;

                        StorageInfo fileHeader;
                        RevHeader revInfo;
                        // The viewer is used only to load the file header and the revision's info,
                        // and it is disposed before the streams are built.
                        using(var revisionRepository = new RepositoryBLL.DbViewer(storagePath, errorManager)) {
                                fileHeader = revisionRepository.GetFileHeader();
                                var revision1 = revisionRepository.GetRevision(revision);
                                revInfo = revisionRepository.GetRevisionInfo(revision1.Offset);
                        }
                        var chainNodes = fileHeader.ChainNodes;
                        _ErrorManager = errorManager;
                        var chainState = new LogStreamChainState();

                        BaseStream streamToRead = null;

                        if((chainNodes & ChainNode.Save) == ChainNode.Save) {
                                if(revInfo.CompressionType == StreamCompressionType.QuickLz) {
                                        streamToRead = new StreamReadingStream(chainState, storagePath, revision, false, errorManager, _RevBackupType);
                                }
                                else {
                                        streamToRead = new StreamReadingStreamOld(chainState, storagePath, revision, false, errorManager, _RevBackupType);
                                }
                                TransferInfo = streamToRead as ITransferDatabaseInfo;
                                TopChainNode = streamToRead;
                        }

                        BaseStream tmpStream = null;
                        if((chainNodes & ChainNode.Encrypt) == ChainNode.Encrypt) {
                                CryptoKey тcryptoKey;
                                // With an empty passphrase, CryptoParamsLoader's parameterless
                                // default is used instead of throwing.
                                if(string.IsNullOrEmpty(passPhrase)) {
                                        тcryptoKey = CryptoParamsLoader.GetDefaultCryptoParams();
                                }
                                else {
                                        тcryptoKey = CryptoParamsLoader.GetDefaultCryptoParams(passPhrase);
                                }
                                if(revInfo.CompressionType == StreamCompressionType.QuickLz) {
                                        tmpStream = new CryptingStream(streamToRead, тcryptoKey, CryptoStreamMode.Read, chainState);
                                }
                                else {
                                        tmpStream = new CryptingStreamOld(streamToRead, тcryptoKey, CryptoStreamMode.Read, chainState);
                                }
                                TopChainNode = tmpStream;
                        }

                        BaseStream compressStream = null;
                        if((chainNodes & ChainNode.Compress) == ChainNode.Compress) {
                                // The decompressor is chosen by the revision's compression type
                                // and wraps whatever node is currently outermost.
                                compressStream = CompressingStreamFactory.CreateReadAndDecompressStream(revInfo.CompressionType, TopChainNode, chainState);
                                TopChainNode = compressStream;
                        }

                        // Positions the outermost stream at the first section before any read.
                        TopChainNode.BeforeRead();
                }

                /// <summary>
                /// Returns null when errors are already recorded. Otherwise it returns an array of
                /// exactly size bytes whatever was read, so the result does not show the byte
                /// count. Sixteen extra bytes are allocated because ProcessData may ask for size +
                /// 16 at a Metadata section: for size 4096 the buffer is 4112 long and is cut back
                /// to 4096.
                /// </summary>
                public byte[] Read(int size) {
                        if(_ErrorManager.HasErrors) {
                                return null;
                        }
                        var buffer = new byte[size + 16];
                        try {
                                this.ProcessData(buffer, size, 0);
                        }
                        catch(Exception ex) {
                                _ErrorManager.AddError(ex);
                                Dispose();
                        }
                        Array.Resize(ref buffer, size);
                        return buffer;
                }

                /// <summary>
                /// Returns 0 when errors are already recorded. Otherwise it reads up to size bytes.
                /// When nothing comes back, or the previous section was Metadata, it advances with
                /// BeforeRead and reads again, with one more attempt if that also yields nothing.
                /// </summary>
                public int ProcessData(byte[] buffer, int size, BackupSectionType blockType) {
                        if(_ErrorManager.HasErrors) {
                                return 0;
                        }
                        try {
                                _ProcessedCount = 0;
                                if(previousSection != BackupSectionType.Metadata) {
                                        _ProcessedCount = TopChainNode.Read(buffer, 0, size);
                                }
                                if(_ProcessedCount <= 0) {
                                        // A Metadata section is read with 16 more bytes than
                                        // requested, so the buffer must have room for size + 16;
                                        // Read allocates that.
                                        if(TopChainNode.State.CurrentSection == BackupSectionType.Metadata) {
                                                size += 16;
                                        }
                                        TopChainNode.BeforeRead();
                                        previousSection = TopChainNode.State.CurrentSection;
                                        _ProcessedCount = TopChainNode.Read(buffer, 0, size);
                                        if(_ProcessedCount == 0) {
                                                _ProcessedCount = TopChainNode.Read(buffer, 0, size);
                                                System.Console.WriteLine("Second Read");
                                                if(_ProcessedCount == 0) {
                                                        _ProcessedCount = 0;
                                                }
                                        }
                                }
                        }
                        catch(Exception ex) {
                                // Records the failure and closes the chain. Later calls then
                                // return early because the error manager reports errors.
                                _ErrorManager.AddError(ex);
                                Dispose();
                        }
                        return _ProcessedCount;
                }

                /// <summary>
                /// Does nothing; the chain is prepared in the constructor.
                /// </summary>
                public void StartProcess() {
                }

                public void EndProcess() {
                        Dispose();
                }

                /// <summary>
                /// A second call does nothing, because TopChainNode is nulled after closing.
                /// </summary>
                public void Dispose() {
                        if(TopChainNode != null) {
                                TopChainNode.Close();
                                TopChainNode.Dispose();
                                TopChainNode = null;
                        }
                }
        }
}

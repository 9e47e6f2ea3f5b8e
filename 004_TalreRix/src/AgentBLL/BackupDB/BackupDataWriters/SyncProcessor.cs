/*
 * Builds the same write chain as nested streams that run on the caller's thread. The chain is
 * built from its end outward. The sink comes first: a repository stream, a PsevdoStream or the
 * caller's stream. An encrypting wrapper goes around it, then a compressing wrapper, and each one
 * in turn becomes TopChainNode. Data written to TopChainNode is therefore compressed, then
 * encrypted, then stored.
 */
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.Streams;
using TalreRix.SharedLocalBLL.Crypting;
using TalreRix.StorageSharedTypes;
using System;

namespace TalreRix.AgentBLL.BackupDB.BackupDataWriters {
        public class SyncProcessor : BaseProcessor {
                public SyncProcessor(IErrorManager errorManager) {
                        _ErrorManager = errorManager;
                }

                /// <summary>
                /// Example: Save|Compress|Encrypt ends with TopChainNode as compress around encrypt
                /// around RepoWritingStream, and the repository stream is returned. Without Save,
                /// the innermost node is a PsevdoStream and null is returned.
                /// </summary>
                public override RepoWritingStream CreateNodes(string storagePath, string passPhrase, ChainNode chainNodes, string virtualDeviceName, RevBackupType revBackupType) {
                        var topNodeType = DetectTopNodeType(chainNodes);
                        var result = CreateFileStream(storagePath, topNodeType, chainNodes, virtualDeviceName, revBackupType);
                        CreateEncryptStream(topNodeType, chainNodes, passPhrase);
                        CreateCompressStream(chainNodes);
                        if(TopChainNode == null) {
                                TopChainNode = new TalreRix.AgentBLL.BackupDB.Streams.PsevdoStream();
                        }
                        return result;
                }

                /// <summary>
                /// Wraps lastStream with the optional stages; no repository stream is created.
                /// </summary>
                public void CreateNodes(string passPhrase, ChainNode chainNodes, IWritableStream lastStream) {
                        var topNodeType = DetectTopNodeType(chainNodes);
                        CreateLastStream(lastStream);
                        CreateEncryptStream(topNodeType, chainNodes, passPhrase);
                        CreateCompressStream(chainNodes);
                }


                /// <summary>
                /// When nothing exists yet, a PsevdoStream is put under the compressor so that it
                /// has a target.
                /// </summary>
                private void CreateCompressStream(ChainNode chainNodes) {
                        if((chainNodes & ChainNode.Compress) == ChainNode.Compress) {
                                if(TopChainNode == null) {
                                        TopChainNode = new TalreRix.AgentBLL.BackupDB.Streams.PsevdoStream();
                                }
                                TopChainNode = new TalreRix.AgentBLL.BackupDB.Streams.CompressWritingStream(_ErrorManager, TopChainNode, TalreRix.AgentBLL.BackupDB.Streams.CompressOperation.Compress, false);
                        }
                }

                /// <summary>
                /// Throws ArgumentException for a null or empty passphrase. The key comes from
                /// CryptoParamsLoader for that passphrase, and the new stream wraps the current
                /// TopChainNode.
                /// </summary>
                private void CreateEncryptStream(ChainNode topChainNodeType, ChainNode chainNodes, string passPhrase) {
                        if((chainNodes & ChainNode.Encrypt) == ChainNode.Encrypt) {
                                if(string.IsNullOrEmpty(passPhrase)) {
                                        throw new ArgumentException("Empty passphrase.");
                                }
                                var cryptoKey = CryptoParamsLoader.GetDefaultCryptoParams(passPhrase);
                                var result = new CryptoWritingStream(TopChainNode, cryptoKey, CryptoOperation.Encrypt, _ErrorManager);
                                TopChainNode = result;
                        }
                }

                /// <summary>
                /// Sets the innermost node, so it must run before the wrapping stages.
                /// </summary>
                private RepoWritingStream CreateFileStream(string storagePath, ChainNode topChainNodeType, ChainNode chainNodes, string virtualDeviceName, RevBackupType revBackupType) {
                        if((chainNodes & ChainNode.Save) == ChainNode.Save) {
                                var result = new RepoWritingStream(storagePath, virtualDeviceName, revBackupType, _ErrorManager);
                                TopChainNode = result;
                                return result;
                        }
                        TopChainNode = new TalreRix.AgentBLL.BackupDB.Streams.PsevdoStream();
                        return null;
                }

                private void CreateLastStream(IWritableStream lastStream) {
                        TopChainNode = lastStream;
                }

                /// <summary>
                /// Returns Compress when that flag is set, else Encrypt when set, else Save.
                /// </summary>
                private ChainNode DetectTopNodeType(ChainNode chainNodes) {
                        var result = ChainNode.Save;

                        if((chainNodes & ChainNode.Compress) == ChainNode.Compress) {
                                result = ChainNode.Compress;
                        }
                        else if((chainNodes & ChainNode.Encrypt) == ChainNode.Encrypt) {
                                result = ChainNode.Encrypt;
                        }
                        return result;
                }
        }
}

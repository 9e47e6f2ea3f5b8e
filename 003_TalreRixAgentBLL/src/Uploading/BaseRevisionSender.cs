/*
 * Base for revision senders. It holds the upload location proxy, the passphrase for on-the-fly
 * encryption and the current section sender. Break and Dispose both act on that section sender
 * when one is set. Subclasses use GetDataTransformer to decide from the storage file header
 * whether data must be encrypted while sending.
 */
namespace TalreRix.AgentBLL.Uploading
{
    using System;

    using global::TalreRix.AgentBLL.DAL;
    using global::TalreRix.AgentBLL.Uploading.DataSending;
    using global::TalreRix.RepositoryBLL;
    using global::TalreRix.RepositoryBLL.Interfaces;
    using global::TalreRix.RepositoryBLL.Utils;

    public abstract class BaseRevisionSender : ServiceRequestExecutor, IDisposable
    {
        /// <summary>
        /// Static and writable, so a change affects every sender. PacketSize is 2 * 1024 * 1024 =
        /// 2,097,152 bytes.
        /// </summary>
        public static int PacketCountInSet = 5;
        public static int PacketSize = 1024 * 1024 * 2;
        protected readonly IUploadLocationProxy UploadLocationProxy;
        protected readonly string PassPhraseOnFly;
        protected ISectionSender _DataSender;

        public abstract void DropTempFiles();
        #region Constructors and Destructors

        public BaseRevisionSender(
            IErrorManager errorManager,
            SettingsStorage settingsStorage,
            IUploadLocationProxy uploadLocationProxy, string passPhrase)
            : base(errorManager, settingsStorage)
        {
            UploadLocationProxy = uploadLocationProxy;
            PassPhraseOnFly = passPhrase;
        }

        public void Break()
        {
            // Break does nothing until a subclass has assigned a section sender.
            if (_DataSender != null)
            {
                _DataSender.Break();
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Asks for encryption only when the storage header lacks the Encrypt flag. Data already
        /// encrypted in storage gets ChainNode.None.
        /// </summary>
        protected ChainNode GetChainNodes(string storageFile)
        {
            ChainNode chainNode = ChainNode.None;
            using (var dbViewer = new RepositoryBLL.DbViewer(storageFile, _ErrorManager))
            {
                RepositoryBLL.RepoSections.StorageInfo repoStorage = dbViewer.GetFileHeader();
                if ((repoStorage.ChainNodes & ChainNode.Encrypt) == 0)
                {
                    chainNode |= ChainNode.Encrypt;
                }
            }
            return chainNode;
        }

        protected DataTransformer GetDataTransformer(string storageFile)
        {
            ChainNode chainNode = GetChainNodes(storageFile);
            DataTransformer result;
            // A null transformer means no transformation is needed, so callers must handle null.
            if (chainNode == ChainNode.None)
            {
                result = null;
            }
            else
            {
                result = new DataTransformer(
                    chainNode,
                    PassPhraseOnFly,
                    _ErrorManager);
            }
            return result;
        }
        #endregion

        #region Implemented Interfaces

        #region IDisposable

        public virtual void Dispose()
        {
            // Disposes the current section sender through MemoryWorker, which takes the field by
            // reference.
            MemoryWorker.Dispose(ref _DataSender);
        }
        #endregion
        #endregion
    }
}

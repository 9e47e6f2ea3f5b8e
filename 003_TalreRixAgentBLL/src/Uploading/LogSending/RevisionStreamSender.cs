/*
 * Uploads a revision's log stream to an upload location and then commits it. SendData runs
 * UploadLogData. That method reads the storage file's chain-node flags to decide on encryption,
 * opens a RevisionStreamPresenter and skips data already sent according to the prepare result. It
 * then hands the presenter to the section sender created in the constructor. CommitRevision is
 * called only when that upload result is not Fail.
 */
using System;
using TalreRix.AgentBLL.Uploading.DataSending;
using TalreRix.AgentBLL.DAL;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.StorageSharedTypes;

namespace TalreRix.AgentBLL.Uploading.LogSending
{
    internal class RevisionStreamSender:BaseRevisionSender
    {
        private readonly string _StorageFile;

        public RevisionStreamSender(IUploadLocationProxy uploadLocationProxy, string storageFile, Guid revisionId, string passPhrase, SettingsStorage settingsStorage, IErrorManager errorManager)
            : base(errorManager, settingsStorage, uploadLocationProxy, passPhrase)
        {
            _StorageFile = storageFile;
            _DataSender = UploadLocationProxy.CreateSectionSender();
        }

        public OperationResult SendData(int revisionId, RevBackupType revBackupType, PrepareUploadResult prepareUploadResult)
        {
            var result = UploadLogData(revisionId, revBackupType, prepareUploadResult);
            
            // A failed upload is logged and returned without a commit; any other result type goes
            // on to commit.
            if (result.Type == ResultType.Fail)
            {
                _ErrorManager.Log("SendLogData-result:type-{0}, reaction-{1}, reason-{2}",
                                  result.Type, result.FaultReaction, result.FailReason);
                return result;
            }
            
            result = UploadLocationProxy.CommitRevision();
            return result;
        }

        private OperationResult UploadLogData(int revisionId, RevBackupType revBackupType, PrepareUploadResult prepareUploadResult)
        {
            FragmentsAccumulator fragmentsAccumulator = null;
            DataTransformer dataTransformer = null;

            var nodes = GetChainNodes(_StorageFile);
            // Encryption is on when the Encrypt bit is set in the chain node flags of the
            // storage file.
            var needEncrypt = ((byte)nodes & (byte)ChainNode.Encrypt) != 0;

            // Read size per chunk. The resume offset below multiplies the chunk index by this same
            // value, so chunk index 2 gives offset 393216.
            var bufferSize = 196608;  

            using(var reader = new RevisionStreamPresenter(_StorageFile, revisionId, revBackupType,
                                                           needEncrypt, PassPhraseOnFly, bufferSize, _ErrorManager))
            {
                var offset = (long)prepareUploadResult.ChunkIndex*bufferSize;
                
                reader.Init(offset);
                
                var result = _DataSender.UploadData(reader, fragmentsAccumulator, dataTransformer);

                return result;
            }


        }
		
		/// <summary>
		/// Nothing to remove: this class writes no temporary files.
		/// </summary>
		public override void DropTempFiles(){ }
	}
}

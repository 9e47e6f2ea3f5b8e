/*
 * Common base for uploaders that push a revision as one continuous byte stream. Subclasses
 * implement UploadRevision and DropTempFiles. They call UploadToStream to copy the revision's data
 * into a target stream through a revision stream chosen by storage type, and that stream's
 * progress events are logged. BreakAndSkip marks the uploader to be skipped and breaks _RevSender
 * when a sender is set.
 */
using System;
using System.IO;
using TalreRix.AgentBLL.Uploading.Azure;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.SharedLocalBLL.Downloading;
using TalreRix.SharedLocalBLL.UmsLight;
using TalreRix.StorageSharedTypes;

namespace TalreRix.AgentBLL.Uploading.Ftp
{
    public abstract class BaseFlatUploader : ServiceRequestExecutor, IRevUploader
    {
        protected const int BLOCK_SIZE = 65536;

        protected abstract string FolderPostfix { get; }

        protected BaseRevisionSender _RevSender;

        private readonly IErrorManager ErrorManager;

        public bool ShouldBeSkipped { get; protected set; }

        public abstract UploadStatusAndReason UploadRevision(LocalRevisionInfo revision);

        public LocalRevisionInfo RevisionInfo { get; protected set; }

        public BaseFlatUploader(IErrorManager errorManager, TalreRix.AgentBLL.DAL.SettingsStorage settings)
            : base(errorManager, settings)
        {
            ErrorManager = errorManager;
        }

        public abstract void DropTempFiles();

        public void BreakAndSkip()
        {
            ShouldBeSkipped = true;

            if (_RevSender != null)
            {
                _RevSender.Break();
            }
        }

        protected void UploadToStream(LocalRevisionInfo revision, Stream stream, bool encryptOnFly, string passphraseForEncryptionOnFly)
        {
            // Encryption on the fly takes the passphrase passed in; otherwise the revision's
            // stored passphrase is handed to the revision stream.
            string passphraseForStream = encryptOnFly ? passphraseForEncryptionOnFly : revision.PassPhrase;

            byte[] buffer = new byte[10 * 8 * 1024]; // 80 kilobytes
            using (BaseUploadAzureStream revisionStream = CreateRevisionStream(ErrorManager, revision, passphraseForStream, encryptOnFly, false))
            {
                revisionStream.Progress.ProgressChanged += Progress_ProgressChanged;
                while (true)
                {
                    // Copies until Read returns 0. Only bytesRead bytes are written, since a read
                    // can fill less than the 80 kilobyte buffer.
                    int bytesRead = revisionStream.Read(buffer, 0, buffer.Length);
                    if (bytesRead == 0)
                    {
                        break;
                    }

                    stream.Write(buffer, 0, bytesRead);
                }
            }
        }

        internal static BaseUploadAzureStream CreateRevisionStream(
            IErrorManager errorManager,
            LocalRevisionInfo revision, string passphrase,
            bool encryptOnFly,
            bool mustBeEncrypted)
        {
            // Revisions stored as one stream get SolidRevStream; every other storage type is read
            // through FragmentedRevStream.
            if (revision.RevStorageType == RevStorageType.Stream)
            {
                return new SolidRevStream(errorManager, revision, passphrase, encryptOnFly, mustBeEncrypted);
            }
            return new FragmentedRevStream(errorManager, revision, passphrase, encryptOnFly, mustBeEncrypted);
        }

        private void Progress_ProgressChanged(object sender, UploadProgressEventArgs e)
        {
            // Events from any sender other than a ProgressListener are ignored, since the logged
            // percentage comes from the listener.
            ProgressListener listener = sender as ProgressListener;
            if (listener == null)
            {
                return;
            }

            _ErrorManager.Log("Upload progress: portion={0}, duration={1}, percents={2}%", new object[]{e.Size, e.DurationMs / 1000, listener.Percent});
        }
    }
}

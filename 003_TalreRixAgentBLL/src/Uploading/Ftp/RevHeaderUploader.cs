/*
 * Sends the first 24 KB of a local storage file through an ISectionSender with the first 8 KB
 * block rewritten. The stored file header is marked encrypted, given the hash of the constructor's
 * passphrase and written with the revision header into that block. The next two 8 KB blocks are
 * copied unchanged from the source.
 */
using System.IO;
using System.Text;
using TalreRix.AgentBLL.Uploading.DataSending;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.RepoSections;
using TalreRix.RepositoryBLL.RepoSections.Writers;

namespace TalreRix.AgentBLL.Uploading.Ftp
{
    class RevHeaderUploader
    {
        IErrorManager _ErrorManager;
        private string PassPhraseOnFly;

        public RevHeaderUploader(IErrorManager errorManager, string passphrase)
        {
            _ErrorManager = errorManager;
            PassPhraseOnFly = passphrase;
        }

        public void UploadHeader(
            string sourceFilename,
            RevHeader revHeader,
            ISectionSender sectionSender)
        {
            IStorageFormatFactory storageFormatFactory = StorageFormatFactoryCreator.CreateFactory(_ErrorManager);

            using (var readStream = StreamCreator.GetBinaryReader(sourceFilename))
            {
                var dbViewer = new DbViewer(readStream, _ErrorManager);

                var fileHeader = dbViewer.GetFileHeader(); // read old data

                var buffer = new byte[65536];
                // The writer targets a fixed 64 KB array, so the rewritten header is sent straight
                // from buffer; only its first 8192 bytes go out.
                var outputStream = new MemoryStream(buffer);
                var writeStream = new BinaryWriter(outputStream);

                fileHeader.ChainNodes |= TalreRix.RepositoryBLL.ChainNode.Encrypt; // for encrypted databases
                var hashCalculator = new HashCalculator();
                // The hash stored in the header is computed over the ASCII bytes of the passphrase
                // given to the constructor.
                fileHeader.PassPhraseHash = hashCalculator.ComputeHash(Encoding.ASCII.GetBytes(PassPhraseOnFly));

                var outputWriter = storageFormatFactory.CreateStorageInfoWriter(
                    writeStream,
                    null,
                    _ErrorManager);

                outputWriter.TransmitInfo(fileHeader, revHeader); // modify data

                outputWriter.WriteServerInfo();

                sectionSender.WriteData(buffer, 8192);

                // copy fyi as is
                readStream.BaseStream.Position = 8192;

                // The same buffer is reused for the blocks at offsets 8192 and 16384, each sent as
                // exactly 8192 bytes.
                readStream.Read(buffer, 0, 8192);
                sectionSender.WriteData(buffer, 8192);

                readStream.BaseStream.Position = 16384;

                readStream.Read(buffer, 0, 8192);
                sectionSender.WriteData(buffer, 8192);
            }
        }
    }
}

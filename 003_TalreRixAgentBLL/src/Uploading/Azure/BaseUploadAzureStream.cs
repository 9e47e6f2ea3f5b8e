using System;
using System.IO;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Domain;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.IO;
using TalreRix.RepositoryBLL.RepoSections;
using TalreRix.RepositoryBLL.RepoSections.Writers;
using TalreRix.SharedLocalBLL.DAL;

namespace TalreRix.AgentBLL.Uploading.Azure
{
    /// <summary>
    /// Read-only stream that presents one revision of a local storage file as a storage file of
    /// its own, the form in which it is put to blob storage or an FTP server:
    /// block 0 the storage header, block 1 the revision list, block 2 the revision header (the
    /// body's first fragment is block id 4, as FragmentedRevStream numbers them), then the
    /// revision body written by the subclass, and at the end a clone of the revision list.
    /// </summary>
    public abstract class BaseUploadAzureStream : Stream
    {
        /// <summary>
        /// Storage header and revision list come before the revision.
        /// </summary>
        protected const long RevisionOffset = 2L * Constants.BlockSize;

        protected readonly IErrorManager _ErrorManager;
        protected readonly LocalRevisionInfo _RevisionInDb;
        protected readonly string _Passphrase;
        protected readonly bool EncryptOnFly;
        protected readonly bool MustBeEncrypted;

        /// <summary>
        /// Reader over the local storage file; subclasses close it in Dispose.
        /// </summary>
        protected BinaryReader _BinaryReader;

        /// <summary>
        /// Bytes of the current section; _BufferIndex is the next one to hand out and
        /// _BufferLength the count of valid ones.
        /// </summary>
        protected byte[] _Buffer;
        protected int _BufferIndex;
        protected int _BufferLength;

        /// <summary>
        /// False until the current section has prepared its data.
        /// </summary>
        protected bool DataIsReady;

        /// <summary>
        /// Place in the caller's buffer for the next byte, and the count still wanted by the
        /// current Read. A subclass that writes into the caller's buffer itself sets ReadCount,
        /// and the count is then taken off after Read_Body returns.
        /// </summary>
        protected int Offset;
        protected int CountToRead;
        protected int ReadCount;

        private long _Position;

        public ProgressListener Progress { get; private set; }

        protected BaseUploadAzureStream(IErrorManager errorManager, LocalRevisionInfo revision, string passphrase, bool encryptOnFly, bool mustBeEncrypted)
        {
            _ErrorManager = errorManager;
            _RevisionInDb = revision;
            _Passphrase = passphrase;
            EncryptOnFly = encryptOnFly;
            MustBeEncrypted = mustBeEncrypted;
            Progress = new ProgressListener();
            _BinaryReader = StreamCreator.GetBinaryReader(revision.FileName);
        }

        /// <summary>
        /// Fills the caller's buffer from Offset, taking CountToRead down as it goes. It may stop
        /// early at the end of a section; Read calls it again until the buffer is full or two
        /// calls in a row give nothing, which is the end of the stream.
        /// </summary>
        protected abstract void Read_Body(byte[] buffer, int offset, int count);

        public override int Read(byte[] buffer, int offset, int count)
        {
            Offset = offset;
            CountToRead = count;
            int emptyCalls = 0;
            while (CountToRead > 0 && emptyCalls < 2)
            {
                int before = CountToRead;
                ReadCount = 0;
                Read_Body(buffer, Offset, CountToRead);
                if (ReadCount > 0)
                {
                    Offset += ReadCount;
                    CountToRead -= ReadCount;
                    ReadCount = 0;
                }
                emptyCalls = CountToRead == before ? emptyCalls + 1 : 0;
            }

            int read = count - CountToRead;
            _Position += read;
            // A zero update tells the listener that the stream has ended.
            Progress.Update(read);
            return read;
        }

        /// <summary>
        /// Hands out the rest of _Buffer, as much as the caller still wants.
        /// </summary>
        protected void CopyDataToBuffer(byte[] buffer)
        {
            int count = Math.Min(_BufferLength - _BufferIndex, CountToRead);
            if (count <= 0)
                return;
            Buffer.BlockCopy(_Buffer, _BufferIndex, buffer, Offset, count);
            _BufferIndex += count;
            Offset += count;
            CountToRead -= count;
        }

        /// <summary>
        /// The three blocks in front of the revision body. revisionLength is the length of the
        /// revision as sent, header block included.
        /// </summary>
        protected byte[] GetStartData(string fileName, RevHeader revHeader, long revisionLength)
        {
            IStorageFormatFactory factory = StorageFormatFactoryCreator.CreateFactory(_ErrorManager);
            using (var ms = new MemoryStream())
            using (var writer = new BinaryWriter(ms))
            {
                StorageInfo storageInfo;
                using (var dbViewer = new DbViewer(fileName, _ErrorManager))
                {
                    storageInfo = dbViewer.GetFileHeader();
                }
                if (EncryptOnFly)
                {
                    // The body is encrypted on the way, so the header must say so.
                    storageInfo.ChainNodes |= ChainNode.Encrypt;
                    storageInfo.PassPhraseHash = StorageInfo.GetHashOfPassphrase(_Passphrase);
                }
                else if (MustBeEncrypted && !storageInfo.EncryptEnabled)
                {
                    throw new InvalidOperationException(string.Format("The backup of {0} is not encrypted and no passphrase for encryption on the fly is set.", storageInfo.FullDbName));
                }

                RevHeader header = CreateUploadHeader(revHeader, revisionLength);

                var storageInfoWriter = factory.CreateStorageInfoWriter(writer, null, _ErrorManager);
                storageInfoWriter.TransmitInfo(storageInfo, header);
                storageInfoWriter.Initialize(0);
                storageInfoWriter.WriteServerInfo();

                byte[] revList = GetRevListClone(fileName, revHeader, revisionLength);
                ms.Position = Constants.BlockSize;
                writer.Write(revList, 0, revList.Length);

                var revHeaderWriter = factory.CreateRevHeaderWriter(writer, null);
                revHeaderWriter.Initialize(RevisionOffset);
                revHeaderWriter.WriteHeader(header);
                writer.Flush();

                ms.SetLength(RevisionOffset + Constants.BlockSize);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// One block with the revision list that holds only this revision, at RevisionOffset.
        /// </summary>
        protected byte[] GetRevListClone(string fileName, RevHeader revHeader, long revisionLength)
        {
            IStorageFormatFactory factory = StorageFormatFactoryCreator.CreateFactory(_ErrorManager);
            using (var ms = new MemoryStream())
            {
                var writer = new BinaryWriter(ms);
                var reader = new BinaryReader(ms);
                var revListWriter = factory.CreateRevListWriter(reader, writer, null);
                revListWriter.SaveSingleRevision(new Revision
                                                     {
                                                         ID = 1,
                                                         GUID = revHeader.RevisionId != Guid.Empty ? revHeader.RevisionId : _RevisionInDb.Guid,
                                                         Offset = RevisionOffset,
                                                         Length = revisionLength
                                                     });
                writer.Flush();
                ms.SetLength(Constants.BlockSize);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// The revision header as it must read in the uploaded file: the fragment and chain
        /// tables end the revision, and the hash list and fragment map, which stay local, are
        /// left out.
        /// </summary>
        private RevHeader CreateUploadHeader(RevHeader revHeader, long revisionLength)
        {
            RevHeader header = RevHeader.CopyPersistentPropertiesFrom(revHeader);
            header.RevisionId = revHeader.RevisionId;
            header.PrevRevisionId = revHeader.PrevRevisionId;
            header.PrevRevisionBackupCreationStartedUtc = revHeader.PrevRevisionBackupCreationStartedUtc;
            header.PrevRevisionBackupType = revHeader.PrevRevisionBackupType;

            long revisionEnd = RevisionOffset + revisionLength;
            long chainLength = GetAlignedLength(revHeader.ChainTableBounds);
            long fragmentsLength = GetAlignedLength(revHeader.FragmentTableBounds);
            header.FragmentTableBounds = new SectionBounds(revisionEnd - chainLength - fragmentsLength, revHeader.FragmentTableBounds.Length);
            header.ChainTableBounds = new SectionBounds(revisionEnd - chainLength, revHeader.ChainTableBounds.Length);
            header.HashListBounds = new SectionBounds(0, 0);
            header.FragmentMapBounds = new SectionBounds(0, 0);
            return header;
        }

        private static long GetAlignedLength(SectionBounds bounds)
        {
            return bounds.Length > 0 ? bounds.AlignedLen : 0;
        }

        public override bool CanRead
        {
            get { return true; }
        }

        public override bool CanSeek
        {
            get { return false; }
        }

        public override bool CanWrite
        {
            get { return false; }
        }

        /// <summary>
        /// The length is known only once the stream has been read to its end.
        /// </summary>
        public override long Length
        {
            get { throw new NotSupportedException(); }
        }

        public override long Position
        {
            get { return _Position; }
            set { throw new NotSupportedException(); }
        }

        public override void Flush()
        {
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }
    }
}

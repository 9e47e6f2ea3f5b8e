// ReSharper disable CheckNamespace
namespace TalreRix.AgentBLL.Uploading.Azure
// ReSharper restore CheckNamespace
{
    using System;
    using System.IO;

    using global::TalreRix.AgentBLL.Uploading.DataSending;
    using global::TalreRix.RepositoryBLL;
    using global::TalreRix.RepositoryBLL.Domain;
    using global::TalreRix.RepositoryBLL.Interfaces;
    using global::TalreRix.RepositoryBLL.IO;
    using global::TalreRix.RepositoryBLL.RepoSections;
    using global::TalreRix.RepositoryBLL.Utils;
    using global::TalreRix.SharedLocalBLL.Azure.Streams;
    using global::TalreRix.SharedLocalBLL.BackupDB.Streams;
    using global::TalreRix.SharedLocalBLL.Crypting;
    using global::TalreRix.SharedLocalBLL.DAL;

    using RevHeader = global::TalreRix.RepositoryBLL.RepoSections.RevHeader;

    /// <summary>
    /// Streams one stored revision for upload in phases: a header block, the revision data, a
    /// checksum section (only when encrypting on the fly) and a trailing copy of the revision list.
    /// Read_Body is driven by the base stream's read loop. Each phase fills the caller's buffer
    /// from its own prepared buffer or stream, then moves State to the next phase.
    /// </summary>
    public class SolidRevStream : BaseUploadAzureStream
    {
        #region Fields

        /// <summary>
        /// Revision section header read from the local storage file. GetStartData and
        /// GetRevListClone use it to build the leading and trailing metadata buffers.
        /// </summary>
        private RevHeader _RevHeader;

        private Revision _Revision;

        private StorageInfo _StorageInfo;

        private CryptoKey _Key;

        /// <summary>
        /// Source of the data phase. It reads raw file bytes, or wraps that reader in
        /// ReadAndEncryptStream when EncryptOnFly is set.
        /// </summary>
        private BaseStream _RootStream;

        /// <summary>
        /// Hashes only the bytes produced in the data phase, so when encrypting it covers the
        /// encrypted output. WriteCRC reads its result.
        /// </summary>
        private ICheckSumCalculator _HashCalculator;

        private SectionUploadState _State;

        /// <summary>
        /// Length the revision will have in its uploaded form. GetStartData, GetRevListClone and
        /// the progress total use it.
        /// </summary>
        private long TargetRevisionLength;

        /// <summary>
        /// Data length after encryption. It stays 0 when not encrypting, and the WriteCRC phase is
        /// not reached in that case.
        /// </summary>
        private long EncryptedRevDataLength;

        /// <summary>
        /// Plain data length read from the hash marker at the end of the revision. It is set only
        /// when encrypting and limits how far the data phase reads.
        /// </summary>
        private long SourceRevDataLength;
        #endregion

        #region Properties
        private SectionUploadState State
        {
            get
            {
                return _State;
            }
            set
            {
                _State = value;
                // Clearing DataIsReady on every phase change makes the next phase build its buffer
                // or stream on its first call.
                DataIsReady = false;
            }
        }
        #endregion

        #region Constructors and Destructors

        public SolidRevStream(IErrorManager errorManager,
            LocalRevisionInfo revision,
            string passphrase, bool encryptOnFly, bool mustBeEncrypted) : base(errorManager, revision, passphrase, encryptOnFly, mustBeEncrypted)
        {
            // Every upload starts with the header phase.
            State = SectionUploadState.StartMetadata;
            _HashCalculator = CheckSumCalculatorFactory.GetCalculator();
        }

        #endregion

        #region Methods
        #region Protected Methods

        /// <summary>
        /// Runs one step of the state machine per read. The header and checksum phases return as
        /// soon as they finish or run out of requested bytes. The data phase falls through only on
        /// the call where its stream returns nothing, so that call still delivers bytes from the
        /// next phase.
        /// </summary>
        protected override void Read_Body(byte[] buffer, int offset, int count)
        {
            if (State == SectionUploadState.StartMetadata)
            {
                UploadStartMetadata(buffer);
                if (CountToRead <= 0 || State != SectionUploadState.StartMetadata)
                {
                    return;
                }
            }

            if (State == SectionUploadState.Data)
            {
                UploadData(buffer);
                if (ReadCount > 0)
                {
                    // Feeds exactly the bytes just read into the running hash before returning, so
                    // later phases never touch the hash input.
                    _HashCalculator.AddData(buffer, offset, ReadCount);
                    return;
                }
            }
            if (State == SectionUploadState.WriteCRC)
            {
                WriteCRC(buffer);
                if (CountToRead <= 0 || State != SectionUploadState.WriteCRC)
                {
                    return;
                }
            }

            if (State == SectionUploadState.EndMetadata)
            {
                UploadCloneOfRevlist(buffer);
            }
        }

        private void UploadStartMetadata(byte[] buffer)
        {
            if (!DataIsReady)
            {
                // The viewer is only needed to load the storage header, the revision entry and its
                // section header. It is disposed before any data is read.
                using (var dbViewer = new DbViewer(_RevisionInDb.FileName, _ErrorManager))
                {
                    _StorageInfo = dbViewer.GetFileHeader();
                    _Revision = dbViewer.GetRevision(_RevisionInDb.Guid);
                    _RevHeader = dbViewer.GetRevisionInfo(_Revision.Offset);
                }

                if (EncryptOnFly)
                {
                    _Key = new CryptoKey(_StorageInfo.CryptoOption, _Passphrase);
                    using (BinaryReader oBR = StreamCreator.GetBinaryReader(_RevisionInDb.FileName))
                    {
                        // The hash marker sits right after the stored revision, and its fragment
                        // length gives the plain data size that will be encrypted.
                        long hashListEndOffset = _Revision.Offset + _Revision.Length;
                        oBR.BaseStream.Position = hashListEndOffset;
                        var marker = new HashMarkerReaderForLog(oBR);
                        marker.ReadAtSectionEnd();
                        SourceRevDataLength = marker.FragmentLength;
                        EncryptedRevDataLength = _Key.GetSizeAfterEncryption(SourceRevDataLength);
                        int iMarkerSizeInBlocks = HashMarkerWriter.GetSizeInBlocks2(EncryptedRevDataLength, true, true);
                        // The uploaded length is the 8192-byte block that UploadData skips, plus
                        // the aligned size of a hash marker sized for the encrypted data.
                        TargetRevisionLength = 8192L + Constants.GetAbsoluteLength(iMarkerSizeInBlocks);
                    }
                }
                else
                {
                    // Without encryption the revision is sent at its stored length, with no
                    // checksum section.
                    TargetRevisionLength = _Revision.Length;
                    EncryptedRevDataLength = 0; // Не шифруем
                }
                _Buffer = GetStartData(_RevisionInDb.FileName, _RevHeader, TargetRevisionLength);
                _BufferLength = _Buffer.Length;
                _BufferIndex = 0;
                // The progress total covers the target length plus a fixed extra amount for the
                // metadata sections.
                Progress.Init(TargetRevisionLength + 24576L);
                DataIsReady = true;
            }

            CopyDataToBuffer(buffer);

            // The phase ends only after the whole header buffer has been handed out, which may
            // take several reads.
            if (_BufferIndex >= _BufferLength)
            {
                State = SectionUploadState.Data;
            }
        }

        private void UploadCloneOfRevlist(byte[] buffer)
        {
            if (!DataIsReady)
            {
                // Built with the same target length as the header, so both metadata copies
                // describe the uploaded, possibly encrypted, size.
                _Buffer = GetRevListClone(_RevisionInDb.FileName, _RevHeader, TargetRevisionLength);
                _BufferLength = _Buffer.Length;
                _BufferIndex = 0;
                DataIsReady = true;
            }

            CopyDataToBuffer(buffer);

            if (_BufferIndex >= _BufferLength)
            {
                State = SectionUploadState.End;
            }
        }

        private void UploadData(byte[] buffer)
        {
            if (!DataIsReady)
            {
                // Data starts 8192 bytes after the revision offset, past the header block that
                // GetStartData already supplied.
                _BinaryReader.BaseStream.Position = _Revision.Offset;
                _BinaryReader.BaseStream.Position += 8192L;
                var chainState = new LogStreamChainState();
                if (!EncryptOnFly)
                {
                    // Unencrypted reads stop at the stored end of the revision.
                    long endRevData = _Revision.Offset + _Revision.Length;
                    _RootStream = new ReadFileForUploadStream(_BinaryReader.BaseStream, chainState, null, endRevData);
                }
                else
                {
                    // Encrypted reads stop after SourceRevDataLength plain bytes. The reader and
                    // the encrypting wrapper share one chain state.
                    long endRevData = _BinaryReader.BaseStream.Position + SourceRevDataLength;
                    _RootStream = new ReadFileForUploadStream(_BinaryReader.BaseStream, chainState, null, endRevData);
                    _RootStream = new ReadAndEncryptStream(_RootStream, _Key, chainState);
                }

                DataIsReady = true;
            }
            ReadCount = _RootStream.Read(buffer, Offset, CountToRead);
            if (ReadCount > 0)
            {
                return;
            }

            // A zero read means the data is exhausted. Encrypted uploads go on to the checksum
            // phase, others go straight to the trailing metadata.
            if (!EncryptOnFly)
            {
                State = SectionUploadState.EndMetadata;
            }
            else
            {
                State = SectionUploadState.WriteCRC;
            }
        }

        private void WriteCRC(byte[] buffer)
        {
            if (!DataIsReady)
            {
                byte[] crc = _HashCalculator.GetResult();
                var memStream = new MemoryStream();
                var writerMarker = new HashMarkerWriter(new BinaryWriter(memStream));
                // The checksum marker is written at the same in-block offset where the encrypted
                // data ends, and only the bytes from there on are sent. For example, with 20000
                // encrypted bytes iPlace is 20000 - 16384 = 3616. The marker is written from
                // position 3616, and the section sent is bytesCrc.Length - 3616 bytes.
                int iPlace = (int)(EncryptedRevDataLength % 8192L);
                memStream.Position = iPlace;
                writerMarker.WriteCrc64(crc, EncryptedRevDataLength);
                byte[] bytesCrc = memStream.ToArray();
                int iSizeOfCrcSection = bytesCrc.Length - iPlace;
                // _Buffer is reused for the checksum section. _BufferLength is set to the section
                // size, so any leftover capacity is ignored.
                _Buffer = MemoryWorker.ExpandBuffer(_Buffer, iSizeOfCrcSection, false);
                Buffer.BlockCopy(bytesCrc, iPlace, _Buffer, 0, iSizeOfCrcSection);
                _BufferLength = iSizeOfCrcSection;
                _BufferIndex = 0;
                DataIsReady = true;
            }

            CopyDataToBuffer(buffer);

            if (_BufferIndex >= _BufferLength)
            {
                State = SectionUploadState.EndMetadata;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Closes the reader that the data phase positioned and read from before the base class
            // disposes.
            if (_BinaryReader != null)
            {
                _BinaryReader.Close();
            }
            base.Dispose(disposing);
        }
        #endregion

        #endregion

        #region Enums
        /// <summary>
        /// Phases in upload order. WriteCRC is entered only when EncryptOnFly is set.
        /// </summary>
        private enum SectionUploadState
        {
            StartMetadata,

            Data,

            WriteCRC,

            EndMetadata,

            End
        }
        #endregion
    }
}

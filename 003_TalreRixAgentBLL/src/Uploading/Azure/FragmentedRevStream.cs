/*
 * Produces the upload stream for one revision of a local repository file as a sequence of
 * sections: start metadata, fragment data, a rewritten fragment table, the chain table and a
 * trailing clone of the rev_list data. A small state machine drives Read_Body. Each section fills
 * _Buffer on its first call, hands it out through CopyDataToBuffer across as many reads as needed,
 * and moves to the next state once _BufferIndex reaches _BufferLength. The fragment table is
 * rebuilt up front so fragments sit back to back with their sizes after optional encryption, and
 * the data size computed then feeds both metadata sections. When encrypting on the fly, each
 * fragment is encrypted and stamped with a hash marker as it is read.
 */
using System;
using System.IO;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Domain;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.IO;
using TalreRix.RepositoryBLL.RepoSections;
using TalreRix.RepositoryBLL.RepoSections.Readers;
using TalreRix.RepositoryBLL.RepoSections.Writers;
using TalreRix.RepositoryBLL.Utils;
using TalreRix.SharedLocalBLL.Crypting;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.StorageSharedTypes;

// ReSharper disable InconsistentNaming

namespace TalreRix.AgentBLL.Uploading.Azure
{
    /// <summary>
    /// Rewrittent version of similar class from version 1.X.
    /// The class adds necessary headers to revision structure and changes
    /// fragment table (as for now), so the file can be parsed by cloud applications.
    /// </summary>
    public class FragmentedRevStream : BaseUploadAzureStream
    {
        /// <summary>
        /// All header information for the revision.
        /// </summary>
        private RevHeader _RevHeader;
        /// <summary>
        /// Revision entity with information about revision.
        /// </summary>
        private Revision _Revision;
        /// <summary>
        /// Storage header.
        /// </summary>
        private StorageInfo _StorageInfo;
        /// <summary>
        /// Buffer for rewritten fragment table.
        /// </summary>
        private byte[] _Fragment_table_buffer;
        /// <summary>
        /// Reader of fragment table.
        /// </summary>
        private IFragmentsReader _FragmentTableReader;
        /// <summary>
        /// Default cryptor.
        /// </summary>
        private CryptoManager _Cryptor;
        /// <summary>
        /// Default crypto key.
        /// </summary>
        private CryptoKey _Key;
        /// <summary>
        /// Default hash calculator.
        /// </summary>
        private HashCalculator _HashCalculator;
        /// <summary>
        /// Writer with automatic integrity stamps.
        /// </summary>
        private HashMarkerWriter _IntegrityWriter;

        private SectionUploadState _State;

        /// <summary>
        /// Revision data size computed from the rewritten fragment table.
        /// </summary>
        private long _RevisionDataSize;

        /// <summary>
        /// Sections in upload order; Read_Body only moves forward through them and does nothing
        /// once End is reached.
        /// </summary>
        private enum SectionUploadState
        {
            StartMetadata,
            Data,
            Fragments,
            Chains,
            EndMetadata,
            End
        }

        /// <summary>
        /// Current Active Upload State.
        /// </summary>
        private SectionUploadState State
        {
            get
            {
                return _State;
            }
            // Changing state clears DataIsReady, so the next section builds its buffer on its
            // first call instead of reusing the previous section's data.
            set
            {
                _State = value;
                DataIsReady = false;
            }
        }

        /// <summary>
        /// Constructs the stream object with rewritting of fragment table.
        /// </summary>
        /// <param name="errorManager">Default Errors Provider</param>
        /// <param name="revision">Revision to upload</param>
        /// <param name="passphrase"></param>
        /// <param name="encryptOnFly"></param>
        /// <param name="mustBeEncrypted"></param>
        public FragmentedRevStream(IErrorManager errorManager, LocalRevisionInfo revision, string passphrase, bool encryptOnFly, bool mustBeEncrypted)
            : base(errorManager, revision, passphrase, encryptOnFly, mustBeEncrypted)
        {
            State = SectionUploadState.StartMetadata;
        }

        /// <summary>
        /// Handles sections in order within a single read. When a section finishes and CountToRead
        /// is still positive, control falls through to the next section in the same call, so one
        /// read can span a section boundary.
        /// </summary>
        protected override void Read_Body(byte[] buffer, int offset, int count)
        {
            if (State == SectionUploadState.StartMetadata)
            {
                UploadStartMetadata(buffer);
                if (CountToRead <= 0)
                {
                    return;
                }
            }

            if (State == SectionUploadState.Data)
            {
                UploadData(buffer);
                if (CountToRead <= 0)
                {
                    return;
                }
            }

            if (State == SectionUploadState.Fragments)
            {
                UploadFragmentTable(buffer);
                if (CountToRead <= 0)
                {
                    return;
                }
            }

            if (State == SectionUploadState.Chains)
            {
                UploadChains(buffer);
                if (CountToRead <= 0)
                {
                    return;
                }
            }

            if (State == SectionUploadState.EndMetadata)
            {
                UploadCloneOfRevlist(buffer);
            }
        }

        /// <summary>
        /// Uploads the beginning of revision, that contains all necessary info about revision.
        /// </summary>
        /// <param name="buffer">Target buffer.</param>
        private void UploadStartMetadata(byte[] buffer)
        {
            if (!DataIsReady)
            {
                using (var db = new DbViewer(_RevisionInDb.FileName, _ErrorManager))
                {
                    _StorageInfo = db.GetFileHeader();
                    _Revision = db.GetRevision(_RevisionInDb.Guid);
                    _RevHeader = db.GetRevisionInfo(_Revision.Offset);
                }
                // The key and cryptor must exist before CreateFragmentTable runs, because the
                // rewritten fragment lengths depend on the size after encryption.
                if (EncryptOnFly)
                {
                    _Key = new CryptoKey(_StorageInfo.CryptoOption, _Passphrase);
                    _Cryptor = new CryptoManager(_Key);
                    _HashCalculator = new HashCalculator();
                }

                var revisionDataSize = CreateFragmentTable();
                _RevisionDataSize = revisionDataSize;
                // The progress total is the revision data size plus a fixed 24576 bytes.
                var totalMetatDataSize = revisionDataSize + 24576;

                Progress.Init(totalMetatDataSize);

                _Buffer = GetStartData(_RevisionInDb.FileName, _RevHeader, revisionDataSize);

                _BufferLength = _Buffer.Length;
                _BufferIndex = 0;
                DataIsReady = true;
            }

            CopyDataToBuffer(buffer);

            if (_BufferIndex >= _BufferLength)
            {
                State = SectionUploadState.Data;
            }
        }

        /// <summary>
        /// Uploads clone of rev_list table on the end of the stream.
        /// If the cloud app will read rev_list table, it will see the map
        /// of revision correct version. If to upload <see cref="UploadStartMetadata"/>
        /// only, the cloud app see outdated revision info.
        /// </summary>
        /// <param name="buffer"></param>
        private void UploadCloneOfRevlist(byte[] buffer)
        {
            if (!DataIsReady)
            {
                // Uses the data size saved by UploadStartMetadata, since the sections in between
                // do not recompute it.
                _Buffer = GetRevListClone(_RevisionInDb.FileName, _RevHeader, _RevisionDataSize);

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

        /// <summary>
        /// Uploads chain table.
        /// </summary>
        /// <param name="buffer"></param>
        private void UploadChains(byte[] buffer)
        {
            if (!DataIsReady)
            {
                var section = _RevHeader.ChainTableBounds;
                // The shared buffer is only expanded when it is smaller than the section's aligned
                // length, never shrunk.
                if (_Buffer.Length < section.AlignedLen)
                {
                    _Buffer = MemoryWorker.ExpandBuffer(_Buffer, Convert.ToInt32(section.AlignedLen), false);
                }
                _BinaryReader.BaseStream.Position = section.Start;
                // _BufferLength is the count actually read, which may be less than AlignedLen if
                // the stream returns fewer bytes.
                _BufferLength = _BinaryReader.Read(_Buffer, 0, section.AlignedLen);
                _BufferIndex = 0;
                DataIsReady = true;
            }

            CopyDataToBuffer(buffer);

            if (_BufferIndex >= _BufferLength)
            {
                State = SectionUploadState.EndMetadata;
            }
        }

        /// <summary>
        /// Uploads the fragment table after rewrittting.
        /// </summary>
        /// <param name="buffer"></param>
        private void UploadFragmentTable(byte[] buffer)
        {
            if (!DataIsReady)
            {
                // Sends the table built by CreateFragmentTable as is; its length equals the
                // original table's aligned length.
                var totalLen = _Fragment_table_buffer.Length;
                if (_Buffer.Length < totalLen)
                {
                    _Buffer = MemoryWorker.ExpandBuffer(_Buffer, Convert.ToInt32(totalLen), false);
                }

                System.Buffer.BlockCopy(_Fragment_table_buffer, 0, _Buffer, 0, totalLen);

                _BufferLength = totalLen;
                _BufferIndex = 0;
                DataIsReady = true;
            }

            CopyDataToBuffer(buffer);

            if (_BufferIndex >= _BufferLength)
            {
                State = SectionUploadState.Chains;
            }
        }

        /// <summary>
        /// Creates fragment table in internal memory, that will be used by <see cref="UploadFragmentTable"/>.
        /// </summary>
        /// <returns>Size of the revision data with fragment and chain tables in bytes</returns>
        private long CreateFragmentTable()
        {
            // Reads every fragment record of the original table through _BinaryReader and writes a
            // copy whose BlockID places fragments one after another from block 4. Each fragment
            // takes the blocks needed for its aligned and possibly encrypted length. Example:
            // fragments needing 2 and 3 blocks get BlockIDs 4 and 6; blockId ends at 9 and becomes
            // 6 after subtracting 3. That count is converted to bytes and increased by the aligned
            // lengths of the fragment and chain tables. The MemoryStream wraps a fixed array of
            // the original table's aligned length and cannot grow, so the rewritten table must fit
            // in it.
            var factory = StorageFormatFactoryCreator.CreateFactory(_ErrorManager);
            _Fragment_table_buffer = new byte[_RevHeader.FragmentTableBounds.AlignedLen];
            var ms = new MemoryStream(_Fragment_table_buffer);
            var writer = new BinaryWriter(ms);
            var fw = factory.CreateFragmentWriter(writer, null);
            fw.StartWrite();
            var fr = factory.CreateFragmentReader(_BinaryReader);
            fr.Initialize(_RevHeader.FragmentTableBounds);
            var blockId = 4;
            while (fr.Read())
            {
                var precLength = fr.PrecLength;
                if (EncryptOnFly)
                {
                    precLength = Convert.ToInt32(_Key.GetSizeAfterEncryption(precLength));
                }
                var size = Convert.ToInt32(HashMarkerWriter.GetAlignedSize2(precLength));
                var sizeInBlocks = Constants.GetSizeInBlocks(size);

                fw.Write(new StoredFragment
                {
                    ID = fr.ID,
                    BlockID = blockId,
                    PrecLength = precLength,
                    SectionID = fr.SectionID,
                });
                blockId += sizeInBlocks;
            }
            fw.EndWrite();
            blockId -= 3;

            long len = Constants.GetAbsoluteLength(blockId);
            len += _RevHeader.FragmentTableBounds.AlignedLen;
            len += _RevHeader.ChainTableBounds.AlignedLen;
            return len;
        }

        /// <summary>
        /// Streams fragments in the order of the original fragment table, reading the table through
        /// a second reader on the same file while _BinaryReader is repositioned for fragment bytes.
        /// Each fragment fills _Buffer with its aligned size. The state moves to Fragments only
        /// after the table reader runs out; a read that ends mid-data leaves the state at Data, so
        /// the next call resumes with the current fragment.
        /// </summary>
        private void UploadData(byte[] buffer)
        {

            if (!DataIsReady)
            {
                var factory = StorageFormatFactoryCreator.CreateFactory(_ErrorManager);
                _FragmentTableReader = factory.CreateFragmentReader(StreamCreator.GetBinaryReader(_RevisionInDb.FileName));
                _FragmentTableReader.Initialize(_RevHeader.FragmentTableBounds);
                DataIsReady = true;
            }

            bool success = true;
            while (CountToRead > 0 && success != false)
            {
                if (_BufferIndex >= _BufferLength)
                {
                    success = _FragmentTableReader.Read();
                    if (!success)
                    {
                        break;
                    }

                    var precLength = _FragmentTableReader.PrecLength;
                    if (EncryptOnFly && _Key != null)
                    {
                        precLength = Convert.ToInt32(_Key.GetSizeAfterEncryption(precLength));
                    }
                    var size = Convert.ToInt32(HashMarkerWriter.GetAlignedSize2(precLength));
                    // When the buffer is replaced by a larger one, the integrity writer is
                    // recreated over the new array, because a MemoryStream stays bound to the
                    // array it was created on.
                    if (_Buffer == null || _Buffer.Length < size)
                    {
                        _Buffer = MemoryWorker.ExpandBuffer(_Buffer, size, false);
                        if (EncryptOnFly)
                        {
                            _IntegrityWriter = new HashMarkerWriter(new BinaryWriter(new MemoryStream(_Buffer)));
                        }
                    }
                    else
                    {
                        if (_IntegrityWriter == null)
                            _IntegrityWriter = new HashMarkerWriter(new BinaryWriter(new MemoryStream(_Buffer)));
                    }
                    // Fragment bytes are read from the block given by the original table's
                    // BlockID, not from the rewritten one.
                    _BinaryReader.BaseStream.Position = Constants.GetOffsetOfBlock(_FragmentTableReader.BlockID);
                    // Cloud has Integrity Marker test which causes some uploads
                    // to fail on the Cloud services.
                    if (!EncryptOnFly)
                    {
                        _BinaryReader.Read(_Buffer, 0, size);
                    }
                    else
                    {
                        // Only the plain PrecLength bytes are read; the encrypted result is copied
                        // back to the buffer start, and its hash is written right after it at
                        // encryptedLength.
                        _BinaryReader.Read(_Buffer, 0, _FragmentTableReader.PrecLength);
                        _Cryptor.Encrypt(_Buffer, 0, _FragmentTableReader.PrecLength, true);
                        var encryptedLength = Convert.ToInt32(_Cryptor.ProcessedCount);
                        System.Buffer.BlockCopy(_Cryptor.ProcessedData, 0, _Buffer, 0, encryptedLength);
                        var hash = _HashCalculator.ComputeHash(_Cryptor.ProcessedData, 0, encryptedLength);
                        _IntegrityWriter.Writer.BaseStream.Position = encryptedLength;
                        _IntegrityWriter.Write(hash, encryptedLength);
                    }
                    _BufferIndex = 0;
                    _BufferLength = size;
                }
                
                CopyDataToBuffer(buffer);
            }

            if (!success)
            {
                State = SectionUploadState.Fragments;
            }
        }

        /// <summary>
        /// Closes the data reader and the separate fragment table reader opened by UploadData
        /// before the base class disposes its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (_BinaryReader != null)
            {
                _BinaryReader.Close();
            }

            if (_FragmentTableReader != null)
            {
                _FragmentTableReader.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}

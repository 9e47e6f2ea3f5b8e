/*
 * Writes fragment records into section 5, either as a fresh section or by appending to one already
 * in the file. When built with a reader, StartWrite reloads the existing section into the buffer.
 * Small sections are copied whole. For larger ones only the first and last 64 KB blocks are
 * reloaded, the stored integrity hash is adjusted for them, and the writer rewinds to the last
 * block. Block IDs can be checked against bounds set by SetBlockIdBounds.
 */
namespace TalreRix.RepositoryBLL.RepoSections.Writers
{
    using TalreRix.RepositoryBLL;
    using TalreRix.RepositoryBLL.Domain;
    using TalreRix.RepositoryBLL.Interfaces;
    using TalreRix.RepositoryBLL.IO;
    using TalreRix.RepositoryBLL.RepoSections.Readers;
    using System;
    using System.Collections.Generic;
    using System.IO;

    public class FragmentWriter2 : SectionWriter, IFragmentWriter
    {
        /// <summary>
        /// A value of -1 in both bound fields means no bounds are set, which turns block validation
        /// off.
        /// </summary>
        private int FirstBlockID;
        private int LastBlockID;
        private bool NeedValidateFragments;

        private readonly BinaryReader _BinaryReader;
        private readonly FragmentsReader2 _FragmentReader;

        /// <summary>
        /// True only when a non-null reader was supplied. StartWrite and GetCurrentPositionInFile
        /// branch on this value.
        /// </summary>
        private bool Appending
        {
            get
            {
                return !(this._FragmentReader == null);
            }
        }

        public FragmentWriter2(BinaryReader reader, BinaryWriter writer, AutoGrowthSettings growthSettings)
            : this(writer, growthSettings, true)
        {
            if (reader != null)
            {
                this._BinaryReader = reader;
                this._FragmentReader = new FragmentsReader2(reader, this._ErrorManager);
            }
        }

        /// <summary>
        /// Equivalent to passing a null reader, so a fresh section is written. Validation is still
        /// enabled.
        /// </summary>
        public FragmentWriter2(BinaryWriter writer, AutoGrowthSettings growthSettings)
            : this(null, writer, growthSettings)
        {
        }

        public FragmentWriter2(BinaryWriter writer, AutoGrowthSettings growthSettings, bool needValidate)
            : base(writer, false, growthSettings)
        {
            this.FirstBlockID = -1;
            this.LastBlockID = -1;
            this.NeedValidateFragments = needValidate;
        }


        protected override SectionFormat CreateSectionMetadata()
        {
            SectionFormat format = new SectionFormat(5);
            format.AddHeader("FR", 1, 4);
            format.AddMetadata(1, SectionDataType.Int);
            format.AddMetadata(2, SectionDataType.Int);
            format.AddMetadata(3, SectionDataType.Int);
            format.AddMetadata(4, SectionDataType.Int);
            return format;
        }


        /// <summary>
        /// Block IDs are byte offsets divided by 0x2000, plus one. Example: start 16384 and length
        /// 8192 give FirstBlockID 3 and LastBlockID (24576 / 8192) + 1 = 4. The error manager is
        /// stored before the argument check, so it is kept even when the check throws.
        /// </summary>
        public void SetBlockIdBounds(long start, long length, IErrorManager errorManager)
        {
            this._ErrorManager = errorManager;
            if (start <= 0L || length <= 0L)
            {
                throw new ArgumentException("bounds");
            }
            this.FirstBlockID = (int)((start / 0x2000L) + 1L);
            this.LastBlockID = (int)(((start + length) / 0x2000L) + 1L);
        }

        /// <summary>
        /// Accepts IDs from FirstBlockID to LastBlockID inclusive. With bounds 3..4, block 5 is out
        /// of range. It throws when there is no error manager; otherwise the error is recorded and
        /// Write still writes the record.
        /// </summary>
        private void ValidateBlockID(int blockId)
        {
            if (this.NeedValidateFragments)
            {
                if ((this.FirstBlockID != -1) || (this.LastBlockID != -1))
                {
                    if ((blockId < this.FirstBlockID) || (blockId > this.LastBlockID))
                    {
                        var ex =
                            new ArgumentOutOfRangeException(
                                string.Format("blockId = {0}, out of range({1}, {2})", blockId, this.FirstBlockID,
                                    this.LastBlockID));

                        if (this._ErrorManager == null)
                        {
                            throw ex;                        
                        }
                        this._ErrorManager.AddError(ex);
                    }
                }
            }
        }

        public void WriteAll(List<StoredFragment> fragments)
        {
            this.StartWrite();
            foreach (StoredFragment fragment in fragments)
            {
                this.Write(fragment);
            }
            this.EndWrite();
        }


        public void Write(StoredFragment frag)
        {
            this.ValidateBlockID(frag.BlockID);
            this.InitSection(5);
            this.WriteRecord(frag.ID, frag.SectionID, frag.BlockID, frag.PrecLength);
        }

        /// <summary>
        /// Copies the whole existing section body from the file into the buffer, starting at buffer
        /// offset 1024.
        /// </summary>
        private void LoadInFixedPartOfBuffer()
        {
            this._BinaryReader.BaseStream.Position = base.StartPosition + this.CurrentSection.Header.StartPosition;
            byte[] buffer = this._BinaryReader.ReadBytes((int)this.CurrentSection.Header.SectionLength);
            this._BufferWriter.BaseStream.Position = 1024L;
            this._BufferWriter.Write(buffer);
        }

        /// <summary>
        /// Reads the first 65536 bytes of the section and copies all but the first 1024 of them
        /// into the buffer at offset 1024. The hash is computed over the full block.
        /// </summary>
        private byte[] LoadFirstBlock()
        {
            this._BinaryReader.BaseStream.Position = base.StartPosition;
            byte[] buffer = this._BinaryReader.ReadBytes(65536);
			
            this._BufferWriter.BaseStream.Position = 1024L;
            this._BufferWriter.Write(buffer, 1024, buffer.Length - 1024);
            this._HashCalculator.AddData(buffer);
            return this._HashCalculator.GetHash();
        }

        /// <summary>
        /// Appends the last block at the buffer's current position, which follows the first block,
        /// and adds it to the hash.
        /// </summary>
        private byte[] LoadLastBlock(long startPos, long dataLength)
        {
            this._BinaryReader.BaseStream.Position = base.StartPosition + startPos;
            byte[] buffer = this._BinaryReader.ReadBytes((int)dataLength);
            
            this._BufferWriter.Write(buffer);
            this._HashCalculator.AddData(buffer);
            return this._HashCalculator.GetHash();
        }

        /// <summary>
        /// The integrity marker is read at the reader's current position, which LoadLastBlock left
        /// just past the last block. The stored hash then has the hashes of both reloaded blocks
        /// subtracted.
        /// </summary>
        private void CalculateHash(byte[] hashHeaderFragment, byte[] hashLastFragment)
        {
            HashMarkerReader reader = new HashMarkerReader(this._BinaryReader);
            byte[] hashOfBlocks;
                if (!reader.ReadFromLastBlock(this._BinaryReader.BaseStream.Position))
                {
                    throw new Exception("Integrity marker is incorrect.");
                }
                hashOfBlocks = reader.Hash;
            this._HashCalculator.SetHash(hashOfBlocks);
            this._HashCalculator.SubtractHash(hashHeaderFragment);
            this._HashCalculator.SubtractHash(hashLastFragment);
        }

        private void LoadInActivePartOfBuffer()
        {
            byte[] firstHash = this.LoadFirstBlock();
            // Example: a section ending at 200000 has a last block of 200000 % 65536 = 3392 bytes
            // starting at 196608. An end of 131072 gives 0, which is replaced by a full 65536-byte
            // block starting at 65536.
            long sectionEnd = this.CurrentSection.Header.StartPosition + this.CurrentSection.Header.SectionLength;
            long lastBlockLength = sectionEnd % 65536L;
            if (lastBlockLength == 0L)
            {
                lastBlockLength = 65536L;
            }
            long lastBlockStart = sectionEnd - lastBlockLength;
            byte[] lastHash = this.LoadLastBlock(lastBlockStart, lastBlockLength);
            this.CalculateHash(firstHash, lastHash);
            // Rewinds the writer to the last block, whose bytes are now held in the buffer.
            this._Writer.BaseStream.Position = base.StartPosition + lastBlockStart;
        }

        /// <summary>
        /// When appending, the reader's format replaces the fresh one, so the existing header and
        /// records count carry over. Sections up to 130010 bytes are reloaded whole; longer ones
        /// are reloaded through their first and last blocks.
        /// </summary>
        public override void StartWrite()
        {
            base.StartWrite();
            if (this.Appending)
            {
                this._FragmentReader.Initialize(base.StartPosition, 0);
                this._SectionFormat = this._FragmentReader._SectionFormat;
                this.SetSectionAsCurrent((byte)5);
                if (this._FragmentReader._SectionFormat.Header.SectionLength <= 130010L)
                {
                    this.LoadInFixedPartOfBuffer();
                }
                else
                {
                    this.LoadInActivePartOfBuffer();
                }
                this.RecordsCount = _SectionFormat.Header.RecordsCount;
                // Marks the buffer as already flushed when the file is longer than 131072 bytes.
                // This changes how GetCurrentPositionInFile computes positions.
                this.isBufferFlushed = 
                    (this._Writer.BaseStream.Length > 131072L);
            }
        }

        /// <summary>
        /// While appending, a buffer position below StartBufferBound, or any position before a
        /// flush, is an offset from StartPosition. After a flush the result is the writer position
        /// plus the buffer offset past StartBufferBound.
        /// </summary>
        protected override long GetCurrentPositionInFile()
        {
            if (this.Appending)
            {
                if (this._BufferWriter.BaseStream.Position < StartBufferBound)
                {
                    return (base.StartPosition + this._BufferWriter.BaseStream.Position);
                }
                if (!this.isBufferFlushed)
                {
                    return (base.StartPosition + this._BufferWriter.BaseStream.Position);
                }
                return ((this._Writer.BaseStream.Position + this._BufferWriter.BaseStream.Position) - StartBufferBound);
            }
            return base.GetCurrentPositionInFile();
        }


    }
}

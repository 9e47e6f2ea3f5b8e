/*
 * Decodes the chain section of a repository file into Chain records, each with a section,
 * revision, operation, OFID, SFID and length. ChainReader reads fixed-size binary records that
 * follow a section start marker. ChainReader2 reads records through SectionDataReader keyed by
 * field number, after checking that the section header mark is "CH". Both stop by returning null,
 * without throwing, when the next record would run past the end of the stream or of the section.
 * Both can be enumerated lazily from the current position or collected with ReadAll.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using TalreRix.RepositoryBLL.Domain;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.IO;
using TalreRix.RepositoryBLL.Utils;

namespace TalreRix.RepositoryBLL.RepoSections.Readers
{
    public class ChainReader : BaseSectionReader, IAdvancedChainReader
    {
        public ChainReader(BinaryReader baseReader)
            : base(baseReader)
        {
        }

        /// <summary>
        /// PrepareToRead sets up the section start and length from bounds; the loop then collects
        /// records until ReadNextChain returns null.
        /// </summary>
        public List<Chain> ReadAll(SectionBounds bounds)
        {
            PrepareToRead(bounds);
            var result = new List<Chain>();
            while (true)
            {
                Chain oChain = ReadNextChain();
                if (oChain == null)
                    break;
                result.Add(oChain);
            }
            return result;
        }

        /// <summary>
        /// Читает данные из репозитория и возвращает новый объект цепочки (Chain). Если данные невозможно прочитать возвращает null.
        /// </summary>
        public Chain ReadNextChain()
        {
            if (_Reader == null)
                return null;

            // Stops when a full record would not fit. For example, with the section at 0 and
            // length 100 and the stream at 90, any record longer than 10 bytes ends the read.
            if (_Reader.BaseStream.Position + Chain.RecordSize > _Reader.BaseStream.Length)
                return null;

            if (_Reader.BaseStream.Position + Chain.RecordSize > StartPosition + SectionLength)
                return null;

            // The start marker precedes only the first record, so it is consumed only when reading
            // from the section start.
            if (_Reader.BaseStream.Position == StartPosition)
                ReadMarker();

            // Object initializers assign in textual order, so this order is the on-disk field
            // order: four int fields and one byte field as listed; reordering the lines would
            // misread every record.
            var newRecord = new Chain
                                {
                                    SectionID = _Reader.ReadInt32(),
                                    RevisionID = _Reader.ReadInt32(),
                                    Operation = (DeltaOperation) _Reader.ReadByte(),
                                    OFID = _Reader.ReadInt32(),
                                    SFID = _Reader.ReadInt32(),
                                    Length = _Reader.ReadInt32()
                                };

            return newRecord;
        }

        protected override SectionStartMarker GetSectionMarker()
        {
            return Chain.StartMarker;
        }

        /// <summary>
        /// Continues from wherever the stream currently is and does not rewind, so enumerating
        /// after ReadAll yields nothing more.
        /// </summary>
        private IEnumerator<Chain> GetChainEnumerator()
        {
            while (true)
            {
                Chain oChain = ReadNextChain();
                if (oChain == null)
                    break;
                yield return oChain;
            }
        }

        public IEnumerator<Chain> GetEnumerator()
        {
            return GetChainEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetChainEnumerator();
        }
    }

    public class ChainReader2 : SectionDataReader, IAdvancedChainReader
    {
        /// <summary>
        /// Absolute end of the chain data: the section's start position, plus the header's start
        /// offset, plus the header's section length.
        /// </summary>
        public override long EndPosition { get { return StartPosition + _SectionFormat.Header.StartPosition + _SectionFormat.Header.SectionLength; } }

        public ChainReader2(BinaryReader baseReader, IErrorManager errorManager)
            : base(baseReader, 1, 1, errorManager)
        {
        }

        public List<Chain> ReadAll(SectionBounds bounds)
        {
            // After initialization, section 1 is made current and the stream jumps to that
            // section's data start before records are read.
            Initialize(bounds);
            SetSectionAsCurrent(1);
            _Reader.BaseStream.Position = StartPosition + CurrentSection.Header.StartPosition;
            var result = new List<Chain>();
            while (true)
            {
                Chain oChain = ReadNextChain();
                if (oChain == null) break;
                result.Add(oChain);
            }
            return result;
        }

        /// <summary>
        /// Throws when the header mark is not "CH", so ReadAll never decodes records from some
        /// other section type.
        /// </summary>
        public override void Initialize(long startPos, long sectionLength)
        {
            base.Initialize(startPos, sectionLength);
            if (_SectionFormat.Header.SectionMark != "CH")
            {
                string message = string.Format("Chain section header mark: {0}", _SectionFormat.Header.SectionMark);
                throw new System.Exception(message);
            }
        }

        public Chain ReadNextChain()
        {
            int recordLength = RecordLength();
            if (_Reader == null)
                return null;

            if (_Reader.BaseStream.Position + recordLength > _Reader.BaseStream.Length)
                return null;

            // Bounded by EndPosition, which is computed from the section header instead of the raw
            // section length.
            if (_Reader.BaseStream.Position + recordLength > EndPosition)
                return null;

            // The record is keyed by field number, and keys 2 to 7 map to the Chain fields. These
            // are unboxing casts, so each stored value must be boxed as exactly that type or the
            // cast throws.
            Dic<byte, object> record = ReadRecord();

            var newRecord = new Chain
                                {
                                    SectionID = (int) record[2],
                                    RevisionID = (int) record[3],
                                    Operation = (DeltaOperation) record[4],
                                    OFID = (int) record[5],
                                    SFID = (int) record[6],
                                    Length = (int) record[7]
                                };

            return newRecord;
        }

        private IEnumerator<Chain> GetChainEnumerator()
        {
            while (true)
            {
                Chain oChain = ReadNextChain();
                if (oChain == null) break;
                yield return oChain;
            }
        }

        public IEnumerator<Chain> GetEnumerator()
        {
            return GetChainEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetChainEnumerator();
        }
    }
}

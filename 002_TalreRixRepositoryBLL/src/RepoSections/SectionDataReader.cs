/*
 * Reads a self-describing section. At StartPosition a header tree is parsed that gives each
 * field's ID, type and size and nests subsections; records are then read field by field from that
 * metadata. Initialize sets the bounds and, for streams of at least 1024 bytes, parses the tree
 * into _SectionFormat, makes the top section current and resizes SectionLength to whole blocks.
 * SetSectionAsCurrent finds a subsection by ID and seeks to its start, and ReadRecord then reads
 * one record at the stream position into a Dic keyed by field ID. The stream position is state
 * shared by all these calls.
 */
using System;
using System.IO;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.IO;
using TalreRix.RepositoryBLL.Utils;

namespace TalreRix.RepositoryBLL.RepoSections
{
    public abstract class SectionDataReader : BaseSectionReader2
    {
        /// <summary>
        /// The last record read; ReadRecord makes a new Dic on each call, so records returned
        /// earlier are not changed.
        /// </summary>
        protected Dic<byte, object> Record;
        protected SectionFormat CurrentSection;
        /// <summary>
        /// Root of the parsed header tree; CurrentSection is a node within it.
        /// </summary>
        public SectionFormat _SectionFormat;
        private byte SectionID;

        /// <summary>
        /// Newest section format version this reader accepts.
        /// </summary>
        protected byte SupportedFormatVersion;
        protected readonly IErrorManager _ErrorManager;
        /// <summary>
        /// Scratch buffer reused for every Guid read; the Guid constructor copies the bytes.
        /// </summary>
        private byte[] guid = new byte[16];

        protected SectionDataReader(BinaryReader reader, byte sectionID, byte supportedFormatVersion, IErrorManager errorManager)
            : base(reader)
        {
            SectionID = sectionID;
            SupportedFormatVersion = supportedFormatVersion;
            _Reader = reader;
            _ErrorManager = errorManager;
        }


        /// <summary>
        /// Пример GalviRenBackup
        /// При создании новых ридеров не забывать его переопределить
        /// </summary>
        protected virtual string HeaderMark
        {
            // Null or empty turns off the mark check in ReadHeaderRecursive.
            get { return null; }
        }

        /// <summary>
        /// Sum of the current subsection's field sizes, or 0 without one; strings count as 0, so
        /// this is the fixed part only.
        /// </summary>
        protected int RecordLength()
        {
            if (CurrentSection == null) return 0;

            int result = 0;
            foreach (var elem in CurrentSection.ListMetadata)
            {
                result += elem.Size;
            }
            return result;
        }

        /// <summary>
        /// Читает следующий объект типа TRecord из потока
        /// </summary>
        protected Dic<byte, object> ReadRecord()
        {
            // The version is checked on the current subsection's header, not the top section's.
            if (CurrentSection.Header.FormatVersion > SupportedFormatVersion)
                throw new KnownException("The file was created in a newer version of GalviRen Backup.");

            Record = new Dic<byte, object>(CurrentSection.ListMetadata);

            // Reads ElementsCount fields in metadata order. A header with more elements than
            // metadata entries throws ArgumentOutOfRangeException; with fewer, the remaining
            // fields fall back to Dic defaults.
            for (int i = 0; i < CurrentSection.Header.ElementsCount; i++)
            {
                byte key = CurrentSection.ListMetadata[i].ID;
                object value = ReadNext(CurrentSection.ListMetadata[i]);
                Record[key] = value;
            }
            return Record;
        }

        protected bool SetSectionAsCurrent(byte sectionID)
        {
            // When the section is already current nothing is sought, so consecutive ReadRecord
            // calls walk through the records.
            if (CurrentSection != null && CurrentSection.SectionID == sectionID) return true;

            CurrentSection = SectionFormat.FindSubSection(_SectionFormat, sectionID);
            // CurrentSection is already overwritten at this point, so an unknown ID leaves it null
            // and returns false without seeking.
            if (CurrentSection == null)
                return false;

            // Subsection start positions are relative to StartPosition.
            _Reader.BaseStream.Position = (StartPosition + CurrentSection.Header.StartPosition);

            return true;
        }

        /// <summary>
        /// По данным из метаданных
        /// </summary>
        private object ReadNext(SectionMetadataValue metadata)
        {
            // A field that would end past the current subsection's end returns null without
            // reading; for example, an 8-byte field starting 4 bytes before the end. Strings have
            // size 0, so only their start is checked.
            if (_Reader.BaseStream.Position + metadata.Size > StartPosition + CurrentSection.Header.StartPosition + CurrentSection.Header.SectionLength)
            {
                return null;
            }

            switch ((SectionDataType)metadata.Type)
            {
                case SectionDataType.Boolean: return _Reader.ReadBoolean();
                case SectionDataType.Int16: return _Reader.ReadInt16();
                case SectionDataType.Int32: return _Reader.ReadInt32();
                case SectionDataType.Int64: return _Reader.ReadInt64();
                case SectionDataType.Guid:
                    _Reader.Read(guid, 0, guid.Length);
                    return new Guid(guid);
                case SectionDataType.String: return _Reader.ReadString();
                case SectionDataType.UInt32: return _Reader.ReadUInt32();
                case SectionDataType.Byte:
                    // Size 0 gives null, size 1 a single byte, and larger sizes a byte array of
                    // that length.
                    if (metadata.Size == 0)
                        return null;
                    else if (metadata.Size == 1)
                        return _Reader.ReadByte();
                    else
                        return _Reader.ReadBytes((int)metadata.Size);
                case SectionDataType.DateTime:
                    long ticks = _Reader.ReadInt64();
                    // Stored as ticks, matching SectionDataWriter.
                    return new DateTime(ticks);
                default:
                    // Any type without a case here, SubSection included, throws
                    // NotImplementedException.
                    throw new NotImplementedException("Unknown data type: " + metadata.Type);
            }
        }

        protected SectionFormat ReadHeader(byte sectionId)
        {
            _SectionFormat = ReadHeaderRecursive(sectionId, true);
            return _SectionFormat;
        }

        /// <summary>
        /// Reads a header and its metadata, then recurses for each SubSection entry. Nested headers
        /// must therefore follow in the stream in metadata order.
        /// </summary>
        private SectionFormat ReadHeaderRecursive(byte sectionId, bool validateMark)
        {
            SectionFormat sf = new SectionFormat(sectionId);
            SectionHeaderReader shr = new SectionHeaderReader(_Reader);
            sf.Header = shr.ReadHeader();

            // Only the top-level header is checked against HeaderMark; subsections are read with
            // validateMark false.
            if (validateMark && !string.IsNullOrEmpty(HeaderMark) && HeaderMark != sf.Header.SectionMark)
            {
                throw new KnownException("Specified file is not created by GalviRen Backup.");
            }

            sf.ListMetadata = shr.ReadAllMetadata();
            foreach (var md in sf.ListMetadata)
            {
                if (md.Type == (byte)SectionDataType.SubSection)
                {
                    SectionFormat subsection = ReadHeaderRecursive(md.ID, false);
                    sf.AddSubSection(subsection);
                }
            }
            return sf;
        }

        public override void Initialize(SectionBounds bounds)
        {
            base.Initialize(bounds);

            InitSectionFormat();
        }

        public override void Initialize(long startPos, long sectionLength)
        {
            base.Initialize(startPos, sectionLength);

            InitSectionFormat();
        }

        private void InitSectionFormat()
        {
            // Streams shorter than 1024 bytes skip parsing, leaving _SectionFormat and
            // CurrentSection as they were.
            if (_Reader.BaseStream.Length >= 1024L)
            {
                _Reader.BaseStream.Position = StartPosition;
                ReadHeader(SectionID);
                // Cleared so that SetSectionAsCurrent seeks even when the same ID was current
                // before.
                CurrentSection = null;
                // This leaves the stream at the top section's data, at StartPosition plus its
                // header StartPosition.
                SetSectionAsCurrent(SectionID);
                // длина секции не известна изначально, она ступенчато растет при добавлении новых ревизий
                long secLength = _SectionFormat.Header.StartPosition + _SectionFormat.Header.SectionLength;
                // The header's end offset becomes a block count, and SectionLength the absolute
                // length of that many blocks.
                int blockCount = HashMarkerWriter.GetSizeInBlocks(secLength);
                SectionLength = Constants.GetAbsoluteLength(blockCount);
            }

            // после вызова ReadHeader()(несколько строчек выше) поток всегда установлен
            // на конец заголовка decendant классов могут дать потоку прочитать только свою секцию
            // но ограничить нельзя
        }
    }
}

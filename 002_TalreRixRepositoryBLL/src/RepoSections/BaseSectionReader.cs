/*
 * Base for readers of one section of a binary file. It holds the section's start and length and
 * checks the section's leading marker. A subclass supplies the expected marker through
 * GetSectionMarker. ReadMarker seeks to StartPosition, reads the stored marker, and throws if the
 * name differs or the stored format version is newer than the expected one; otherwise it keeps the
 * stored version in FormatVersion. PrepareToRead first lets a HashMarkerReader inspect the block
 * end, then sets the bounds and calls ReadMarker, so the shared BinaryReader is positioned by
 * these steps in that order.
 */
using System;
using System.IO;
using TalreRix.RepositoryBLL.IO;
using TalreRix.RepositoryBLL.Utils;

namespace TalreRix.RepositoryBLL.RepoSections
{
    public abstract class BaseSectionReader : ISectionReader
    {
        /// <summary>
        /// Set by ReadMarker from the stored marker; it is never above the expected marker's
        /// version, because a newer one throws first.
        /// </summary>
        protected byte FormatVersion;

        /// <summary>
        /// Позиция в байтах начала секции в файле
        /// </summary>
        public long StartPosition { get; set; }

        /// <summary>
        /// Размер секции в байтах
        /// </summary>
        public long SectionLength { get; set; }

        /// <summary>
        /// Позиция в байтах конца секции в файле
        /// </summary>
        public long EndPosition { get { return StartPosition + SectionLength; } }

        protected BinaryReader _Reader;

        public BaseSectionReader(BinaryReader reader)
        {
            _Reader = reader;
        }

        public virtual void Initialize(long startPos, long sectionLength)
        {
            StartPosition = startPos;
            SectionLength = sectionLength;
        }

        /// <summary>
        /// Unlike the other overload this one is not virtual, so an override of Initialize(long,
        /// long) is not reached through it.
        /// </summary>
        public void Initialize(SectionBounds bounds)
        {
            StartPosition = bounds.Start;
            SectionLength = bounds.Length;
        }

        /// <summary>
        /// Позиционирует поток на начало секции и проверяет стартовую метку на допустимость
        /// </summary>
        protected void PrepareToRead(SectionBounds bounds)
        {
            HashMarkerReader emr = new HashMarkerReader(_Reader);
            // When the block end holds a readable hash marker, the fragment length it records
            // replaces the length given in bounds.
            if (emr.ReadFromBlockEnd(bounds.End)) 
            {
                bounds.Length = emr.FragmentLength;
            }

            StartPosition = bounds.Start;
            SectionLength = bounds.Length;
            // ReadMarker seeks to StartPosition, so both properties must be set before this call.
            ReadMarker();
        }

        /// <summary>
        /// The reader may be shared with inner readers built on it, as RevListReader2 does, so
        /// disposing here ends their reading too.
        /// </summary>
        public void Dispose()
        {
            MemoryWorker.Dispose(ref _Reader);
        }

        /// <summary>
        /// A subclass returns false when its section has no start marker; ReadMarker then only
        /// seeks to the start.
        /// </summary>
        protected virtual bool HasMarker { get { return true; } }

        public void ReadMarker()
        {
            _Reader.BaseStream.Position = StartPosition;
            if (!HasMarker) return;

            SectionStartMarker userMarker = GetSectionMarker();
            SectionStartMarker marker = SectionStartMarker.ReadFrom(_Reader);
            // Names are compared byte by byte; any difference throws, with both names decoded as
            // ASCII and the start offset shown in hex.
            if (ByteArray.CompareBytes(marker.Name, userMarker.Name) != 0)
            {
                string orig = System.Text.Encoding.ASCII.GetString(marker.Name);
                string current = System.Text.Encoding.ASCII.GetString(userMarker.Name);

                string msg = string.Format("{1} header was excepted at 0x{0:X} but {2} was read.", StartPosition, current, orig);
                throw new Exception(msg);
            }

            // An older or equal stored version is accepted and only a newer one throws, so files
            // written in earlier format versions still read.
            if (marker.FormatVersion > userMarker.FormatVersion)
            {
                string name = System.Text.Encoding.ASCII.GetString(marker.Name);
                string msg = string.Format("{2} version of the {1} header was excepted at 0x{0:X} but {3} was read.", StartPosition, name, userMarker.FormatVersion, marker.FormatVersion);
                throw new Exception(msg);
            }

            this.FormatVersion = marker.FormatVersion;
        }

        protected abstract SectionStartMarker GetSectionMarker();
    }
}

/*
 * Reads one revision list block. ReadHeaderAdv reads the marker, a full-flag byte and an Int16
 * revision count; fixed-layout revisions follow, and an offset to the next block sits near the
 * block end. RevListReader drives this class block by block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TalreRix.RepositoryBLL.Domain;

namespace TalreRix.RepositoryBLL.RepoSections.Readers
{
    public class InternalRevListReader : BaseSectionReader, IInternalRevListReader
    {
        #region Constructors and Destructors

        public InternalRevListReader(BinaryReader binaryReader)
            : base(binaryReader)
        {
            // Defaults to a block at offset 8192 with length 8192 until Initialize sets other
            // bounds.
            StartPosition = 8192L;
            SectionLength = 8192L;
        }

        #endregion

        #region Public Properties

        public int RevisionCount { get; private set; }

        public bool IsFull { get; private set; }

        #endregion

        #region Methods

        protected override SectionStartMarker GetSectionMarker()
        {
            return RevListReader.StartMarker;
        }

        #endregion

        #region Public Methods and Operators

        public void ReadHeaderAdv()
        {
            ReadMarker();
            // Only a byte equal to 1 marks the block as full, and RevListReader follows the
            // next-block offset only when it is set.
            IsFull = _Reader.ReadByte() == 1;
            RevisionCount = _Reader.ReadInt16();
        }

        public Revision ReadRevision()
        {
            return ReadRevision(_Reader);
        }

        public long ReadNextRevListPos()
        {
            // The next-block offset is the Int64 lying 46 bytes (38 + 8) before the block end, so
            // a block at 8192 with length 8192 reads it at 16338.
            _Reader.BaseStream.Position = StartPosition + SectionLength - 38 - 8;
            var position = _Reader.ReadInt64();

            return position;
        }

        /// <summary>
        /// Reads RevisionCount revisions from the current stream position, so ReadHeaderAdv must
        /// run just before this.
        /// </summary>
        public List<Revision> ReadAllRevisionsInCurrentList()
        {
            var result = new List<Revision>();

            for (int i = 0; i < RevisionCount; i++)
            {
                var r = this.ReadRevision();
                result.Add(r);
            }

            return result;
        }

        /// <summary>
        /// Each revision is read in this order: an Int32 ID, a 16-byte GUID, two Int64 tick values,
        /// an Int64 offset and an Int64 length, 52 bytes in all.
        /// </summary>
        public static Revision ReadRevision(BinaryReader binaryReader)
        {
            var id = binaryReader.ReadInt32();
            var guid = new Guid(binaryReader.ReadBytes(16));
            var rev = new Revision(guid) { ID = id };

            long backupCreationTime = binaryReader.ReadInt64();
            long readTime = binaryReader.ReadInt64();

            var backupTimeUTC = new DateTime(backupCreationTime);
            var readTimeUTC = readTime > 0 ? new DateTime(readTime) : DateTime.MinValue;
            rev.Offset = binaryReader.ReadInt64();
            rev.Length = binaryReader.ReadInt64();

            return rev;
        }

        #endregion
    }
}

/*
 * Reads fragment records from a fixed-layout section in which each record begins with four Int32
 * values: ID, section ID, block ID and preceding length. The section start marker comes before the
 * first record. ReadAll positions the reader through PrepareToRead, then calls Read until it
 * returns false, and turns the values each Read leaves in the properties into a StoredFragment.
 * ReadSectionInfo and ReadLastFragmentId seek to the last record slot of the section and take its
 * first Int32 as the last fragment ID.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TalreRix.RepositoryBLL.Domain;
using TalreRix.StorageSharedTypes;

namespace TalreRix.RepositoryBLL.RepoSections.Readers
{
    public class FragmentsReader : BaseSectionReader, IFragmentsReader
    {
        #region Constructors and Destructors

        public FragmentsReader(BinaryReader baseReader)
            : base(baseReader)
        {
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Filled by the latest successful Read, together with the three properties below;
        /// GetCurrentFragment copies all four.
        /// </summary>
        public int ID { get; private set; }

        public int PrecLength { get; private set; }

        public int BlockID { get; private set; }

        public int SectionID { get; private set; }

        #endregion

        #region Public Methods and Operators

        public FragmentTableInfo ReadSectionInfo(SectionBounds bounds)
        {
            PrepareToRead(bounds);
            // The first Int32 after PrepareToRead is taken as the total length.
            var totalLen = _Reader.ReadInt32();
            // The last record slot starts one RecordSize before the section end.
            _Reader.BaseStream.Position = StartPosition + SectionLength - StoredFragment.RecordSize;
            var lastID = _Reader.ReadInt32();
            // The reported table starts 3 bytes after the given bounds and is 3 bytes shorter, so
            // bounds (1000, 500) give (1003, 497).
            return new FragmentTableInfo(bounds.Start + 3, bounds.Length - 3, totalLen, lastID);
        }

        /// <summary>
        /// Relies on StartPosition and SectionLength from an earlier PrepareToRead and leaves the
        /// stream just past the Int32 it read.
        /// </summary>
        public int ReadLastFragmentId()
        {
            _Reader.BaseStream.Position = StartPosition + SectionLength - StoredFragment.RecordSize;
            return _Reader.ReadInt32();
        }

        public List<StoredFragment> ReadAll(SectionBounds bounds)
        {
            PrepareToRead(bounds);

            var list = new List<StoredFragment>();
            while (Read())
            {
                var frag = GetCurrentFragment();
                list.Add(frag);
            }

            return list;
        }

        public bool Read()
        {
            if (_Reader == null)
            {
                return false;
            }

            // Returns false without reading when a whole record would not fit before the stream
            // end or EndPosition, so a trailing partial record ends the loop.
            long next = _Reader.BaseStream.Position + StoredFragment.RecordSize;
            if (next > _Reader.BaseStream.Length || next > this.EndPosition)
            {
                return false;
            }

            // The marker is consumed only when reading starts exactly at the section start.
            if (_Reader.BaseStream.Position == this.StartPosition)
            {
                ReadMarker();
            }
            ID = _Reader.ReadInt32();
            SectionID = _Reader.ReadInt32();
            BlockID = _Reader.ReadInt32();
            PrecLength = _Reader.ReadInt32();

            // A zero or negative ID or BlockID counts as corrupt data and throws with all four
            // values in the message; SectionID and PrecLength are not checked.
            if (ID <= 0 || BlockID <= 0)
                throw new ArgumentException(string.Format("ID={0}, SectionID={1}, BlockID={2}, PrecLength={3}",
                    ID, SectionID, BlockID, PrecLength));

            return true;
        }

        public StoredFragment GetCurrentFragment()
        {
            var frag = new StoredFragment
            {
                ID = this.ID,
                BlockID = this.BlockID,
                PrecLength = this.PrecLength,
                SectionID = this.SectionID
            };

            return frag;
        }

        #endregion

        #region Methods

        protected override SectionStartMarker GetSectionMarker()
        {
            return StoredFragment.StartMarker;
        }

        #endregion
    }
}

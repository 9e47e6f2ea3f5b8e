/*
 * Reads fragment records from the sectioned record format. It uses section 5 and decodes fields 1
 * to 4 of each record as ID, section ID, block ID and preceding length. Absolute positions are the
 * reader's StartPosition plus the header's StartPosition, and EndPosition adds the header's
 * SectionLength on top of that. ReadSectionInfo initializes the reader for the given bounds and
 * selects section 5. ReadAll and ReadLastFragmentId do neither themselves, so they depend on that
 * state having been set beforehand. Read fills the properties from one record, and
 * GetCurrentFragment copies them into a StoredFragment.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TalreRix.RepositoryBLL.Domain;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.StorageSharedTypes;

namespace TalreRix.RepositoryBLL.RepoSections.Readers
{
    public class FragmentsReader2 : SectionDataReader, IFragmentsReader
    {
        #region Constructors and Destructors

        public FragmentsReader2(BinaryReader baseReader, IErrorManager errorManager)
            : base(baseReader, 5, 1, errorManager)
        {
        }

        #endregion

        #region Public Properties

        public int ID { get; private set; }

        public int PrecLength { get; private set; }

        public int BlockID { get; private set; }

        public int SectionID { get; private set; }

        /// <summary>
        /// Absolute end of the current section's data; StartPosition 8192, header start 64 and
        /// length 1000 give 9256.
        /// </summary>
        public override long EndPosition
        {
            get
            {
                return this.StartPosition + _SectionFormat.Header.StartPosition + _SectionFormat.Header.SectionLength;
            }
        }

        #endregion

        #region Public Methods and Operators

        public FragmentTableInfo ReadSectionInfo(SectionBounds bounds)
        {
            Initialize(bounds);
            SetSectionAsCurrent(5);

            // Absolute position of the first record; it is also the start reported in the returned
            // table info.
            var startPos = this.StartPosition + _SectionFormat.Header.StartPosition;
            _Reader.BaseStream.Position = startPos;

            var record = ReadRecord();
            // Field 1 of the first record is taken as the total length.
            var totalLen = (int)record[1];

            // Seeks to the last whole record slot before the section end; field 1 of that record
            // is the last fragment ID.
            _Reader.BaseStream.Position = this.StartPosition + _SectionFormat.Header.StartPosition +
                _SectionFormat.Header.SectionLength - RecordLength();

            record = ReadRecord();
            // The stream now sits just past the last record, so the reported length spans from the
            // first record through the last one. For example, a start of 8256 and an end of 9256
            // give 1000.
            long nextItemPos = _Reader.BaseStream.Position;
            var lastID = (int)record[1];

            return new FragmentTableInfo(startPos, (int)(nextItemPos - startPos), totalLen, lastID);
        }

        public int ReadLastFragmentId()
        {
            _Reader.BaseStream.Position = this.StartPosition + _SectionFormat.Header.StartPosition +
                _SectionFormat.Header.SectionLength - RecordLength();

            // Unlike ReadSectionInfo, this also keeps the record in the Record property.
            this.Record = ReadRecord();

            return (int)this.Record[1];
        }

        public List<StoredFragment> ReadAll(SectionBounds bounds)
        {
            // Reading starts at the first record of whichever section was selected before this
            // call.
            _Reader.BaseStream.Position = this.StartPosition + _SectionFormat.Header.StartPosition;

            var list = new List<StoredFragment>();
            while (Read())
            {
                var frag = GetCurrentFragment();
                list.Add(frag);
            }

            return list;
        }

        #endregion

        public bool Read()
        {
            if (_Reader == null)
            {
                return false;
            }

            // Stops before any record that would end past the stream or past the section end, so a
            // partial trailing record is never read.
            long next = _Reader.BaseStream.Position + RecordLength();
            if (next > _Reader.BaseStream.Length || next > this.EndPosition)
            {
                return false;
            }

            var record = ReadRecord();
            ID = (int)record[1];
            SectionID = (int)record[2];
            BlockID = (int)record[3];
            PrecLength = (int)record[4];

            // A zero or negative ID or BlockID counts as corrupt data and throws; SectionID and
            // PrecLength are not checked.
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

        /// <summary>
        /// After base initialization, the stream moves to the first record of the current section,
        /// so a following Read starts there.
        /// </summary>
        public override void Initialize(long startPos, long sectionLength)
        {
            base.Initialize(startPos, sectionLength);
            _Reader.BaseStream.Position = this.StartPosition + this.CurrentSection.Header.StartPosition;
        }
    }
}

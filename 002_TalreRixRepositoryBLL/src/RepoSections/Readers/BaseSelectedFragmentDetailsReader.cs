/*
 * Walks fragment IDs grouped per section and reads each fragment's fixed-size record from the
 * fragment table whose ID range covers it. Maps holds the fragment IDs of each section in order,
 * and MapSizes gives how many of them to read. Read() takes the ID at the current section and
 * position, reads it through Read(int), checks the stored ID, then advances. Read(int) finds the
 * covering table and lets the subclass's InitReader supply the BinaryReader for that table's
 * revision. It then seeks to the record and reads four Int32 values. The last matched table is
 * cached, so consecutive IDs in one table skip the search.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TalreRix.RepositoryBLL.Domain;
using TalreRix.RepositoryBLL.Utils;

namespace TalreRix.RepositoryBLL.RepoSections.Readers
{
    public abstract class BaseSelectedFragmentDetailsReader : ISelectedFragmentDetailsReader
    {
        /// <summary>
        /// Tables are searched in list order, and the first whose inclusive StartSFID..EndSFID
        /// range holds the ID is used.
        /// </summary>
        private readonly List<FragmentTableInfo> FragmentTables;
        private int SectionIndex;
        private int FragmentIndex;
        private int[][] Maps;
        /// <summary>
        /// How many IDs to read from each Maps row; zero marks a section to skip.
        /// </summary>
        private int[] MapSizes;

        private StoredFragment _CurrentFragment;

        public int ID { get; private set; }
        public int PrecLength { get; private set; }
        public int BlockID { get; private set; }
        public int SectionID { get; private set; }

        protected BinaryReader _BinaryReader;
        /// <summary>
        /// Starts at -1; subclasses compare against it in InitReader to detect a change of
        /// revision.
        /// </summary>
        public int RevisionID { get; protected set; }

        private FragmentTableInfo _CurrentFragmentTable;

        /// <summary>
        /// Built from the last record read and cached until the next Read(int) clears it.
        /// </summary>
        public StoredFragment Fragment
        {
            get
            {
                if (_CurrentFragment == null)
                {
                    _CurrentFragment = new StoredFragment { ID = ID, BlockID = BlockID, PrecLength = PrecLength, SectionID = SectionID };
                }
                return _CurrentFragment;
            }
        }

        public BaseSelectedFragmentDetailsReader(int[][] maps, int[] mapSizes, List<FragmentTableInfo> fragmentSectionInfos)
        {
            FragmentTables = fragmentSectionInfos;
            Maps = maps;
            MapSizes = mapSizes;

            SectionIndex = 0;
            FragmentIndex = 0;

            RevisionID = -1;
        }

        /// <summary>
        /// Starts the walk at the given section index and position within that section instead of
        /// at the beginning.
        /// </summary>
        public BaseSelectedFragmentDetailsReader(int[][] maps, int[] mapSizes, List<FragmentTableInfo> fragmentSectionInfos, int startSectionIndex, int startOFID)
            : this(maps, mapSizes, fragmentSectionInfos)
        {
            SectionIndex = startSectionIndex;
            FragmentIndex = startOFID;
        }

        private void FindRevisionAndPosToReadFrag(int sfid)
        {
            // The cached table is reused only when the ID lies in its inclusive range; otherwise
            // all tables are searched again.
            if (_CurrentFragmentTable == null || sfid < _CurrentFragmentTable.StartSFID || sfid > _CurrentFragmentTable.EndSFID)
            {
                foreach (var fragment in FragmentTables)
                {
                    if (sfid >= fragment.StartSFID && sfid <= fragment.EndSFID)
                    {
                        _CurrentFragmentTable = fragment;
                        // InitReader must run before the seek, because it may replace
                        // _BinaryReader with the reader for this table's revision.
                        InitReader(fragment.RevisionID);
                        // Records have a fixed size. For Position 1000, StartSFID 50 and ID 53,
                        // the record starts at 1000 + 3 * RecordSize. The cast to long keeps the
                        // product from overflowing int.
                        _BinaryReader.BaseStream.Position = fragment.Position + (long)(sfid - fragment.StartSFID) * StoredFragment.RecordSize;
                        return;
                    }
                }
                // An ID outside every table's range throws ArgumentException.
                throw new ArgumentException("Cannot find fragment with id = " + sfid);
            }
            else
            {
                _BinaryReader.BaseStream.Position = _CurrentFragmentTable.Position + (long)(sfid - _CurrentFragmentTable.StartSFID) * StoredFragment.RecordSize;
            }
        }

        /// <summary>
        /// Moves to the next position in the current section, or to the first non-empty later
        /// section. Past the last section, SectionIndex becomes MapSizes.Length, which makes Read()
        /// return false.
        /// </summary>
        private void GoToNextFragment()
        {
            if (MapSizes[SectionIndex] > FragmentIndex + 1)
            {
                FragmentIndex++;
            }
            else if (MapSizes.Length > SectionIndex + 1)
            {
                do
                {
                    SectionIndex++;
                }
                while (SectionIndex < MapSizes.Length && MapSizes[SectionIndex] == 0);

                FragmentIndex = 0;
            }
            else
            {
                SectionIndex++;
            }
        }

        public bool Read()
        {
            // Empty sections at the start position are skipped here, because the skip loop in
            // GoToNextFragment only runs when advancing.
            while (SectionIndex < MapSizes.Length && FragmentIndex == 0 && MapSizes[SectionIndex] == 0) SectionIndex++;
            if (SectionIndex >= MapSizes.Length) return false;
            // Covers a start position beyond the map.
            if (FragmentIndex >= MapSizes[SectionIndex]) return false;

            Read(Maps[SectionIndex][FragmentIndex]);
            // The ID stored in the record must equal the requested one; a mismatch throws instead
            // of returning another fragment.
            if (ID != Maps[SectionIndex][FragmentIndex])
            {
                throw new Exception(string.Format("fragment id expected {0} but was {1}", Maps[SectionIndex][FragmentIndex], ID));
            }

            GoToNextFragment();
            return true;
        }

        /// <summary>
        /// Returns true on every path that does not throw, so the return value carries no result.
        /// </summary>
        public bool Read(int sfid)
        {
            _CurrentFragment = null;
            FindRevisionAndPosToReadFrag(sfid);

            ID = _BinaryReader.ReadInt32();
            SectionID = _BinaryReader.ReadInt32();
            BlockID = _BinaryReader.ReadInt32();

            PrecLength = _BinaryReader.ReadInt32();
            return true;
        }

        /// <summary>
        /// Sets the position without checks; Read() then skips empty sections from here and returns
        /// false for a position outside the map.
        /// </summary>
        public void GotoFragment(int sectionIndex, int ofid)
        {
            SectionIndex = sectionIndex;
            FragmentIndex = ofid;
        }

        /// <summary>
        /// Only the reader current at this moment is released; readers used earlier for other
        /// revisions are not passed here.
        /// </summary>
        public virtual void Dispose()
        {
            MemoryWorker.Dispose(ref _BinaryReader);
        }

        /// <summary>
        /// Must leave _BinaryReader reading the file that holds the fragment table of the given
        /// revision.
        /// </summary>
        protected abstract void InitReader(int revisionID);
    }
}

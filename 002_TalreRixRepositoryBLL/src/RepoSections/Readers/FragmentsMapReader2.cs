/*
 * Reads a fragments map from the sectioned record format. Read first checks that a section format
 * was loaded and that its header mark is "FM". It then walks five sub-sections, sizes one int
 * array per sub-section from that sub-section's record count, and fills the array from field 7 of
 * each record. The arrays live in fields, so the Maps and MapSizes properties return the same
 * arrays that Read passes to the returned FragmentsMap, and a second Read replaces their contents.
 */
using System.IO;
using TalreRix.RepositoryBLL.Interfaces;

namespace TalreRix.RepositoryBLL.RepoSections.Readers
{
    public class FragmentsMapReader2 : SectionDataReader, IFragmentsMapReader
    {
        #region Fields

        /// <summary>
        /// Holds one record count per sub-section; its length of five fixes how many sub-sections
        /// Read visits.
        /// </summary>
        private readonly int[] _MapSizes;

        private readonly int[][] _Maps;

        #endregion

        #region Public Properties

        public int[][] Maps
        {
            get { return _Maps; }
        }

        public int[] MapSizes
        {
            get { return _MapSizes; }
        }

        #endregion

        #region Constructors and Destructors

        public FragmentsMapReader2(BinaryReader reader, IErrorManager errorManager)
            : base(reader, 1, 1, errorManager)
        {
            _MapSizes = new int[5];
            _Maps = new int[5][];
        }

        #endregion

        #region Public Methods and Operators

        public FragmentsMap Read()
        {
            // A missing format or a wrong mark is logged and returns null, whereas a bad record
            // count further down throws.
            if (_SectionFormat == null)
            {
                _ErrorManager.Log("FragmentsMapReader: _SectionFormat = null");
                return null;
            }

            if (_SectionFormat.Header.SectionMark != "FM")
            {
                _ErrorManager.Log("Header.SectionMark = {0}", _SectionFormat.Header.SectionMark);
                return null;
            }

            for (int i = 0; i < _MapSizes.Length; i++)
            {
                SetCurrentSection(i);
                var count = CurrentSection.Header.RecordsCount;
                // Rejects negative counts and any count larger than the stream's byte length, so a
                // corrupt header cannot size an array beyond what the stream could hold.
                if (count < 0 || count > _Reader.BaseStream.Length)
                {
                    throw new InvalidDataException(string.Format("RecordsCount={0}, section={1}", count, i));
                }

                _MapSizes[i] = count;

                _Maps[i] = new int[_MapSizes[i]];

                for (int j = 0; j < _MapSizes[i]; j++)
                {
                    var record = ReadRecord();
                    // Field 7 is unboxed straight to int, so a record holding another type there
                    // throws InvalidCastException.
                    _Maps[i][j] = (int)record[7];
                }
            }
            return new FragmentsMap(_Maps, _MapSizes);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Maps loop index 0..4 to section IDs 2..6, so 3 selects section 5; any other index leaves
        /// the current section unchanged.
        /// </summary>
        private void SetCurrentSection(int sectionID)
        {
            switch (sectionID)
            {
                case 0:
                    SetSectionAsCurrent(2);
                    break;

                case 1:
                    SetSectionAsCurrent(3);
                    break;

                case 2:
                    SetSectionAsCurrent(4);
                    break;

                case 3:
                    SetSectionAsCurrent(5);
                    break;

                case 4:
                    SetSectionAsCurrent(6);
                    break;
            }
        }

        #endregion
    }
}

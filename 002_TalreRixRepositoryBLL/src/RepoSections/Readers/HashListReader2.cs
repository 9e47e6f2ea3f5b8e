/*
 * Reads the hash list from the sectioned record format into a HashSetKeeper. For each slot in
 * CurrentCounts it selects one of sections 2..6, takes the record count from that section's
 * header, and reads that many records. Each record supplies a hash from field 7 and a fragment ID
 * from field 8. Finally HashMarkerReader, called with the InLastBlock position, supplies the hash
 * stored as HashListHash.
 */
using System.IO;
using TalreRix.RepositoryBLL.IO;
using TalreRix.RepositoryBLL.Interfaces;

namespace TalreRix.RepositoryBLL.RepoSections.Readers
{
    public class HashListReader2 : SectionDataReader, IHashListReader
    {
        #region Constructors and Destructors

        public HashListReader2(BinaryReader reader, IErrorManager errorManager)
            : base(reader, 1, 1, errorManager)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Maps loop index 0..4 to section IDs 2..6, so 0 selects section 2; any other index leaves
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

        #region Public Methods and Operators

        public HashSetKeeper ReadHashes()
        {
            var keeper = new HashSetKeeper();

            for (int i = 0; i < keeper.CurrentCounts.Length; i++)
            {
                SetCurrentSection(i);
                var count = CurrentSection.Header.RecordsCount;

                // A record count larger than the stream's byte length is impossible and throws;
                // unlike the fixed-layout reader, this check does not multiply by a per-entry
                // size.
                if (count < 0 || count > _Reader.BaseStream.Length)
                {
                    throw new InvalidDataException(string.Format("RecordsCount={0}, section={1}", count, i));
                }

                keeper.CurrentCounts[i] = count;

                // A section with no records leaves Entries[i] unassigned.
                if (count == 0) continue;

                var fragHashes = new HashEntry[count];
                keeper.Entries[i] = fragHashes;

                for (int j = 0; j < count; j++)
                {
                    var record = ReadRecord();
                    
                    // Fields 7 and 8 are cast directly, so a record holding other types there
                    // throws InvalidCastException.
                    fragHashes[j] = new HashEntry
                                    {
                                        Hash = (byte[])record[7],
                                        OriginalFragmentID = (int)record[8]
                                    };
                }
            }

            var hmr = new HashMarkerReader(_Reader);
            hmr.ReadFrom(HashMarkerReader.ReaderPosition.InLastBlock);

            keeper.HashListHash = hmr.Hash;

            return keeper;
        }

        #endregion
    }
}

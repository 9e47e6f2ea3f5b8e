/*
 * Reads a hash list section. The layout is a start marker, then one block per slot in
 * HashSetKeeper.CurrentCounts; each block is an Int32 size, an Int32 count, and count entries of a
 * 16-byte hash plus an Int32 fragment ID. After the blocks, HashMarkerReader reads the list's own
 * hash, which goes into the keeper.
 */
using System.IO;
using TalreRix.RepositoryBLL.IO;

namespace TalreRix.RepositoryBLL.RepoSections.Readers
{
    public class HashListReader : BaseSectionReader, IHashListReader
    {
        #region Constructors and Destructors

        public HashListReader(BinaryReader reader)
            : base(reader)
        {
        }

        #endregion

        #region Public Methods and Operators

        public HashSetKeeper ReadHashes()
        {
            ReadMarker();

            var keeper = new HashSetKeeper();

            for (int j = 0; j < keeper.CurrentCounts.Length; j++)
            {
                // The size value only advances the stream; it is never checked or used.
                int size = _Reader.ReadInt32();
                var count = _Reader.ReadInt32();

                long remaining = _Reader.BaseStream.Length - _Reader.BaseStream.Position;
                // Each entry takes 20 bytes (16 for the hash, 4 for the ID), so a count that
                // cannot fit in the rest of the stream is rejected. With 100 bytes left, count 6
                // needs 120 bytes and throws.
                if (count < 0 || (long)count * 20 > remaining)
                {
                    throw new InvalidDataException(string.Format("count={0}, section={1}", count, j));
                }

                keeper.CurrentCounts[j] = count;

                // An empty block leaves that slot of Entries unassigned.
                if (count == 0) continue;

                var hashes = new HashEntry[count];
                keeper.Entries[j] = hashes;

                for (int i = 0; i < count; i++)
                {
                    var hash = _Reader.ReadBytes(16);
                    var fragId = _Reader.ReadInt32();

                    hashes[i] = new HashEntry
                                    {
                                        Hash = hash,
                                        OriginalFragmentID = fragId
                                    };
                }
            }

            var hmr = new HashMarkerReader(_Reader);
            hmr.ReadFrom(HashMarkerReader.ReaderPosition.InLastBlock);

            keeper.HashListHash = hmr.Hash;

            return keeper;
        }

        #endregion

        #region Methods

        protected override SectionStartMarker GetSectionMarker()
        {
            return HashSetKeeper.StartMarker;
        }

        #endregion
    }
}

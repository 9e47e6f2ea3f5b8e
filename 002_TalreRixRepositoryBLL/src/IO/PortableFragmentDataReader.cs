/*
 * Reads one fragment's bytes from its starting block. When integrity checking is on, it verifies
 * them against the hash in the trailer after the data, and HasIntegrityErrors reflects only the
 * most recent Read.
 */
using System.IO;

namespace TalreRix.RepositoryBLL.IO
{
    public class PortableFragmentDataReader
    {
        private readonly bool _CheckIntegrity;
        private readonly HashMarkerReader _HashMarkerReader;
        private readonly HashCalculator _HashCalculator;


        public bool HasIntegrityErrors { get; private set; }


        public PortableFragmentDataReader(bool checkIntegrity)
        {
            _CheckIntegrity = checkIntegrity;

            if (checkIntegrity)
            {
                // Created without a stream; Read points it at the caller's reader each time.
                _HashMarkerReader = new HashMarkerReader(null);
                _HashCalculator = new HashCalculator();
            }
        }

        public int Read(BinaryReader reader, byte[] buffer, int blockId, int fragmentLength)
        {
            if (fragmentLength == 0) return 0;

            reader.BaseStream.Position = Constants.GetOffsetOfBlock(blockId);
            // After this read the stream sits right after the data, which is where the InLastBlock
            // trailer read expects to start; a short read hashes only the bytes actually read.
            int iReadCount = reader.Read(buffer, 0, fragmentLength);

            if (_CheckIntegrity)
            {
                _HashMarkerReader.ChangeReader(reader);
                CheckFragmentIntegrity(buffer, iReadCount);
            }

            return iReadCount;
        }

        private void CheckFragmentIntegrity(byte[] buffer, int iReadCount)
        {
            _HashCalculator.AddData(buffer, 0, iReadCount);

            // A missing or unreadable trailer also counts as an integrity error.
            if (_HashMarkerReader.ReadFrom(HashMarkerReader.ReaderPosition.InLastBlock))
            {
                var iHash = _HashCalculator.GetHash();

                if (Utils.ByteArray.CompareBytes(_HashMarkerReader.Hash, iHash) != 0)
                    HasIntegrityErrors = true;
                else
                    HasIntegrityErrors = false;
            }
            else
                HasIntegrityErrors = true;
        }
    }
}

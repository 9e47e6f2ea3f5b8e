/*
 * Reads one stored fragment's bytes from a storage file and, when integrity checking is on, checks
 * them against a hash marker. SetFragment seeks to the fragment's block and records how many bytes
 * it has. Read then hands out at most that many bytes, feeding them to the hash calculator. Once
 * none remain, the calculated hash is compared with the marker.
 */
using System;
using System.IO;
using TalreRix.RepositoryBLL.Utils;

namespace TalreRix.RepositoryBLL.IO
{
    public class FileStorageReader : IDisposable
    {
        private readonly bool _CheckIntegrity;

        private BinaryReader _Reader;
        private readonly HashMarkerReader _HashMarkerReader;
        private readonly HashCalculator _HashCalculator;
        private bool _HasIntegrityErrors;

        /// <summary>
        /// Always false when checking is off, whatever the internal flag holds.
        /// </summary>
        public bool HasIntegrityErrors
        {
            get
            {
                return _CheckIntegrity && _HasIntegrityErrors;
            }
        }

        private int _FragmentLength;
        public int FragmentLength
        {
            get { return _FragmentLength; }
        }

        public FileStorageReader(BinaryReader reader, bool checkIntegrity)
        {
            _Reader = reader;
            this._CheckIntegrity = checkIntegrity;
            if (checkIntegrity)
            {
                _HashMarkerReader = new HashMarkerReader(_Reader);
                _HashCalculator = new HashCalculator();
            }
        }

        public FileStorageReader(string storagePath, bool checkIntegrity)
            : this(new BinaryReader(StreamCreator.GetReadStream(storagePath)), checkIntegrity)
        {
        }

        /// <summary>
        /// Must come before Read. Constants.GetOffsetOfBlock turns the block ID into the byte
        /// offset to seek to.
        /// </summary>
        public void SetFragment(int blockId, int dataLength)
        {
            _FragmentLength = dataLength;
            _Reader.BaseStream.Position = (long)Constants.GetOffsetOfBlock((int)blockId);
        }

        /// <summary>
        /// Caps each read at the bytes left in the fragment. For example, with 100 left and count
        /// 64 it reads 64 and leaves 36, the next call reads 36 and leaves 0, and any later call
        /// returns 0.
        /// </summary>
        public int Read(byte[] buffer, int offset, int count)
        {
            int bytesToRead;
            if (_FragmentLength < count)
            {
                bytesToRead = _FragmentLength;
                _FragmentLength = 0;
            }
            else
            {
                bytesToRead = count;
                _FragmentLength -= count;
            }

            if (bytesToRead == 0)
                return 0;

            int iReadCount = _Reader.Read(buffer, offset, bytesToRead);

            if (_CheckIntegrity)
                CheckFragmentIntegrity(buffer, offset, iReadCount);

            return iReadCount;
        }

        private void CheckFragmentIntegrity(byte[] buffer, int offset, int iReadCount)
        {
            // The fragment counts as complete once no bytes remain, and only then is the marker
            // read. A missing marker is treated as an integrity error.
            bool isLastBlock = _FragmentLength == 0;
            _HashCalculator.AddData(buffer, offset, iReadCount);

            if (isLastBlock)
            {
                if (_HashMarkerReader.ReadFrom(HashMarkerReader.ReaderPosition.InLastBlock))
                {
                    byte[] hash = _HashCalculator.GetHash();
                    _HasIntegrityErrors = (ByteArray.CompareBytes(_HashMarkerReader.Hash, hash) != 0);
                }
                else
                {
                    _HasIntegrityErrors = true;
                }
            }
        }

        /// <summary>
        /// Closing the reader also closes its stream. The field is set to null so that a second
        /// call does nothing.
        /// </summary>
        public void Dispose()
        {
            if (_Reader != null)
            {
                _Reader.Close();
                _Reader = null;
            }
        }
    }
}

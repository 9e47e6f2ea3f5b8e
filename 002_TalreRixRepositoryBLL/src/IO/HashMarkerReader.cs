/*
 * Reads the integrity trailer that HashMarkerWriter places at the end of a fragment's last block.
 * The trailer is a marker, the fragment length and a hash, with zero padding before it so that it
 * ends on a block boundary. The base class holds the reader, the parsed Hash and the derived
 * fragment start. Subclasses set the length width, hash size and trailer size: HashMarkerReader
 * uses an int length and a 32-byte hash in 38 bytes, and HashMarkerReaderForLog uses a long length
 * and an 8-byte hash in 18 bytes. The stream is positioned either at the block end after the
 * trailer or just after the fragment data, and each read returns false when the trailer doesn't
 * match.
 */
using System;
using System.IO;

namespace TalreRix.RepositoryBLL.IO
{
    public abstract class BaseHashMarkerReader
    {
        protected BinaryReader _Reader;

        protected abstract long ReadFragmentLength();
        protected abstract int IntegrityDataLength { get; }
        protected abstract int HashSize { get; }
        public byte[] Hash { get; protected set; }
        public long StartPosFragment { get; protected set; }


        public BaseHashMarkerReader(BinaryReader reader)
        {
            this._Reader = reader;
            // HashSize is called from the base constructor, so the overrides have to return
            // constants rather than depend on subclass fields; every later read fills this same
            // array in place.
            Hash = new byte[HashSize];
        }


        protected bool ReadIntegrityMarker()
        {
            byte[] buffer = _Reader.ReadBytes(Constants.IntegrityMarker.Length);
            for (int i = 0; i < Constants.IntegrityMarker.Length; i++)
                if (Constants.IntegrityMarker[i] != buffer[i])
                    return false;

            return true;
        }

        protected bool GetFragmentLength()
        {
            try
            {
                long fragmentLength = this.ReadFragmentLength();
                if (fragmentLength <= 0)
                    return false;

                // Recomputes the writer's padding from the length alone, which matches only when
                // the fragment began on a block boundary. With 8192-byte blocks and a 38-byte
                // trailer, a length of 100 leaves 8092 bytes, so the padding is 8054. A length of
                // 8170 leaves 22 bytes, fewer than 38, so the padding is 22+8192-38=8176 and the
                // trailer ends one block later.
                int bytesLeft = (int)(fragmentLength % Constants.BlockSize);
                bytesLeft = Constants.BlockSize - bytesLeft;

                int addtionalSpace;
                if (bytesLeft >= IntegrityDataLength)
                    addtionalSpace = bytesLeft - IntegrityDataLength;
                else
                    addtionalSpace = bytesLeft + Constants.BlockSize - IntegrityDataLength;

                // The stream sits just after the length field, so adding HashSize reaches the
                // trailer's end. Subtracting the trailer size then reaches the marker, and
                // subtracting the padding and the length reaches the first data byte.
                StartPosFragment = _Reader.BaseStream.Position + HashSize - IntegrityDataLength - addtionalSpace - fragmentLength;

                if (StartPosFragment < 0)
                    return false;
            }
            catch
            {
                return false;
            }

            return true;
        }


        public bool ReadAtSectionEnd()
        {
            if (_Reader.BaseStream.Position < IntegrityDataLength)
                return false;

            // Steps back from the end of the trailer to its marker.
            _Reader.BaseStream.Position = _Reader.BaseStream.Position - IntegrityDataLength;

            return Read_AtMarker();
        }

        protected bool Read_AtMarker()
        {
            if (!ReadIntegrityMarker())
                return false;

            if (!GetFragmentLength()) return false;
            // Overwrites the shared Hash array in place.
            _Reader.Read(Hash, 0, Hash.Length);

            return true;
        }

        public void ChangeReader(BinaryReader reader)
        {
            // Lets one instance be created with a null reader and pointed at each stream before
            // reading, as PortableFragmentDataReader does.
            this._Reader = reader;
        }
    }


    public class HashMarkerReader : BaseHashMarkerReader
    {
        public int FragmentLength { get; private set; }

        protected override int HashSize { get { return 32; } }
        protected override int IntegrityDataLength { get { return 38; } }

        public enum ReaderPosition
        {
            AtMarker,
            AtSectionEnd,
            InLastBlock
        }

        public HashMarkerReader(BinaryReader reader)
            : base(reader)
        {

        }

        public bool ReadFromBlockEnd(long position)
        {
            _Reader.BaseStream.Position = position;
            return ReadFrom(ReaderPosition.AtSectionEnd);
        }


        public bool ReadFromLastBlock(long position)
        {
            _Reader.BaseStream.Position = position;
            return ReadFrom(ReaderPosition.InLastBlock);
        }




        public bool ReadFrom(ReaderPosition positionType)
        {
            switch (positionType)
            {
                case ReaderPosition.AtMarker:
                    return Read_AtMarker();
                case ReaderPosition.AtSectionEnd:
                    return ReadAtSectionEnd();
                case ReaderPosition.InLastBlock:
                    return Read_InLastBlock();
                default:
                    throw new NotSupportedException(positionType.ToString());
            }
        }



        private bool Read_InLastBlock()
        {
            // Here the stream sits right after the fragment data, so the padding follows from the
            // current position exactly as HashMarkerWriter computes it, and skipping it lands on
            // the marker.
            int bytesLeft = (int)(_Reader.BaseStream.Position % Constants.BlockSize);
            bytesLeft = Constants.BlockSize - bytesLeft;

            int addtionalSpace;
            if (bytesLeft >= IntegrityDataLength)
                addtionalSpace = bytesLeft - IntegrityDataLength;
            else
                addtionalSpace = bytesLeft + Constants.BlockSize - IntegrityDataLength;

            _Reader.BaseStream.Position += addtionalSpace;

            try
            {
                if (!ReadIntegrityMarker())
                    return false;

                // This path reads the length directly and leaves StartPosFragment unchanged.
                FragmentLength = _Reader.ReadInt32();
                _Reader.Read(Hash, 0, Hash.Length);
            }
            catch
            {
                return false;
            }

            return true;
        }

        protected override long ReadFragmentLength()
        {
            FragmentLength = _Reader.ReadInt32();
            return FragmentLength;
        }
    }


    public class HashMarkerReaderForLog : BaseHashMarkerReader
    {
        public long FragmentLength { get; private set; }

        protected override int HashSize { get { return 8; } }
        protected override int IntegrityDataLength { get { return 18; } }

        public HashMarkerReaderForLog(BinaryReader reader)
            : base(reader)
        {

        }

        protected override long ReadFragmentLength()
        {
            FragmentLength = _Reader.ReadInt64();
            return FragmentLength;
        }
    }
}

using System;
using TalreRix.RepositoryBLL.Utils;

namespace TalreRix.SharedLocalBLL.BackupDB.Streams
{
    /// <summary>
    /// Read-side link that reads QuickLZ frames from the link below and returns the data they
    /// hold. Only the bytes of the current frame are asked for, so the link below is never read
    /// past the frame it is in. A frame that is not yet complete is kept for the next Read.
    /// </summary>
    public class QuickLzReadAndDecompressStream : QuickLzBaseStream
    {
        private byte[] _InputData;
        private int _InputDataLength;

        private byte[] _OutputData;
        private int _OutputDataOffset;
        private int _OutputDataLength;

        public QuickLzReadAndDecompressStream(BaseStream stream, LogStreamChainState state)
            : base(stream, state)
        {
            _InputData = new byte[BUFFER_SIZE + 400];
            _OutputData = new byte[BUFFER_SIZE];
        }

        public override bool CanWrite
        {
            get { return false; }
        }

        /// <summary>
        /// Returns fewer bytes than asked only when the link below has no more whole frames; 0
        /// means none are left for now.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            int readCount = 0;
            while (readCount < count)
            {
                if (_OutputDataOffset == _OutputDataLength && !DecompressNextFrame())
                {
                    break;
                }
                int copyCount = Math.Min(count - readCount, _OutputDataLength - _OutputDataOffset);
                Buffer.BlockCopy(_OutputData, _OutputDataOffset, buffer, offset + readCount, copyCount);
                _OutputDataOffset += copyCount;
                readCount += copyCount;
            }
            return readCount;
        }

        private bool DecompressNextFrame()
        {
            if (!FillInput(1))
            {
                return false;
            }
            if (!FillInput(QuickLzAPI.GetHeaderSize(_InputData)))
            {
                return false;
            }
            int frameLength = _Compressor.GetCompressedDataLength(_InputData);
            if (!FillInput(frameLength))
            {
                return false;
            }

            int dataLength = _Compressor.GetDecompressedDataLength(_InputData);
            _OutputData = MemoryWorker.ExpandBuffer(_OutputData, dataLength, false);
            int decompressedCount = _Compressor.Decompress(_InputData, _OutputData);
            if (decompressedCount != dataLength)
            {
                throw new ArgumentException(string.Format("Expected decompressed data length={0} but was {1}", dataLength, decompressedCount));
            }
            _OutputDataOffset = 0;
            _OutputDataLength = decompressedCount;
            // Only the frame's own bytes were read, so nothing is left for the next frame.
            _InputDataLength = 0;
            return true;
        }

        /// <summary>
        /// Reads from the link below until the input holds length bytes; false if it runs dry
        /// first (what was read stays for the next call).
        /// </summary>
        private bool FillInput(int length)
        {
            _InputData = MemoryWorker.ExpandBuffer(_InputData, length, true);
            while (_InputDataLength < length)
            {
                int readCount = _BaseStream.Read(_InputData, _InputDataLength, length - _InputDataLength);
                if (readCount <= 0)
                {
                    return false;
                }
                _InputDataLength += readCount;
            }
            return true;
        }

        public override void BeforeRead()
        {
            _BaseStream.BeforeRead();
        }

        public override void Close()
        {
            _BaseStream.Close();
        }
    }
}

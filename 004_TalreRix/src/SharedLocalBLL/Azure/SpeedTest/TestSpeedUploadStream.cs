/*
 * Gives the upload speed test a read-only, forward-only stream of a fixed length whose bytes come
 * from cycling through one random block. Position moves only through Read. Seeking, setting the
 * length and writing all throw, and Flush does nothing.
 */
using System;
using System.IO;

namespace TalreRix.SharedLocalBLL.Azure.SpeedTest
{
    /// <summary>
    /// Read-only stream of the given length of random test data for the upload speed test. One
    /// 64 KB block of random bytes is repeated, so no memory of the full size is needed.
    /// </summary>
    public class TestSpeedUploadStream : Stream
    {
        private readonly long _Length;
        private long _Position;
        private readonly byte[] _Block;

        public TestSpeedUploadStream(long length)
        {
            _Length = length;
            _Block = new byte[64 * 1024];
            new Random().NextBytes(_Block);
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            // Clamps the request to what remains. With _Length 100,000 and _Position 98,000, a
            // request for 65,536 bytes returns 2,000. Once the end is reached it returns 0, which
            // tells the reader the stream is over. The cast to int holds because the minimum never
            // exceeds count.
            int readCount = (int)Math.Min(count, _Length - _Position);
            int done = 0;
            while (done < readCount)
            {
                // The modulus wraps the read point inside the block. At position 70,000 the read
                // starts at offset 4,464 and copies 61,072 bytes to the block's end. The loop then
                // continues from offset 0 with whatever is left.
                int blockOffset = (int)((_Position + done) % _Block.Length);
                int copyCount = Math.Min(readCount - done, _Block.Length - blockOffset);
                Buffer.BlockCopy(_Block, blockOffset, buffer, offset + done, copyCount);
                done += copyCount;
            }
            _Position += readCount;
            return readCount;
        }

        public override bool CanRead
        {
            get { return true; }
        }

        public override bool CanSeek
        {
            get { return false; }
        }

        public override bool CanWrite
        {
            get { return false; }
        }

        public override long Length
        {
            get { return _Length; }
        }

        public override long Position
        {
            get { return _Position; }
            set { throw new NotSupportedException(); }
        }

        public override void Flush()
        {
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }
    }
}

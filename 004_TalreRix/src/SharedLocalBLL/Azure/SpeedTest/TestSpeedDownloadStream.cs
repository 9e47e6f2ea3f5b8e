/*
 * Counts the bytes written into it and discards them, so a download of any size can be timed
 * without holding its data in memory. Writes only raise _Length, which both Length and Position
 * report. Every read, seek or resize throws NotSupportedException, in line with CanRead and
 * CanSeek being false.
 */
using System;
using System.IO;

namespace TalreRix.SharedLocalBLL.Azure.SpeedTest
{
    /// <summary>
    /// Write-only stream for the download speed test: it drops the data and only counts it, so
    /// Length is the number of bytes downloaded.
    /// </summary>
    public class TestSpeedDownloadStream : Stream
    {
        private long _Length;

        public override void Write(byte[] buffer, int offset, int count)
        {
            // The buffer is never touched and only count is added. The long total lets the count
            // pass 2 GB.
            _Length += count;
        }

        public override bool CanRead
        {
            get { return false; }
        }

        public override bool CanSeek
        {
            get { return false; }
        }

        public override bool CanWrite
        {
            get { return true; }
        }

        public override long Length
        {
            get { return _Length; }
        }

        public override long Position
        {
            get { return _Length; }
            set { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Nothing is buffered, so there is nothing to flush.
        /// </summary>
        public override void Flush()
        {
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }
    }
}

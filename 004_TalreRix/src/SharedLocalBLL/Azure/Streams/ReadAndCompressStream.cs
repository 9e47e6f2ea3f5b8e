/*
 * Compression on the read side. Each Read pulls up to count raw bytes from the inner stream,
 * compresses them with QuickLz and returns at most count compressed bytes. Compressed bytes that
 * do not fit are kept in _OutputData. Later Read calls return them before reading any new input,
 * so the output stays in order.
 */
using System;
using System.Linq;
using TalreRix.RepositoryBLL.Utils;
using TalreRix.SharedLocalBLL.BackupDB.Streams;
using System.IO;

namespace TalreRix.SharedLocalBLL.Azure.Streams
{
    public class ReadAndCompressStream : QuickLzBaseStream
    {
        private int BufferSize;
        private MemoryStream _BufferStream;
        private byte[] _ProcessedData;
        private byte[] _InputData;


        private byte[] _OutputData;
        private MemoryStream _OutputStream;




        public ReadAndCompressStream(BaseStream stream, LogStreamChainState state)
            : this(stream, state, BUFFER_SIZE)
        {
            _BaseStream = stream;
        }

        public ReadAndCompressStream(BaseStream stream, LogStreamChainState state, int bufferSize)
            : base(stream, state)
        {
            BufferSize = bufferSize;
            _InputData = new byte[BufferSize];
            // The 400 extra bytes leave room for compressed output that is larger than its input.
            _ProcessedData = new byte[BufferSize + 400];
            _BufferStream = new MemoryStream(_InputData);

            _OutputData = new byte[BUFFER_SIZE];
            _OutputStream = new MemoryStream(_OutputData);
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            int readCount = 0;
            // Leftover compressed bytes are served first; the rest are moved to the front, and
            // Position marks how many remain.
            if (_OutputStream.Position > 0)
            {
                readCount = Math.Min((int)_OutputStream.Position, count);
                Buffer.BlockCopy(_OutputData, 0, buffer, offset, readCount);
                int overplusInCache = (int)_OutputStream.Position - readCount;
                if (overplusInCache > 0)
                    Buffer.BlockCopy(_OutputData, readCount, _OutputData, 0, overplusInCache);
                _OutputStream.Position = overplusInCache;
                return readCount;
            }

            _InputData = MemoryWorker.ExpandBuffer(_InputData, count, false);
            // Both buffers are sized from count, and the processed buffer keeps the same 400-byte
            // headroom.
            _ProcessedData = MemoryWorker.ExpandBuffer(_ProcessedData, count + 400, false);

            readCount = _BaseStream.Read(_InputData, 0, count);
            // A result of zero or less from the inner stream is passed on as the end of data.
            if (readCount <= 0) return readCount;

            int endPosition = _Compressor.Compress(_InputData, readCount, _ProcessedData);
            if (endPosition <= count)
            {
                Buffer.BlockCopy(_ProcessedData, 0, buffer, offset, endPosition);
                return endPosition;
            }
            else
            {
                // Example: with count 65536 and 65600 compressed bytes, 65536 are returned now and
                // 64 are cached; the next Read returns those 64 without touching the inner stream.
                Buffer.BlockCopy(_ProcessedData, 0, buffer, offset, count);
                int forCopyLength = endPosition - count;
                _OutputData = MemoryWorker.ExpandBuffer(_OutputData, forCopyLength, false);
                _OutputStream = new MemoryStream(_OutputData);
                _OutputStream.Write(_ProcessedData, count, forCopyLength);
                return count;
            }
        }
    }
}

/*
 * Writing layer that receives gzip-compressed bytes and passes the decompressed output to the
 * inner stream. Incoming bytes are appended to a MemoryStream that the GZipStream reads from. Each
 * Write therefore decompresses as much as the data so far allows, in chunks of up to 10 MB. Read
 * throws, and FlushData and BeforeWrite do nothing.
 */
using System;
using System.IO;
using TalreRix.SharedLocalBLL.Compressing;
using System.IO.Compression;
using TalreRix.RepositoryBLL;

namespace TalreRix.SharedLocalBLL.BackupDB.Streams
{
    public class GzipDecompressAndWriteStream : QuickLzBaseStream
    {
        private MemoryStream _MemoryStream;
        private GZipStream _GZipStream;
        private byte[] _Buffer;

        public GzipDecompressAndWriteStream(BaseStream baseStream, LogStreamChainState state)
            : base(baseStream, state)
        {
            _MemoryStream = new MemoryStream();
            _GZipStream = new GZipStream(_MemoryStream, CompressionMode.Decompress, true);
            _BaseStream = baseStream;

            _Buffer = new byte[10 * 1024 * 1024];
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            // Saving and restoring the position means appending new input does not move the point
            // where GZipStream resumes reading.
            long readPosition = _MemoryStream.Position;
            _MemoryStream.Write(buffer, offset, count);
            _MemoryStream.Position = readPosition;

            int read;
            while ((read = _GZipStream.Read(_Buffer, 0, _Buffer.Length)) > 0)
            {
                _BaseStream.Write(_Buffer, 0, read);
            }
        }

        public override void FlushData()
        {

        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }

        public override void Close()
        {
            _BaseStream.Close();
        }

        public override void BeforeWrite(RepositoryBLL.BackupSectionType sectionType)
        {

        }
    }
}

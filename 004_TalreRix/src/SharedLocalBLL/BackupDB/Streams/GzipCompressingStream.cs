using System.IO.Compression;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Utils;

namespace TalreRix.SharedLocalBLL.BackupDB.Streams
{
    /// <summary>
    /// Gzip link: with CompressionMode.Compress it compresses what is written and writes it to
    /// the next link; with CompressionMode.Decompress it reads gzip data from the next link and
    /// returns it decompressed.
    /// </summary>
    public class GzipCompressingStream : BaseStream
    {
        private BaseStream _BaseStream;
        private readonly CompressionMode _Mode;
        private GZipStream _GZipStream;

        public GzipCompressingStream(BaseStream baseStream, CompressionMode mode, LogStreamChainState state)
            : base(state)
        {
            _BaseStream = baseStream;
            _Mode = mode;
            // The link below stays open when the gzip stream is closed, so the gzip end can be
            // written before the links below finish.
            _GZipStream = new GZipStream(_BaseStream, mode, true);
        }

        public override bool CanRead
        {
            get { return _Mode == CompressionMode.Decompress; }
        }

        public override bool CanWrite
        {
            get { return _Mode == CompressionMode.Compress; }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return _GZipStream.Read(buffer, offset, count);
        }

        /// <summary>
        /// The gzip stream passes compressed data on as its buffer fills; those writes run with
        /// FinalBlock cleared, as only FlushData ends the data.
        /// </summary>
        public override void Write(byte[] buffer, int offset, int count)
        {
            bool finalBlock = State.FinalBlock;
            State.FinalBlock = false;
            _GZipStream.Write(buffer, offset, count);
            State.FinalBlock = finalBlock;
        }

        /// <summary>
        /// On the final block the gzip stream is closed, which writes its last data and its end,
        /// and then the links below are flushed.
        /// </summary>
        public override void FlushData()
        {
            if (_Mode != CompressionMode.Compress)
            {
                return;
            }
            bool finalBlock = State.FinalBlock;
            State.FinalBlock = false;
            if (finalBlock)
            {
                CloseGZipStream();
            }
            else if (_GZipStream != null)
            {
                _GZipStream.Flush();
            }
            State.FinalBlock = finalBlock;
            _BaseStream.FlushData();
        }

        private void CloseGZipStream()
        {
            MemoryWorker.Dispose(ref _GZipStream);
        }

        public override void StartProccess()
        {
            _BaseStream.StartProccess();
        }

        public override void BeforeRead()
        {
            _BaseStream.BeforeRead();
        }

        public override void BeforeWrite(BackupSectionType sectionType)
        {
            _BaseStream.BeforeWrite(sectionType);
        }

        public override void AfterWrite(BackupSectionType sectionType)
        {
            _BaseStream.AfterWrite(sectionType);
        }

        public override void Close()
        {
            CloseGZipStream();
            _BaseStream.Close();
        }

        public override void Dispose()
        {
            CloseGZipStream();
            MemoryWorker.Dispose(ref _BaseStream);
        }
    }
}

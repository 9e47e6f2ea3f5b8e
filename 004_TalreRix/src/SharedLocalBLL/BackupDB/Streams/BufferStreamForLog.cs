using System.IO;
using TalreRix.RepositoryBLL;

namespace TalreRix.SharedLocalBLL.BackupDB.Streams
{
    /// <summary>
    /// Holds only the last written chunk: each Write replaces the contents, and reads start from
    /// its beginning.
    /// </summary>
    internal class BufferStreamForLog : BaseStream
    {
        private MemoryStream _Stream;

        public BufferStreamForLog(LogStreamChainState state)
            : base(state)
        {
            _Stream = new MemoryStream();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return _Stream.Read(buffer, offset, count);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            // Truncates to the new chunk length so no bytes from a longer previous chunk stay
            // readable.
            _Stream.SetLength(count);
            _Stream.Position = 0;
            _Stream.Write(buffer, offset, count);
            _Stream.Position = 0;
        }
    }
}

/*
 * Base for QuickLz compression streams. It holds the inner stream and a compressor for subclasses,
 * and forwards StartProccess and Dispose to the inner stream.
 */
using TalreRix.RepositoryBLL.Utils;

namespace TalreRix.SharedLocalBLL.BackupDB.Streams
{
    public abstract class QuickLzBaseStream : BaseStream
    {
        /// <summary>
        /// Default buffer size of 64 KiB.
        /// </summary>
        protected const int BUFFER_SIZE = 65536;

        protected BaseStream _BaseStream;
        protected readonly QuickLzAPI _Compressor;

        public QuickLzBaseStream(BaseStream stream, LogStreamChainState state)
            : base(state)
        {
            _BaseStream = stream;
            _Compressor = new QuickLzAPI();
        }

        public override void Dispose()
        {
            MemoryWorker.Dispose(ref _BaseStream);
        }

        public override void StartProccess()
        {
            _BaseStream.StartProccess();
        }    
    }
}

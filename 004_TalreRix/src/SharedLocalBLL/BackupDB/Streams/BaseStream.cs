using System;
using System.IO;
using TalreRix.RepositoryBLL;

namespace TalreRix.SharedLocalBLL.BackupDB.Streams
{
    /// <summary>
    /// Base of the links of a backup stream chain (compress, encrypt, file). Each link wraps the
    /// next one and all links share one LogStreamChainState. The hooks do nothing unless a link
    /// overrides them; a link that must pass a hook on calls it on the link it wraps.
    /// </summary>
    public abstract class BaseStream : Stream, IDisposable
    {
        private readonly LogStreamChainState _State;

        protected BaseStream(LogStreamChainState state)
        {
            _State = state;
        }

        public LogStreamChainState State
        {
            get { return _State; }
        }

        #region chain hooks

        /// <summary>
        /// Called once before the first write, to prepare the output.
        /// </summary>
        public virtual void StartProccess()
        {
        }

        /// <summary>
        /// Called before reading the next section.
        /// </summary>
        public virtual void BeforeRead()
        {
        }

        /// <summary>
        /// Called before a block of a new section is written.
        /// </summary>
        public virtual void BeforeWrite(BackupSectionType sectionType)
        {
        }

        /// <summary>
        /// Called after a block is written; the written section becomes the current one.
        /// </summary>
        public virtual void AfterWrite(BackupSectionType sectionType)
        {
            _State.CurrentSection = sectionType;
        }

        /// <summary>
        /// Writes out what a link still buffers. State.FinalBlock tells whether it is the end.
        /// </summary>
        public virtual void FlushData()
        {
        }

        #endregion

        #region Stream

        public override bool CanRead
        {
            get { return true; }
        }

        public override bool CanWrite
        {
            get { return true; }
        }

        public override bool CanSeek
        {
            get { return false; }
        }

        public override long Length
        {
            get { throw new NotSupportedException(); }
        }

        public override long Position
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public override void Flush()
        {
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }

        public override void Write(byte[] buffer, int offset, int count)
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

        #endregion

        /// <summary>
        /// Links override this to dispose the link they wrap. It also serves IDisposable, so
        /// MemoryWorker.Dispose and using blocks reach the override.
        /// </summary>
        public new virtual void Dispose()
        {
            base.Dispose();
        }
    }
}

/*
 * Collects repository data in a memory buffer and writes it to the underlying stream in large
 * asynchronous chunks, with at most one write pending. A fragment may arrive as several blocks.
 * Their lengths accumulate until a call carries a hash, which closes the fragment with an
 * integrity marker written into the buffer.
 */
namespace TalreRix.RepositoryBLL.RepoSections.Writers
{
    using TalreRix.RepositoryBLL;
    using TalreRix.RepositoryBLL.IO;
    using System;
    using System.IO;

    public class RepoDataWriterOnClient : RepoDataWriter
    {
        private HashMarkerWriter _IntegrityWriter;

		/// <summary>
		/// number of blocks in collecting buffer
		/// </summary>
		public static int SavingBufferSize = 200;
		/// <summary>
		/// Computed from SavingBufferSize when the instance is created, which gives 65536 * 200 =
		/// 13107200 bytes by default.
		/// </summary>
		public readonly int BUFFER_SIZE = 65536 * SavingBufferSize;
		public long BlocksLength;


        protected readonly MemoryStream _MemoryStream;
        protected readonly BinaryWriter _BufferWriter;
        protected readonly HashCalculator _HashCalculator;

        public long PosInBuffer
        {
            get
            {
                return _MemoryStream.Position;
            }
        }

        public RepoDataWriterOnClient(BinaryWriter writer, AutoGrowthSettings growthSettings)
            : base(writer, growthSettings)
        {
            this._MemoryStream = new MemoryStream();
            this._BufferWriter = new BinaryWriter(this._MemoryStream);
            this._HashCalculator = new HashCalculator();
            this._IntegrityWriter = new HashMarkerWriter(this._BufferWriter);
        }

        public override void SaveData(byte[] data, int length, byte[] hash)
        {
            // The size check comes before the write, so the buffer can exceed BUFFER_SIZE by one
            // data length before it is flushed.
            if (this._MemoryStream.Length > BUFFER_SIZE)
            {
                this.FlushBuffer();
            }
			this._BufferWriter.Write(data, 0, length);

			if (hash == null)
		    {
                BlocksLength += length;
		        return;
		    }

			// Example: 65536 and then 65536 bytes without a hash, followed by 1000 bytes with one,
			// give a FragmentLength of 132072 for the marker.
			this.FragmentLength = length + (int)BlocksLength;
            BlocksLength = 0;
		    this._IntegrityWriter.Write(hash, this.FragmentLength);
        }

        private IAsyncResult AsyncResult;

        /// <summary>
        /// Waits for the previous write before starting the next one. ToArray copies the bytes, so
        /// clearing the stream right afterwards does not affect the pending write.
        /// </summary>
        private void FlushBuffer()
        {
            if (AsyncResult != null)
            {
                _Writer.BaseStream.EndWrite(AsyncResult);
            }
            
            AsyncResult = _Writer.BaseStream.BeginWrite(_MemoryStream.ToArray(), 0, (int)_MemoryStream.Length, null, null);
            this._MemoryStream.SetLength(0L);
        }

        public override void EndWrite()
        {
            this.FlushBuffer();

            _Writer.BaseStream.EndWrite(AsyncResult);

            this.SectionLength = this._Writer.BaseStream.Position - base.StartPosition;
            
        }

        public override void Initialize(long startPos)
		{
			base.Initialize(startPos);
            _Writer.BaseStream.Position = StartPosition;
		}

    }
}

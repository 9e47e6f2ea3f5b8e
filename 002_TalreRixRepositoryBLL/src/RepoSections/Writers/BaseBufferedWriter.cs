/*
 * Buffers a section in memory and copies it to the file in chunks, feeding every flushed chunk to
 * a HashCalculator. StartWrite moves the file writer to StartPosition and puts the start marker at
 * the head of the buffer. Subclasses then write through _BufferWriter and call TryFlushBuffer.
 * EndWrite or EndWriteSection flushes the rest, releases the buffer and appends a hash marker, so
 * SectionLength covers the data plus that marker.
 */
using System.IO;
using TalreRix.RepositoryBLL.IO;
using TalreRix.RepositoryBLL.Utils;

namespace TalreRix.RepositoryBLL.RepoSections.Writers
{
    /// <summary>
    /// Базовый класс для буфера данных.
    /// </summary>
    public abstract class BaseBufferedWriter : BaseSectionWriter, IBufferWriter
    {
        private MemoryStream _MemoryStream;

        /// <summary>
        /// Ссылка на поток записи данных.
        /// </summary>
        protected BinaryWriter _BufferWriter;

        /// <summary>
        /// Вычислитель хэша секции.
        /// </summary>        
        private readonly HashCalculator _HashCalculator;

        protected BaseBufferedWriter(BinaryWriter writer, AutoGrowthSettings growthSettings, SectionStartMarker startMarker)
            : base(writer, growthSettings, startMarker)
        {
            _HashCalculator = new HashCalculator();
        }

        /// <summary>
        /// Начинает запись данных.
        /// </summary>
        public void StartWrite()
        {
            _Writer.BaseStream.Position = StartPosition;
            // The buffer is created only once; a later StartWrite reuses the existing one.
            if (_MemoryStream == null)
            {
                _MemoryStream = new MemoryStream();
                _BufferWriter = new BinaryWriter(_MemoryStream);
            }

            _BufferWriter.Write(_StartMarker.Name);
            _BufferWriter.Write(_StartMarker.FormatVersion);
        }

        /// <summary>
        /// Завершает запись данных.
        /// </summary>
        public void EndWrite()
        {
            // Bytes already copied to the file plus bytes still buffered. Starting at 0 with 70000
            // bytes flushed and 500 buffered, this gives 70500.
            PrecLength = _Writer.BaseStream.Position + _MemoryStream.Position - StartPosition;
            EndWrite_Body();
        }
        
        /// <summary>
        ///  Завершает запись секции.
        /// </summary>
        protected void EndWriteSection()
        {
            // Pads short sections with zero bytes up to 8154. A 1000-byte buffer gets 7154 more,
            // and the position then moves to the end so the padding is flushed and counted.
            PrecLength = 8154; // min section length
            if (_MemoryStream.Length < PrecLength)
            {
                _BufferWriter.BaseStream.Position = _BufferWriter.BaseStream.Length;
                _BufferWriter.Write(new byte[PrecLength - _MemoryStream.Length]);
            }
            _MemoryStream.Position = _MemoryStream.Length;
            PrecLength = _Writer.BaseStream.Position + _MemoryStream.Position - StartPosition;
            EndWrite_Body();
        }

        private void EndWrite_Body()
        {
            if (_MemoryStream.Position > 0)
            {
                FlushBuffer();
            }

            MemoryWorker.Dispose(ref _MemoryStream);
            MemoryWorker.Dispose(ref _BufferWriter);

            HashMarkerWriter markerWriter = new HashMarkerWriter(_Writer);
            markerWriter.Write(_HashCalculator.GetHash(), (int)PrecLength);
            SectionLength = _Writer.BaseStream.Position - StartPosition;
        }

        /// <summary>
        /// Пробует сбросить данные на диск.
        /// </summary>
        protected virtual void TryFlushBuffer()
        {
            // Flushes only once the buffer passes 64 KB, so small records reach the file in
            // batches.
            if (_BufferWriter.BaseStream.Position > (64 * 1024))
            {
                FlushBuffer();
            }
        }

        /// <summary>
        /// Сбрасывает буфер на диск.
        /// </summary>
        private void FlushBuffer()
        {
            // WriteTo copies the whole buffer to the file, and the hash is fed its first Position
            // bytes.
            _MemoryStream.WriteTo(_Writer.BaseStream);

            _HashCalculator.AddData(_MemoryStream.ToArray(), 0, (int)_MemoryStream.Position);
            // Emptying the buffer lets the next records start again at offset 0.
            _MemoryStream.Position = 0;
            _MemoryStream.SetLength(0);
        }
    }
}

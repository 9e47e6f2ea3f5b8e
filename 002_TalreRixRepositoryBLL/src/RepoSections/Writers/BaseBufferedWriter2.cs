/*
 * Buffers a section in memory and keeps its first block there until the end, so the header stored
 * in that block can be rewritten once all records are known. Unless isBackupData is set,
 * StartWrite reserves the first 64 KB of the buffer as that block and 1024 bytes of it for
 * metadata. Whenever the buffer passes 128 KB, the bytes beyond 64 KB go to the file after the
 * space kept for the block. At the end the first block is written at StartPosition, its hash is
 * XORed with the hash of the earlier flushes, and a hash marker is appended after the data.
 */
using System.IO;
using TalreRix.RepositoryBLL.IO;
using TalreRix.RepositoryBLL.Utils;

namespace TalreRix.RepositoryBLL.RepoSections.Writers
{
    /// <summary>
    /// Базовый класс для буфера данных.
    /// </summary>
	public abstract class BaseBufferedWriter2 : BaseSectionWriter2, IBufferWriter
    {
        /// <summary>
        /// Taken from isBackupData; when set, no block is reserved, no metadata space is left, and
        /// all data is flushed in order.
        /// </summary>
        public bool NeedWriteFirstBlock { get; private set; }

        private MemoryStream _MemoryStream;

        /// <summary>
        /// Ссылка на поток записи данных.
        /// </summary>
        protected BinaryWriter _BufferWriter;

        /// <summary>
        /// Вычислитель хэша секции.
        /// </summary>        
        protected readonly HashCalculator _HashCalculator;

        private int MetadataSize;

        protected int StartBufferBound;

        protected int EndBufferBound;

        protected bool isBufferFlushed;

        /// <summary>
        /// Maps the buffer position to an absolute file offset. With StartPosition 1000, a
        /// 65536-byte block and 70000 bytes already flushed, the writer sits at 136536, so a buffer
        /// position of 65736 gives 136536 + 200 = 136736.
        /// </summary>
        protected virtual long GetCurrentPositionInFile()
        {
            if (_BufferWriter.BaseStream.Position < StartBufferBound)
            {
                return StartPosition + _BufferWriter.BaseStream.Position;
            }
            else if (_Writer.BaseStream.Position == StartPosition)
            {
                // Nothing has been flushed yet, so the offset is still StartPosition plus the
                // buffer position.
                return StartPosition + _BufferWriter.BaseStream.Position;
            }
            else
            {
                return _Writer.BaseStream.Position + _BufferWriter.BaseStream.Position - StartBufferBound;
            }
        }

        protected BaseBufferedWriter2(BinaryWriter writer, AutoGrowthSettings growthSettings, bool isBackupData)
            : base(writer, growthSettings)
        {
            NeedWriteFirstBlock = isBackupData;
            _HashCalculator = new HashCalculator();
        }

        /// <summary>
        /// Начинает запись данных.
        /// </summary>
        public virtual void StartWrite()
        {

            if (_MemoryStream == null)
            {
                _MemoryStream = new MemoryStream();
                _BufferWriter = new BinaryWriter(_MemoryStream);
            }

            if (NeedWriteFirstBlock)
            {
                StartBufferBound = 0;
                MetadataSize = 0;
            }
            else
            {
                StartBufferBound = 64 * 1024;
                MetadataSize = 1024;
            }

            EndBufferBound = 128 * 1024;

            _Writer.BaseStream.Position = StartPosition;
            // Records start after the reserved metadata bytes; SectionWriter writes the header
            // into them later, at buffer position 0.
            _BufferWriter.BaseStream.Position = MetadataSize;
        }

        /// <summary>
        /// Завершает запись данных.
        /// </summary>
        public virtual void EndWrite()
        {
            EndWrite_Body();
        }

        /// <summary>
        ///  Завершает запись секции.
        /// </summary>
        protected void EndWriteSection()
        {
	        // Pads the buffer with zeros to at least 8154 bytes, then moves to its end so the
	        // padding is written and counted.
	        PrecLength = 8154; // min section length
            if (_MemoryStream.Length < PrecLength)
            {
                _BufferWriter.BaseStream.Position = _BufferWriter.BaseStream.Length;
                _BufferWriter.Write(new byte[PrecLength - _MemoryStream.Length]);
            }
            _MemoryStream.Position = _MemoryStream.Length;
            EndWrite_Body();
        }

        /// <summary>
        /// Записывает блок данных, а также считает для него hash.
        /// </summary>
        /// <returns>Кеш секции</returns>
        private byte[] FlushFirstBlock()
        {
            // An empty buffer leaves nothing for the first block, so the hash gathered so far is
            // returned as is.
            if (_MemoryStream.Length == 0)
                return _HashCalculator.GetHash(); // empty metadata

            var bytes1 = _HashCalculator.GetHash(); // reset

            long currentWritePos;
            // A null hash is taken to mean nothing was flushed before. The block written now is
            // then the whole section, and the stream can stay where that block ends.
            bool dontNeedSetPos = bytes1 == null;
            if (dontNeedSetPos)
                currentWritePos = StartPosition + _BufferWriter.BaseStream.Position;
            else
                currentWritePos = _Writer.BaseStream.Position;
            
            // With the bound set to 0, FlushBuffer writes the buffer from offset 0 at
            // StartPosition, filling the space that earlier flushes left for this block.
            _Writer.BaseStream.Position = StartPosition;
            StartBufferBound = 0;
            EndBufferBound = 128 * 1024;
            FlushBuffer();

            var bytes2 = _HashCalculator.GetHash(); // hash for this part

            // After earlier flushes the writer goes back to the end of the data, so PrecLength and
            // the hash marker come after all records.
            if (!dontNeedSetPos)
                _Writer.BaseStream.Position = currentWritePos;

            // XOR combines the two partial hashes no matter in which order the parts reached the
            // file.
            if (bytes1 != null)
                return _HashCalculator.XORHashes(bytes1, bytes2);
            else
                return bytes2;
        }

        private void EndWrite_Body()
        {
            byte[] generalHash = FlushFirstBlock(); // here after write and calculate the first block

            // The writer is at the end of the data here, so this is the data length without the
            // marker.
            PrecLength = (int)(_Writer.BaseStream.Position - StartPosition); // тут уже отступили назад;

            // запись hash 
            MemoryWorker.Dispose(ref _MemoryStream);
            MemoryWorker.Dispose(ref _BufferWriter);

            HashMarkerWriter markerWriter = new HashMarkerWriter(_Writer);
            markerWriter.Write(generalHash, (int)PrecLength);            

            // This length includes the hash marker just appended.
            SectionLength = _Writer.BaseStream.Position - StartPosition; // тут точно перепрыгнуло в конец файла
        }

        /// <summary>
        /// Пробует сбросить данные на диск.
        /// </summary>
        protected void TryFlushBuffer()
        {
            // Flushes only once more than 64 KB lie past the first block (128 KB in total),
            // keeping the first block in memory.
            if (_BufferWriter.BaseStream.Position > EndBufferBound)
            {
                FlushBuffer();
            }
        }

        protected void TryFlushBufferOnEnd()
        {
            // At the end, sends whatever lies past the first block to the file, leaving only the
            // block in memory.
            if (_BufferWriter.BaseStream.Position > StartBufferBound)
            {
                FlushBuffer();
            }
        }

        /// <summary>
        /// Сбрасывает буфер на диск.
        /// </summary>
        private void FlushBuffer()
        {
            // The first flush puts the file writer just after the space kept for the first block;
            // later flushes continue from wherever it stands.
            if (isBufferFlushed == false)
            {
                _Writer.BaseStream.Position = StartPosition + StartBufferBound;
                isBufferFlushed = true;
            }

            long length = _MemoryStream.Position - StartBufferBound;

            byte[] block = new byte[length];

            _MemoryStream.Position = StartBufferBound;
            _MemoryStream.Read(block, 0, block.Length);
            _Writer.Write(block, 0, block.Length);
            
            _HashCalculator.AddData(block, 0, block.Length);

            _MemoryStream.Position = StartBufferBound;
            // Truncating back to the bound keeps the first block in memory and drops only the
            // flushed bytes.
            _MemoryStream.SetLength(StartBufferBound);
        }
    }
}

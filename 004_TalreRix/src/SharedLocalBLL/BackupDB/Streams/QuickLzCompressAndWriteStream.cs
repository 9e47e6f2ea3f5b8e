using System;
using TalreRix.RepositoryBLL;

namespace TalreRix.SharedLocalBLL.BackupDB.Streams
{
    /// <summary>
    /// Write-side link that gathers the data into 64 KB pieces and writes each piece, compressed
    /// into one QuickLZ frame, to the next link. QuickLzDecompressAndWriteStream and
    /// QuickLzReadAndDecompressStream undo it.
    /// </summary>
    public class QuickLzCompressAndWriteStream : QuickLzBaseStream
    {
        private readonly byte[] _InputData;
        private int _InputDataLength;
        /// <summary>
        /// A frame can be up to 400 bytes longer than the data it holds.
        /// </summary>
        private readonly byte[] _ProcessedData;

        public QuickLzCompressAndWriteStream(BaseStream stream, LogStreamChainState state)
            : base(stream, state)
        {
            _InputData = new byte[BUFFER_SIZE];
            _ProcessedData = new byte[BUFFER_SIZE + 400];
        }

        public override bool CanRead
        {
            get { return false; }
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            while (count > 0)
            {
                int copyCount = Math.Min(count, _InputData.Length - _InputDataLength);
                Buffer.BlockCopy(buffer, offset, _InputData, _InputDataLength, copyCount);
                _InputDataLength += copyCount;
                offset += copyCount;
                count -= copyCount;

                if (_InputDataLength == _InputData.Length)
                {
                    WriteBuffer();
                }
            }
        }

        /// <summary>
        /// Compresses what is gathered into one frame. The frame is written with FinalBlock
        /// cleared, so the links below finish their output only in their own FlushData.
        /// </summary>
        private void WriteBuffer()
        {
            if (_InputDataLength == 0)
            {
                return;
            }
            int frameLength = _Compressor.Compress(_InputData, _InputDataLength, _ProcessedData);
            _InputDataLength = 0;

            bool finalBlock = State.FinalBlock;
            State.FinalBlock = false;
            _BaseStream.Write(_ProcessedData, 0, frameLength);
            State.FinalBlock = finalBlock;
        }

        /// <summary>
        /// Writes the last, partly filled piece and flushes the links below.
        /// </summary>
        public override void FlushData()
        {
            WriteBuffer();
            _BaseStream.FlushData();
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
            _BaseStream.Close();
        }
    }
}

/*
 * Reads a file stream up to a given end position for upload. Each chunk read is fed to an optional
 * checksum calculator, and the chain's final-block flag is set once the end position is reached.
 */
using System;
using System.IO;
using TalreRix.RepositoryBLL;
using TalreRix.SharedLocalBLL.BackupDB.Streams;

namespace TalreRix.SharedLocalBLL.Azure.Streams
{
    public class ReadFileForUploadStream : BaseStream
    {
        private Stream _BaseStream;
        private ICheckSumCalculator _Calculator;
        private long _EndPosition;


        public override bool CanSeek
        {
            get
            {
                return false;
            }
        }

        
        public ReadFileForUploadStream(Stream stream, LogStreamChainState state, ICheckSumCalculator calculator, long endPos)
            : base(state)
        {
            _BaseStream = stream;
            _Calculator = calculator;
            _EndPosition = endPos;
        }

        /// <summary>
        /// Reads through to the end of the stream.
        /// </summary>
        public ReadFileForUploadStream(Stream stream, LogStreamChainState state, ICheckSumCalculator calculator)
            : this(stream, state, calculator, stream.Length)
        {      
        }


        public override int Read(byte[] buffer, int offset, int count)
        {
            // Each read is clamped to the bytes left before _EndPosition; for example, end 1000,
            // position 900 and count 4096 read at most 100.
            long canRead = _EndPosition - _BaseStream.Position;
            count = Convert.ToInt32(Math.Min(count, canRead));
            int readCount = _BaseStream.Read(buffer, offset, count);

            if (_Calculator != null && readCount > 0)
                _Calculator.AddData(buffer, offset, readCount);

            if (_BaseStream.Position >= _EndPosition)
            {
                State.FinalBlock = true;
            }
            return readCount;
        }
    }

}

/*
 * Writes downloaded data to a target stream and feeds the same bytes to an optional checksum
 * calculator.
 */
using TalreRix.SharedLocalBLL.BackupDB.Streams;
using System.IO;
using TalreRix.RepositoryBLL;

namespace TalreRix.SharedLocalBLL.Azure.Streams
{
    public class WriteFileForDownloadStream : BaseStream
    {
        private Stream _Stream;
        private ICheckSumCalculator _Calculator;

        public WriteFileForDownloadStream(Stream stream, LogStreamChainState state, ICheckSumCalculator calculator)
            : base(state)
        {
            _Stream = stream;
            _Calculator = calculator;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            // The checksum is updated only after the target write returns, so bytes from a write
            // that throws are not counted.
            _Stream.Write(buffer, offset, count);
            if (_Calculator != null)
                _Calculator.AddData(buffer, offset, count);
        }
    }
}

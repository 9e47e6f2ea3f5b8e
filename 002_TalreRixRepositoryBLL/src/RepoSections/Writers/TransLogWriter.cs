/*
 * Writes transaction-log bytes straight to the stream from the start position and feeds each chunk
 * to a checksum calculator. On EndWrite it appends a CRC64 marker covering the data written.
 */
using System.IO;
using TalreRix.RepositoryBLL.IO;

namespace TalreRix.RepositoryBLL.RepoSections.Writers
{
    public class TransLogWriter : BaseSectionWriter2, ITransLogWriter
    {
        private ICheckSumCalculator _CheckSumCalculator;
        private HashMarkerWriter _IntegrityWriter;

        public TransLogWriter(BinaryWriter writer, AutoGrowthSettings growthSettings)
            : base(writer, growthSettings)
        {
            _CheckSumCalculator = CheckSumCalculatorFactory.GetCalculator();
            _IntegrityWriter = new HashMarkerWriter(writer);
        }

        public override void Initialize(long startPos)
        {
            base.Initialize(startPos);
            // The base only requests growth, so the stream is moved to the start here.
            _Writer.BaseStream.Position = startPos;
        }

        public void Write(byte[] data, int offset, int length)
        {
            _CheckSumCalculator.AddData(data, offset, length);
            _Writer.Write(data, offset, length);
        }

        public void EndWrite()
        {
            byte[] hash = _CheckSumCalculator.GetResult();
            // This is the data length without the marker; SectionLength below includes the marker.
            PrecLength = _Writer.BaseStream.Position - StartPosition;
            _IntegrityWriter.WriteCrc64(hash, PrecLength);
            SectionLength = _Writer.BaseStream.Position - StartPosition;
        }

        /// <summary>
        /// Changes only the recorded start and leaves the stream position where it is, so later
        /// lengths are measured from the new value.
        /// </summary>
        public void SetStartPosition(long position)
        {
            StartPosition = position;
        }
    }
}

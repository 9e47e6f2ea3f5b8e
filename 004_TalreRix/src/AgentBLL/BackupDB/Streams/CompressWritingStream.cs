/*
 * QuickLZ layer for the writing side. Each fragment is compressed, or decompressed, depending on
 * the operation fixed at construction. The result goes to the inner writable stream as a new
 * fragment with the same id and block type. Disposing this stream disposes the inner stream.
 */
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.SharedLocalBLL.Compressing;

namespace TalreRix.AgentBLL.BackupDB.Streams
{
    /// <summary>
    /// Createts quicklz block data
    /// </summary>
    public class CompressWritingStream : IWritableStream
    {
        private readonly IErrorManager _ErrorManager;
        private readonly IBaseStream _BaseStream;
        private readonly IWritableStream _BaseWritableStream;
        private readonly CompressOperation _Operation;

        private BaseQuickLZ _QuickLZ;
        private byte[] _Buffer = new byte[128 * 1024];

        public CompressWritingStream(IErrorManager errorManager, IWritableStream stream, CompressOperation operation, bool multiThreading)
        {
            _ErrorManager = errorManager;
            _BaseWritableStream = stream;
            _BaseStream = stream;
            _Operation = operation;
            _QuickLZ = QuickLZFactory.Create(multiThreading);
        }

        public void WriteFragment(FragmentData dataSet)
        {
            // Unknown-type and zero-length fragments bypass QuickLZ and are forwarded as they are,
            // so the reader must also pass Unknown fragments through untouched.
            if (dataSet.BlockType == BackupSectionType.Unknown || dataSet.Length == 0)
            {
                _BaseWritableStream.WriteFragment(dataSet);
                return;
            }

            if (_Operation == CompressOperation.Compress)
            {
                _Buffer = _QuickLZ.Compress(dataSet.Data, dataSet.Length);
            }
            else
            {
                _Buffer = _QuickLZ.Decompress(dataSet.Data);
            }

            // The new length comes from the produced buffer. OriginalData and OriginalDataLength
            // are copied over, so layers further down still see the source data.
            FragmentData newDataSet = new FragmentData(dataSet.Id, _Buffer, _Buffer.Length, dataSet.BlockType) { OriginalData = dataSet.OriginalData, OriginalDataLength = dataSet.OriginalDataLength };

            _BaseWritableStream.WriteFragment(newDataSet);
        }

        public void Dispose()
        {
            if (_BaseStream != null)
            {
                _BaseStream.Dispose();
            }
        }
    }
}

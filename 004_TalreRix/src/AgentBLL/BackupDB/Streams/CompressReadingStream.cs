/*
 * Decompression layer for the reading side. Each fragment pulled from the inner stream has its
 * QuickLZ payload expanded into a new fragment that keeps the same id and block type. Disposing
 * this stream disposes the inner one.
 */
using System;
using TalreRix.RepositoryBLL;
using TalreRix.SharedLocalBLL.Compressing;

namespace TalreRix.AgentBLL.BackupDB.Streams
{
    public class CompressReadingStream : IReadableStream
    {
        private readonly IBaseStream _BaseStream;
        private readonly IReadableStream _BaseReadableStream;
        private BaseQuickLZ _QuickLZ;

        public CompressReadingStream(IReadableStream stream)
        {
            _BaseReadableStream = stream;
            _BaseStream = stream;

            _QuickLZ = QuickLZFactory.Create(true);
        }

        public FragmentData ReadFragment()
        {
            FragmentData dataSet = _BaseReadableStream.ReadFragment();
            // A null or empty fragment from the inner stream is passed on to the caller as null.
            if (dataSet == null || dataSet.Length == 0)
            {
                return null;
            }

            // Fragments of type Unknown pass through undecompressed, which matches
            // CompressWritingStream forwarding them uncompressed.
            if (dataSet.BlockType == BackupSectionType.Unknown)
            {
                return dataSet;
            }

            var data = _QuickLZ.Decompress(dataSet.Data);
            return new FragmentData(dataSet.Id, data, data.Length, dataSet.BlockType);
        }

        #region IDisposable

        public void Dispose()
        {
            if (_BaseStream != null) _BaseStream.Dispose();
        }

        #endregion
    }
}

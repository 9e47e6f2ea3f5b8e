using TalreRix.RepositoryBLL;
using System;
using System.IO;

namespace TalreRix.AgentBLL.Uploading.DataSending
{
    public class FileDataPresenter : IDataForSendingPresenter, IDisposable
    {
        #region Fields

        /// <summary>
        /// Binary reader for file for sending
        /// </summary>
        private readonly BinaryReader _BinaryReader;

        /// <summary>
        /// Start position in file for sending
        /// </summary>
        private readonly long StartOffset;

        /// <summary>
        /// End position in file for sending
        /// </summary>
        private readonly long EndOffset;

        /// <summary>
        /// Current offset in file
        /// </summary>
        private long CurrentOffset;

        /// <summary>
        /// Packet for sending
        /// </summary>
        private byte[] _Buffer;
        #endregion // Fields

        #region IDataForSendingPresenter members

        /// <summary>
        /// Next section type
        /// </summary>
        public BackupSectionType NextSection
        {
            get
            {
                return BackupSectionType.Data;
            }
        }


        /// <summary>
        /// Next transmitted section type
        /// </summary>
        public StorageSharedTypes.TransmittedSectionType NextTransSection
        {
            get
            {
                return StorageSharedTypes.TransmittedSectionType.BackupData;
            }
        }

        /// <summary>
        /// Length of data in buffer
        /// </summary>
        public int DataLength { get; private set; }

        /// <summary>
        /// Fix is required
        /// </summary>
        public bool NeedFix
        {
            get
            {
                // A zero length after GetNextChunk means the range is used up, which is the signal
                // to close the section.
                return DataLength == 0;
            }
        }

        /// <summary>
        /// Block id
        /// </summary>
        public int BlockId
        {
            get
            {
                return 1;
            }
        }


        /// <summary>
        /// Fragment offset in block
        /// </summary>
        public int FragmentId
        {
            get
            {
                return 1;
            }
        }
        #endregion // IDataForSendingPresenter members

        #region Construction

        /// <summary>
        /// Construct object
        /// </summary>
        /// <param name="filename">File name</param>
        /// <param name="start">Offset in file</param>
        /// <param name="length">Length of data</param>
        /// <param name="bufferSize">Buffer length</param>
        public FileDataPresenter(string filename, long start, long length, int bufferSize)
        {
            StartOffset = start;
            EndOffset = start + length;

            // The reader is opened before the checks below, so when a check throws the file handle
            // stays open because Dispose is never reached.
            _BinaryReader = StreamCreator.GetBinaryReader(filename);

            if (length <= 0)
                throw new ArgumentException(string.Format("length={0}", length));
            if (start < 0)
                throw new ArgumentException(string.Format("start={0}", start));

            // The range must lie inside the file, e.g. start 100 and length 50 need a file of at
            // least 150 bytes.
            if (start + length > _BinaryReader.BaseStream.Length)
                throw new ArgumentException(string.Format("start={0}, length={1}, file length={2}", StartOffset, length, _BinaryReader.BaseStream.Length));

            _BinaryReader.BaseStream.Position = start;

            _Buffer = new byte[bufferSize];
        }

        #endregion // Construction

        #region Public members

        /// <summary>
        /// Method for get buffer and data length as an output parameters
        /// </summary>
        /// <returns>Buffer</returns>
        public byte[] GetNextChunk()
        {
            // Reset first so that DataLength reads 0 when the range is exhausted and the caller's
            // loop ends.
            DataLength = 0;

            var iRemainedLength = EndOffset - _BinaryReader.BaseStream.Position;
            if (iRemainedLength <= 0)
                return new byte[0];

            // Reads at most one buffer, and less at the tail: with buffer 2 MB and 500 KB left,
            // 500 KB is read.
            var iNeedReadLength = Math.Min((long)_Buffer.Length, iRemainedLength);
            var iReadLength = Convert.ToInt32(iNeedReadLength);

            // Read can return fewer bytes than requested; the caller must use DataLength, not the
            // buffer length.
            DataLength = _BinaryReader.Read(_Buffer, 0, iReadLength);

            return _Buffer;
        }

        /// <summary>
        /// Save current position
        /// </summary>
        public void SavePoint()
        {
            // Only the stream position is saved; the buffer contents and DataLength are not
            // restored by RestorePoint.
            CurrentOffset = _BinaryReader.BaseStream.Position;
        }

        /// <summary>
        /// Restore saved position
        /// </summary>
        public void RestorePoint()
        {
            _BinaryReader.BaseStream.Position = CurrentOffset;
        }
        #endregion // Public members

        #region IDisposable Members

        /// <summary>
        /// Release unmanaged resources
        /// </summary>
        public void Dispose()
        {
            _BinaryReader.Close();
        }

        #endregion // IDisposable Members

    }
}

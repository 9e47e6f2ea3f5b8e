using System;
using System.IO;
using TalreRix.RepositoryBLL;
using TalreRix.StorageSharedTypes;
using TalreRix.RepositoryBLL.RepoSections;
using TalreRix.RepositoryBLL.IO;
using TalreRix.RepositoryBLL.Interfaces;

namespace TalreRix.AgentBLL.Uploading.DataSending
{
    /// <summary>
    /// Presenter for file by segments
    /// </summary>
    public class MetadataPresenter : IDataForSendingPresenter, IDisposable
    {
        private TransmittedSectionType _TransmittedSectionType;

        /// <summary>
        /// Cource file stream
        /// </summary>
        private FileStream _Stream;

        /// <summary>
        /// Buffer for data
        /// </summary>
        private byte[] _Buffer;

        /// <summary>
        /// Length of data in buffer
        /// </summary>
        private int _DataLength;

        /// <summary>
        /// Position for restore
        /// </summary>
        private long _SavedPos;

        /// <summary>
        /// Нужен FIX
        /// </summary>
        private bool _NeedFix;

        /// <summary>
        /// Конечная позиция 
        /// </summary>
        private long _EndPos;

        /// <summary>
        /// Последний блок
        /// </summary>
        private bool _IsLastChunk;

        private IErrorManager _ErrorManager;

        #region Свойства

        /// <summary>
        /// Length of data in buffer
        /// </summary>
        public int DataLength
        {
            get
            {
                return _DataLength;
            }
        }


        /// <summary>
        /// Next section type
        /// </summary>
        public BackupSectionType NextSection
        {
            get
            {
                return BackupSectionType.Metadata;
            }
        }


        /// <summary>
        /// Next section type
        /// </summary>
        public TransmittedSectionType NextTransSection
        {
            get
            {
                // After the end-of-data chunk has been read, the presenter reports the following
                // section so the sender can move on.
                if (_IsLastChunk)
                {
                    return GetNextSection(_TransmittedSectionType);
                }

                return _TransmittedSectionType;
            }
        }


        /// <summary>
        /// ID of block in section
        /// </summary>
        public int BlockId { get { return 1; } }


        /// <summary>
        /// ID of fragment in block
        /// </summary>
        public int FragmentId { get { return 1; } }

        #endregion Свойства

        public MetadataPresenter() : this(new ErrorManager())
        {
        }


        public MetadataPresenter(IErrorManager errorManager)
        {
            _ErrorManager = errorManager;
        }

        /// <summary>
        /// Initialize object
        /// </summary>
        /// <param name="state">Start position</param>
        /// <param name="buffer">Buffer for data</param>
        public string Init(byte[] buffer, string fileName, PrepareUploadResult state, TransmittedSectionType sectionType, bool wholeFile)
        {
            _TransmittedSectionType = sectionType;

            _Stream = new FileStream(fileName, FileMode.Open, FileAccess.Read);

            if (wholeFile)
            {
                // A whole file is sent up to its length; otherwise the end is taken from the hash
                // marker at the end of the file.
                _EndPos = _Stream.Length;
            }
            else
            {
                _EndPos = GetSectionLength(_Stream);
            }

            _Buffer = buffer;

            if ((state.Status == UploadStatus.InProgressCurrent) && (state.Section == _TransmittedSectionType))
            {
                // A negative chunk index is treated as 0. The start is chunk index times buffer
                // length, e.g. index 3 with a 2 MB buffer starts at 6 MB. Resume applies only when
                // the server's section matches this one.
                var iChunkIndex = state.ChunkIndex < 0 ? 0 : state.ChunkIndex;
                // The product is computed in long, so a large chunk index times the buffer length
                // stays in range before it is assigned to Position.
                var iStartPosition = (long)iChunkIndex * buffer.Length;

                _Stream.Position = iStartPosition;
                // Seeking past the end is allowed by FileStream and does not throw, so the
                // position is checked afterwards and the error is returned as a string.
                if (_Stream.Position > _Stream.Length)
                {
                    return string.Format("Out of the file fragment requested: chunkIndex={0}, length={1}, filename={2}", state.ChunkIndex, _Stream.Length, fileName);
                }

                return string.Empty;
            }

            _Stream.Position = 0;
            return string.Empty;
        }
        #region добавить файл в хранилище

        public string Init(byte[] buffer, FileStream stream, SectionBounds bounds)
        {
            _Stream = stream;

            // The end is the aligned end of the section bounds, not the file length.
            _Stream.Position = bounds.Start;
            _EndPos = bounds.AlignedEnd;

            _Buffer = buffer;

            return string.Empty;
        }
        #endregion

        /// <summary>
        /// Method for get buffer and data length as an output parameters
        /// </summary>
        /// <returns>Buffer</returns>
        public byte[] GetNextChunk()
        {
            // A non-positive remainder marks the last chunk: no data is read, NeedFix is set and
            // NextTransSection moves on to the next section.
            int iNeedRead = (int)Math.Min(_EndPos - _Stream.Position, _Buffer.Length);
            if (iNeedRead > 0)
            {
                _NeedFix = false;
                _DataLength = _Stream.Read(_Buffer, 0, iNeedRead);
            }
            else
            {
                _IsLastChunk = true;
                _NeedFix = true;
                _DataLength = 0;
            }

            return _Buffer;
        }


        public bool NeedFix
        {
            get
            {
                return _NeedFix;
            }
        }

        /// <summary>
        /// Save current position in file
        /// </summary>
        public void SavePoint()
        {
            _SavedPos = _Stream.Position;
            _ErrorManager.Log("SavePoint - SavedPos: {0}", _SavedPos);
        }


        /// <summary>
        /// Restore current position in file from saved value
        /// </summary>
        public void RestorePoint()
        {
            _Stream.Position = _SavedPos;
            _ErrorManager.Log("RestorePoint - SavedPos: {0}", _SavedPos);
        }


        /// <summary>
        /// Release unmanaged resources
        /// </summary>
        public void Dispose()
        {
            if (_Stream != null)
            {
                _Stream.Dispose();
                _Stream = null;
            }
        }


        /// <summary>
        /// Read value of section offset
        /// </summary>
        /// <param name="stream">Source file stream</param>
        /// <returns>Offset of next section</returns>
        private int GetSectionLength(Stream stream)
        {
            var oMarker = new HashMarkerReader(new BinaryReader(stream));

            int iResult;
            // If the block-end marker reads correctly its fragment length is used as the data end;
            // otherwise the whole stream length is used.
            if (oMarker.ReadFromBlockEnd(stream.Length))
            {
                iResult = oMarker.FragmentLength;
            }
            else
            {
                iResult = (int)stream.Length;
            }
            return iResult;
        }



        private TransmittedSectionType GetNextSection(TransmittedSectionType sectionType)
        {
            switch (sectionType)
            {
                case TransmittedSectionType.Fragments:
                    return TransmittedSectionType.Chains;

                case TransmittedSectionType.Chains:
                    return TransmittedSectionType.HashList;

                case TransmittedSectionType.HashList:
                    return TransmittedSectionType.Finish;
            }

            // Finish and any other value have no successor and throw.
            throw new NotSupportedException(((int)sectionType).ToString());
        }
    }
}

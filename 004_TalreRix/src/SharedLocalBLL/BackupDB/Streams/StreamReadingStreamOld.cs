/*
 * Reads the data of one stored revision from a storage file as a plain stream. The constructor
 * opens a BinaryReader, looks up the revision, reads its header and checks the expected backup
 * type. It then requires an integrity marker at the revision's end before placing the reader at
 * the first data byte. Read never goes past EndDataPosition, which withIntegrityMarker sets either
 * to the revision's end or to the end of the fragment data recorded by the marker.
 */
using System;
using System.Security.Cryptography;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Domain;
using TalreRix.RepositoryBLL.RepoSections;
using TalreRix.SharedLocalBLL.Crypting;
using TalreRix.RepositoryBLL.Utils;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.RepoSections.Readers;
using System.IO;
using TalreRix.RepositoryBLL.IO;
using TalreRix.StorageSharedTypes;

namespace TalreRix.SharedLocalBLL.BackupDB.Streams
{
    /// <summary>
    /// Загружает кусок от нужного времени до конца,
    ///		конец может обрывать маркер целостности
    /// Чтобы вычислять предел чтения, нужно два чтения (сначала размер, потом данные)
    /// </summary>
    public class StreamReadingStreamOld : BaseStream, ITransferDatabaseInfo
    {
        /// <summary>
        /// The revision header is read from this first section, and data starts this many bytes
        /// after the revision offset.
        /// </summary>
        private const long FirstSectionSize = 8192;

        private Revision _Revision;
        private long _EndDataPosition;

        private BinaryReader _Reader;

        private readonly IErrorManager _ErrorManager;
        private readonly SectionBounds _RevisionBounds;

        /// <summary>
        /// Position where the readable data of the revision ends.
        /// </summary>
        public long EndDataPosition
        {
            get { return _EndDataPosition; }
        }

        public override long Position
        {
            get
            {
                // Returns -1 when there is no reader.
                if (_Reader != null)
                {
                    return _Reader.BaseStream.Position;
                }
                return -1;
            }
            set
            {
                // Positions outside the revision's data bounds, from the first byte after the
                // header section up to AlignedEnd, throw IndexOutOfRangeException naming the
                // revision.
                if (value < _RevisionBounds.Start || value > _RevisionBounds.AlignedEnd)
                {
                    string s = string.Format("rev guid={0}, bounds=({1})", _Revision.GUID, _RevisionBounds);
                    throw new IndexOutOfRangeException(s);
                }
                if (_Reader != null)
                {
                    _Reader.BaseStream.Position = value;
                }
            }
        }

        /// <summary>
        /// SaveDestinationType.Storage
        /// </summary>
        public StreamReadingStreamOld(LogStreamChainState state, string storagePath, int revisionId, bool withIntegrityMarker, IErrorManager errorManager, RevBackupType revBackupType)
            : base(state)
        {
            _ErrorManager = errorManager;
            _Reader = StreamCreator.GetBinaryReader(storagePath);

            using (var dbViewer = new DbViewer(storagePath, _ErrorManager))
            {
                _Revision = dbViewer.GetRevision(revisionId);
            }
            // For example, a revision at offset 100000 with length 50000 gives bounds starting at
            // 108192 with length 41808.
            _RevisionBounds = new SectionBounds(_Revision.Offset + FirstSectionSize, _Revision.Length - FirstSectionSize);

            CreateWorkers(storagePath, revBackupType, withIntegrityMarker);
        }

        private void CreateWorkers(string storagePath, RevBackupType revBackupType, bool withIntegrityMarker)
        {
            var repoSectionsFactory = StorageFormatFactoryCreator.CreateFactory(_ErrorManager);

            IRevHeaderReader revHeaderReader = repoSectionsFactory.CreateRevHeaderReader(_Reader);
            revHeaderReader.Initialize(_Revision.Offset, FirstSectionSize);
            RevHeader revHeader = revHeaderReader.ReadMetadata();

            // Unknown skips the check. Any other expected type must equal the header's type, or
            // construction fails.
            if (revBackupType != RevBackupType.Unknown)
            {
                if (revHeader.RevBackupType != revBackupType)
                {
                    throw new Exception(string.Format("Revision {0}. Expected {1}. But was {2}.", _Revision.GUID, revBackupType, revHeader.RevBackupType));
                }
            }

            long endDataPosition = _Revision.Offset + _Revision.Length;

            //проверка, что целостность в конце
            _Reader.BaseStream.Position = endDataPosition;
            HashMarkerReaderForLog hashMarkerReader = new HashMarkerReaderForLog(_Reader);
            if (hashMarkerReader.ReadAtSectionEnd() == false)
            {
                throw new Exception("The integrity marker was not found.");
            }

            _Reader.BaseStream.Position = _Revision.Offset + FirstSectionSize;
            if (withIntegrityMarker)
            {
                _EndDataPosition = endDataPosition;
            }
            else
            {
                // Without the marker, reading stops at the data start plus the fragment length
                // reported by the marker reader.
                _EndDataPosition = _Revision.Offset + FirstSectionSize + hashMarkerReader.FragmentLength;
            }
        }

        #region ITransferDatabaseInfo members

        public void TransmitInfo(StorageInfo info, RevHeader revHeader)
        {
            
        }

        #endregion

        #region implementing IOWorker

        public override int Read(byte[] buffer, int offset, int count)
        {
            // count is cut to the bytes left before EndDataPosition, so a read at that end asks
            // the reader for 0 bytes.
            long rest = _EndDataPosition - _Reader.BaseStream.Position;
            if (count <= rest)
            {
                return _Reader.Read(buffer, offset, count);
            }
            else
            {
                return _Reader.Read(buffer, offset, (int)rest);
            }
        }

        #endregion

        #region IDisposable

        public override void Dispose()
        {
            MemoryWorker.Dispose(ref _Reader);
        }

        #endregion
    }
}

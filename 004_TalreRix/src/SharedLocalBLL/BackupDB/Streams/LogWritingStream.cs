/*
 * Writes a transaction-log or differential backup as a new revision inside one storage file. The
 * constructor opens the file for reading and writing and builds four section writers that share
 * one BinaryWriter. TransmitInfo must run before StartProccess, because it supplies the header and
 * storage info those writers use. StartProccess lays out storage info at offset 0, then the
 * revision list, the revision header and the transaction log, each starting at the previous
 * writer's NextSectionPosition. Write feeds the log writer, EndProcess fills in header values, and
 * Close writes the header, ends the revision, trims the file and disposes everything, while
 * RollBackRevision truncates the file instead.
 */
using System;
using System.IO;

using TalreRix.RepositoryBLL.RepoSections;
using TalreRix.RepositoryBLL.IO;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.Utils;
using TalreRix.RepositoryBLL.RepoSections.Writers;
using TalreRix.StorageSharedTypes;


namespace TalreRix.SharedLocalBLL.BackupDB.Streams 
    {
    /// <summary>
    /// Used for storage revisions. Allows to write stream data to the storage.
    /// </summary>
    public class LogWritingStream : BaseStream, ITransferDatabaseInfo, IDisposable
        {

        #region fields

        private string _VirtualDeviceName;
        private StorageInfo _StorageInfo;
        private FileStream _BaseStream;

        IStorageInfoWriter _StorageInfoWriter;
        ITransLogWriter _TransLogWriter;
        IRevHeaderWriter _RevHeaderWriter;
        IRevListWriter _RevListWriter;
        BinaryWriter _Writer;
        AutoGrowthSettings _GrowthSettings;
        IErrorManager _ErrorManager;

        private RevHeader _RevHeader;

        private readonly string VirtualDeviceName;

        private Guid _RevisionGuid;
        /// <summary>
        /// True when the storage file was missing or empty at construction; only then does
        /// StartProccess write server info.
        /// </summary>
        private Boolean IsFirstRevision = false;

        #endregion

        public LogWritingStream( LogStreamChainState state, string storagePath, string virtualDeviceName, IErrorManager errorManager, Guid revisionGuid)
            : base(state) {


            // Checked before the stream is opened, so a missing or zero-length file marks this as
            // the first revision.
            if (!File.Exists(storagePath) || new FileInfo(storagePath).Length == 0)
                IsFirstRevision = true;

            string dir = Path.GetDirectoryName(storagePath);
            if (!Directory.Exists(dir))
                Directory.CreateDirectory(dir);

            _RevisionGuid = revisionGuid;

            // One growth setting object is handed to every section writer created below.
            _GrowthSettings = AutoGrowthSettings.Get1MbInstance();

            _VirtualDeviceName = virtualDeviceName;
            _ErrorManager = errorManager;
            
            _BaseStream= StreamCreator.GetReadWriteStream(storagePath);
            _Writer = new BinaryWriter(_BaseStream);
            VirtualDeviceName = virtualDeviceName;


            CreateWorkers();

        }


        // methods
        private void CreateWorkers()
        {
            IStorageFormatFactory factory = StorageFormatFactoryCreator.CreateFactory(_ErrorManager);

            // The revision list writer also gets a reader over the same stream, so it can read the
            // list already in the file as well as write to it.
            _RevListWriter = factory.CreateRevListWriter(new BinaryReader(_Writer.BaseStream), _Writer, _GrowthSettings);
                _RevHeaderWriter = factory.CreateRevHeaderWriter(_Writer, _GrowthSettings);
                _TransLogWriter = factory.CreateTransLogWriter(_Writer, _GrowthSettings);
                _StorageInfoWriter = factory.CreateStorageInfoWriter(_Writer, _GrowthSettings, _ErrorManager);
           
        }

        public void TransmitInfo(StorageInfo info, RevHeader revHeader)
        {
            _StorageInfo = info;
            _RevHeader = revHeader;

            // These fields are overwritten whatever the caller set, and since _RevHeader is the
            // caller's object, the changes are visible to the caller and to the storage info
            // writer below.
            _RevHeader.RevStorageType = RevStorageType.Stream;
            _RevHeader.CompressionType = StreamCompressionType.QuickLz;
            _RevHeader.AgentVersion = AppInfo.Version;
            _RevHeader.VirtualDeviceName = VirtualDeviceName;

            _RevHeader.RevisionId = _RevisionGuid;

            _StorageInfoWriter.TransmitInfo(info, revHeader);
        }


        public override void StartProccess()
        {

            _StorageInfoWriter.Initialize(0);
            if (IsFirstRevision)
                _StorageInfoWriter.WriteServerInfo();

            _RevHeader.StartBackupTime = new DateTimeController(DateTime.Now);
            // The revision list writer is initialized with 8192, and the file is later cut to the
            // revision position plus 8192.
            _RevListWriter.Initialize(8192);
            long revPos = _RevListWriter.StartRevision(_RevisionGuid);

            _RevHeaderWriter.Initialize(_RevListWriter.NextSectionPosition);
            _TransLogWriter.Initialize(_RevHeaderWriter.NextSectionPosition);

            // Drops stale bytes past the new revision's list area; for example, with revPos 100000
            // and a 300000-byte file, the file becomes 108192 bytes long.
            if (_BaseStream.Length > revPos + 8192)
                _BaseStream.SetLength(revPos + 8192);
        }


        public override void Write(byte[] buffer, int offset, int count)
        {
            // Once the error manager reports errors, further data is dropped without an exception.
            if (_ErrorManager.HasErrors) return;
            _TransLogWriter.Write(buffer, offset, count);
        }



        public void EndProcess(long backupSize, byte[] originalBackupHash)
        {
            // Only transaction log and differential revisions are accepted. The values set here
            // stay in memory until Close writes the header.
            if (_RevHeader.RevBackupType != RevBackupType.TransactionLog && _RevHeader.RevBackupType != RevBackupType.Differential)
                throw new NotSupportedException(_RevHeader.RevBackupType.ToString());

            _RevHeader.BackupSize = backupSize;
            _RevHeader.OriginalBackupCheckSum = originalBackupHash;

            _RevHeader.EndBackupTime = new DateTimeController(DateTime.Now);
            // The offset comes from the end time, so it reflects the moment the backup finished.
            _RevHeader.TimeZoneOffset = _RevHeader.EndBackupTime.UtcOffset;

        }

        /// <summary>
        /// Cuts the file back to the position returned by the cloned revision list; nothing happens
        /// if the revision list writer is null.
        /// </summary>
        public void RollBackRevision()
        {

            if (_RevListWriter != null)
            {
                long pos = _RevListWriter.CreateCloneRevisionList();
                _Writer.BaseStream.SetLength(pos);
            }

        }
        public override void Close()
        {
              _TransLogWriter.EndWrite();
                // The fragment table starts where the transaction log ends and is recorded with a
                // length of 0.
                _RevHeader.FragmentTableBounds = new SectionBounds(_TransLogWriter.NextSectionPosition, 0);
                _RevHeaderWriter.WriteHeader(_RevHeader);
                long endPos = _RevListWriter.EndRevision(_TransLogWriter.NextSectionPosition);

                // The end position is rounded with HashMarkerWriter's alignment before the file
                // length is set.
                endPos = HashMarkerWriter.GetAlignedSize(endPos);
                _BaseStream.SetLength(endPos);

                // Close releases all writers and the stream, so the object cannot be used
                // afterwards.
                Dispose();
         }

        public override void Dispose()
        {
            MemoryWorker.Dispose(ref _Writer);
            MemoryWorker.Dispose(ref _RevHeaderWriter);
            MemoryWorker.Dispose(ref _RevListWriter);
            MemoryWorker.Dispose(ref _TransLogWriter);
            MemoryWorker.Dispose(ref _StorageInfoWriter);
            // The base stream is released last, after the writers that wrap it.
            MemoryWorker.Dispose(ref _BaseStream);
            
        }
        }
    }

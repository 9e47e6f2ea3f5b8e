/*
 * Entry point through which backup fragments reach the repository. It owns a RepoWriterOnClient
 * and five lazily created page data cachers, and shares the cacher array with that writer. The
 * expected order is StartProccess, then WriteFragment calls, then EndProcess or RollBackRevision.
 * When ReverseDataGetter is set, each fragment is also passed through it and the result is
 * compared with the fragment's original bytes. Rollback deletes the storage file if the file did
 * not exist when the revision started.
 */
using System;
using System.IO;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.IO;
using TalreRix.RepositoryBLL.RepoSections;
using TalreRix.RepositoryBLL.Utils;
using Aga = TalreRix.AgentBLL;

namespace TalreRix.RepositoryBLL
{
    public class RepoWritingStream : IWritableStream, IBaseStream, ITransferDatabaseInfo, IDisposable
    {
		#region fields

        private RepoWriterOnClient _RepoWriter;
        private bool _IsFirstRevision;
        private IErrorManager _ErrorManager;
        #endregion
        #region properties
        /// <summary>
        /// Optional. When it is null, fragments are written without the comparison step.
        /// </summary>
        public IDataGetter ReverseDataGetter;
        public HashSetKeeper HashListKeeper { get; private set; }
		#endregion

		#region constructors and initialization
		/// <summary>
		/// Uses a null virtual device name and a full backup type.
		/// </summary>
		public RepoWritingStream(string storagePath, IErrorManager errorManager):
            this(storagePath, null, TalreRix.StorageSharedTypes.RevBackupType.Full, errorManager)
		{
		}

		public RepoWritingStream(string storagePath, string virtualDeviceName, TalreRix.StorageSharedTypes.RevBackupType revBackupType, IErrorManager errorManager)
		{
			// The same array object is passed to the writer, so cachers that GetCacher creates
			// later are visible to it.
			Cachers = new PageDataCacher[5];
            _ErrorManager = errorManager;

			_RepoWriter = new RepoWriterOnClient(
                    storagePath,  _ErrorManager, 
                    Cachers, virtualDeviceName, revBackupType);
            StoragePath = storagePath;
        }

        string StoragePath;

		#endregion

		#region public methods

		private PageDataCacher[] Cachers;

		#endregion

		#region writing methods (from SQLServer)

		public PageDataCacher GetCacher(BackupSectionType section)
		{
			var index = Aga.RepoWriters.BaseRepoWriter.GetIndexByType(section);
			if (Cachers[index] == null)
			{
                // Each cacher gets its own file in the temp folder, named from a fresh GUID and
                // the section index, such as {guid}_2.cache.
                var cacheFileName = string.Format(@"{0}\{1}_{2}.cache", DirLocator.TempFolder, Guid.NewGuid(), index);
                Cachers[index] = new PageDataCacher(cacheFileName);
			}
			return Cachers[index];
		}

		public void WriteFragment(FragmentData dataSet)
        {
            // Nothing is written once an error has been recorded, or when the fragment is null or
            // empty.
            if (_ErrorManager.HasErrors || dataSet == null || dataSet.Length == 0)
				return;

            _RepoWriter.ProcessData(dataSet.Data, dataSet.Length, dataSet.BlockType);

            //проверяем, что считанные данные идентичны данным на диске
            //сначала пишем их в стем
            if (ReverseDataGetter != null)
            {
                ReverseDataGetter.WriteFragment(dataSet);
                // Compares over the longer of the two lengths, so bytes past the shorter length
                // are included in the comparison.
                int length = Math.Max(ReverseDataGetter.DataLength, dataSet.OriginalDataLength);
                var result = ByteArray.CompareBytes(ReverseDataGetter.Data, dataSet.OriginalData, length);
                if (result != 0)
                {
                    // Any mismatch is passed to the getter's Writer with both byte runs and their
                    // lengths.
                    ReverseDataGetter.Writer.WriteData(ReverseDataGetter.Data, ReverseDataGetter.DataLength, dataSet.OriginalData, dataSet.OriginalDataLength);
                }
            }
        }

        public void EndProcess(long backupSize, byte[] originalBackupHash)
		{
            _RepoWriter.EndProcess(backupSize, originalBackupHash);
		}
		
		public void Dispose()
		{
			MemoryWorker.Dispose(ref _RepoWriter);
		}

        public void TransmitInfo(StorageInfo info, RevHeader revHeader)
        {
			_RepoWriter.TransmitInfo(info, revHeader);
        }

        public void StartProccess(Guid revisionGuid)
        {
            // Must run before RollBackRevision, because it records whether the storage file is
            // absent before this revision starts.
            _IsFirstRevision = !File.Exists(StoragePath);
            _RepoWriter.StartProcess(revisionGuid);
            HashListKeeper = _RepoWriter.HashListKeeper;
        }

        public void RollBackRevision()
        {
            // For a first revision, the writer is disposed and the whole file is removed, and an
            // IOException during removal is logged rather than thrown. Otherwise the writer rolls
            // back its own revision and is then disposed.
            if (_IsFirstRevision)
            {
                _RepoWriter.Dispose();
                try
                {
                    if (File.Exists(StoragePath))
                        File.Delete(StoragePath);
                }
                catch (IOException ex)
                {
                    TextLogWriter.Inst.Log(string.Format("Rollback operation. {0}", ex.Message));
                }
            }
            else
            {
                _RepoWriter.RollBackRevision();
                _RepoWriter.Dispose();
            }
        }
#endregion
	}
}

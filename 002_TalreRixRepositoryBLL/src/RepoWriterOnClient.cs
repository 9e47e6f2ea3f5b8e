/*
 * Client-side repository writer that sends the base writer's section data into a single
 * FileStorageOnClient built with 1 MB auto-growth. StartProcess opens a revision in the storage
 * and takes the hashes that the storage has loaded. EndProcess then builds chains against the
 * previous revision's fragment map, calculates hashes and finishes the storage with them. If the
 * error manager already holds errors, EndProcess only disposes.
 */
using System;
using TalreRix.RepositoryBLL.IO;
using TalreRix.RepositoryBLL.RepoSections;
using TalreRix.RepositoryBLL.Utils;
using Aga = TalreRix.AgentBLL;
using TalreRix.RepositoryBLL.Interfaces;
using Storage = TalreRix.StorageSharedTypes;

namespace TalreRix.RepositoryBLL
{
	public class RepoWriterOnClient : Aga.RepoWriters.BaseRepoWriter, ITransferDatabaseInfo
	{
		#region fields

		private FileStorageOnClient _FileStorage;

		#endregion

		#region properties

		public HashSetKeeper HashListKeeper { get { return _HashSetKeeper; } }

		#endregion

		#region constructors and initialization

        public RepoWriterOnClient(string storagePath, IErrorManager errorManager, PageDataCacher[] cachers, string virtualDeviceName, Storage.RevBackupType revBackupType)
			: base(cachers)
		{
            _ErrorManager = errorManager;
			_FileStorage = new FileStorageOnClient(storagePath , 
				AutoGrowthSettings.Get1MbInstance(), 
                virtualDeviceName,
                revBackupType, _ErrorManager);
        }

		public override void StartProcess(Guid revisionGuid)
		{
			_FileStorage.StartProccess(revisionGuid);
			_CurrentBlockType = BackupSectionType.Unknown;
            _HashSetKeeper = LoadLastRevisionHashes();
		}

		protected override int GetRevisionID()
		{
			return _FileStorage.RevisionID;
		}

		public override void EndProcess(long backupSize, byte[] originalBackupHash)
		{
			if (_ErrorManager.HasErrors)
			{
				Dispose();
				return;
			}

			// A new chain creator is built on every EndProcess from the storage and the previous
			// revision's fragment map, before fragment writing, chain creation and hashing run in
			// that order.
			_ChainCreator = new ChainCreator(_FileStorage, _FileStorage.GetPrevRevFragmentsMap(), _ErrorManager);
			_FileStorage.BeginWriteFragments();

            CreateChains();
			CalculateHashes();
            _FileStorage?.EndProcess(_HashSetKeeper, backupSize, originalBackupHash);
		}

		#endregion
        #region protected methods

		protected override IFileStorage GetFileStorage(BackupSectionType blockType)
		{
			// The flag passed is true only when the LogAndMetadataEnd section is requested, and
			// false for every other type.
			_FileStorage.SetFragmentStrartPos(blockType == BackupSectionType.LogAndMetadataEnd);
			return _FileStorage;
		}

		#endregion

		#region public methods

		/// <summary>
		/// Releases the storage and drops the page data cachers, whose array comes from the
		/// RepoWritingStream that created this writer.
		/// </summary>
		public override void Dispose()
		{
			MemoryWorker.Dispose(ref _FileStorage);
			DropPageDataCachers();
		}

		public void TransmitInfo(StorageInfo info, RevHeader revInfo)
		{
			_FileStorage.TransmitInfo(info, revInfo);
		}

        protected override HashSetKeeper LoadLastRevisionHashes()
        {
            return _FileStorage.LoadedHashSetKeeper;
        }

        /// <summary>
        /// Does nothing when the storage is null.
        /// </summary>
        public void RollBackRevision()
        {
            _FileStorage?.RollBackRevision();
        }
		#endregion
	}
}

/*
 * Base for writers that store backup blocks by section type. ProcessData hashes each block, saves
 * it to the storage the derived class returns for that type, and records its ID and length in that
 * type's page cacher. CalculateHashes later loads every cacher's rows into a sorted HashSetKeeper.
 * CreateChains then hands each type's cacher and entry count to _ChainCreator and drops the
 * keeper. _ChainCreator is not assigned in this class.
 */
using System;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.IO;

namespace TalreRix.AgentBLL.RepoWriters
{
	/// <summary>
	/// Синхронизирует бэкап с удаленным репозиторием
	/// </summary>
	public abstract class BaseRepoWriter : IDisposable
	{
		/// <summary>
		/// Number of cacher slots. Section types are walked from Metadata for as long as their
		/// numeric value is at most this.
		/// </summary>
		public const int FILE_COUNT = 5;

		protected readonly PageDataCacher[] Cachers;
		protected HashSetKeeper _HashSetKeeper;
		protected readonly HashCalculator _HashCalculator;
		protected BackupSectionType _CurrentBlockType;
		private IFileStorage CurrentFileStorage;

		protected ChainCreator _ChainCreator;

		public BaseRepoWriter(PageDataCacher[] cachers)
		{
			_HashCalculator = new HashCalculator();
			Cachers = cachers;
		}

		protected void CreateChains()
		{
			for (BackupSectionType blockType = BackupSectionType.Metadata; (int)blockType <= FILE_COUNT; blockType++)
			{
				int index = GetIndexByType(blockType);
				int sectionType = GetSectionIdByType(blockType);
				PageDataCacher cacher = Cachers[index];
				// If CalculateHashes has not run, the keeper is null and every size is 0, so only
				// types that have a cacher are written.
				int size = _HashSetKeeper == null ? 0 : _HashSetKeeper.GetEntryCount(index);

				// если пуст - не пишем
				if (size != 0 || cacher != null)
					_ChainCreator.Write(cacher, GetRevisionID(), sectionType, size);
			}

			// The keeper is cleared here, so CalculateHashes must run again before the next
			// CreateChains for sizes to be non-zero.
			_HashSetKeeper = null;
		}

		protected abstract IFileStorage GetFileStorage(BackupSectionType blockType);

		protected abstract int GetRevisionID();

		protected void DropPageDataCachers()
		{
			for (int k = 0; k < Cachers.Length; k++)
			{
				PageDataCacher cacher = Cachers[k];
				if (cacher != null)
				{
					cacher.Dispose();
					cacher.DeleteFile();
					// Clearing the slot makes later loops treat this type as having no cacher.
					Cachers[k] = null;
				}
			}
		}

		public abstract void StartProcess(Guid revisionGuid);

		/// <summary>
		/// Дублирует данные в таблицы
		/// </summary>
		/// <param name="data">The data.</param>
		/// <param name="length">The length.</param>
		public void ProcessData(byte[] data, int length, BackupSectionType blockType)
		{
			// Storage is looked up only when the block type changes, so consecutive blocks of one
			// type reuse it.
			if (_CurrentBlockType != blockType)
			{
				CurrentFileStorage = GetFileStorage(blockType);
				_CurrentBlockType = blockType;
			}
			byte[] hash = _HashCalculator.ComputeHash(data, 0, length);

			//выдаём обычный идентификатор
			var id = CurrentFileStorage.NextBlockID;

			// The ID was read before SaveData, and that value is what the cacher row records. The
			// cacher for this type must already exist.
			CurrentFileStorage.SaveData(data, length, hash);

			int index = GetIndexByType(blockType);
			PageDataCacher cacher = Cachers[index];
			cacher.UpdateRow(id, length);
		}

		protected void CalculateHashes()
		{
			_HashSetKeeper = new HashSetKeeper();

			// перебираем все таблицы дублирования - считываем оттуда записи о хэшах
			for (BackupSectionType blockType = BackupSectionType.Metadata; (int)blockType <= FILE_COUNT; blockType++)
			{
				int index = GetIndexByType(blockType);
				PageDataCacher cacher = Cachers[index];
				// таблица может быть не создана, только если она пустая
				if (cacher != null)
				{
					cacher.OpenForReading();
					_HashSetKeeper.SetEntryCapacity(index, cacher.RecordCount);
					var rCount = cacher.RecordCount;
					for (int k = 0; k < rCount; k++)
					{
						PageDataCachRow row = cacher.GetNextRow();
						// A negative OriginalFragmentIdNew ends reading of this cacher, and the
						// rows after it are not added.
						if (row.OriginalFragmentIdNew < 0)
							break;
						//ищем совпадения
						_HashSetKeeper.AddHash(index, row.OriginalFragmentIdNew, row.Hash);
					}
				}
			}
			_HashSetKeeper.SortHashes();
		}

		protected abstract HashSetKeeper LoadLastRevisionHashes();

		public abstract void EndProcess(long backupSize, byte[] originalBackupHash);

		public abstract void Dispose();

		public static int GetIndexByType(BackupSectionType blockType)
		{
			// LogAndMetadataEnd always takes the last slot, index 4. Any other type maps to its
			// value minus 1: a value of 3 gives index 2, which GetSectionByIndex turns back into
			// 3.
			if (blockType == BackupSectionType.LogAndMetadataEnd)
				return FILE_COUNT - 1;

			return (int)blockType - 1;
		}

		public static BackupSectionType GetSectionByIndex(int index)
		{
			return (BackupSectionType)(index + 1);
		}

		protected int GetSectionIdByType(BackupSectionType blockType)
		{
			return (int)blockType;
		}

		protected IErrorManager _ErrorManager;
	}
}

/*
 * Prepares a stored revision for upload and, when an earlier upload of it is resumed, works out
 * where to continue. PrepareRevisionForUpload takes one of three paths. For a resumed upload it
 * checks the metadata files already on disk and moves the server-reported position forward. When
 * both sides require all fragments, it copies the metadata sections straight out of the storage
 * file. Otherwise thinRevision compares hashes with the server's list through RevisionThinner.
 * Every path that returns without a rollback request sets FragmentReaderGetter, which
 * GetDataReader delegates to, so a prepare call must come first.
 */
using System;
using System.IO;
using RepositoryCode;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.IO;
using TalreRix.RepositoryBLL.RepoSections;
using TalreRix.RepositoryBLL.RepoSections.Readers;
using TalreRix.RepositoryBLL.Utils;
using TalreRix.SharedLocalBLL;
using TalreRix.StorageSharedTypes;
using RevStorageType = TalreRix.StorageSharedTypes.RevStorageType;
using StorageInfo = RepositoryCode.StorageInfo;
using TransmittedSectionType = TalreRix.StorageSharedTypes.TransmittedSectionType;
using AppInfo = TalreRix.RepositoryBLL.AppInfo;

namespace TalreRix.AgentBLL.Uploading
{
	public class RevisionThinnerManager : IFragmentReaderGetter
	{
		private string _HashListFile;
		private FilesForUpload _FilesForUpload;
		private IErrorManager _ErrorManager;
		private IStorageFormatFactory StorageFactory;
		private RevStorageType _RevStorageType;

		/// <summary>
		/// Set by PrepareRevisionForUpload to either a FragmentReaderGetter over the fragment map
		/// or the RevisionThinner itself.
		/// </summary>
		public IFragmentReaderGetter FragmentReaderGetter { get; private set; }
		/// <summary>
		/// Filled from the local database when an upload is resumed, or from the thinner after a
		/// hash comparison; the full-copy path leaves it unchanged.
		/// </summary>
		public HashSetKeeper HashesFromClient { get; private set; }

		public RevisionThinnerManager(string hashListFile, FilesForUpload filesForUpload, IErrorManager errorManager, RevStorageType revStorageType)
		{
			_RevStorageType = revStorageType;
			this._HashListFile = hashListFile;
			this._FilesForUpload = filesForUpload;
			this._ErrorManager = errorManager;
			this.StorageFactory = StorageFormatFactoryCreator.CreateFactory(errorManager);
		}

		public RepoReadingStream2 GetDataReader(int startSectionIndex, int startOFID)
		{
			// Returns null until a prepare call has set the getter.
			return FragmentReaderGetter == null ? null : FragmentReaderGetter.GetDataReader(startSectionIndex, startOFID);
		}

		// возвращаем размер ревизии в байтах
		public ThinningResult PrepareRevisionForUpload(string localStorageFile, RepositoryBLL.Domain.Revision revisionForUpload, StorageInfo storageInfo, RevHeader revHeader, PrepareUploadResult prepareUploadResult)
		{
			// The server reports that this revision's upload is in progress, so the files from the
			// earlier attempt are reused instead of rebuilt.
			if (prepareUploadResult.Status == UploadStatus.InProgressCurrent)
			{
				var validationMetadataResult = ValidateMetadata(prepareUploadResult);
				if (!validationMetadataResult.SuccessfullyValidated)
				{
					if (validationMetadataResult.NeedRollback)
					{
						_ErrorManager.AddError("Rev {0}. Rollback. Msg 0x02; {1}", revisionForUpload.GUID, validationMetadataResult.Error);
						// Positional arguments follow the named call below: metadata recreated,
						// rollback needed, and zero sizes and chunk count.
						return new ThinningResult(true, true, 0L, 0, 0);
					}
					// A failed signature check without a rollback request rebuilds the metadata
					// through a fresh hash comparison.
					return thinRevision(localStorageFile, revisionForUpload, storageInfo, prepareUploadResult);
				}
				//Пробуем отправить метаданные. Перебираем секции, отправленные считаем первым непринятым фрагментом
				using (var reader = StorageFactory.CreateFragmentsMapReader(StreamCreator.GetBinaryReader(_FilesForUpload.FragmentMapFile)))
				{
					reader.Initialize(0, 0);
					var frMap = reader.Read();
					FragmentReaderGetter = new FragmentReaderGetter(_ErrorManager, revisionForUpload.ID, localStorageFile, frMap);
					// Advances prepareUploadResult in place, so the caller gets the position of
					// the first fragment not yet accepted.
					DetectFragmentForUpload(frMap.Data, prepareUploadResult);
				}

				//Копирование файлов не требуется, т.к. оно было сделано при первом запросе. Мы получаем счетчики
				//и определяем состояние, в котором оборвано закачивание.
				using (DbViewer db = new DbViewer(localStorageFile, _ErrorManager))
				{
					HashesFromClient = db.GetClientHashes(revisionForUpload.ID);
				}

				var wasError = false;
				var oUploadInfo = ReadUploadInfo(_FilesForUpload.InfoFile, _ErrorManager);
				// ReadUploadInfo returns zeros when the info file cannot be read, so a missing or
				// broken file also ends up here as a rollback request.
				if (oUploadInfo.DataSizeForSending <= 0 ||
					oUploadInfo.ChunkCount <= 0)
				{
					_ErrorManager.AddError($"{storageInfo.Instance}.{storageInfo.Database}, revision {revisionForUpload.GUID}: oUploadInfo.ByteCount={oUploadInfo.DataSizeForSending}, oUploadInfo.ChunkCount={oUploadInfo.ChunkCount}");
					wasError = true;
				}

				return new ThinningResult(metadataWasRecreated: false, needRollback: wasError, estimatedDataSize: oUploadInfo.DataSizeForSending, dataSizeForSending: oUploadInfo.DataSizeForSending, chunkCount: (int)oUploadInfo.ChunkCount);
			}

			// Full copies are sent only when both this manager and the revision header require
			// AllFragments. The metadata is then cut straight from the storage file, with no hash
			// comparison.
			if (_RevStorageType == RevStorageType.AllFragments  &&  revHeader.RevStorageType == RevStorageType.AllFragments)
			{
				//Создаем метаданные
				_ErrorManager.Log("Full revision was required, local revision id ={0}", revisionForUpload.ID);
				CreateRevisionMetadataForServer(localStorageFile, revisionForUpload.GUID);
				//Определяем сколько блоков будет отправлено
				using (var oReader = StorageFactory.CreateFragmentsMapReader(StreamCreator.GetBinaryReader(_FilesForUpload.FragmentMapFile)))
				{
					oReader.Initialize(0, 0);
					var oFragmentsMap = oReader.Read();
					FragmentReaderGetter = new FragmentReaderGetter(_ErrorManager, revisionForUpload.ID, localStorageFile, oFragmentsMap);
					// The chunk count comes from the fragment map sizes, while both byte totals
					// are the full revision length, because nothing is thinned out.
					int totalCountChunksForSending = RevisionThinner.GetTotalCountChunksForSending(_FilesForUpload, oFragmentsMap.Sizes);
					var estimatedRevisionSize = revisionForUpload.Length;
					var dataSizeForSending = revisionForUpload.Length;
					RevisionThinner.SaveInfoFile(_FilesForUpload.InfoFile, totalCountChunksForSending, dataSizeForSending, estimatedRevisionSize);
					// A non-positive length is only logged, and the result still reports success
					// without rollback.
					if (revisionForUpload.Length <= 0)
					{
						_ErrorManager.AddError("Rev {0}. rev length={1}. Msg 0x01", revisionForUpload.GUID, revisionForUpload.Length);
					}
					return new ThinningResult(true, false, estimatedRevisionSize, dataSizeForSending, totalCountChunksForSending);
				}
			}
			return thinRevision(localStorageFile, revisionForUpload, storageInfo, prepareUploadResult);
		}

		private ThinningResult thinRevision(string localStorageFile, RepositoryBLL.Domain.Revision revisionForUpload, StorageInfo storageInfo, PrepareUploadResult prepareUploadResult)
		{
			// Leftover upload files are removed first, so the thinner writes a fresh set.
			_FilesForUpload.DeleteFiles();
			// A null hash set is a normal outcome here (no file, empty file or AllFragments
			// storage); only a read failure sets wasError.
			var hashSet = ReadServerHashList(out var wasError);
			if (wasError)
			{
				return new ThinningResult(true, true, 0L, 0, 0);
			}

			var connection = $"{storageInfo.Instance}.{storageInfo.Database}";
			using (var thinner = new RevisionThinner(localStorageFile, connection, revisionForUpload.ID, hashSet, _FilesForUpload, _ErrorManager))
			{
				try
				{
					thinner.CompareHashes();
					thinner.CreateRevisionMetadataForServer(AppInfo.AppDataLocal, revisionForUpload.GUID);
					FragmentReaderGetter = thinner;
					HashesFromClient = thinner.HashesFromClient;
				}
				catch (Exception ex)
				{
					// Any failure during comparison or metadata creation is wrapped, so the caller
					// sees a single exception type that carries the revision id.
					throw new ThinRevisionException($"An error occurred when attempting to prepare for upload the {revisionForUpload.GUID}.{localStorageFile} database backup stored in {localStorageFile}.\r\nRevision Id: {revisionForUpload.GUID}", ex);
				}

				// Reached for a resumed upload whose files failed validation without a rollback
				// request; the position is then re-derived from the freshly built maps.
				if (prepareUploadResult != null &&
				    prepareUploadResult.Status == UploadStatus.InProgressCurrent)
				{
					DetectFragmentForUpload(thinner.Maps, prepareUploadResult);
				}

				return new ThinningResult(true, false, thinner.EstimatedRevisionSize, thinner.DataSizeForSending, thinner.TotalCountChunksForSending);
			}
		}

		/// <summary>
		/// Returns null when there is no hash list file, when the file is empty, or when AllFragments
		/// storage is used. An empty or failed file is deleted so it is not read again on the next
		/// run.
		/// </summary>
		HashSetKeeper ReadServerHashList(out bool wasError)
		{
			wasError = false;
			try
			{
				if (string.IsNullOrEmpty(_HashListFile) || !File.Exists(_HashListFile) || _RevStorageType == RevStorageType.AllFragments)
				{
					return null;
				}

				using (var oStream = StreamCreator.GetReadStream(_HashListFile))
				{
					if (oStream.Length > 0)
					{
						// The BinaryReader is not disposed separately; the using block closes the
						// underlying stream.
						var rdr = new BinaryReader(oStream);
						var reader = StorageFactory.CreateHashListReader(rdr);
						reader.Initialize(0, 0);
						var hashes = reader.ReadHashes();
						return hashes;
					}
				}

				// Reached only when the file exists but has zero length.
				ForceDropFile(_HashListFile);
				return null;
			}
			catch (Exception ex)
			{
				wasError = true; // Подавление исключения
				_ErrorManager.AddError(ex);
				ForceDropFile(_HashListFile);
				return null;
			}
		}

		private void ForceDropFile(string fileName)
		{
			// Delete errors are swallowed so that cleanup cannot replace the outcome the caller is
			// about to return.
			try
			{
				if (File.Exists(fileName))
				{
					File.Delete(fileName);
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Carries the verdict of ValidateMetadata: whether the files can be reused, whether the
		/// upload must be rolled back, and the message that explains a rollback.
		/// </summary>
		public class ValidationResult
		{
			public readonly bool NeedRollback;
			public readonly bool SuccessfullyValidated;
			public readonly string Error;

			public ValidationResult(bool successful, bool needRollback)
				: this(successful, needRollback, string.Empty)
			{
			}

			public ValidationResult(bool successful, bool needRollback, string error)
			{
				SuccessfullyValidated = successful;
				NeedRollback = needRollback;
				Error = error;
			}
		}

		/// <summary>
		/// Checks run from the most specific to the broadest. The fragment table and the summary
		/// against the info file demand rollback on failure. A failed signature on the chains,
		/// fragment map or hashes file returns without rollback, which makes the caller rebuild the
		/// metadata.
		/// </summary>
		public ValidationResult ValidateMetadata(PrepareUploadResult state)
		{
			var checkMetadataResult = string.Empty;

			//В случае, если определение перешло в состояние запроса секции метаданных, не нужно проверять сам файл.
			if ((state.Section != TransmittedSectionType.BackupMetadata || state.ChunkIndex != 0) &&
				state.Section != TransmittedSectionType.Chains &&
				state.Section != TransmittedSectionType.HashList)
			{
				// The fragment table is skipped at the first chunk of BackupMetadata and for the
				// Chains and HashList sections, where no fragments of the current section are
				// expected yet.
				checkMetadataResult = (File.Exists(_FilesForUpload.FragmentsFile) == false) ? "FragmentsFile not found." : ValidateFragmentTable(state);

				if (string.IsNullOrEmpty(checkMetadataResult) == false)
				{
					return new ValidationResult(false, true, checkMetadataResult);
				}
			}

			// During the HashList section the chains file is not re-checked.
			if (state.Section != TransmittedSectionType.HashList &&
				IntegrityChecker.CheckSignedFile(_FilesForUpload.ChainsFile, _ErrorManager, false) == false)
			{
				return new ValidationResult(false, false);
			}

			// Relies on the enum order: every section up to BackupLogAndMetadata belongs to backup data, which
			// is read through the fragment map.
			if (state.Section <= TransmittedSectionType.BackupLogAndMetadata &&	// Часть Backup-а
				IntegrityChecker.CheckSignedFile(_FilesForUpload.FragmentMapFile, _ErrorManager, false) == false)
			{
				return new ValidationResult(false, false);
			}

			// The hashes file is checked in every section.
			if (IntegrityChecker.CheckSignedFile(_FilesForUpload.HashesFile, _ErrorManager, false) == false)
			{
				return new ValidationResult(false, false);
			}

			checkMetadataResult = ValidateUploadingRevisionSummary(state);
			if (string.IsNullOrEmpty(checkMetadataResult) == false)
			{
				return new ValidationResult(false, true, checkMetadataResult);
			}

			return new ValidationResult(true, false);
		}

		struct UploadInfo
		{
			public long ChunkCount;
			public long DataSizeForSending;
			public long EstimatedRevisionSize;
		}

		/// <summary>
		/// Version 1 files hold a chunk count and a single size that fills both size fields;
		/// version 2 files store the two sizes separately. Any error, including an unknown version,
		/// is logged and yields all zeros.
		/// </summary>
		private UploadInfo ReadUploadInfo(string filename, IErrorManager errorManager)
		{
			try
			{
				using (var reader = StreamCreator.GetBinaryReader(filename))
				{
					var oUploadInfo = new UploadInfo();
					var version = reader.ReadByte();

					switch (version)
					{
						case 1:
							oUploadInfo.ChunkCount = reader.ReadInt64();
							oUploadInfo.EstimatedRevisionSize = oUploadInfo.DataSizeForSending = reader.ReadInt64();
							break;
						case 2:
							oUploadInfo.ChunkCount = reader.ReadInt64();
							oUploadInfo.DataSizeForSending = reader.ReadInt64();
							oUploadInfo.EstimatedRevisionSize = reader.ReadInt64();
							break;
						default:
							throw new NotSupportedException($"File {filename} has version {version}");
					}

					return oUploadInfo;
				}
			}
			catch (Exception ex)
			{
				errorManager.AddError(ex);
				return new UploadInfo();
			}
		}


		string ValidateUploadingRevisionSummary(PrepareUploadResult state)
		{
			try
			{
				if (File.Exists(_FilesForUpload.InfoFile) == false)
				{
					return "InfoFile not found.";
				}

				var expectedTotalBlockCount = state.ExpectedTotalBlockCount;
				var iExpectedTotalBlockSize = state.TotalBytesCountForUpload;

				var oUploadInfo = ReadUploadInfo(_FilesForUpload.InfoFile, _ErrorManager);

				// A zero expected count from the server skips the comparison. Otherwise, for
				// example, 120 expected against 118 in the info file gives a rollback message.
				if ((expectedTotalBlockCount != 0) && (expectedTotalBlockCount != oUploadInfo.ChunkCount))
				{
					return $"cloud expected block count = {expectedTotalBlockCount}, agent block count = {oUploadInfo.ChunkCount}";
				}
			}
			catch (Exception ex)
			{
				_ErrorManager.AddError(ex);
				return ex.Message;
			}

			_ErrorManager.Log("Upload progress was validated successfully.");
			return string.Empty;
		}

		string ValidateFragmentTable(PrepareUploadResult state)
		{
			if (state.Section == TransmittedSectionType.Chains ||
				state.Section == TransmittedSectionType.HashList || state.Section == TransmittedSectionType.Fragments)
			{
				// These metadata sections are positioned by DetectMetadataFragmentForUpload, which
				// reads their tail markers instead.
				return string.Empty; // Для таблицы сверки цепочек, хэшей и метаинформации свой алгоритм проверки.
			}

			using (var reader = StreamCreator.GetBinaryReader(_FilesForUpload.FragmentsFile))
			{

				// The tail marker sits at the end of the file and gives the length of the fragment
				// records, so the reader seeks there first and then rewinds.
				reader.BaseStream.Position = reader.BaseStream.Length;
				var tailMarker = new HashMarkerReader(reader);
				tailMarker.ReadFrom(HashMarkerReader.ReaderPosition.AtSectionEnd);

				reader.BaseStream.Position = 0;
				var totalCountFragmentsInBase = 0;
				var fragmentReader = StorageFactory.CreateFragmentReader(reader);
				fragmentReader.Initialize(0, tailMarker.FragmentLength);
				var sectionIndex = RevisionDataSender.GetSectionIndex(state.Section);
				while (fragmentReader.Read())
				{
					// Fragments must not run ahead of the section the server is in; any record
					// from a later section fails validation.
					if (fragmentReader.SectionID > sectionIndex)
					{
						return string.Format("Table of fragments failed. ReaderSectionID : {0}; CloudSectionID : {1}.", fragmentReader.SectionID, sectionIndex);
					}

					if (fragmentReader.SectionID == sectionIndex) 
					{
						totalCountFragmentsInBase++;
					}
				}

				// The local count for the current section must equal the server's chunk index; for
				// example, five records of that section against ChunkIndex 5 pass.
				if (totalCountFragmentsInBase != state.ChunkIndex)
				{
					return string.Format("Table of fragments failed. SectionID : {0}; AgentFragmentsCount : {1}; CloudFragmentsCount : {2}.", 
						fragmentReader.SectionID, totalCountFragmentsInBase, state.ChunkIndex);
				}
			}

			return string.Empty;
		}

		//Используется при продолжении передачи ревизии.
		public void DetectFragmentForUpload(int[][] maps, PrepareUploadResult state)
		{
			if (state.Section == TransmittedSectionType.Chains ||
				state.Section == TransmittedSectionType.HashList || state.Section == TransmittedSectionType.Fragments)
			{
				DetectMetadataFragmentForUpload(state);
				return;
			}

			DetectBackupFragmentForUpload(maps, state);
		}

		private void DetectMetadataFragmentForUpload(PrepareUploadResult state)
		{
			string fileName = null;

			switch (state.Section)
			{
				case TransmittedSectionType.Chains:
					fileName = _FilesForUpload.ChainsFile;
					break;
				case TransmittedSectionType.Fragments:
					fileName = _FilesForUpload.FragmentsFile;
					break;
				case TransmittedSectionType.HashList:
					fileName = _FilesForUpload.HashesFile;
					break;
			}

			var iFragmentLength = 0;
			using (var oFileReader = new BinaryReader(StreamCreator.GetReadStream(fileName)))
			{
				// Устанавливаем значение искомой позиции и читаем маркер конца файла.
				oFileReader.BaseStream.Position = oFileReader.BaseStream.Length;
				var tailMarker = new HashMarkerReader(oFileReader);
				tailMarker.ReadFrom(HashMarkerReader.ReaderPosition.AtSectionEnd);

				// The fragment length from the tail marker is the size of the section's data.
				iFragmentLength = (int)tailMarker.FragmentLength;
			}

			var currentCountChunKeMetaData = 0;
			// Ceiling division into chunks of RevisionThinner.Size64KB bytes; for example, a
			// length of twice that size plus one byte gives 3 chunks.
			if (iFragmentLength%RevisionThinner.Size64KB > 0)
			{
				currentCountChunKeMetaData = iFragmentLength/RevisionThinner.Size64KB + 1;
			}
			else
			{
				currentCountChunKeMetaData = iFragmentLength/RevisionThinner.Size64KB;
			}

			// A chunk index at or past the chunk count means the whole section has been delivered,
			// so the position moves to the start of the next metadata section.
			if (state.ChunkIndex >= currentCountChunKeMetaData)
			{
				SetNextSectionForRevisionMetadata(state);
			}
		}

		/// <summary>
		/// Metadata goes in the order Fragments, Chains, HashList, Finish. Any other section is left
		/// unchanged.
		/// </summary>
		private void SetNextSectionForRevisionMetadata(PrepareUploadResult state)
		{
			switch (state.Section)
			{
				case TransmittedSectionType.Fragments:
					state.Section = TransmittedSectionType.Chains;
					state.ChunkIndex = 0;
					break;
				case TransmittedSectionType.Chains:
					state.Section = TransmittedSectionType.HashList;
					state.ChunkIndex = 0;
					break;
				case TransmittedSectionType.HashList:
					state.Section = TransmittedSectionType.Finish;
					state.ChunkIndex = 0;
					break;
			}
		}

		private void DetectBackupFragmentForUpload(int[][] maps, PrepareUploadResult state)
		{
			// Section indexes from GetSectionIndex start at 1, while maps is indexed from 0.
			var iSectionId = RevisionDataSender.GetSectionIndex(state.Section)-1;
			var count = maps.Length;
			if (count > iSectionId)
			{
				if (maps[iSectionId] == null)
				{
					throw new ArgumentNullException(string.Format("sectionId {0} in maps", iSectionId));
				}
				// If the map holds more entries than the chunk index, the next chunk of the same
				// section is used; for example, Length 3 with ChunkIndex 2 becomes ChunkIndex 3,
				// while ChunkIndex 3 moves on.
				if (maps[iSectionId].Length >= state.ChunkIndex + 1)
				{
					state.ChunkIndex += 1;
				}
				else
				{
					// Skips sections whose maps are null or empty. When no later map has entries,
					// the loop stops at maps.Length, and that value is handed to Convert.
					while (count > ++iSectionId && (maps[iSectionId] == null || maps[iSectionId].Length <= 0))
						;

					state.Section = Convert(iSectionId);
					// Backup sections resume at chunk 1 and metadata sections at chunk 0.
					state.ChunkIndex = state.Section <= TransmittedSectionType.BackupLogAndMetadata ? 1 : 0;
				}
			}
		}

		/// <summary>
		/// Maps a zero-based map index to its section type; indexes past HashList throw.
		/// </summary>
		private TransmittedSectionType Convert(int i)
		{
			switch (i)
			{
				case 0:
					return TransmittedSectionType.BackupMetadata;
				case 1:
					return TransmittedSectionType.BackupData;
				case 2:
					return TransmittedSectionType.BackupFilestreamMetadata;
				case 3:
					return TransmittedSectionType.BackupFilestreamData;
				case 4:
					return TransmittedSectionType.BackupLogAndMetadata;
				case 5:
					return TransmittedSectionType.Fragments;
				case 6:
					return TransmittedSectionType.Chains;
				case 7:
					return TransmittedSectionType.HashList;
				default:
					throw new ArgumentException(string.Format("Не допустимое значение секции: {0}", i));
			}
		}

		#region Перевод файла на лету.
		private void CreateRevisionMetadataForServer(string localStorageFile, Guid revisionGuid)
		{
			// Existing upload files are deleted, so the three section copies below start from
			// empty files.
			_FilesForUpload.DeleteFiles();

			//Читаем данные из базы ревизий о смещении и размерах секций метаданных
			SectionBounds fragmentMapBounds;
			SectionBounds hashListBounds;
			SectionBounds chainsBounds;
			using (var db = new DbViewer(localStorageFile, _ErrorManager))
			{
				var oRevInfo = db.GetRevisionInfo(revisionGuid);
				fragmentMapBounds = oRevInfo.FragmentMapBounds;
				hashListBounds = oRevInfo.HashListBounds;
				chainsBounds = oRevInfo.ChainTableBounds;
			}

			// Складываем метаданные в файлы
			using (var reader = StreamCreator.GetBinaryReader(localStorageFile))
			{
				// One 64 KiB buffer and one reader are shared by the three copies; CopySection
				// seeks to each section's own start, so the copy order does not matter.
				var buffer = new byte[65536];
				CopySection(reader, _FilesForUpload.HashesFile, hashListBounds, buffer);
				CopySection(reader, _FilesForUpload.FragmentMapFile, fragmentMapBounds, buffer);
				CopySection(reader, _FilesForUpload.ChainsFile, chainsBounds, buffer);
			}
		}

		/// <summary>
		/// Copies the bytes from bounds.Start up to bounds.AlignedEnd into the target file, reading
		/// at most one buffer at a time. For example, with a start of 0, an end of 100000 and a
		/// 65536-byte buffer, it reads 65536 and then 34464 bytes.
		/// </summary>
		private void CopySection(BinaryReader binaryReader, string targetFileName, SectionBounds bounds, byte[] buffer)
		{
			// Открываем файл для записи.
			using (var binaryWriter = StreamCreator.GetBinaryWriter(targetFileName))
			{
				// Переходим к позиции начала секции.
				var iEnd = bounds.AlignedEnd;
				binaryReader.BaseStream.Position = bounds.Start;

				// Считываем до указанной позиции.
				while (binaryReader.BaseStream.Position < iEnd)
				{
					// The remaining byte count caps the last read, so nothing past the aligned end
					// is copied.
					var iRemain = iEnd - binaryReader.BaseStream.Position;
					int temporaryBufferLength;

					if (buffer.Length < iRemain)
					{
						temporaryBufferLength = buffer.Length;
					}
					else
					{
						temporaryBufferLength = (int) iRemain;
					}

					var count = binaryReader.Read(buffer, 0, temporaryBufferLength);
					binaryWriter.Write(buffer, 0, count);
				}
			}

			// The last argument to CheckSignedFile is true here, while the validation calls pass
			// false.
			IntegrityChecker.CheckSignedFile(targetFileName, _ErrorManager, true);
		}
		#endregion

	}
}

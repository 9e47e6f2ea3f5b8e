using System;
using System.Collections.Generic;
using System.IO;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.Domain;
using TalreRix.RepositoryBLL.RepoSections;
using TalreRix.RepositoryBLL.RepoSections.Readers;
using TalreRix.RepositoryBLL.Utils;
using TalreRix.RepositoryBLL.IO;

namespace TalreRix.RepositoryBLL.Utils
{
	public class IntegrityError
	{
		public readonly int StartFragmentBlockID;
		public readonly int FragmentLength;

		public IntegrityError(int blockID, int length)
		{
			this.StartFragmentBlockID = blockID;
			this.FragmentLength = length;
		}
	}

	/// <summary>
	/// Checks fragment hashes in a backup file and writes each mismatch to a per-storage log; the
	/// log exists only if an error was found.
	/// </summary>
	public class IntegrityChecker : IDisposable
	{
		private RepoReadingStream2 RepoStream;
		private HashCalculator Calculator;

		private readonly string StoragePath;
		private StreamWriter _ErrorWriter;
		private IErrorManager _ErrorManager;

		/// <summary>
		/// Общее количество проверяемых блоков
		/// </summary>
		public int TotalCountFragments { get; private set; }

		/// <summary>
		/// Количество блоков с ошибками
		/// </summary>
		public int ErrorCountFragments { get; private set; }

		public string ErrorLogFileName { get; private set; }
        
		public IntegrityChecker(string storagePath, IErrorManager errorManager)
		{
			this.StoragePath = storagePath;
			Calculator = new HashCalculator();
			_ErrorManager = errorManager;

			var storageName = Path.GetFileNameWithoutExtension(StoragePath);
			// One log per storage name, so a later check overwrites or appends to the same file.
			ErrorLogFileName = Path.Combine(Path.Combine(AppInfo.AppDataLocal, "Logs"), String.Format("{0}_check_results.txt", storageName));
		}

		public void Dispose()
		{
			CloseErrorWriter();
		}

		private void CloseErrorWriter()
		{
			if (_ErrorWriter != null)
			{ 
				_ErrorWriter.Close();
				_ErrorWriter.Dispose();
				_ErrorWriter = null;
			}
		}

		private void WriteError(IntegrityError error)
		{
			// The log is opened lazily on the first error, so a null writer means no errors were
			// written.
			if (_ErrorWriter == null)
                _ErrorWriter = new StreamWriter(StreamCreator.GetCreatingStream(ErrorLogFileName));

			_ErrorWriter.WriteLine("blockID = {0}; fragment Length = {1}", error.StartFragmentBlockID, error.FragmentLength);
			
			ErrorCountFragments++;
		}

		/// <summary>
		/// Provides a method for checking the integrity
		/// of the blocks of information from the backup file
		/// </summary>
		/// <param name="revisionId">Revision to check</param>
		/// <returns>If there are errors will return false</returns>
		public bool CheckRevision(int revisionId)
		{
			ErrorCountFragments = 0;
			TotalCountFragments = 0;
			bool result;
			try
			{
				// Assigned before the loop; if the constructor throws, RepoStream keeps its
				// earlier value, which the finally block then disposes.
				RepoStream = new RepoReadingStream2(_ErrorManager, StoragePath, revisionId, checkIntegrity: true);
				while (true)
				{
					FragmentData data = RepoStream.ReadFragment();
					if (data == null || data.Length == 0)
						break;

					if (RepoStream.LastIntegrityError != null)
						WriteError(RepoStream.LastIntegrityError);

					TotalCountFragments++;
				}
			}
			finally
			{
				// Dispose can flag errors it finds while closing, so the result is read only
				// afterwards.
				if (RepoStream != null)
					RepoStream.Dispose();
				
				// Эта установка должна быть только после RepoStream.Dispose. Так как в RepoStream могли попасть ошибки, 
				// которые были записаны в файл-журнал, и должны быть отражены в результате.
				result = (_ErrorWriter == null);

				CloseErrorWriter();
			}
			return result;
        }

		public bool CheckAllRevisions()
		{
			ErrorCountFragments = 0;
			TotalCountFragments = 0;

			byte[] buffer = new byte[64 * 1024];
			using (BinaryReader reader = StreamCreator.GetBinaryReader(StoragePath))
			{
				IStorageFormatFactory formatFactory = StorageFormatFactoryCreator.CreateFactory(_ErrorManager);

				var revisionListReader = formatFactory.CreateRevListReader(reader);
				// Reads the revision list from the start of the file in an 8192-byte section.
				revisionListReader.Initialize(8192, 0);
				var revisionList = revisionListReader.ReadAll();
				
				var revisionHeaderReader = formatFactory.CreateRevHeaderReader(reader);
				foreach (Revision rev in revisionList)
				{
					revisionHeaderReader.Initialize(rev.Offset, 8192);
					RevHeader header = revisionHeaderReader.ReadMetadata();
					long firstFragmentStartOffset = rev.Offset + revisionListReader.SectionLength;
					long lastFragmentEndOffset = header.FragmentTableBounds.Start;

					CheckFragments(reader, buffer, firstFragmentStartOffset, lastFragmentEndOffset);
				}
			}

			bool result = (_ErrorWriter == null);
			CloseErrorWriter();

			return result;
		}

		private void CheckFragments(BinaryReader reader, byte[] buffer, long firstFragmentStartOffset, long lastFragmentEndOffset)
		{
			// Each 8 KB block ends with a marker; starting 38 bytes before the fragment table
			// lands on the last marker.
			long position = lastFragmentEndOffset - 38;
			reader.BaseStream.Position = position;
			HashMarkerReader md = new HashMarkerReader(reader);
            while (reader.BaseStream.Position > firstFragmentStartOffset)
			{
				// With no marker here, the scan steps back a whole 8 KB block and tries again.
				if (!md.ReadFrom(HashMarkerReader.ReaderPosition.AtMarker))
				{
					// пропускаем кусок данных, начиная на 38 байт - чтобы успеть попасть на пограничную область
					// записи в кусках по 8K. В этом случае пропуск должен составлять размер ровно блока (8Кбайт)
					position = GoToPrevBlockMarkerPosition(reader, position);
					continue;
				}

				byte[] hash = CalcHashFragment(reader, buffer, md.StartPosFragment, md.FragmentLength);
                if (ByteArray.CompareBytes(md.Hash, hash) != 0)
				{
					// игнорим размер - можем не знать его (если он превосходит макс. размер 4-х байт), 
					// а номер блока по любому трудно вычислить
					WriteError(new IntegrityError(-1, md.FragmentLength));
				}

				TotalCountFragments++;
				position = GoToPrevBlockMarkerPosition(reader, position);
			}
		}

		private long GoToPrevBlockMarkerPosition(BinaryReader reader, long curPosMarker)
		{
			//	(записи делаются кусками по 8K - значит они хранятся по таким блокам. 
			// В конце такого блока следует указатель)

			curPosMarker -= 8 * 1024;		// 8K - кусок
			// The position is clamped at 0 but the unclamped value is returned, so the loop
			// condition ends the scan.
			reader.BaseStream.Position = ((curPosMarker > 0) ? curPosMarker : 0);
			return curPosMarker;
		}

		private byte[] CalcHashFragment(BinaryReader reader, byte[] buffer, long offset, int length)
		{
			reader.BaseStream.Position = offset;

			// A short read ends the loop early and the hash covers only the bytes read, so a
			// truncated file yields a mismatch.
			while (length > 0)
			{
				int bytesToRead = Math.Min(length, buffer.Length);

				int readCount = reader.Read(buffer, 0, bytesToRead);
				if (readCount <= 0)
					break;
				length -= readCount;
				
				Calculator.AddData(buffer, 0, readCount);
			}

			return Calculator.GetHash();
		}

		/// <summary>
		/// Проверка общего для файлов lwl-format - кусочка информации в конце файла с целостностью последней (заключительной) записи
		/// в файле 
		/// </summary>
		public bool CheckSignedFile()
		{
			// На данный момент при наличии общего кусочка в конце файла с сигнатурой целостности для lwl-format, 
			// было решено, что проверка blocks here не проводится. Теоретически это было бы полезно иногда. 

			using (BinaryReader reader = new BinaryReader(StreamCreator.GetReadStream(StoragePath)))
			{
				HashMarkerReader md = new HashMarkerReader(reader);
				// The integrity marker sits at the very end of the file and covers the last
				// record.
				if (!md.ReadFromBlockEnd(reader.BaseStream.Length))
				{
					_ErrorManager.AddError("File {0}: unable to read integrity marker at {1:X}",
						this.StoragePath, reader.BaseStream.Length);
					return false;
				}

				byte[] data = new byte[64 * 1024];
				byte[] hash = CalcHashFragment(reader, data, md.StartPosFragment, md.FragmentLength);
				if (ByteArray.CompareBytes(md.Hash, hash) != 0)
				{
					_ErrorManager.AddError("File {0}, validation error: Expected {1} but was {2}",
						this.StoragePath, ByteArray.BytesToString(md.Hash), ByteArray.BytesToString(hash));
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Проверка общего для файлов lwl-format - кусочка информации в конце файла с целостностью последней (заключительной) записи
		/// в файле 
		/// </summary>
		public static bool CheckSignedFile(string fileName, IErrorManager errorManager, bool raiseError)
		{
			try
			{
				if (!File.Exists(fileName))
				{
					string msg = string.Format("The '{0}' file was not found.", fileName);
					if (raiseError)
						errorManager.AddError(msg);
					else
						errorManager.Log(msg);
					return false;
				}

				using (IntegrityChecker checker = new IntegrityChecker(fileName, errorManager))
				{
					// The file must exist; a missing file is reported as an error or only logged,
					// depending on raiseError.
					return checker.CheckSignedFile();
				}
			}
			catch (Exception ex)
			{
				errorManager.AddError(ex);
				return false;
			}
		}

		/// <summary>
		/// Validate fragment at the given offset of the reader
		/// </summary>
		public static bool ValidateFragment(BinaryReader reader, long offset, int length)
		{
			HashMarkerReader md = new HashMarkerReader(reader);
			// The marker is read at offset + length, the end of the block holding the fragment.
			if (!md.ReadFromBlockEnd(offset + length))
				return false;

			byte[] data = new byte[md.FragmentLength];
			reader.BaseStream.Position = offset;
			// The whole fragment is read in one call; a short read counts as invalid.
			int rd = reader.Read(data, 0, md.FragmentLength);
			if (rd != md.FragmentLength)
				return false;

			HashCalculator calc = new HashCalculator();
			calc.AddData(data);

			return (ByteArray.CompareBytes(calc.GetHash(), md.Hash) == 0);
		}


		public static bool RevisionIsCompleted(string fileName, Guid revisionId, IErrorManager errorManager)
		{
			try
            {
                if (File.Exists(fileName))
                {
					using (BinaryReader reader = StreamCreator.GetBinaryReader(fileName))
					{
						using (DbViewer viewer = new DbViewer(reader, errorManager))
						{
							RevHeader revisionInfo = viewer.GetRevisionInfo(revisionId);
							if (revisionInfo == null)
							{
								return false;
							}

							IStorageFormatFactory formatFactory = StorageFormatFactoryCreator.CreateFactory(errorManager);
							IRevListReader revisionListReader = formatFactory.CreateRevListReader(reader);

							// The revision list occupies the last 8192 bytes, so a shorter file
							// cannot contain any revision.
							long revisionListStartOffset = reader.BaseStream.Length;
							if (revisionListStartOffset < 8192)
								return false; // файл не содержит ревизий

							revisionListReader.Initialize(reader.BaseStream.Length - 8192, 8192);

							List<Revision> revisionsList = revisionListReader.ReadAll();
							// The revision must both have a header and appear in the trailing list
							// to count as completed.
							if (revisionsList != null && revisionsList.Exists((x) => x.GUID == revisionId))
								return true;
						}
					}
				}
            }
			catch (Exception ex)
			{
				errorManager.Log("Check {0} backup file: {1}", fileName, ex.Message);
			}

			// была ошибка или файл не существует
			return false;
		}

		public static bool FileIsCompleted(string fileName, IErrorManager errorManager)
		{
			try
			{
				if (File.Exists(fileName))
				{
					using (BinaryReader reader = StreamCreator.GetBinaryReader(fileName))
					{
						using (DbViewer viewer = new DbViewer(reader, errorManager))
						{
							IStorageFormatFactory formatFactory = StorageFormatFactoryCreator.CreateFactory(errorManager);
							IRevListReader revisionListReader = formatFactory.CreateRevListReader(reader);

							long revisionListStartOffset = reader.BaseStream.Length;
							if (revisionListStartOffset < 8192)
								return false;

							revisionListReader.Initialize(reader.BaseStream.Length - 8192, 8192);

							List<Revision> revisionsList = revisionListReader.ReadAll();

							// файл считается завершенным, если в нем содержится (хотя бы одна) ревизия
							return revisionsList.Count > 0;
						}
					}
				}
			}
			catch (Exception ex)
			{
				errorManager.Log("Check {0} backup file: {1}", fileName, ex.Message);
			}

			// была ошибка или файл не существует
			return false;
		}
	}
}

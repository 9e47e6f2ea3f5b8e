/*
 * Turns a stream of backup chunks into repository fragments. ProcessData routes each chunk by the
 * current section. In data-like sections it is hashed and checked against the stored hash list, so
 * repeated pages are skipped. Metadata is collected in a growing buffer and cut into fixed-size
 * fragments. Both paths end in the processor's WriteFragment, and every byte passed to NeedProceed
 * also feeds a running checksum that EndProcess hands to the writing stream with the total size.
 * StartProcess comes before the data and EndProcess after it, and a failure at any step rolls back
 * the revision.
 */
using System;
using System.IO;
using TalreRix.AgentBLL.BackupDB.BackupDataWriters;
using TalreRix.AgentBLL.RepoWriters;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.IO;
using TalreRix.RepositoryBLL.RepoSections;
using TalreRix.RepositoryBLL.Utils;
using TalreRix.SharedLocalBLL;
using TalreRix.SharedLocalBLL.Crypting;
using TalreRix.SharedLocalBLL.BackupDB;
using TalreRix.StorageSharedTypes;
using TalreRix.AgentBLL.BackupDB;
using AppInfo = TalreRix.SharedLocalBLL.AppInfo;

namespace TalreRix.AgentBLL.BackupDB
{
	public class BackupDataWriter : IBackupDataHandler, ITransferDatabaseInfo
	{
		/// <summary>
		/// Metadata is cut into fragments of this size; a shorter one is sent only when the section
		/// changes.
		/// </summary>
		private const int FragmentLength = 65536;
		private const int MaxFragmentLength = 131072;

		protected readonly ITransferDatabaseInfo TransferInfo;
		protected readonly BackupDataWriters.BaseProcessor DataProcessor;
		protected RepoWritingStream _RepoWritingStream;
		protected readonly IErrorManager _ErrorManager;
		/// <summary>
		/// Section the incoming bytes belong to, taken from the blockType of the previous call, so
		/// each call's data is handled under the section announced before it.
		/// </summary>
		protected BackupSectionType SectionType;
		protected readonly ICheckSumCalculator CheckSumCalculator;
		protected readonly HashCalculator _HashCalculator;
		
		private byte[] _Buffer;
		private int _BufferLen;
		protected long TotalSize;

		private readonly RevBackupType _RevBackupType;

		protected Guid _RevisionGuid;
		private IErrorListener _ChecksumLogger;
		BinaryWriter DeltaDataWriter;
		private readonly bool CheckAfterWrite;
		/// <summary>
		/// Scratch buffer refilled for every metadata fragment.
		/// </summary>
		private byte[] MetadataBuffer = new byte[FragmentLength];

		public BackupDataWriter(BackupDataWriters.BaseProcessor processor, string storagePath, IErrorManager errorManager, string passPhrase, ChainNode chainNodes,
			RevBackupType revBackupType,
			string virtualDeviceName, Guid revisionGuid)
		{
			_RevisionGuid = revisionGuid;
			_ErrorManager = errorManager;
			_RevBackupType = revBackupType;
			// A full backup starts in Metadata; any other type starts in LogAndMetadata, which is
			// hashed and deduplicated like data.
			SectionType = _RevBackupType == RevBackupType.Full ? BackupSectionType.Metadata : BackupSectionType.LogAndMetadata;
			DataProcessor = processor;
			_RepoWritingStream = DataProcessor.CreateNodes(storagePath,
				passPhrase,
				chainNodes,
				virtualDeviceName,
				revBackupType);
			TransferInfo = _RepoWritingStream;

			_HashCalculator = new HashCalculator();
			CheckSumCalculator = CheckSumCalculatorFactory.GetCalculator();

			if (RegistryWorker.Instance.InternalVariables.ChecksumLogging)
			{
				_ChecksumLogger = new WinServiceLogWriter(Path.Combine(AppInfo.AppDataLocal, "Logs"), "checkums_creating.log");
				var mess = string.Format("File={0}, revisionGuid={1}, operations: {2}", storagePath, revisionGuid, chainNodes);
				_ChecksumLogger.Log(mess);
	
			}
			if (RegistryWorker.Instance.InternalVariables.RawDataLogging)
			{
				string fileName = Path.Combine(AppInfo.AppLogFolder, string.Format("raw-{0}.log", _RevisionGuid));
				DeltaDataWriter = StreamCreator.GetBinaryWriter(fileName);
			}

			// When on, each fragment carries its own copy of the bytes, and the stream gets a
			// ReverseDataGetter.
			CheckAfterWrite = RegistryWorker.Instance.InternalVariables.CheckAfterWrite;
			if (CheckAfterWrite)
			{
				var deltaDataCreater = new DeltaDataWriter(AppInfo.AppLogFolder, revisionGuid);
				_RepoWritingStream.ReverseDataGetter = new ReverseDataGetter(deltaDataCreater,
					_ErrorManager, storagePath, passPhrase, chainNodes, virtualDeviceName, revBackupType);
			}
		}

		/// <summary>
		/// Returns false when the chunk must not be written. Each chunk is added to the checksum
		/// and hashed before the duplicate check, so skipped pages still count in the final
		/// checksum.
		/// </summary>
		private bool NeedProceed(byte[] data, int size)
		{
			if (_RepoWritingStream == null)
				return true; // for tests

			PageDataCacher cacher = _RepoWritingStream.GetCacher(SectionType);
			CheckSumCalculator.AddData(data, 0, size);
			var header = _HashCalculator.ComputeHash(data, 0, size);


			if (_ChecksumLogger != null)
			{
				var pos = DeltaDataWriter == null ? 0 : DeltaDataWriter.BaseStream.Position;
				string mess = string.Format("section={0}, hash{1}, len={2}, offset={3}", SectionType, TalreRix.RepositoryBLL.Utils.ByteArray.BytesToString(header), size, pos);
				_ChecksumLogger.Log(mess);
			}

			if (DeltaDataWriter != null)
			{
				DeltaDataWriter.Write(data, 0, size);
			}

			if (SectionType == BackupSectionType.Data || SectionType == BackupSectionType.Filesream ||
				SectionType == BackupSectionType.LogAndMetadata || SectionType == BackupSectionType.LogAndMetadataEnd)
			{
				
				// Data-like sections are looked up in the hash list for their section index. The
				// row is cached with the found id, or -1 without a hash list keeper, and a
				// positive id means the page is already stored.
				int hashlistIndex = BaseRepoWriter.GetIndexByType(SectionType);
				// exclude duplicates
				int fragmentId = _RepoWritingStream.HashListKeeper == null ? -1 : _RepoWritingStream.HashListKeeper.GetFragmentID2(hashlistIndex, header);
				cacher.AddRow(fragmentId, header);
				if (fragmentId > 0)
					return false; // already exists
			}
			else
			{
				// Header-like sections are never deduplicated.
				cacher.AddRow(-1, header);// Header
			}
			return true;
		}

		/// <summary>
		/// Returns 0 when errors are pending or a data page is a duplicate, otherwise size.
		/// Metadata is only buffered here and flushed in whole fragments, with the remainder going
		/// out when the section changes. Any exception rolls back the revision and is rethrown.
		/// </summary>
		public int ProcessData(byte[] data, int size, BackupSectionType blockType)
		{
			if (_ErrorManager.HasErrors) return 0;
			TotalSize += size;
			try
			{
				if (SectionType == BackupSectionType.Data || SectionType == BackupSectionType.Filesream ||
				SectionType == BackupSectionType.LogAndMetadata || SectionType == BackupSectionType.LogAndMetadataEnd)
				{
					if (!NeedProceed(data, size))
					{
						// duplicate page
						if (blockType != BackupSectionType.LogAndMetadataEnd) SectionType = blockType;
						return 0;
					}
					FragmentData bs = CreateFragmentData(data, size);
					DataProcessor.WriteFragment(bs);
				}
				else 
				{
					SaveDataToBuffer(data, size);
					ProcessMetadata(SectionType != blockType);
				}
				// LogAndMetadataEnd never becomes current, so the section in force before it
				// stays.
				if (blockType != BackupSectionType.LogAndMetadataEnd) SectionType = blockType;
			}
			catch
			{
				RollBackLastRevision();
				throw;
			}
			return size;
		}

		/// <summary>
		/// Wraps the bytes without copying unless CheckAfterWrite asks for a separate copy, which
		/// keeps them apart from a refilled source such as MetadataBuffer.
		/// </summary>
		private FragmentData CreateFragmentData(byte[] data, int size)
		{
			byte[] maxMinHeaders;
			int maxMinHeadersSize;
			if (CheckAfterWrite)
			{ // create copy
				maxMinHeaders = new byte[size];
				Buffer.BlockCopy(data, 0, maxMinHeaders, 0, maxMinHeaders.Length);
				maxMinHeadersSize = size;
			}
			else
			{
				maxMinHeaders = null;
				maxMinHeadersSize = 0;
			}
			FragmentData myBs = new FragmentData(data, size, maxMinHeaders, maxMinHeadersSize, SectionType);
			return myBs;
		}

		/// <summary>
		/// Example: with 150000 bytes buffered, two 65536-byte fragments are sent and 18928 bytes
		/// remain. Without a section change they move to the start of the buffer; with one they go
		/// out as a short fragment and the buffer empties. A duplicate fragment stops the flush at
		/// once.
		/// </summary>
		private void ProcessMetadata(bool needSendLastBlock)
		{
			if (!needSendLastBlock && _BufferLen < FragmentLength) 
				return;

			int offset = _BufferLen;
			int i = 0;
			while (offset >= FragmentLength)
			{ 
				Buffer.BlockCopy(_Buffer, i * FragmentLength,MetadataBuffer, 0, FragmentLength);
				var rez = NeedProceed(MetadataBuffer, MetadataBuffer.Length);
				if (rez == false)
				{
					return;
				}
				FragmentData sds = CreateFragmentData(MetadataBuffer, MetadataBuffer.Length);
				DataProcessor.WriteFragment(sds);
				offset -= FragmentLength;
				i++;
			}
			
			_BufferLen = offset;
			if (!needSendLastBlock)
			{
				Buffer.BlockCopy(_Buffer, i * FragmentLength, _Buffer, 0, offset);
			}
			else if (offset > 0)
			{
				Buffer.BlockCopy(_Buffer, i * FragmentLength, MetadataBuffer, 0, offset);
				var rez = NeedProceed(MetadataBuffer, offset);
				if (rez == false)
				{
					return;
				}
				FragmentData sds = CreateFragmentData(MetadataBuffer, offset);
				DataProcessor.WriteFragment(sds);
				_BufferLen = 0;
			}
		}

		/// <summary>
		/// The first allocation is at least MaxFragmentLength; later growth is to exactly the
		/// needed length.
		/// </summary>
		private void SaveDataToBuffer(byte[] data, int size)
		{
			if (_Buffer == null)
			{
				_Buffer = MemoryWorker.ExpandBuffer(null, Math.Max(size, MaxFragmentLength), false);         
			}
			else
			{
				if (size + _BufferLen > _Buffer.Length)
				{
					_Buffer = MemoryWorker.ExpandBuffer(_Buffer, size + _BufferLen, true);
				}
			}
			Buffer.BlockCopy(data, 0, _Buffer, _BufferLen, size);
			_BufferLen += size;
		}

		public virtual void EndProcess()
		{
			if (_ErrorManager.HasErrors)
			{
				RollBackLastRevision();
				return;
			}
			try
			{
				if (_RepoWritingStream != null)
				{
					var checkSum = CheckSumCalculator.GetResult();
					_RepoWritingStream.EndProcess(TotalSize, checkSum);
					if (_ChecksumLogger != null)
					{
						_ChecksumLogger.Log(
							string.Format("Original SQL Server Backup checksum: {0}",
							TalreRix.RepositoryBLL.Utils.ByteArray.BytesToString(checkSum)));
					}
				}
			}
			catch(Exception e)
			{
				string id = null;
				// Out-of-range errors keep their debug details in the data collector; any other
				// error clears it before the error is recorded.
				if (e is ArgumentOutOfRangeException)
					_ErrorManager.DataCollector.SetDebugInfo(e);
				else _ErrorManager.DataCollector.Clear();
				_ErrorManager.AddError(e, id);
				RollBackLastRevision();
				throw;
			}
		}


		public virtual void StartProcess()
		{
			if (_ErrorManager.HasErrors) return;
			try
			{
				if (_RepoWritingStream != null)
				{
					_RepoWritingStream.StartProccess(_RevisionGuid);
				}
			}
			catch 
			{
				RollBackLastRevision();
				throw;
			}
		}


		public void TransmitInfo(StorageInfo info, RevHeader revHeader)
		{
			// The info is recorded for diagnostics even when there is no stream to forward it to.
			_ErrorManager.DataCollector.AddSingleValue("si", info.ToString());
			if (TransferInfo == null) return;
			TransferInfo.TransmitInfo(info, revHeader);
		}

		public virtual void Dispose()
		{
			MemoryWorker.Dispose(ref _RepoWritingStream);
			MemoryWorker.Dispose(ref DeltaDataWriter);
		}


		
		public virtual void RollBackLastRevision()
		{
			_RepoWritingStream.RollBackRevision();
		}
	}
}

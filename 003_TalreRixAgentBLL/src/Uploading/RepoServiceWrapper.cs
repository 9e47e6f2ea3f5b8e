/*
 * Adapts the generated repository web service to the agent's upload interfaces. Each remote call
 * goes either through a StorageServiceProxyAdapter_3 wrapper or, for debug-info calls, straight to
 * the service. RepoProxy2Common.ToSharedType converts the string-based result into a
 * StorageSharedTypes result, which then goes to ResultValidator together with the converter's
 * TypesWithUnknownValues. Fragment bytes bypass the service: they are POSTed to a per-session
 * upload URL with a CRC32 header, and hash lists are streamed down from a per-session download
 * URL. A single WebClient is created on the first SendFragment, reused for later fragments and
 * released by Dispose.
 */
using System;
using System.Net;
using RepositoryCode;
using TalreRix.AgentBLL.Interfaces;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.Utils;
using TalreRix.SharedLocalBLL;
using VM = TalreRix.RepositoryBLL.Utils.ByteArray;

namespace TalreRix.AgentBLL.Uploading
{
	public class RepoServiceWrapper: IRepositoryService, IDataReceiveService, IDisposable, IDebugStorageService
	{
		/// <summary>
		/// Name of the HTTP header that carries each fragment's CRC32 as text.
		/// </summary>
		private const string S_PACKET_HEADER_CRC32 = "CRC32";

		/// <summary>
		/// Shared by every SendFragment call and reset at the start of each one.
		/// </summary>
		private readonly Crc32Calculator _Crc32;
		private readonly IStorageServiceProxyAdapter _StorageService;
		private readonly RepositoryService _RepoService;
		private readonly RepoProxy2Common _RepoProxy2Common;
		private readonly string UploadUrl;
		private readonly string HashlistDownloadUrl;
		private readonly ResultValidator _ResultValidator;
		private readonly IErrorManager _ErrorManager;
		/// <summary>
		/// Created lazily on the first SendFragment and kept, so headers set there persist between
		/// calls; DownloadHashList uses its own HttpWebRequest instead.
		/// </summary>
		private WebClient _WebClient;

		public RepoServiceWrapper(RepositoryService service, string storageUploadUrl, string storageHashlistDownloadUrl, Guid sessionKey, IErrorManager errorManager)
		{
			_StorageService = new StorageServiceProxyAdapter_3(service);
			_Crc32 = new Crc32Calculator();
			if (service==null)
				throw new NullReferenceException("service");

			service.Timeout = 3600000;//1 hour
			_RepoService = service;
			// The session key is appended in Guid's default hyphenated text form, so the URL base
			// must already end where the key belongs.
			UploadUrl = storageUploadUrl + sessionKey;
			HashlistDownloadUrl = storageHashlistDownloadUrl + sessionKey;
			_ErrorManager = errorManager;
			// The converter and validator share the error manager; every service method below
			// pairs them, reading the converter's TypesWithUnknownValues right after converting.
			_RepoProxy2Common = new RepoProxy2Common(errorManager);
			_ResultValidator = new ResultValidator(errorManager);
		}

		#region Implementation of IRepositoryService
		public StorageSharedTypes.PrepareUploadResult PrepareUploadRevision(Guid sessionKey, 
			StorageInfo header, Guid revisionId, bool resumeUpload)
		{
			// The adapter takes revisionId before header, unlike this method's own parameter
			// order.
			var result = _StorageService.PrepareUploadRevision(sessionKey, revisionId, header, resumeUpload);
			var oResult = _RepoProxy2Common.ToSharedType<PrepareUploadResultString, StorageSharedTypes.PrepareUploadResult>(result);
			return _ResultValidator.ValidatePrepareUploadResult(oResult, _RepoProxy2Common.TypesWithUnknownValues);
		}

		public StorageSharedTypes.OperationResult StartUploadRevision(Guid sessionKey, 
			StorageInfo header, RevisionInfo revisionInfo, string agentVersion)
		{
			var result = _StorageService.StartUploadRevision(sessionKey, header, revisionInfo, agentVersion);
			var oResult = _RepoProxy2Common.ToSharedType<OperationResultString, StorageSharedTypes.OperationResult>(result);
			return _ResultValidator.ValidateOperationResult(oResult, _RepoProxy2Common.TypesWithUnknownValues);
		}

		public StorageSharedTypes.BinaryMethodResult GetHashHashList(Guid sessionKey, Guid revisionId)
		{
			BinaryMethodResultString result = _StorageService.GetHashHashList(sessionKey, revisionId);
			var oResult = _RepoProxy2Common.ToSharedType<BinaryMethodResultString, StorageSharedTypes.BinaryMethodResult>(result);
			// The validator may hand back an OperationResult that is not a BinaryMethodResult;
			// such a result is converted with GetByResult, so callers always get the binary type.
			var oValResult = _ResultValidator.ValidateOperationResult(oResult, _RepoProxy2Common.TypesWithUnknownValues);
			return oValResult is StorageSharedTypes.BinaryMethodResult ? (StorageSharedTypes.BinaryMethodResult)oValResult : StorageSharedTypes.BinaryMethodResult.GetByResult(oValResult);
		}

		public StorageSharedTypes.OperationResult CommitRevision(Guid sessionKey, Guid revisionId)
		{
			var result = _StorageService.CommitRevision(sessionKey, revisionId);
			var oResult = _RepoProxy2Common.ToSharedType<OperationResultString, StorageSharedTypes.OperationResult>(result);
			return _ResultValidator.ValidateOperationResult(oResult, _RepoProxy2Common.TypesWithUnknownValues);
		}

		public StorageSharedTypes.OperationResult RollbackRevision(Guid sessionKey, string instanceName, string databaseName, Guid revisionId)
		{
			var result = _StorageService.RollbackRevision(sessionKey, instanceName, databaseName, revisionId);
			var oResult = _RepoProxy2Common.ToSharedType<OperationResultString, StorageSharedTypes.OperationResult>(result);
			return _ResultValidator.ValidateOperationResult(oResult, _RepoProxy2Common.TypesWithUnknownValues);
		}

		public StorageSharedTypes.RevisionUploadResult SendChecksums(Guid sessionKey, ChecksumInfo[] checksums)
		{
			RevisionUploadResultString result = _StorageService.SendChecksums(sessionKey, checksums);
			var oResultTemp = _RepoProxy2Common.ToSharedType<RevisionUploadResultString, StorageSharedTypes.RevisionUploadResult>(result);
			// The wire check results are copied into a new list of shared RevisionCheckResult
			// items, keeping RevisionID, NeedReUpload and IsCorrupted; when the wire array is null
			// the converted result is left as it is.
			if(result.RevisionCheckResults!=null)
			{
				oResultTemp.RevisionCheckResults = new System.Collections.Generic.List<StorageSharedTypes.RevisionCheckResult>();
				for (int i = 0; i<result.RevisionCheckResults.Length; i++)
				{
					RevisionCheckResult r = result.RevisionCheckResults[i];
					oResultTemp.RevisionCheckResults.Add(new StorageSharedTypes.RevisionCheckResult(r.RevisionID, r.NeedReUpload, r.IsCorrupted));
				}
			}

			var oVResult = _ResultValidator.ValidateOperationResult(oResultTemp, _RepoProxy2Common.TypesWithUnknownValues);
			// As in GetHashHashList, a validated result of another type is turned into a
			// RevisionUploadResult via GetClone.
			return oVResult is StorageSharedTypes.RevisionUploadResult ? (StorageSharedTypes.RevisionUploadResult)oVResult : StorageSharedTypes.RevisionUploadResult.GetClone(oVResult);
		}

		public StorageSharedTypes.OperationResult ConfirmChecksums(Guid sessionKey, Guid[] confirmedRevisions)
		{
			var result = _StorageService.ConfirmChecksums(sessionKey, confirmedRevisions);
			var oResult = _RepoProxy2Common.ToSharedType<OperationResultString, StorageSharedTypes.OperationResult>(result);
			return _ResultValidator.ValidateOperationResult(oResult, _RepoProxy2Common.TypesWithUnknownValues);
		}

		public StorageSharedTypes.OperationResult FixFragmentSet(Guid sessionKey, Guid revisionId, byte[] expectedTotalHash, StorageSharedTypes.TransmittedSectionType nextSection, long timestamp)
		{
			var result = _StorageService.FixFragmentSet(sessionKey, revisionId, expectedTotalHash, nextSection, timestamp);
			var oResult = _RepoProxy2Common.ToSharedType<OperationResultString, StorageSharedTypes.OperationResult>(result);
			return _ResultValidator.ValidateOperationResult(oResult, _RepoProxy2Common.TypesWithUnknownValues);
		}

		public StorageSharedTypes.OperationResult SendFragment(byte[] data, Guid revisionId)
		{
			// The first call creates the client, and it is kept for later fragments until Dispose.
			if (_WebClient == null)
				_WebClient = new ExtendedWebClient();

			// The CRC covers only this fragment's bytes: the shared calculator is reset and fed
			// data, and VM.BytesToString turns its result into header text.
			_Crc32.ResetChecksum();
			_Crc32.AddData(data);
			var crc = _Crc32.GetResult();
			var s = VM.BytesToString(crc);

			// The header is added when absent and overwritten otherwise, because the reused client
			// still holds the value from the previous fragment.
			var val = _WebClient.Headers[S_PACKET_HEADER_CRC32];
			if (string.IsNullOrEmpty(val))
				_WebClient.Headers.Add(S_PACKET_HEADER_CRC32, s);
			else
				_WebClient.Headers[S_PACKET_HEADER_CRC32] = s;

			_WebClient.Headers["RevisionId"] = revisionId.ToString();

			// A failed POST surfaces as an exception from UploadData, and the response body is not
			// read, so any normal return is reported as success.
			_WebClient.UploadData(UploadUrl, "POST", data);
			return RepoResultFactory.GetSuccess();
		}
		#endregion

		#region Implementation of IDisposable
		/// <summary>
		/// Releases the lazily created WebClient through MemoryWorker, passing the field by
		/// reference.
		/// </summary>
		public void Dispose()
		{
			MemoryWorker.Dispose(ref _WebClient);
		}
		#endregion

		#region Implementation of IDebugStorageService
		/// <summary>Открывает сессию загрузки для отладочной информации.</summary>
		/// <param name="sessionKey">Ключ сессии.</param>
		/// <param name="header">Информация о хранилище.</param>
		/// <param name="revisionInfo">Информация о загружаемой ревизии.</param>
		/// <param name="debugFlags">Флаги отладочной информации, флаги которой будут загружены</param>
		/// <returns>Результат.</returns>
		public StorageSharedTypes.PrepareUploadResult StartUploadDebugInfo(Guid sessionKey, StorageInfo header, RevisionInfo revisionInfo, TalreRix.RepositoryBLL.DebugFlagsForUpload debugFlags, bool resume)
		{
			// Debug-info calls go to the service directly rather than through the storage adapter,
			// and the flags travel as their int value.
			var result = _RepoService.StartUploadDebugInfo(sessionKey, header, revisionInfo, (int)debugFlags, resume);
			var oResult = _RepoProxy2Common.ToSharedType<PrepareUploadResultString, StorageSharedTypes.PrepareUploadResult>(result);
			return _ResultValidator.ValidatePrepareUploadResult(oResult, _RepoProxy2Common.TypesWithUnknownValues);
		}

		/// <summary>Завершает загрузку отладочной информации.</summary>
		/// <param name="sessionKey">Ключ сессии.</param>
		/// <param name="revisionId">Идентификатор ревизии, которую нужно зафиксировать.</param>
		/// <param name="checksum">Контрольная сумма для чанка.</param>
		/// <returns>Результат.</returns>
		public StorageSharedTypes.OperationResult CommitDebugInfo(Guid sessionKey, Guid revisionId, byte[] checksum)
		{
			var result = _RepoService.CommitDebugInfo(sessionKey, revisionId, checksum);
			var oResult = _RepoProxy2Common.ToSharedType<OperationResultString, StorageSharedTypes.OperationResult>(result);
			return _ResultValidator.ValidateOperationResult(oResult, _RepoProxy2Common.TypesWithUnknownValues);
		}

		/// <summary>Отменяет загрузку отладочной информации.</summary>
		/// <param name="sessionKey">Ключ сессии.</param>
		/// <param name="revisionId">Идентификатор ревизии, поторую нужно откатить.</param>
		/// <param name="message">Сообщение с ошибкой, если нужно.</param>
		/// <returns>Результат.</returns>
		public StorageSharedTypes.OperationResult RollbackDebugInfo(Guid sessionKey, Guid revisionId, string message)
		{
			var result = _RepoService.RollbackDebugInfo(sessionKey, revisionId, message);
			var oResult = _RepoProxy2Common.ToSharedType<OperationResultString, StorageSharedTypes.OperationResult>(result);
			return _ResultValidator.ValidateOperationResult(oResult, _RepoProxy2Common.TypesWithUnknownValues);
		}
		#endregion

		#region Implementation of IDataReceiveService
		/// <summary>
		/// Streams the revision's hash list from the per-session download URL into targetFilename
		/// in reads of up to 64 KB, logging each read.
		/// </summary>
		public void DownloadHashList(string targetFilename, Guid revisionId)
		{
			_ErrorManager.Log("Hashlist download started.");
			using(System.IO.BinaryWriter w = StreamCreator.GetBinaryWriter(targetFilename))
			{
				const int BUFFER_SIZE = (1024*64);
				byte[] buffer = new byte[BUFFER_SIZE];

				var request = (System.Net.HttpWebRequest)WebRequest.Create(HashlistDownloadUrl);
				// The revision is named by a RevisionId header, as in SendFragment, not by the
				// URL.
				request.Headers.Add("RevisionId", revisionId.ToString());
				WebResponse response = request.GetResponse();
				// ContentLength is -1 when the server sends none; only a positive length pre-sizes
				// the target file.
				if (response.ContentLength>0)
					w.BaseStream.SetLength(response.ContentLength);

				using(System.IO.Stream rStream = response.GetResponseStream())
				{
					while(true)
					{
						int needCountBytes = buffer.Length;
						int readBytes = rStream.Read(buffer, 0, needCountBytes);
						// Read returning 0 marks the end of the response stream, and shorter reads
						// are written as they come; for example, a 102400-byte body may arrive as
						// a 65536-byte read followed by a 36864-byte read.
						if (readBytes==0)
							break;
						w.Write(buffer, 0, readBytes);
						_ErrorManager.Log("Downloaded {0} bytes", readBytes);
					}
				}
			}
			_ErrorManager.Log("Hashlist download successfully completed.");
		}
		#endregion
	}
}

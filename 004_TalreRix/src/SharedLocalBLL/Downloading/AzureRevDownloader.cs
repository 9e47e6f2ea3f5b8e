/*
 * Downloads backup revisions stored as Azure blobs to local files, getting container URLs from the
 * UMS adapter and reporting progress through a ProgressObserver tied to the inherited State. The
 * overload that takes a revision record asks UMS for the revision's blob list and passes it to the
 * task-only overload. That overload either writes every blob into a folder (Auto mode) or writes
 * the first blob straight to the target file. Each blob goes through DownloadBlob, which checks
 * disk space, finds the container URL and runs DownloadBlobThreadFunc on a background thread that
 * it polls for cancellation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Threading;

using CloudBLL.BLL;

using Microsoft.WindowsAzure.Storage;

using TalreRix.ErrorReporter;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.ErrorListeners;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.RepoSections;
using TalreRix.RepositoryBLL.Utils;
using TalreRix.StorageSharedTypes;

using TalreRix.SharedLocalBLL.Azure;
using TalreRix.SharedLocalBLL.Ums;
using TalreRix.SharedLocalBLL.Utils;
using OperationResult = CloudBLL.BLL.OperationResult;
using ResultType = CloudBLL.BLL.ResultType;
using RevBackupType = TalreRix.StorageSharedTypes.RevBackupType;
using RevStorageType = TalreRix.StorageSharedTypes.RevStorageType;

namespace TalreRix.SharedLocalBLL.Downloading
{
	/// <summary>
	/// The work list, the worker thread and the current target file are fields shared by every
	/// call, so a second download on the same instance overwrites the ones kept for the first.
	/// </summary>
	public class AzureRevDownloader : BaseMultiFilesDownloader
	{
		private const int BUFFER_SIZE = 65536;

		/// <summary>
		/// Raised in Auto mode for each blob that the existence checker doesn't skip. It fires
		/// after the local file's completeness is checked and before any download, whether or not
		/// the file is already present.
		/// </summary>
		public event EventHandler<Args<Rev2Blob>> BeforeRevisionDownload;
		/// <summary>
		/// When true, an Auto download that finishes without interruption ends with RenameFiles on
		/// the collected files. When false, the files keep their blob-derived names.
		/// </summary>
		public bool NeedRename = true;

		/// <summary>
		/// Agent used for UMS container lookups when the task carries an empty agent Guid.
		/// </summary>
		private readonly Guid CurrentAgentId;
		private readonly Ums.UmsLight.UmsConnectionSettings _UmsConnectionSettings;
		private readonly IAzureCore _AzureCore;
		/// <summary>
		/// Every use inside the Auto loop is null-checked, so without a checker no blob is skipped
		/// as already downloaded.
		/// </summary>
		private readonly IRevExistenceChecker _ExistenceChecker;
		public readonly IUmsDownloadAdapter UmsAdapter;
		private readonly ProgressObserver _ProgressCounter;
		/// <summary>
		/// Seeded by the constructor and replaced with the UMS list by the revision-record overload
		/// of DownloadRevision.
		/// </summary>
		private Rev2Blob[] _Blobs;
		
		private Thread _WorkingThread;
		private string _CurrentTargetFile;
		/// <summary>
		/// Set from outside. While true, DownloadBlob compares free disk space with each blob's
		/// size. While false, it resets the disk-space retry policy instead.
		/// </summary>
		public bool SpaceDeficit;

		private readonly ExponentialRetryPolicy _DiskSpaceRetryPolicy;

		#region Constructor

		public AzureRevDownloader(
			IErrorManager errorManager,
			FlatSpyListener logListener,
			IAzureCore azureCore,
			IRevExistenceChecker existenceChecker,
			IUmsDownloadAdapter umsAdapter,
			Ums.UmsLight.UmsConnectionSettings umsConnectionSettings,
			Guid agentId,
			Rev2Blob[] blobs
			)
			: base(errorManager, logListener, null)
		{
			_AzureCore = azureCore;
			_ExistenceChecker = existenceChecker;
			CurrentAgentId = agentId;
			_UmsConnectionSettings = umsConnectionSettings;
			UmsAdapter = umsAdapter;
			_Blobs = blobs;

			_ProgressCounter = new ProgressObserver(State);
			// The third argument is six hours expressed in minutes, which is 360.
			_DiskSpaceRetryPolicy = new ExponentialRetryPolicy(-1, 1, (int)TimeSpan.FromHours(6).TotalMinutes, 1);
		}

		/// <summary>
		/// Set from the first path GetFreeSpace sees and reused for every later path, so all space
		/// checks of this instance look at that one drive.
		/// </summary>
		private string DriveRoot;

		#endregion Constructor

		/// <summary>
		/// A failed UMS call is logged and returned as it is. A successful call with an empty list
		/// becomes a NotFound failure with zero wait minutes. The existence checker is pointed at
		/// the revision's cloud database before any blob is looked at.
		/// </summary>
		public OperationResult DownloadRevision(RevisionInfoAD2 revisionAD, DownloadTask task)
		{
			OperationResult<Rev2Blob[]> getBlobsResult = UmsAdapter.GetRevisionInfoForRestore(task.RevisionId, task.DownloadMode);
			if (getBlobsResult.Type != ResultType.Successful || getBlobsResult.Data.Length == 0)
			{
				string error = string.Format("GetRevisionInfoForRestore: {0}", getBlobsResult.FailReason);
				_ErrorManager.AddError(error);
				if (getBlobsResult.Type == ResultType.Successful)
					return OperationResult.GetFailed(UmsFailReason.NotFound, 0);
				return getBlobsResult;
			}

			_ExistenceChecker.SetCurrentCloudDatabaseId(revisionAD.DatabaseId);

			_Blobs = getBlobsResult.Data;

			OperationResult downloadResult = DownloadRevision(task);

			if (downloadResult.Type != ResultType.Successful)
			{
				_ErrorManager.Log("Result: {0}", downloadResult.FailReason);
				return downloadResult;
			}
			
			return downloadResult;
		}

		/// <summary>
		/// Downloads _Blobs for the task. The first blob that fails ends the call with its failure
		/// and leaves later blobs unfetched. State becomes Completed only if nothing has moved it
		/// off InProgress.
		/// </summary>
		public override OperationResult DownloadRevision(DownloadTask task)
		{
			_Task = task;

			TargetPath = task.TargetPath;

			// Example: in Auto mode a TargetPath of C:\restore is the output folder itself. In
			// other modes TargetPath C:\restore\file is a file, so the folder is C:\restore.
			string outputDirectory = task.DownloadMode == RevRetrievingMode.Auto ? TargetPath : System.IO.Path.GetDirectoryName(TargetPath);
			if (!System.IO.Directory.Exists(outputDirectory))
			{
				System.IO.Directory.CreateDirectory(outputDirectory);
			}

			// Container URLs keyed by storage id, filled by DownloadBlob and kept only for this
			// call, so UMS is asked once per container however many blobs share it.
			var containerId_2_url = new Dictionary<int, string>();

			//в массиве Blobs[] лежат данные о блобах на скачивание. в случае создания одного full backup, но очень большого по размеру, может так оказаться, что осн. алгоритм разобьет его на несколько блобов одинакового revId, но разным смещением от начала файла и блоков в файле.
			if (task.DownloadMode == RevRetrievingMode.Auto)
			{
				// The progress total includes blobs that turn out to be on disk already. Those are
				// counted as done when they are skipped.
				long totalSize = 0;
				foreach (Rev2Blob blob in _Blobs)
					totalSize += blob.DataSize;

				_ProgressCounter.Init(totalSize);
				State.Status = UniversalTaskStatus.InProgress;

				// Counts consecutive blobs found on disk. The count is logged in one line just
				// before the next real download and then reset, so a run that ends on present
				// blobs logs no such line.
				int alreadyDownloadCount = 0;

				// Files of this run in blob order, both fresh and already present at the derived
				// name. They are dropped on interruption or renamed on success. Blobs skipped
				// through the existence checker are not added.
				var rowFileNames_Guids = new List<File_and_Guid>();
				foreach (Rev2Blob blob in _Blobs)
				{
					if (State.WasInterrupted)
						break;

					//если имеются сведения о текущей облачной базе, то проверим: не скачали ли мы уже искомый файл ранее?
					if (_ExistenceChecker != null)
					{
						//ищем локальный файл с совпадающим Guid из облачных сведений
						string fileName = _ExistenceChecker.GetRevisionFilename(blob.RevisionId);
						//если этот файл найден (имя непустое) и его файл rev действительно существует (не был многократно скачен или удален по иной причине) - пропускаем этот блоб и переходим к следующему, остальное - на эволюцию.
						if (!String.IsNullOrEmpty(fileName) && CheckBackupExistence(fileName, blob.RevisionId))
						{
							alreadyDownloadCount++;

							_ErrorManager.Log("Revision {0} (created at {1}) has already been downloaded.", blob.RevisionId, blob.BackupCreationStarted);

							_ProgressCounter.Inc(blob.DataSize);
							continue;
						}
					}

					_ErrorManager.Log("Start download revision {0}.{1} (Guid={2}, created at {3}).", task.SqlServerName, task.DatabaseName, blob.RevisionId, blob.BackupCreationStarted);

					//по имени блоба из облака получаем имя (название) ревизии и ссылку на контейнер внутри облака, а затем и на локальный файл, в который этот блоб будет скачен
					string backupFileName = blob.BlobId;
					int idx = backupFileName.LastIndexOfAny(new[] { '/', '\\' });
					// Example: BlobId c1/x/abc keeps abc, which becomes outputDirectory\abc plus
					// the application extension unless the name already ends with it.
					backupFileName = idx < 0 ? backupFileName : backupFileName.Substring(idx + 1);
					string targetFileName = Path.Combine(outputDirectory, backupFileName);
					string ext = "." + AppInfo.Extension;
					if (!targetFileName.EndsWith(ext))
					{
						targetFileName += ext;
					}

					RevBackupType backupType = EnumConvertor.ConvertBackupType(blob.BackupType);
					RevStorageType storageType = EnumConvertor.ConvertStorageType(blob.StorageType);
					string backupDescription = EnumConvertor.BackupTypeToDesc(backupType, storageType);

					var sourceAgentId = task.AgentId != Guid.Empty ? task.AgentId : CurrentAgentId;

					if (_ExistenceChecker != null)
					{
						// The checker is told about the target before the completeness check
						// below.
						_ExistenceChecker.BeforeRevisionDownload(targetFileName, blob);
					}

					// A second chance to skip the download: a complete file at the name derived
					// from the blob is reused instead of downloaded.
					bool backupExists = CheckBackupExistence(targetFileName, blob.RevisionId);
					if (BeforeRevisionDownload != null)
					{
						BeforeRevisionDownload.Invoke(this, new Args<Rev2Blob>(blob));
					}

					if (!backupExists)
					{
						if (alreadyDownloadCount > 0)
						{
							// Example: a count of 1 gives "1 backup needed for this restore was
							// already downloaded."; a count of 3 gives "3 backups ... were ...".
							string s = string.Format("{0} backup{1} needed for this restore {2} already downloaded.",
								alreadyDownloadCount, alreadyDownloadCount > 1 ? "s" : "", alreadyDownloadCount > 1 ? "were" : "was");
							s = TextWorker.FormatWithDate(s).TrimEnd();
							LogListener.Log(s);
						}

						alreadyDownloadCount = 0;
						// скачиваем revision, описанную Guid'ом ревизии, айдишниками контейнера и блоба, описанием и датой создания ревизии
						DownloadBlobResult dlResult = DownloadBlob(containerId_2_url, targetFileName, sourceAgentId, blob.RevisionId, blob.StorageId, blob.BlobId, backupDescription, blob.BackupCreationStarted, blob.DataSize);
						// A null result counts as an internal failure with 60 wait minutes and
						// ends the whole revision.
						if (dlResult == null)
						{
							var error = new NullReferenceException("DownloadBlob result");
							error.Data.Add("blobId", blob.BlobId);
							_ErrorManager.AddError(error);
							return OperationResult.GetFailed(UmsFailReason.InternalError, 60);
						}
						// Any failure ends the loop here, so files collected so far are neither
						// dropped nor renamed.
						if (dlResult.Type != ResultType.Successful)
							return dlResult; //выход по неудачному результату скачивания с любым кодом ошибки

						// Success must carry the revision header read back from the file; without
						// it the blob counts as not downloaded.
						if (dlResult.Data == null)
						{
							_ErrorManager.Log("rev header is empty after download.");
							return OperationResult.GetFailed(UmsFailReason.InternalError, 60);
						}
					}
					else
					{
						alreadyDownloadCount++;
					}

					rowFileNames_Guids.Add(new File_and_Guid(targetFileName, blob.RevisionId));

					if (_ExistenceChecker != null)
					{
						_ExistenceChecker.AfterRevisionDownload(blob.RevisionId);
					}

					_ErrorManager.Log("Revision was successfully downloaded.");
				}

				if (State.WasInterrupted)
				{
					// Interruption drops every collected file, including files that were already
					// on disk before this run. Cancelled maps to UserBreak and Failed maps to
					// Undefined, both with no wait.
					DropFiles(rowFileNames_Guids);
					return OperationResult.GetFailed(State.Status == UniversalTaskStatus.Cancelled ? UmsFailReason.UserBreak : UmsFailReason.Undefined, 0);
				}
				else if (NeedRename)
				{
					RenameFiles(task.RevisionId, TargetPath, rowFileNames_Guids);
				}
			}
			else
			{
				// Non-Auto mode downloads only _Blobs[0], straight to task.TargetPath, and
				// describes it with the task's backup type and date rather than the blob's.
				long size = _Blobs != null && _Blobs.Length > 0 ? _Blobs[0].DataSize : 0;
				_ProgressCounter.Init(size);
				State.Status = UniversalTaskStatus.InProgress;
				string backupType = StorageSharedEnumConvertor.RevBackupTypeToString(task.BackupType);
				var sourceAgentId = task.AgentId != Guid.Empty ? task.AgentId : CurrentAgentId;
				Rev2Blob b = _Blobs[0];
				DownloadBlobResult res = DownloadBlob(containerId_2_url, task.TargetPath, sourceAgentId, task.RevisionId, b.StorageId, b.BlobId, backupType, task.BackupDateUtc, b.DataSize);
				if (res != null && res.Type != ResultType.Successful)
					return res;
			}

			if (State.Status == UniversalTaskStatus.InProgress)
				State.Status = UniversalTaskStatus.Completed;

			return OperationResult.GetSuccessful();
		}

		/// <summary>
		/// Downloads one blob to targetPath and returns its revision header. The steps run in
		/// order: optional free-space check, console line, container URL, URL check, worker thread.
		/// Exceptions on this thread are turned into failed results rather than thrown.
		/// </summary>
		private DownloadBlobResult DownloadBlob(Dictionary<int, string> containerId_2_url, 
			string targetPath, Guid sourceAgentId, Guid revisionId, int storageId, string blobId, 
			string backupType, DateTime backupCreatedUtc, long dataSize)
		{
			try
			{
				if (SpaceDeficit)
				{
					long freeSpace = GetFreeSpace(targetPath);
					// Free space of -1 means unknown and lets the download go ahead. Example: 2 GB
					// needed with 1 GB free fails; with 3 GB free the download proceeds and the
					// retry policy is left as it is.
					if (freeSpace >= 0 && dataSize > freeSpace)
					{
						string message = "Disk is running out of space. It's impossible to download new backups.";
						_ErrorManager.Log(message);
						TimeSpan waitTime;
						// The retry decision is ignored; only the wait time is used, as minutes to
						// wait.
						_DiskSpaceRetryPolicy.ShouldRetry(out waitTime);
						return DownloadBlobResult.GetFailed(message, UmsFailReason.ExternalServiceError, (int)waitTime.TotalMinutes);
					}
				}
				else
				{
					_DiskSpaceRetryPolicy.Reset();
				}

				// полный url кэштруем в словаре, чтобы вторично не дергать UMS
				string containerLinkUrl;
				string sUrl;
				string s = string.Format("Download {0} backup created at {1}...", backupType.ToLower(), DateTimeController.GetLocalDateTimeString(backupCreatedUtc));
				s = TextWorker.FormatWithDate(s).TrimEnd();
				// Written without a line ending. The worker thread replaces its trailing "..."
				// with a completion message on success.
				LogListener.LogWithNoReturn(s);

				//сперва ищем в кэше сведений ссылку на контейнер, указанный в blobId
				if (!containerId_2_url.TryGetValue(storageId, out sUrl))
				{
					//если в кэше мы ее не нашли (а в первую итерацию цикла она там по определению не может  присутствовать), обращаемся к УМС:
					OperationResult<UmsForAgent.ContainerInfo> cResult = UmsAdapter.GetContainerInfo(sourceAgentId, storageId);
					if (cResult.Type != ResultType.Successful || cResult.Data == null)
					{
						return new DownloadBlobResult(ProcessFailUmsResult("GetContainerInfo", cResult));
					}

					sUrl = cResult.Data.Url;
					containerId_2_url.Add(storageId, sUrl);
				}

				//суть алгоритма скачивания: сперва мы ищем ссылку на контейнер в сведениях из УМС, а затем получаем туда доступ через 
				//сервис БЛЛ. при этом он не кэширует это соединение в своих свойствах и полях, а выдает вновь.
				 
				if (string.IsNullOrEmpty(sUrl) || !sUrl.StartsWith("https://"))
				{
					string error = string.Format("Download link is incorrect: {0}", sUrl);
					_ErrorManager.AddError(error);
					return DownloadBlobResult.GetFailed(UmsFailReason.InternalError, WaitTimeInMilliseconds);
				}

				OperationResult<RevHeader> downloadResult = null;
				_CurrentTargetFile = targetPath;
				// The lambda reads _CurrentTargetFile when the thread runs, so the field must be
				// set before Start. downloadResult is assigned from the worker thread.
				_WorkingThread = ThreadWorker.CreateBackgroundThread(() => downloadResult = DownloadBlobThreadFunc(_CurrentTargetFile, revisionId, storageId, blobId, sUrl));
				_WorkingThread.Start();
				// Polls once a second until the worker ends. On cancellation the worker is
				// aborted, and the loop keeps waiting until it has stopped.
				do
				{
					if (State.Status == UniversalTaskStatus.Cancelled)
					{
						_WorkingThread.Abort();
					}
				} while (!_WorkingThread.Join(1*1000));

				if (State.Status == UniversalTaskStatus.Cancelled)
				{
					// A cancelled download deletes the target file, whatever the worker managed to
					// write.
					IoWorker.DeleteFile(targetPath);
				}

				// The worker's result is used when it is set. Otherwise cancellation gives
				// UserBreak, and anything else gives Undefined with one wait minute.
				if (downloadResult != null)
					return new DownloadBlobResult(downloadResult);
				if (State.Status == UniversalTaskStatus.Cancelled)
					return DownloadBlobResult.GetFailed(UmsFailReason.UserBreak, 0);
				return DownloadBlobResult.GetFailed(UmsFailReason.Undefined, 1);
			}
			catch (Exception ex)
			{
				// I/O errors show their message, aborts add no line, and other errors get a fixed
				// line. All of them are then recorded with their ids by ProcessException.
				if (ex is IOException)
				{
					LogListener.Log(ex.Message);
				}
				else if (!(ex is ThreadAbortException))
				{
					LogListener.Log("Internal error 0x45.");
				}
				OperationResult<RevHeader> result = ProcessException(revisionId, storageId, blobId, ex);
				return new DownloadBlobResult(result);
			}
		}

		/// <summary>
		/// Runs on the worker thread. It streams the blob into targetPath through a
		/// ControlledFileStream that gets the progress counter and State, then opens the file with
		/// DbViewer to read the header of revisionId. A missing header is mapped like an exception,
		/// which gives ExternalServiceError; an abort gives UserBreak.
		/// </summary>
		private OperationResult<RevHeader> DownloadBlobThreadFunc(string targetPath, Guid revisionId, int storageId, string blobId, string sUrl)
		{
			try
			{
				using (var stream = new ControlledFileStream(targetPath, _ProgressCounter, State))
				{
					_AzureCore.DownloadToStream(sUrl, blobId, stream);
				}

				// Completes the console line started in DownloadBlob by removing its three dots.
				// If other output came in between, that line is left alone.
				if (LogListener.EndsWith("..."))
				{
					LogListener.GoBack(3);
					LogListener.Log(" has been successfully completed.");
				}

				using (var db = new DbViewer(targetPath, _ErrorManager))
				{
					RevHeader revInfo = db.GetRevisionInfo(revisionId);
					if (revInfo == null) // такого не может быть в принципе. т.е. или выше был косяк в алгоритме, или уже имеется
						// рассогласование полей в БД и в файле
					{
						string errorMessage = string.Format("The requested backup was not found in the downloaded file.");
						LogListener.Log(errorMessage);
						var errorEx = new Exception(errorMessage);
						OperationResult<RevHeader> errorResult = ProcessException(revisionId, storageId, blobId, errorEx);
						return errorResult;
					}
					return OperationResult<RevHeader>.GetSuccessful(revInfo);
				}
			}
			catch (ThreadAbortException)
			{
				return OperationResult<RevHeader>.GetFailed(UmsFailReason.UserBreak, 0);
			}
			catch (Exception ex)
			{
				OperationResult<RevHeader> errorResult = ProcessException(revisionId, storageId, blobId, ex);
				return errorResult;
			}
		}

		/// <summary>
		/// Returns the available bytes on DriveRoot's drive, or -1 when they can't be read.
		/// Example: a first path of D:\restore\a gives the root D:\.
		/// </summary>
		private long GetFreeSpace(string path)
		{
			try
			{
				if (String.IsNullOrEmpty(DriveRoot))
					DriveRoot = System.IO.Path.GetPathRoot(path);
				var diskInfo = new DriveInfo(DriveRoot);
				return diskInfo.AvailableFreeSpace;
			}
			catch (Exception ex)
			{
				_ErrorManager.AddError(ex);
				return -1; //неизвестно
			}
		}

		/// <summary>
		/// Attaches the blob's ids to the exception and records it. A storage 404 means the blob is
		/// missing and maps to NotFound; every other error maps to ExternalServiceError. Both
		/// results carry zero wait minutes.
		/// </summary>
		private OperationResult<RevHeader> ProcessException(Guid revisionId, int storageId, string blobId, Exception ex)
		{
			ex.Data.Add("RevisionId", revisionId);
			ex.Data.Add("StorageId", storageId);
			ex.Data.Add("BlobId", blobId);

			_ErrorManager.AddError(ex);

			if (ex is Microsoft.WindowsAzure.Storage.StorageException)
			{
				//bad created blobs?
				var storEx = (StorageException)ex;
				if (storEx.RequestInformation.HttpStatusCode == 404)
				{
					return OperationResult<RevHeader>.GetFailed(UmsFailReason.NotFound, 0);
				}
			}
			return OperationResult<RevHeader>.GetFailed(UmsFailReason.ExternalServiceError, 0);
		}

		/// <summary>
		/// Keeps the UMS fail reason and wait minutes, so the caller's retry timing follows what
		/// UMS said.
		/// </summary>
		private OperationResult<RevHeader> ProcessFailUmsResult(string method, OperationResult result)
		{
			var error = string.Format("{0}: {1}", method, result.FailReason);
			_ErrorManager.AddError(error);
			return OperationResult<RevHeader>.GetFailed(result.FailReason, result.MinutesToWait );
		}

		private bool CheckBackupExistence(string targetPath, Guid revisionId)
		{
			// A file counts as downloaded only when the integrity checker reports the revision as
			// completed in it.
			bool isDownloaded = IntegrityChecker.RevisionIsCompleted(targetPath, revisionId, _ErrorManager);
			return isDownloaded;
		}

		/// <summary>
		/// Blob result carrying a user-facing ErrorMessage. The message is the short text for the
		/// fail reason, unless GetFailed gets an explicit one, as in the disk-space case.
		/// </summary>
		private class DownloadBlobResult : OperationResult<RevHeader>, IMsgOperationResult
		{
			private string _ErrorMessage = null;

			private DownloadBlobResult() { }

			public DownloadBlobResult(OperationResult<RevHeader> umsResult)
			{
				Type = umsResult.Type;
				Data = umsResult.Data;
				FailReason = umsResult.FailReason;
				MinutesToWait = umsResult.MinutesToWait;
				_ErrorMessage = UmsResultManager.GetShortErrorMessage(umsResult.FailReason);
			}

			public string ErrorMessage
			{
				get { return _ErrorMessage; }
			}

			public static DownloadBlobResult GetSuccessful(RevHeader header)
			{
				return new DownloadBlobResult {Data = header, Type = ResultType.Successful};
			}

			public static DownloadBlobResult GetFailed(string errorMessage, UmsFailReason failReason, int minutesToWait)
			{
				return new DownloadBlobResult { _ErrorMessage = errorMessage, FailReason = failReason, MinutesToWait = minutesToWait, Type = ResultType.Failed };
			}
			public static DownloadBlobResult GetFailed(UmsFailReason failReason, int minutesToWait)
			{
				var message = UmsResultManager.GetShortErrorMessage(failReason);
				return new DownloadBlobResult { _ErrorMessage = message, FailReason = failReason, MinutesToWait = minutesToWait, Type = ResultType.Failed };
			}
		}

		/// <summary>
		/// Stops the current worker thread, if any, without setting State to Cancelled, so
		/// DownloadBlob doesn't delete the partial file.
		/// </summary>
		public void Abort()
		{
			if (_WorkingThread != null)
			{
				_WorkingThread.Abort();
			}
		}
	}
}

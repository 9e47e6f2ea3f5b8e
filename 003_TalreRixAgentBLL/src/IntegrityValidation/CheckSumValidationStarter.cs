/*
 * Validates backup revisions one at a time. It takes the first revision without checksums from the
 * checksum worker, locks its database through the collector, and reads the revision header from
 * the file. It then recalculates checksums and compares the original one with the value stored in
 * the header. The result goes back through the worker as ok, corrupted, absent or error, and is
 * also recorded in the event table, the error manager and the GUI state. The lock collector may be
 * null, in which case the backup check and the locking are skipped.
 */
using System;
using System.IO;
using System.Threading;
using TalreRix.AgentBLL.BackupDB;
using TalreRix.AgentBLL.DalFactories;
using TalreRix.AgentBLL.DalFactories.SpecificWorkers;
using TalreRix.RepositoryBLL;
using AppInfo = TalreRix.RepositoryBLL.AppInfo;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.Services;
using TalreRix.RepositoryBLL.Utils;
using TalreRix.SharedLocalBLL;
using TalreRix.SharedLocalBLL.BackupDB.Integrity;
using TalreRix.SharedLocalBLL.DAL;

namespace TalreRix.AgentBLL.IntegrityValidation
{
	public class CheckSumValidationStarter : BaseOperationExecutor
	{
		/// <summary>
		/// Holds the day of the last "no revisions" message, so that message is logged at most once
		/// per calendar day.
		/// </summary>
		private DateTime LastInformActivityDate = DateTime.MinValue;
		private readonly IErrorManager _ErrorManager;
		private readonly LockedDbInfoCollector _LockedDbInfoCollector;
		private readonly ISdfChecksumWorker _SdfChecksumWorker;
		private readonly EventInfoDbFactory _ErrorTable;

		public string ProcessedFileName { get; private set; }

		public CheckSumValidationStarter(IErrorManager errorManager, LockedDbInfoCollector lockedDbInfoCollector, ISdfChecksumWorker sdfChecksumWorker, EventInfoDbFactory errorTable)
		{
			_LockedDbInfoCollector = lockedDbInfoCollector;
			_ErrorManager = errorManager;
			_SdfChecksumWorker = sdfChecksumWorker;
			_ErrorTable = errorTable;
		}

		/// <summary>
		/// Validates at most one revision per call: ExecuteNextAfterPause when a backup is running, nothing is
		/// pending, the lock fails, the checksum mismatches or an error occurs; ExecuteNextWithoutPause only after
		/// a successful validation.
		/// </summary>
		public override SubsequentAction Execute()
		{
			if(_LockedDbInfoCollector != null)
			{
				var needStop = _LockedDbInfoCollector.IsNowBackuping();
				if(needStop)
					return SubsequentAction.ExecuteNextAfterPause;
			}

			var revisionInfo = _SdfChecksumWorker.GetFirstRevisionWithoutChecksums();
			if(revisionInfo == null)
			{
				// The first idle call on a new day logs the message and stores today's date, and
				// later idle calls that day skip logging.
				if(DateTime.Today > LastInformActivityDate)
				{
					_ErrorManager.Log("There are no revisions to validate.");
					LastInformActivityDate = DateTime.Today;
				}
				return SubsequentAction.ExecuteNextAfterPause;
			}

			long checkSum;
			string message = null;
			var needUnlock = true;
			try
			{
				ProcessedFileName = revisionInfo.FileName;
				if(_LockedDbInfoCollector != null)
				{
					// The same arguments go to ReleaseDb in the finally block, so the lock and the
					// release must stay matched.
					var lockReason = _LockedDbInfoCollector.OccupyDb(-2, revisionInfo.Instance, revisionInfo.Database, revisionInfo.FileName, ThreadType.Verification);
					if(lockReason != LockFailReason.Empty)
						return SubsequentAction.ExecuteNextAfterPause;
				}

				_ErrorManager.Log("Started validation of the {0} revision created on {1} of the {2}.{3} database", revisionInfo.Guid, revisionInfo.StartCreateTS.Local, revisionInfo.Instance, revisionInfo.Database);

				int revisionID;
				RepositoryBLL.RepoSections.RevHeader revHeader;
				// The revision is looked up by Guid in its file, and only its ID and header
				// outlive the viewer. A missing revision throws RevisionNotFoundException, which
				// the catch below turns into a warning event.
				using(var dbViewer = new DbViewer(revisionInfo.FileName, _ErrorManager))
				{
					var revision = dbViewer.GetRevision(revisionInfo.Guid);
					if(revision == null)
						throw new RevisionNotFoundException(revisionInfo.FileName, revisionInfo.StartCreateTS.Local);

					revisionID = revision.ID;
					revHeader = dbViewer.GetRevisionInfo(revision.Offset);
				}

				var cpuMax = _SdfChecksumWorker.GetMaxCpuUsage();
				using(var checksumCalculator = CheckSumsCalculatorFactory.GetCalculator(revisionID, revisionInfo.FileName, _ErrorManager, revisionInfo.PassPhrase, revHeader, cpuMax))
				{
					checksumCalculator.Calculate();

					var origChecksum = checksumCalculator.GetOriginalCheckSum();
					// A nonzero result means the recalculated original checksum differs from the
					// one stored in the revision header.
					var comparison = ByteArray.CompareBytes(origChecksum, revHeader.OriginalBackupCheckSum);
					var calculator = checksumCalculator as FullRevisionCheckSumCalculator;
					if(calculator != null)
						_ErrorManager.Log(calculator.GetDebugInfo());
					if(comparison != 0)
					{
						//saving is used for manual comparison to speed up debugging
						if(RegistryWorker.Instance.InternalVariables.SaveCorruptedFile)
						{
							try
							{
								var backupFileName = Path.Combine(AppInfo.AppLogFolder, string.Format("{0}_corrupted.log", revisionInfo.Guid));
								File.Copy(revisionInfo.FileName, backupFileName, true);
							}
							catch(Exception ex)
							{
								_ErrorManager.AddError(ex);
							}
						}

						// On a mismatch, this revision and the ones after it are marked corrupted
						// and an Error event is raised. The collector is told, and the method
						// pauses without storing an encrypted checksum.
						_SdfChecksumWorker.MarkRevisionAndFollowedAsCorrupted(revisionInfo);
						RegisterEvent(EventId.RevisionCorrupted, revisionInfo, null, EventsType.Error);
						if(_LockedDbInfoCollector != null)
							_LockedDbInfoCollector.InformAboutCorruptedRevision(revisionInfo);
						return SubsequentAction.ExecuteNextAfterPause;
					}

					// The first eight bytes of the encrypted checksum are read as an Int64. A null
					// or empty array gives 0, which is logged as an error but still saved with
					// status Ok.
					var checkSumEnc = checksumCalculator.GetEncryptedCheckSum();
					if(checkSumEnc == null || checkSumEnc.Length == 0)
						checkSum = 0;
					else
						checkSum = BitConverter.ToInt64(checkSumEnc, 0);

					revisionInfo.ChecksumEnc = checkSum;
					if(checkSum == 0)
						_ErrorManager.AddError("Revision {0}: checksumEnc = 0", revisionInfo.Guid);
				}
			}
			catch(ThreadAbortException)
			{
				// A thread abort returns without marking the revision, so it stays pending, while
				// the finally block still releases the lock.
				return SubsequentAction.ExecuteNextAfterPause;
			}
			catch(Exception ex)
			{
				_ErrorManager.AddError(ex);
				checkSum = -1;
				message = GetMessageFromException(ex, revisionInfo);
				// A missing file marks this revision and the ones after it as absent. Any other
				// exception marks only this Guid as an error on validation.
				if(ex is FileNotFoundException)
					_SdfChecksumWorker.MarkRevisionAndFollowedAsAbsent(revisionInfo);
				else
					_SdfChecksumWorker.MarkAsErrorOnValidation(revisionInfo.Guid);

				RegisterEvent(EventId.ValidationFileCheckern, revisionInfo, message, EventsType.Warning);
				return SubsequentAction.ExecuteNextAfterPause;
			}
			finally
			{
				if(needUnlock && _LockedDbInfoCollector != null)
					_LockedDbInfoCollector.ReleaseDb(-2, revisionInfo.Instance, revisionInfo.Database, revisionInfo.FileName, ThreadType.Verification);
			}

			_ErrorManager.Log("Revision was validated successfully");
			// This is reached only after the checksums matched and no exception occurred.
			_SdfChecksumWorker.SetRevisionChecksum(revisionInfo.Guid, ValidationStatus.Ok, checkSum);
			RegisterEvent(EventId.ValidationOk, revisionInfo, message, EventsType.Info);
			return SubsequentAction.ExecuteNextWithoutPause;
		}

		/// <summary>
		/// Builds the event text for a missing file, or for a revision absent from its file,
		/// falling back to the revision's file name when the exception carries none. Anything else
		/// gets a generic internal error text that includes the numeric event id.
		/// </summary>
		private string GetMessageFromException(Exception ex, LocalRevisionInfo revisionInfo)
		{
			var notFoundEx = ex as FileNotFoundException;
			var revisionNotFoundEx = ex as RevisionNotFoundException;

			if(notFoundEx != null)
				return string.Format("The '{0}' file was not found.", revisionInfo.FileName);

			if(revisionNotFoundEx != null)
			{
				var fileName = revisionNotFoundEx.FileName;
				if(string.IsNullOrEmpty(fileName))
					fileName = revisionInfo.FileName;

				return string.Format("{0} database backup created on {1} was not found in the {2} file.", revisionInfo.Database, revisionInfo.StartCreateTS.Local, fileName);
			}

			return string.Format("{0} internal error {1}: {2}", AppInfo.ShortName, (int)EventId.ValidationFileCheckern, ex.Message);
		}

		private void RegisterEvent(EventId eventId, LocalRevisionInfo revision, string message, EventsType errorLevel)
		{
			try
			{
				var evInfo = new EventsInfo
				{
					EventId = eventId,
					Message = message,
					RevisionId = revision.Id,
					Revision = revision,
					Date = new DateTimeController(DateTime.Now),
					Action = ActionType.Validate,
					Severity = errorLevel
				};
				_ErrorTable.RegisterEvent(evInfo);
				// The caller's message is replaced by the formatted event message, and that is
				// what reaches the log.
				message = evInfo.GetEventMessage();

				if(errorLevel == EventsType.Error)
					_ErrorManager.AddError(message);
				else
					_ErrorManager.Log(message);

				// The GUI state always carries NewRevision, and warnings and errors add Activity.
				EGuiState guiState = EGuiState.NewRevision;
				if(errorLevel != EventsType.Info)
					guiState |= EGuiState.Activity;
				ServiceManager.InstGuiStateSaver.SetGuiState(guiState);
			}
			catch(Exception ex)
			{
				// Failures while registering are logged and swallowed, so they never change the
				// result Execute returns.
				_ErrorManager.AddError(ex);
			}
		}
	}
}

/*
 * Uploads one revision in a fixed order: first the backup data sections through the section sender
 * from UploadLocationProxy, then a signature check of the local fragment table. After that come
 * the Fragments, Chains and HashList metadata files, and finally a commit. A PrepareUploadResult
 * from an earlier attempt lets the upload resume: DetectNeedUpload compares each step with the
 * section where that attempt stopped and skips steps already sent, and CreatePresenterForData
 * restarts the data at the stored chunk and fragment. SendData must run first, since it sets
 * _DataSender, which SendMetadata uses. After a successful commit the hashes file is copied to the
 * cloud hash list path.
 */
using System;
using System.IO;
using TalreRix.StorageSharedTypes;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.Utils;
using TalreRix.AgentBLL.DAL;
using TalreRix.AgentBLL.Uploading.DataSending;

namespace TalreRix.AgentBLL.Uploading
{
	public class RevisionDataSender: BaseRevisionSender
		
	{
		/// <summary>
		/// Target path that EndProcess overwrites with the uploaded hashes file after a successful
		/// commit.
		/// </summary>
		private readonly string CloudHashListFile;
		/// <summary>
		/// Supplies the local fragments, chains and hashes files and the temporary directory that
		/// DropTempFiles deletes.
		/// </summary>
		private readonly FilesForUpload _FilesForUpload;

		public RevisionDataSender(IErrorManager errorManager, SettingsStorage settingsStorage, IUploadLocationProxy uploadLocationProxy, string hashListFile, string passPhraseOnFly, FilesForUpload filesForUpload)
			:base(errorManager, settingsStorage, uploadLocationProxy, passPhraseOnFly)
		{
			CloudHashListFile = hashListFile;
			_FilesForUpload = filesForUpload;
		}

		
		public OperationResult SendData(string storageFile, IFragmentReaderGetter getter,Guid revisionId, StorageSharedTypes.PrepareUploadResult state)
		{
			// A new section sender is obtained on every SendData call and kept in the inherited
			// field for SendDataSections and SendMetadata.
			_DataSender = UploadLocationProxy.CreateSectionSender();

			UploadStartData();

			// Starting from success lets the metadata steps run when the data sections are skipped
			// on resume.
			OperationResult result = RepoResultFactory.GetSuccess();
			// A null state means a fresh upload, and every section is sent.
			if (state==null || DetectNeedUpload(TransmittedSectionType.BackupData, state.Section))
			{
				result = SendDataSections(storageFile, getter, revisionId, state);
				if (result.Type == ResultType.Fail)
				{
					_ErrorManager.Log("SendDataSections-result:type-{0}, reaction-{1}, reason-{2}", result.Type, result.FaultReaction, result.FailReason);
					return result;
				}
			}

			// One 64 KB buffer is shared by the presenters of all three metadata files.
			byte[] buffer = new byte[65536];
			string fragmentsFileName = _FilesForUpload.FragmentsFile;

			// проверка подписи
			bool isCorrectSign = true;
			try
			{
				// An unsigned or bad fragment table stops the upload before any metadata is sent.
				// FaultReaction.ReplayFromStart with 0 minutes means no retry wait.
				isCorrectSign = IntegrityChecker.CheckSignedFile(fragmentsFileName, _ErrorManager, false);
				if (!isCorrectSign)
				{
					string errorMsg = string.Format("Fragment table {0}, 0x01", fragmentsFileName);
					_ErrorManager.AddError(errorMsg);
				}
			}
			catch (Exception exc)
			{
				// An exception during the check counts as a bad signature and is recorded with a
				// different marker.
				isCorrectSign = false;
				string msg = String.Format("Fragment table {0}, 0x02", fragmentsFileName);
				_ErrorManager.AddError(exc, msg);
			}

			if (!isCorrectSign)
				return RepoResultFactory.GetFailed(FaultReaction.ReplayFromStart, 0);

			// The current result is passed along, so each metadata step returns at once if an
			// earlier one failed.
			result = SendAllMetadata(state, result, buffer, fragmentsFileName);
			if (result.Type == ResultType.Fail)
				return result;

			// The hash list is copied to the cloud path only after the commit succeeds; a failed
			// commit result is returned without the copy.
			result = UploadLocationProxy.CommitRevision();
			if (result.Type == ResultType.Success)
				EndProcess();

			return result;
		}

		protected virtual void EndProcess()
		{
			// Creates the target's directory if needed and overwrites any existing cloud hash
			// list.
			string tmpPath = Path.GetDirectoryName(CloudHashListFile);
			if (!Directory.Exists(tmpPath))
				Directory.CreateDirectory(tmpPath);

			File.Copy(_FilesForUpload.HashesFile, CloudHashListFile, true);
		}

		/// <summary>
		/// Hook that runs after the section sender is created and before any data is sent; it is
		/// empty here.
		/// </summary>
		protected virtual void UploadStartData()
		{
			//do nothing
		}

		public override void DropTempFiles()
		{
			_FilesForUpload.DeleteDir();
		}

		/// <summary>
		/// Sends Fragments, Chains and HashList in that order and stops at the first failure,
		/// logging which step failed.
		/// </summary>
		protected virtual OperationResult SendAllMetadata(StorageSharedTypes.PrepareUploadResult state, OperationResult oResult, byte[] buffer, string fragmentsFileName)
		{
			oResult = SendMetadata(buffer, fragmentsFileName, TransmittedSectionType.Fragments, oResult, state);
			if (oResult.Type == ResultType.Fail)
			{
				_ErrorManager.Log("SendFragments-result:type-{0}, reaction-{1}, reason-{2}", oResult.Type, oResult.FaultReaction, oResult.FailReason);
				return oResult;
			}

			oResult = SendMetadata(buffer, _FilesForUpload.ChainsFile, TransmittedSectionType.Chains, oResult, state);
			if (oResult.Type == ResultType.Fail)
			{
				_ErrorManager.Log("SendChains-result:type-{0}, reaction-{1}, reason-{2}", oResult.Type, oResult.FaultReaction, oResult.FailReason);
				return oResult;
			}

			oResult = SendMetadata(buffer, _FilesForUpload.HashesFile, TransmittedSectionType.HashList, oResult, state);
			if (oResult.Type == ResultType.Fail)
			{
				_ErrorManager.Log("HashList-result:type-{0}, reaction-{1}, reason-{2}", oResult.Type, oResult.FaultReaction, oResult.FailReason);
				return oResult;
			}
			return oResult;
		}

		private OperationResult SendDataSections(string storageFile, IFragmentReaderGetter getter, Guid revisionId, StorageSharedTypes.PrepareUploadResult state)
		{
			// The accumulator is given the fragments file, the same file that SendData later
			// signature-checks and sends as the Fragments section.
			var acc = new FragmentsAccumulator(_FilesForUpload.FragmentsFile, _ErrorManager);
			var dataTransformer = GetDataTransformer(storageFile);
			using( IDataForSendingPresenter presenter = CreatePresenterForData(getter, state))
			{
				var rStatus = _DataSender.UploadData(presenter, acc, dataTransformer);
				return rStatus;
			}
		}

		private IDataForSendingPresenter CreatePresenterForData(IFragmentReaderGetter getter, StorageSharedTypes.PrepareUploadResult state)
		{
			// GetSectionIndex throws NotSupportedException for any non-data section; SendData only
			// reaches here when the stored section is not Fragments, Chains, HashList or Finish.
			int chunkIndex;
			int fragmentIndex;
			// Only an InProgressCurrent state resumes mid-way. Any other status restarts from the beginning.
			if (state!=null && state.Status==UploadStatus.InProgressCurrent)
			{
				// Resume positions in the state are 1-based, while the presenter wants 0-based
				// ones. For example, Section=BackupData (index 2) and ChunkIndex=3 resume at chunk 1,
				// fragment 2.
				chunkIndex = GetSectionIndex(state.Section) - 1;//нумерация в state начинается с 1
				fragmentIndex = state.ChunkIndex - 1;
			}
			else
			{
				chunkIndex = 0;
				fragmentIndex = 0;
			}
			return new SectionDataPresenter(getter, chunkIndex, fragmentIndex, _ErrorManager);
		}

		/// <summary>
		/// Returns false when errorSection lies later in the upload order (Data sections &lt;
		/// Fragments &lt; Chains &lt; HashList &lt; Finish) than currentSection. Such a
		/// section was already sent and is skipped on resume.
		/// </summary>
		private bool DetectNeedUpload(TransmittedSectionType currentSection, TransmittedSectionType errorSection)
		{
			// SendData passes BackupData as currentSection for all data sections together, and any
			// currentSection not listed, such as Finish, is always sent.
			switch (currentSection)
			{
				case TransmittedSectionType.BackupMetadata:
				case TransmittedSectionType.BackupData:
				case TransmittedSectionType.BackupFilestreamMetadata:
				case TransmittedSectionType.BackupFilestreamData:
				case TransmittedSectionType.BackupLogAndMetadata:
					if (errorSection == TransmittedSectionType.Fragments
					    || errorSection == TransmittedSectionType.Chains
					    || errorSection == TransmittedSectionType.HashList
					    || errorSection == TransmittedSectionType.Finish)
						return false;
					return true;
				case TransmittedSectionType.Fragments:
					if (errorSection == TransmittedSectionType.Chains
						|| errorSection == TransmittedSectionType.HashList
						|| errorSection == TransmittedSectionType.Finish)
						return false;
					return true;
				case TransmittedSectionType.Chains:
					if (errorSection == TransmittedSectionType.HashList
						|| errorSection == TransmittedSectionType.Finish)
						return false;
					return true;
				case TransmittedSectionType.HashList:
					if (errorSection == TransmittedSectionType.Finish)
						return false;
					return true;
				default:
					return true;
			}
		}

		protected OperationResult SendMetadata(byte[] buffer, string fileName, TransmittedSectionType sectionType, OperationResult result, StorageSharedTypes.PrepareUploadResult state)
		{
			// The skip check comes before the failure check, so a section already sent returns the
			// incoming result unchanged, whether it failed or not.
			if (state!=null && !DetectNeedUpload(sectionType, state.Section))
			{
				// do nothing
				return result;
			}
			
			if (result.Type == ResultType.Fail)
				return result;

			using(MetadataPresenter presenter = CreatePresenterForMetadata(buffer, fileName, sectionType, state))
			{
				// A presenter that failed to initialise gives a replay-from-start failure with no
				// wait.
				if (presenter == null)
					return RepoResultFactory.GetFailed(FaultReaction.ReplayFromStart, 0); 
				
				// Metadata is sent without an accumulator or data transformer, unlike the data
				// sections.
				var rStatus = _DataSender.UploadData(presenter, null, null);
				return rStatus;
			}
		}

		private MetadataPresenter CreatePresenterForMetadata(byte[] buffer, string fileName, TransmittedSectionType sectionType, StorageSharedTypes.PrepareUploadResult state)
		{
			var presenter = new MetadataPresenter();
			// Init reports a problem as a non-empty message; the presenter is then disposed here,
			// and the null return tells SendMetadata to fail.
			var err = presenter.Init(buffer, fileName, state, sectionType, true);
			if (!String.IsNullOrEmpty(err))
			{
				_ErrorManager.AddError(err);
				presenter.Dispose();
				return null;
			}
			return presenter;
		}

		/// <summary>
		/// Inverse of GetSectionIndex for the 1-based data section numbers 1 to 5; any other number
		/// throws NotSupportedException with that number as its message.
		/// </summary>
		public static TransmittedSectionType GetSectionType(int sectionIndex)
		{
			switch(sectionIndex)
			{
				case 1:	return TransmittedSectionType.BackupMetadata;
				case 2: return TransmittedSectionType.BackupData;
                case 3: return TransmittedSectionType.BackupFilestreamMetadata;
                case 4: return TransmittedSectionType.BackupFilestreamData;
                case 5: return TransmittedSectionType.BackupLogAndMetadata;
					default: throw new NotSupportedException(sectionIndex.ToString());
			}
		}

		/// <summary>
		/// Maps the five data sections to 1 to 5, for example BackupFilestreamData gives 4;
		/// Fragments, Chains, HashList, Finish and any other value throw.
		/// </summary>
		public static int GetSectionIndex(TransmittedSectionType sectionType)
		{
			switch(sectionType)
			{
				case TransmittedSectionType.BackupMetadata:
					return 1;
				case TransmittedSectionType.BackupData:
					return 2;
				case TransmittedSectionType.BackupFilestreamMetadata:
					return 3;
				case TransmittedSectionType.BackupFilestreamData:
					return 4;
				case TransmittedSectionType.BackupLogAndMetadata:
					return 5;
				default: throw new NotSupportedException(sectionType.ToString());
			}
			
		}
	}
}

/*
 * For a requested revision in an open storage file, finds the chain of earlier revisions it
 * depends on and hands each one to ProcessRevision. Resolve picks one of three routes. A file
 * holding a single revision has the other files in its folder searched for predecessors. A
 * multi-revision file whose revision has no predecessor id is walked by list order and backup
 * type. Otherwise, PrevRevisionId links are followed within the current file. The subclasses
 * insert each result at index 0, so their lists end up in reverse processing order. ErrorMessage
 * is set only when a needed predecessor can't be found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TalreRix.RepositoryBLL.Domain;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.RepoSections;
using TalreRix.RepositoryBLL.Utils;
using TalreRix.StorageSharedTypes;

namespace TalreRix.RepositoryBLL
{
	public abstract class RevChainResolver
	{
		#region Fields (2)

		protected readonly DbViewer Viewer;
		protected readonly IErrorManager _ErrorManager;

		#endregion Fields

		#region Constructors (1)

		public RevChainResolver(IErrorManager errorManager, DbViewer viewer)
		{
			_ErrorManager = errorManager;
			Viewer = viewer;
		}

		#endregion Constructors

		#region Properties (3)

		/// <summary>
		/// When true, viewers opened on other files are disposed right after their revision is
		/// processed. The constructor's viewer is never disposed here.
		/// </summary>
		protected abstract bool DisposeViewer { get; }

		public string ErrorMessage { get; protected set; }

		/// <summary>
		/// Controls whether Stream-stored single revisions trigger a folder search, and whether
		/// link-following stops at a transaction-log revision.
		/// </summary>
		protected abstract bool AllFragmentedRevIsRequired { get; }

		#endregion Properties

		#region Methods (6)

		// Public Methods (1) 

		public string Resolve(Guid revisionId)
		{
			this.ErrorMessage = string.Empty;
			StorageInfo fileHeader = Viewer.GetFileHeader();
			var revisions = Viewer.GetRevisions();

			Domain.Revision rev = revisions.Where(x => x.GUID == revisionId).FirstOrDefault();
			// An unknown revision or a missing header returns an empty message without processing
			// anything.
			if (rev == null)
			{
				return ErrorMessage;
			}

			RevHeader revHeader = Viewer.GetRevisionInfo(rev.Offset);
			if (revHeader == null)
			{
				return ErrorMessage;
			}

			if (fileHeader.SingleRevisionInFile)
			{
				this.ProcessRevision(Viewer, fileHeader, rev, revHeader);
				// ChangedFragments revisions are always followed back to their predecessor; Stream
				// revisions are followed only when AllFragmentedRevIsRequired is true.
				if ((revHeader.RevStorageType == RevStorageType.ChangedFragments) ||
					((revHeader.RevStorageType == RevStorageType.Stream) && AllFragmentedRevIsRequired))
				{
					this.ResolveOnFilesInFolder(fileHeader, revHeader.PrevRevisionId, revHeader.PrevRevisionBackupType, revHeader.PrevRevisionBackupCreationStartedUtc);
				}
			}
			else if (revHeader.RevStorageType != RevStorageType.AllFragments &&
					revHeader.PrevRevisionId == Guid.Empty)
			{
				ResolveInOneFileByOrder(fileHeader, revisions, rev.ID);
			}
			else
			{
				// Every revision maps to the current file, so the walk stays inside it. The walk
				// starts at the requested revision itself. ToDictionary throws if two revisions
				// share a GUID.
				Dictionary<Guid, string> guid_2_file = revisions.ToDictionary(x => x.GUID, x => Viewer.FileName);
				ResolveUsingRevisionId2File(revisionId, revHeader.RevBackupType, revHeader.StartBackupTime.Local, guid_2_file);
			}



			return ErrorMessage;
		}

		// Protected Methods (1) 

		protected abstract void ProcessRevision(DbViewer dbViewer, StorageInfo fileHeader, Revision revision, RevHeader revHeader);

		// Private Methods (4) 

		private void Inform_PrevRevWasNotFound(Guid wantedGuid, DateTime prevRevisionDateStartedUtc, RevBackupType backupType)
		{
			string message;

			// The wording with backup type and date needs both a known type and a start time after
			// DateTime.MinValue; otherwise only the GUID is named.
			if (prevRevisionDateStartedUtc > DateTime.MinValue && backupType != RevBackupType.Unknown)
			{
				string backupTypeString = StorageSharedEnumConvertor.RevBackupTypeToString(backupType).ToLower();

				message = String.Format("The {0} backup created on {1} cannot be found in the specified folder. This backup is required to restore the specified backup.",
					backupTypeString, prevRevisionDateStartedUtc.ToLocalTime());
			}
			else
			{
				message = String.Format("The backup with id {0} cannot be found in the specified folder. This backup is required to restore the specified backup.", wantedGuid);
			}
			this.ErrorMessage = message;
			_ErrorManager.Log(message);
		}

		private void ResolveInOneFileByOrder(StorageInfo fileHeader, List<Domain.Revision> revisions, int revisionId)
		{
			int revIdx = -1;
			// Scanning from the end means the last entry with the ID wins. With no match, revIdx
			// stays -1 and nothing is processed.
			for (int i = revisions.Count - 1; i >= 0; i--)
			{
				if (revisions[i].ID == revisionId)
				{
					revIdx = i;
					break;
				}
			}


			// Phase 1 processes the target and the revisions before it while they are Full
			// backups. It stops, without processing, at the first revision of another type.
			while (revIdx >= 0)
			{
				Domain.Revision revision = revisions[revIdx];
				RevHeader revHeader = Viewer.GetRevisionInfo(revisions[revIdx].GUID);
				if (revHeader.RevBackupType != RevBackupType.Full)
				{
					break;
				}
				ProcessRevision(Viewer, fileHeader, revision, revHeader);
				revIdx--;
			}

			// Phase 2 searches back for a Differential and processes it, leaving revIdx on it;
			// phase 3 then skips it because it is not a log. A TransactionLog ends this search
			// unprocessed so that phase 3 handles it.
			while (revIdx >= 0)
			{
				Domain.Revision revision = revisions[revIdx];
				RevHeader revHeader = Viewer.GetRevisionInfo(revisions[revIdx].GUID);
				if (revHeader.RevBackupType == RevBackupType.TransactionLog)
				{
					break;
				}
				if (revHeader.RevBackupType == RevBackupType.Differential)
				{
					ProcessRevision(Viewer, fileHeader, revision, revHeader);
					break;
				}
				revIdx--;
			}

			// Phase 3 processes every TransactionLog from revIdx down to index 0. For [Full,
			// Differential, Log, Log] with the target at index 3, phases 1 and 2 stop at once and
			// phase 3 processes indexes 3 and 2.
			while (revIdx >= 0)
			{
				Domain.Revision revision = revisions[revIdx];
				RevHeader revHeader = Viewer.GetRevisionInfo(revisions[revIdx].GUID);
				if (revHeader.RevBackupType == RevBackupType.TransactionLog)
				{
					ProcessRevision(Viewer, fileHeader, revision, revHeader);
				}
				revIdx--;
			}
		}


		/// <summary>
		/// Should be used if few TALRERIX files are used to store few backup sets
		/// </summary>
		private void ResolveOnFilesInFolder(StorageInfo storageInfo, Guid wantedRevGuid, RevBackupType wantedBackupType, DateTime wantedBackupCreationStartedUtc)
		{
			string folder = System.IO.Path.GetDirectoryName(Viewer.FileName);
			System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(folder);
			System.IO.FileInfo[] files = di.GetFiles("*.*", System.IO.SearchOption.TopDirectoryOnly);

			Dictionary<Guid, string> guid_2_files = new Dictionary<Guid, string>();
			byte[] key = new byte[] { (byte)'S', (byte)'I' };

			foreach (System.IO.FileInfo fi in files)
			{
				// Ignore hidden, system and temporary files
				if ((fi.Attributes & (System.IO.FileAttributes.Hidden |
					System.IO.FileAttributes.System | System.IO.FileAttributes.Temporary)) != 0)
				{
					continue;
				}
				string filename = fi.FullName;
				// ignore current file
				if (string.Compare(filename, Viewer.FileName, true) == 0)
				{
					continue;
				}

				try
				{
					using (System.IO.BinaryReader br = StreamCreator.GetBinaryReader(filename))
					{
						byte[] data = br.ReadBytes(2);
						if (ByteArray.CompareBytes(data, key) != 0)
						{
							continue;
						}
						using (DbViewer talreRixFile = new DbViewer(br, _ErrorManager))
						{
							StorageInfo fileInfo = talreRixFile.GetFileHeader();
							// Only files from the same database, instance and computer as the
							// current file are used.
							if (fileInfo.Database != storageInfo.Database ||
								fileInfo.Instance != storageInfo.Instance ||
								fileInfo.ComputerName != storageInfo.ComputerName)
							{
								continue;
							}
							var revisions = talreRixFile.GetRevisions();
							foreach (var rev in revisions)
							{
								RevHeader revision = talreRixFile.GetRevisionInfo(rev.Offset);
								// When several files hold the same revision GUID, the first file
								// enumerated is kept.
								if (!guid_2_files.ContainsKey(rev.GUID))
								{
									guid_2_files.Add(rev.GUID, filename);
								}
							}
						}
					}
				}
				catch (Exception ex)
				{
					// A failing file is logged with its path and error, and the scan continues
					// with the next file.
					string message = string.Format("{0}: {1}: {2}", fi.FullName, ex.GetType(), ex.Message);
					this._ErrorManager.Log(message);
				}
			}

			// The current file is not in this map, so only predecessors stored in other files can
			// be found.
			ResolveUsingRevisionId2File(wantedRevGuid, wantedBackupType, wantedBackupCreationStartedUtc, guid_2_files);

		}

		private void ResolveUsingRevisionId2File(Guid wantedRevGuid, RevBackupType wantedBackupType, DateTime wantedBackupCreationStartedUtc, Dictionary<Guid, string> guid_2_files)
		{
			bool found = true;
			RevHeader revision = null;
			// Each pass processes one revision and then moves to its predecessor. A Guid.Empty
			// predecessor ends the walk without error.
			while (wantedRevGuid != Guid.Empty)
			{
				if (!guid_2_files.ContainsKey(wantedRevGuid))
				{
					found = false;
					break;
				}
				string prevFile = guid_2_files[wantedRevGuid];
				bool isThis = string.Compare(Viewer.FileName, prevFile, true) == 0;

				DbViewer dbViewer;
				if (isThis)
				{
					dbViewer = Viewer;
				}
				else
				{
					dbViewer = new DbViewer(prevFile, _ErrorManager);
				}
				var rev = dbViewer.GetRevision(wantedRevGuid);
				if (rev == null)
				{
					found = false;
					break;
				}
				revision = dbViewer.GetRevisionInfo(rev.Offset);
				if (revision == null)
				{
					found = false;
					break;
				}
				var storageInfo = dbViewer.GetFileHeader();
				if (storageInfo == null)
				{
					found = false;
					break;
				}

				ProcessRevision(dbViewer, storageInfo, rev, revision);

				if (!isThis && this.DisposeViewer)
				{
					dbViewer.Dispose();
				}
				// The walk stops after an AllFragments revision, and also after a TransactionLog
				// when AllFragmentedRevIsRequired is false.
				if (revision.RevStorageType == RevStorageType.AllFragments ||
					((revision.RevBackupType == RevBackupType.TransactionLog) && this.AllFragmentedRevIsRequired == false))
				{
					break;
				}

				wantedRevGuid = revision.PrevRevisionId;
				// The predecessor's type and start time travel with its id so that a failed lookup
				// can describe it.
				wantedBackupType = revision.PrevRevisionBackupType;
				wantedBackupCreationStartedUtc = revision.PrevRevisionBackupCreationStartedUtc;
			}
			// Any failed lookup above leaves wantedRevGuid on the revision being sought, and the
			// message names that revision.
			if (!found)
			{
				Inform_PrevRevWasNotFound(wantedRevGuid, wantedBackupCreationStartedUtc, wantedBackupType);
			}


		}

		#endregion Methods
	}

	/// <summary>
	/// Pairs each revision with the viewer it came from. DisposeViewer is false because the results
	/// keep those viewers.
	/// </summary>
	public class DbViewerCollector : RevChainResolver
	{
		#region Properties (2)

		public List<Viewer_and_Revision> ResultList { get; private set; }

		protected override bool DisposeViewer
		{
			get { return false; }
		}

		#endregion Properties

		#region Constructors (1)

		public DbViewerCollector(IErrorManager errorManager, DbViewer viewer, List<Viewer_and_Revision> resultList)
			: base(errorManager, viewer)
		{
			this.ResultList = resultList;
		}

		#endregion Constructors
		protected override void ProcessRevision(DbViewer dbViewer, StorageInfo fileHeader, Revision revision, RevHeader revHeader)
		{
			this.ResultList.Insert(0,
				new Viewer_and_Revision
				{
					Revision = revision,
					Viewer = dbViewer
				});
		}


		protected override bool AllFragmentedRevIsRequired
		{
			get { return true; }
		}
	}
	/// <summary>
	/// Records file name, file header, revision and revision header for each link, and disposes
	/// viewers on other files after use.
	/// </summary>
	public class FileAndRevHeaderCollector : RevChainResolver
	{
		public readonly List<File_and_RevHeader> ResultList;
		public FileAndRevHeaderCollector(IErrorManager errorManager, DbViewer viewer)
			: base(errorManager, viewer)
		{
			ResultList = new List<File_and_RevHeader>();
		}

		protected override void ProcessRevision(DbViewer dbViewer, StorageInfo fileHeader, Revision revision, RevHeader revHeader)
		{
			this.ResultList.Insert(0,
				new File_and_RevHeader
				{
					FileName = dbViewer.FileName,
					FileHeader = fileHeader,
					Revision = revision,
					RevisionHeader = revHeader
				});
		}

		protected override bool DisposeViewer
		{
			get { return true; }
		}

		protected override bool AllFragmentedRevIsRequired
		{
			get { return true; }
		}
	}
	/// <summary>
	/// Builds restore entries from file name, revision ID and header; the caller chooses
	/// AllFragmentedRevIsRequired.
	/// </summary>
	public class RevListForRestoreResolver : RevChainResolver
	{
		#region Fields (1)

		private readonly bool _AllFragmentedRevIsRequired;

		#endregion Fields

		#region Properties (2)

		protected override bool AllFragmentedRevIsRequired
		{
			get { return _AllFragmentedRevIsRequired; }
		}
		protected override bool DisposeViewer
		{
			get { return true; }
		}

		public List<RevisionForRestore> ResultList { get; private set; }

		#endregion Properties

		#region Constructors (1)

		public RevListForRestoreResolver(IErrorManager errorManager,
			DbViewer viewer, List<RevisionForRestore> resultList, bool allFragmentedRevIsRequired)
			: base(errorManager, viewer)
		{
			this.ResultList = resultList;
			this._AllFragmentedRevIsRequired = allFragmentedRevIsRequired;
		}

		#endregion Constructors
		#region Methods (1)

		// Protected Methods (1) 

		protected override void ProcessRevision(DbViewer dbViewer, StorageInfo fileHeader, Revision revision, RevHeader revHeader)
		{
			RevisionForRestore rev = new RevisionForRestore(dbViewer.FileName,
				revision.ID,
				revHeader);
			this.ResultList.Insert(0, rev);
		}

		#endregion Methods
	}
}

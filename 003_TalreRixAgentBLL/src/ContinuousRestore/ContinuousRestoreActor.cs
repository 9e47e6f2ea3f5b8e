/*
 * Runs one scheduled restore task, and Task.SourceType decides how. For a local folder, Execute
 * asks the file system digger for revision files, hands each one to LocalFilesRestoreActor, and
 * reports each restored file's write time back to the digger. For a cloud source, Execute hands
 * off to ContinuousDownloadActor; its downloaded-revision event starts the restore, and failed
 * downloads or failed restores are registered as error events. The constructor wires these parts
 * together and ends with UpdateTask, which is also the path for later task changes. The returned
 * SubsequentAction tells the caller whether to run again at once or after a pause.
 */
using System;
using System.Data.SqlServerCe;
using System.IO;
using CloudBLL.BLL;
using TalreRix.AgentBLL.DAL;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.ErrorListeners;
using TalreRix.RepositoryBLL.Interfaces;
using ErrorManager = TalreRix.RepositoryBLL.Interfaces.ErrorManager;
using TalreRix.RepositoryBLL.Services;
using TalreRix.SharedLocalBLL;
using TalreRix.SharedLocalBLL.Azure;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.SharedLocalBLL.Downloading;
using TalreRix.SharedLocalBLL.UmsLight;

namespace TalreRix.AgentBLL.ContinuousRestore
{
	public class ContinuousRestoreActor : BaseOperationExecutor
	{
		#region Properties

		/// <summary>
		/// Current task settings. UpdateTask replaces them, and ReassignDigger and Execute read
		/// them to choose the source path.
		/// </summary>
		public ScheduledRestoreTask Task { get; private set; }

		#endregion

		#region Internal Fields

		/// <summary>
		/// Created only for cloud sources; it is called before each revision download and after
		/// each restore.
		/// </summary>
		private readonly ScheduledRestoreCleaner Cleaner;

		/// <summary>
		/// Non-null only for local folder sources, and which implementation it holds depends on
		/// RestoreOnlyLast.
		/// </summary>
		private IFileSystemDigger FSDigger;

		private readonly IErrorManager _ErrorManager;

		private readonly IScheduledRestoreSdfAdapter SdfAdapter;

		private LocalFilesRestoreActor RestoreActor;

		private ContinuousDownloadActor DownloadActor;

		/// <summary>
		/// Shared by the restore actor and the download actor; GetLogForRevision reads its log.
		/// </summary>
		private ScheduledRestoreTaskSet TaskSet;

		private readonly SettingsStorage _Settings;

		#endregion

		#region Public Methods

		public ContinuousRestoreActor(ErrorManager errorManager_main, ErrorManager errorManager_restore,
			ErrorManager errorManager_download,
			SettingsStorage settings,
			IScheduledRestoreSdfAdapter sdfAdapter,
			ScheduledRestoreTask task)
		{
			_Settings = settings;
			SdfAdapter = sdfAdapter;
			_ErrorManager = errorManager_restore;
			Task = task;

			// Must come after the Task assignment above, because ReassignDigger reads Task to
			// choose the digger.
			ReassignDigger();

			// The same listener is passed to the task set here and to the cloud downloader below.
			var fs = new FlatSpyListener(true, "Command:");
			TaskSet = new ScheduledRestoreTaskSet(errorManager_main, fs, task.Id);

			RestoreActor = new LocalFilesRestoreActor(errorManager_restore, sdfAdapter, task, TaskSet);

			if (Task.SourceType == RevSourceType.Cloud)
			{
				var checker = new RevExistenceChecker(errorManager_download, sdfAdapter, Task.Id);
				var downlowdAdapter = new UmsDownloadAdapter(errorManager_download, settings, true);
				var downloader = new AzureRevDownloader(errorManager_download, fs,
					new AzureCore(errorManager_download), checker,
					downlowdAdapter, sdfAdapter.GetUmsConnectionSettings(),
					sdfAdapter.GetAgentId(), null) { NeedRename = false };

				DownloadActor = new ContinuousDownloadActor(errorManager_download,
					downlowdAdapter, sdfAdapter, checker, 
					downloader, task, TaskSet);
				// A successful download is restored at once inside this handler, and a failed
				// restore sets NeedPause on the event args. A failed download is recorded as an
				// error event with database id 0.
				DownloadActor.RevisionWasDownloaded += (sender, e) =>
				{
					if (e.Value.SuccessDownload)
					{
						var success = RestoreActor.RestoreRevision(e.Value.Filename, 
							e.Value.CloudRevision.RevisionId,
							e.Value.RestoreWholeChain);
						if (!success)
						{
							e.Value.NeedPause = true;
						}
					}
					else
					{
						_Settings.Events.RegisterError(EventsType.Error, ActionType.ScheduledRestore,
							EventId.RestoreProblems0,
							e.Value.ErrorMessage, 0, ErrorLinkType.Database, e.Value.TargetSqlServerName, e.Value.TargetDbName);
					}
				};

				Cleaner = new ScheduledRestoreCleaner(errorManager_main, sdfAdapter,
					task.Id);

				// Lets the cleaner act on each revision before it is downloaded.
				downloader.BeforeRevisionDownload += (sender, e) =>
				{
					Cleaner.BeforeRevisionDownload(e.Value);
				};

				// Every restore result, successful or not, goes to the cleaner first. Only
				// failures are also registered as error events, using the restored database's id.
				RestoreActor.RestoreCompleted += (sender, e) =>
				{
					Cleaner.AfterRevisionRestore(e.Value);
					if (!e.Value.Success)
					{
						_Settings.Events.RegisterError(EventsType.Error, ActionType.ScheduledRestore,
							EventId.RestoreProblems0,
							e.Value.ErrorMessage, 
							e.Value.RestoredDatabaseSdfId,
							ErrorLinkType.Database, e.Value.SqlServerName,
							e.Value.DatabaseName);
					}
				};
			}

			// Task is already set, so the RestoreOnlyLast comparison here is false and the digger
			// made above is kept. The call passes the task on to the download actor, the restore
			// actor and the digger.
			UpdateTask(task);
		}

		/// <summary>
		/// Disposes any current digger before replacing it. Only local folder sources get a digger:
		/// the only-last digger when RestoreOnlyLast is true, FileSystemDigger otherwise. Other
		/// sources leave FSDigger null.
		/// </summary>
		private void ReassignDigger()
		{
			if (FSDigger != null)
			{
				FSDigger.Dispose();
				FSDigger = null;
			}

			if (Task.SourceType == RevSourceType.LocalFolder)
			{
				if (Task.RestoreOnlyLast())
				{
					FSDigger = new FileSystemDigger_OnlyLast(_ErrorManager, Task);
				}
				else
				{
					FSDigger = new FileSystemDigger(_ErrorManager, SdfAdapter, Task);
				}
			}
		}

		public void UpdateTask(ScheduledRestoreTask task)
		{
			// Computed before Task is overwritten, because it compares the new task's
			// RestoreOnlyLast with the old task's.
			var needReassignDigger = Task == null || task.RestoreOnlyLast() != Task.RestoreOnlyLast();

			Task = task;

			if (DownloadActor != null)
			{
				// The download actor decides from the new task whether the current download has to
				// stop.
				var needStopDownload = DownloadActor.UpdateTask(task);
				
				if (needStopDownload)
				{
					DownloadActor.Stop();
				}
			}

			RestoreActor.UpdateTask(task);

			if (needReassignDigger)
			{
				ReassignDigger();	
			}

			// A newly made digger also receives the task, so its settings match the current ones.
			if (FSDigger != null)
			{
				FSDigger.UpdateTask(task);
			}
		}

		/// <summary>
		/// Any exception is registered as an instance-level error event, logged, and answered with
		/// a pause. The caller is also told to pause when no files are found or a file fails to
		/// restore.
		/// </summary>
		public override SubsequentAction Execute()
		{
			try
			{
				if (Task.SourceType == RevSourceType.LocalFolder)
				{
					var revFiles = FSDigger.GetRevisionFiles();
					if (revFiles.Count == 0)
					{
						_ErrorManager.Log("There are no backups for restore in {0}.", Task.GetLocalRevFolder());
						return SubsequentAction.ExecuteNextAfterPause;
					}

					foreach (FileInfo file in revFiles)
					{
						var info = RestoreActor.RestoreRevisionsFromFile(file);
						// A null result ends the loop. This file and the ones after it are not
						// recorded in the digger, so they can be offered again on a later run.
						if (info == null)
						{
							return SubsequentAction.ExecuteNextAfterPause;
						}
						// Records the file's write time under the returned server and database
						// names. The only-last digger then skips that database until a newer file
						// appears.
						FSDigger.UpdateLastFileWriteTimeUtc(info.Item1, info.Item2, file.LastWriteTimeUtc);
					}

					return SubsequentAction.ExecuteNextWithoutPause;

				}

				// Any source other than a local folder is handed to the download actor.
				return DownloadActor.Execute();
			}
			catch (Exception exc)
			{
				_Settings.Events.RegisterError(EventsType.Error, ActionType.ScheduledRestore,
					EventId.RestoreProblems0,
					exc.Message, 0, ErrorLinkType.Instance,
					Task.TargetConnectionSettings.Instance,
					Task.TargetDbNameTemplate);
				_ErrorManager.AddError(exc);
				return SubsequentAction.ExecuteNextAfterPause;
			}
		}

		/// <summary>
		/// Stops the base executor, any running download, and the digger.
		/// </summary>
		public override void Stop()
		{
			base.Stop();

			if (DownloadActor != null)
			{
				DownloadActor.Stop();
			}

			if (FSDigger != null)
			{
				FSDigger.Dispose();
			}
		}

		/// <summary>
		/// Returns the task set's full log only while it is working on the given revision, and an
		/// empty string otherwise.
		/// </summary>
		public string GetLogForRevision(Guid revisionId)
		{
			if (TaskSet != null)
			{
				if (TaskSet.RevisionId == revisionId)
				{
					return TaskSet.GetTotalLog();
				}
			}
			return string.Empty;
		}

		/// <summary>
		/// Asks the digger to forget its recorded dates; for the only-last digger, this makes every
		/// mapped file eligible again.
		/// </summary>
		public void ResetDigger()
		{
			if (FSDigger != null)
			{
				FSDigger.ResetDates();
			}
		}

		#endregion
	}
}

/*
 * Tracks only the most recently written backup file for each "instance.database" key in the task's
 * local revision folder. The first GetRevisionFiles call scans the folder and starts a
 * FileSystemWatcher; later calls only examine the paths the watcher reported since the previous
 * call. A second map, filled through UpdateLastFileWriteTimeUtc, holds the write time of the last
 * restored file for each key, so a key is returned again only when a newer file arrives.
 * UpdateTask with a different folder, or Dispose, makes the next call rescan from scratch.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CloudBLL;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.Utils;
using TalreRix.SharedLocalBLL.DAL;
using UmsForAgent;

namespace TalreRix.AgentBLL.ContinuousRestore
{
	public class FileSystemDigger_OnlyLast : IFileSystemDigger
	{
		#region Internal Fields

		private readonly IErrorManager _ErrorManager;

		private ScheduledRestoreTask Task;

		/// <summary>
		/// Newest file seen for each key; null means the folder has to be rescanned.
		/// </summary>
		private Dictionary<string, FileInfo> Map;

		/// <summary>
		/// Write time of the last restored file for each key.
		/// </summary>
		private Dictionary<string, DateTime> MapWasRestored;

		private FileSystemWatcher FsWatcher;

		/// <summary>
		/// Full paths reported by the watcher. The watcher's threads fill it and GetRevisionFiles
		/// drains it, so both sides lock it.
		/// </summary>
		private readonly HashSet<string> PendingFiles;

		#endregion

		#region Public Methods

		public FileSystemDigger_OnlyLast(IErrorManager errorManager, ScheduledRestoreTask task)
		{
			_ErrorManager = errorManager;
			Task = task;
			PendingFiles = new HashSet<string>();
		}

		public List<FileInfo> GetRevisionFiles()
		{
			var locFolder = Task.GetLocalRevFolder();

			if (Map == null)
			{
				Map = new Dictionary<string, FileInfo>();

				if (MapWasRestored == null)
				{
					MapWasRestored = new Dictionary<string, DateTime>();
				}

				var subFRev = (Task.IncludeSubfolders ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);
				var files = new DirectoryInfo(locFolder)
					.GetFiles("*." + AppInfo.Extension, subFRev).ToList();

				foreach (FileInfo fileInfo in files)
				{
					ProcessFileInfo(fileInfo);
				}
			}
			else
			{
				string[] flNames;
				// Copies and clears under the lock, so events that arrive during processing are
				// kept for the next call.
				lock (PendingFiles)
				{
					flNames = PendingFiles.ToArray();
					PendingFiles.Clear();
				}

				foreach (var flName in flNames)
				{
					try
					{
						// A reported path may no longer exist, for example after a rename; such
						// paths are skipped.
						if (File.Exists(flName))
						{
							var lastFileInfo = new FileInfo(flName);
							ProcessFileInfo(lastFileInfo);
						}
					}
					catch (Exception exc)
					{
						_ErrorManager.Log(exc.Message);
					}
				}
			}

			if (FsWatcher == null)
			{
				ReassignFileSystemWatcher(locFolder);	
			}

			// Example: if key "SRV.Sales" was restored from a file written at 10:00, it is skipped
			// while its mapped file still has that time. It is returned again once a file written
			// at 10:05 replaces it.
			return Map
				.Where(x => !MapWasRestored.ContainsKey(x.Key) 
					|| MapWasRestored[x.Key] < x.Value.LastWriteTimeUtc)
				.Select(x => x.Value)
				.ToList();
		}

		private void ReassignFileSystemWatcher(string folder)
		{

			if (FsWatcher != null)
			{
				FsWatcher.Dispose();
			}
			// IncludeSubdirectories follows the task setting, so changes in subfolders are
			// reported when the task includes them.
			FsWatcher = new FileSystemWatcher(folder);
			FsWatcher.IncludeSubdirectories = Task.IncludeSubfolders;
			// The watcher has no name filter, so every change is queued; ProcessFileInfo drops
			// files with other extensions.
			FsWatcher.Changed += FsWatcher_Updated;
			FsWatcher.Created += FsWatcher_Updated;
			FsWatcher.Renamed += FsWatcher_Updated;
			FsWatcher.EnableRaisingEvents = true;
		}

		private void FsWatcher_Updated(object sender, FileSystemEventArgs e)
		{
			_ErrorManager.Log("{0} {1}", e.Name, e.ChangeType);
			lock (PendingFiles)
			{
				PendingFiles.Add(e.FullPath);
			}
		}

		private void ProcessFileInfo(FileInfo fileInfo)
		{
			string key;
			try
			{
				// Case-insensitive extension check, needed because watcher paths are not filtered.
				if (string.Compare(fileInfo.Extension, "." + AppInfo.Extension, true) != 0)
				{
					return;
				}

				var success = IntegrityChecker.FileIsCompleted(fileInfo.FullName, _ErrorManager);
				if (!success)
				{
					return;
				}
				using (var binReader = StreamCreator.GetBinaryReader(fileInfo.FullName))
				using (var dbViewer = new DbViewer(binReader, _ErrorManager))
				{
					var fileHeader = dbViewer.GetFileHeader();
					if (fileHeader == null)//Error occurred
					{
						return;
					}
					key = fileHeader.Instance + "." + fileHeader.Database;
				}
			}
			catch
			{
				return;
			}

			FileInfo wasInfo;
			Map.TryGetValue(key, out wasInfo);
			// Keeps the existing entry when its write time is equal or newer, so a rescan or a
			// repeated event does not replace it.
			if (wasInfo == null
				|| wasInfo.LastWriteTimeUtc < fileInfo.LastWriteTimeUtc)
			{
				Map[key] = fileInfo;
			}
		}

		public void UpdateLastFileWriteTimeUtc(string sqlServerName, string databaseName, DateTime date)
		{
			var key = sqlServerName + "." + databaseName;
			MapWasRestored[key] = date;
		}

		public void ResetDates()
		{
			MapWasRestored.Clear();
		}

		public void UpdateTask(ScheduledRestoreTask task)
		{
			var locFolder = task.GetLocalRevFolder();

			var oldLocFolder = Task.GetLocalRevFolder();
			// Folder names are compared ignoring case; an unchanged folder keeps the maps and the
			// watcher.
			var needResetFSWatcher = string.Compare(locFolder, oldLocFolder, true) != 0;
			
			Task = task;
			if (needResetFSWatcher)
			{
				// Clearing both maps makes the next GetRevisionFiles rescan the new folder and
				// treat every file there as not yet restored.
				Map = null;
				MapWasRestored = null;
				ReassignFileSystemWatcher(locFolder);	
			}
		}

		public void Dispose()
		{
			if (FsWatcher != null)
			{
				FsWatcher.Dispose();
			}
			FsWatcher = null;
			Map = null;
		}

		#endregion
	}
}

/*
 * Builds a map from "instance.database" to the data-file description of the newest revision in the
 * task's local revision folder. GetDataFiles lists backup files with the app extension, oldest
 * write first. ProcessFileInfo reads each completed file's header and revision list, so later
 * files replace earlier entries for the same key.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.Utils;
using TalreRix.SharedLocalBLL.DAL;
using UmsForAgent;

namespace TalreRix.AgentBLL.ContinuousRestore
{
	public class DataFilesDigger
	{
		#region Internal Fields

		private readonly IErrorManager _ErrorManager;

		private ScheduledRestoreTask Task;

		#endregion

		#region Public Methods

		public DataFilesDigger(IErrorManager errorManager, ScheduledRestoreTask task)
		{
			_ErrorManager = errorManager;
			Task = task;
		}

		/// <summary>
		/// Searches subfolders only when the task includes them. An empty folder gives an empty
		/// map, and a missing folder makes GetFiles throw, which is not caught here.
		/// </summary>
		public Dictionary<string, DbDataFilesInfo> GetDataFiles()
		{
			var locFolder = Task.GetLocalRevFolder();
			var subFRev = (Task.IncludeSubfolders ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);
			var files = new DirectoryInfo(locFolder)
				.GetFiles("*." + AppInfo.Extension, subFRev).OrderBy(f => f.LastWriteTimeUtc).ToList();

			var map = new Dictionary<string, DbDataFilesInfo>();
			foreach (FileInfo fileInfo in files)
			{
				ProcessFileInfo(fileInfo, map);
			}

			return map;
		}

		/// <summary>
		/// Skips files that fail the integrity check, have no readable header or hold no revisions.
		/// Any exception also just skips the file, so one bad file does not stop the scan.
		/// </summary>
		private void ProcessFileInfo(FileInfo fileInfo, Dictionary<string, DbDataFilesInfo> map)
		{
			try
			{
				string key;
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
					// For example, instance "SRV" and database "Sales" give the key "SRV.Sales".
					key = fileHeader.Instance + "." + fileHeader.Database;

					var revisions = dbViewer.GetRevisions();
					if (revisions.Count > 0)
					{
						// The last revision in the list is taken as the newest. When several files
						// share a key, the most recently written file overwrites the others.
						var header = dbViewer.GetRevisionInfo(revisions[revisions.Count - 1].GUID);
						var filesXml = header.DatabaseFilesToXmlString();

						// DatabaseId stays 0 here; only the names and the files XML come from the
						// backup.
						var info = new DbDataFilesInfo
						{
							DatabaseId = 0,
							DatabaseName = fileHeader.Database,
							SqlServerName = fileHeader.Instance,
							DataFilesXml = filesXml
						};

						map[key] = info;
					}
				}
			}
			catch
			{
				return;
			}
		}

		#endregion
	}
}

/*
 * Finds backup files in a task's local revision folder that were written after a moving UTC
 * cutoff, so that each poll returns only newer files. GetRevisionFiles seeds the cutoff once from
 * the last restored revision date kept by the SDF adapter, then never lets it fall earlier than
 * the reviewed period before now. The cutoff moves only through UpdateLastFileWriteTimeUtc,
 * ResetDates or that clamp; listing files does not advance it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.SharedLocalBLL;
using TalreRix.SharedLocalBLL.DAL;

namespace TalreRix.AgentBLL.ContinuousRestore
{
    public class FileSystemDigger : IFileSystemDigger, IDisposable
    {
        private readonly IErrorManager _ErrorManager;
        private readonly IScheduledRestoreSdfAdapter _SdfAdapter;

        private ScheduledRestoreTask Task;

        /// <summary>
        /// Cutoff for file write times; DateTime.MinValue means it has not yet been loaded from the
        /// adapter.
        /// </summary>
        private DateTime LastFileWriteTimeUtc;

        public void UpdateLastFileWriteTimeUtc(string sqlServerName, string databaseName, DateTime date)
        {
            LastFileWriteTimeUtc = date;
        }
        /// <summary>
        /// Because 1900 is not MinValue, the next GetRevisionFiles skips the adapter lookup and the
        /// clamp lifts the cutoff to the start of the reviewed period.
        /// </summary>
        public void ResetDates()
        {
            LastFileWriteTimeUtc = new DateTime(1900, 1, 1);
        }

        public FileSystemDigger(IErrorManager errorManager, IScheduledRestoreSdfAdapter sdfAdapter, ScheduledRestoreTask task)
        {
            _ErrorManager = errorManager;
            _SdfAdapter = sdfAdapter;
            Task = task;

            LastFileWriteTimeUtc = DateTime.MinValue;
        }

        public List<FileInfo> GetRevisionFiles()
        {
            if (Task == null)
                throw new NullReferenceException("task");

            Task.CheckParameters();

            if (LastFileWriteTimeUtc == DateTime.MinValue)
            {
                LastFileWriteTimeUtc = _SdfAdapter.GetLastRestoredRevDateCreated(Task.Id);
                if (LastFileWriteTimeUtc != DateTime.MinValue)
                {
                    _ErrorManager.Log("Последнее восстановление было {0}", LastFileWriteTimeUtc);
                }
            }

            //На случай если локально последнее восстановление было вчера
            var lastWriteTimeToday = DateTime.UtcNow.Subtract(ScheduledRestoreConstants.ReviewedPeriod);
            if (LastFileWriteTimeUtc < lastWriteTimeToday)
            {
                _ErrorManager.Log("Будут восстановлены ревизии, созданные за последние 24 часа.");
                LastFileWriteTimeUtc = lastWriteTimeToday;
            }

            string localFolderName = Task.GetLocalRevFolder();
            //for local folder
            List<FileInfo> list = GetFilesInFolder(localFolderName, LastFileWriteTimeUtc);
            return list;
        }

        private List<FileInfo> GetFilesInFolder(string folder, DateTime fromDate)
        {
            SearchOption so = Task.IncludeSubfolders ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;

            // The comparison is strict, so a file written exactly at the cutoff is left out;
            // ascending write-time order lets callers handle older files first.
            var list = new DirectoryInfo(folder).
                GetFiles("*." + TalreRix.RepositoryBLL.AppInfo.Extension, so).
                Where(x => x.LastWriteTimeUtc > fromDate).
                OrderBy(x => x.LastWriteTimeUtc).ToList();
            return list;
        }

        public void UpdateTask(ScheduledRestoreTask task)
        {
            Task = task;
        }

        public void Dispose()
        {
        }
    }
}

/*
 * Deletes backup storage files beyond a schedule's retained backupset count, and prunes old
 * application log files. Clean asks LocalOldBackupsetFinder which files to drop. For each file it
 * runs a transaction that deletes the file from disk, registers an auto-delete event and marks the
 * revision offline. Failures for single files are collected and reported in one event log entry.
 * CleanLogs deletes log files older than a cutoff date, then removes subfolders left without
 * files, under a lock shared by all instances.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Diagnostics;
using System.IO;

using TalreRix.AgentBLL.DAL;
using TalreRix.AgentBLL.DalFactories.SpecificWorkers;
using TalreRix.AgentBLL.EventLogs;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Interfaces;

namespace TalreRix.AgentBLL.BackupDB.Scheduling
{
    internal class StorageFileCleaner
    {
        private readonly SettingsStorage _SettingsStorage;

        private readonly IErrorManager _ErrorManager;

        public StorageFileCleaner(SettingsStorage settingsStorage, IErrorManager errorManager)
        {
            _SettingsStorage = settingsStorage;
            _ErrorManager = errorManager;
        }

        public void Clean(int databaseId, TalreRix.SharedLocalBLL.DAL.ScheduleInfo schedule)
        {
            int storedBackupsetCount = schedule.StoredBackupsetCount;

            // Nothing is removed when storage recreation has no limit or when the retained
            // backupset count is zero or negative.
            if (schedule.StorageRecreationPeriod == TalreRix.SharedLocalBLL.DAL.TypeCreateNewStorageFile.NoLimit || storedBackupsetCount <= 0)
            {
                return;
            }

            bool validateIntegrity = _SettingsStorage.Configuration.ValidateIntegrity.GetValue();
            LocalOldBackupsetFinder localOldBackupsetFinder = new LocalOldBackupsetFinder(_SettingsStorage.Engine, _SettingsStorage.Revisions, validateIntegrity);

            List<TalreRix.SharedLocalBLL.DAL.RevFileInfoForDeletion> oldBackupsetFiles = localOldBackupsetFinder.GetOldBackupsetFiles(schedule.GroupId, databaseId, storedBackupsetCount);

            if (oldBackupsetFiles == null || oldBackupsetFiles.Count == 0)
            {
                return;
            }

            List<string> errors = new List<string>();

            MethodWithTransaction @object;

            foreach (TalreRix.SharedLocalBLL.DAL.RevFileInfoForDeletion oFileInfo in oldBackupsetFiles)
            {
                // Reset on each pass so that the null check below always builds a new delegate
                // bound to the current file.
                @object = null;

                try
                {
                    SyncCeEngine engine = _SettingsStorage.Engine;
                    if (@object == null)
                    {
                        // The file is deleted only if present, so a file already missing from disk
                        // still gets its event registered and its revision set offline. An
                        // exception from any step reaches the catch below, so one failing file
                        // does not stop the remaining ones.
                        @object = (SqlCeTransaction transaction) =>
                        {
                            if (File.Exists(oFileInfo.FileName))
                            {
                                File.Delete(oFileInfo.FileName);
                            }

                            _ErrorManager.Log("File {0} was deleted.", new object[] { oFileInfo.FileName });
                            _SettingsStorage.Events.RegisterEventAutoDeleteFiles(oFileInfo.FileName, transaction);
                            _SettingsStorage.Revisions.SetOffline(oFileInfo.FileId, transaction);
                        };
                    }

                    engine.ExecuteInTransaction(@object);
                }
                catch (Exception exc)
                {
                    errors.Add(exc.Message);
                }
            }

            // Write to event log.

            string info;

            // One entry summarises the whole run: all collected messages are joined by newlines
            // under the failure event id, otherwise a success entry is written.
            if (errors.Count > 0)
            {
                info = string.Format("An error occurred when attempting to delete old backup files:\r\n{0}", string.Join(Environment.NewLine, errors.ToArray()));
                AgentEventLog.Inst.WriteEntry(info, EventLogEntryType.Error, TalreRix.SharedLocalBLL.DAL.EventId.AutoDeleteStorageFilesFailed, TaskCategory.General);
            }
            else
            {
                info = "Old backup files were successfully deleted.";
                AgentEventLog.Inst.WriteEntry(info, EventLogEntryType.Information, TalreRix.SharedLocalBLL.DAL.EventId.AutoDeleteStorageFilesSuccess, TaskCategory.General);
            }
        }

        /// <summary>
        /// Static, so CleanLogs calls are serialised across all StorageFileCleaner instances.
        /// </summary>
        private static readonly object _Synchronizer = new object();

        public void CleanLogs(DateTime startStoreDate)
        {
            string folder = AppInfo.AppLogFolder;

            if (!Directory.Exists(folder))
            {
                return;
            }

            lock (_Synchronizer)
            {
                FileInfo[] files = new DirectoryInfo(folder).GetFiles("*.*", SearchOption.AllDirectories);

                foreach (FileInfo file in files)
                {
                    // A file is kept only if both its creation and last write times are on or
                    // after the cutoff. A file created before the cutoff but written today is
                    // still deleted.
                    if (file.CreationTime >= startStoreDate && file.LastWriteTime >= startStoreDate)
                    {
                        continue;
                    }

                    try
                    {
                        // Failures such as a locked file are ignored and that file is left in
                        // place.
                        file.Delete();
                    }
                    catch
                    {
                    }
                }

                // Only top-level subfolders are checked. A top-level folder whose whole tree holds
                // no files is deleted together with any nested empty folders.
                DirectoryInfo[] directories = new DirectoryInfo(folder).GetDirectories();

                foreach (DirectoryInfo directory in directories)
                {
                    if (directory.GetFiles("*.*", SearchOption.AllDirectories).Length == 0)
                    {
                        directory.Delete(true);
                    }
                }
            }
        }

        public void CleanLogs(int saveInTheLastNdays)
        {
            // Subtracting one counts today as one of the kept days. With 3, the cutoff is midnight
            // two days ago, so files from three calendar days survive. With 1, the cutoff is
            // today's midnight.
            saveInTheLastNdays -= 1;
            CleanLogs(DateTime.Today.AddDays(-saveInTheLastNdays));
        }
    }
}

/*
 * Scans the folders and files listed in a task's template and keeps the stored upload queue in
 * step with the disk. Each Execute loads the task's queue entries into a dictionary keyed by full
 * path, walks every template path recursively, adds new files and marks changed ones Pending, and
 * stamps each visited entry with the current scan number. Entries not stamped in this pass are
 * then either marked Pending again, if still under a template, or deleted, if the template no
 * longer covers them. Counts per ChangeType are logged, and the upload watcher is started early
 * once enough files are found and again when the scan ends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Threading;
using TalreRix.AgentBLL.DAL;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.AgentBLL.DalServiceObjects.FileUpload;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.Services;
using TalreRix.SharedLocalBLL.DALSerializable;


namespace TalreRix.AgentBLL.FilesSync
{
    public class SyncFilesScanner : BaseOperationExecutor
    {
        public FileSetTask TaskDetails;
        public IErrorManager _ErrorManager;
        private readonly SettingsStorageFU SettingsFU;
        private readonly SettingsStorage Settings;
        private CommonUsedWatcher _UploadWatcher;

        /// <summary>
        /// Queue entries for the task keyed by full path, reloaded from storage at the start of
        /// every scan.
        /// </summary>
        private Dictionary<string, FileSetFile> _Files;
        
        /// <summary>
        /// Number of the current scan; entries whose stamp is lower were not seen on disk in this
        /// pass.
        /// </summary>
        private int ScanTimestamp;
        /// <summary>
        /// Drops everything below whole seconds before comparing, so 10:00:00.900 and 10:00:00.100
        /// compare equal (0); the result is negative when d1 is earlier.
        /// </summary>
        public static int DateCompare(DateTime d1, DateTime d2)
        {
            d1 = new DateTime(d1.Year, d1.Month, d1.Day, d1.Hour, d1.Minute, d1.Second);
            d2 = new DateTime(d2.Year, d2.Month, d2.Day, d2.Hour, d2.Minute, d2.Second);

            int n = d1.CompareTo(d2);
            return n;
        }


        public enum ChangeType
        {
            None,
            NewFile,
            ModifyFile,
            DeleteFile,
            ExcludeFile
        }
        /// <summary>
        /// One counter per ChangeType value, indexed by the enum's integer value and cleared at the
        /// start of each scan.
        /// </summary>
        private int[] OperationCounters;
        
        /// <summary>
        /// after a few found files we will start to upload this files.
        /// </summary>
        bool UploadWasStarted;

        public SyncFilesScanner(FileSetTask task, SettingsStorage settings, SettingsStorageFU settingsFu, IErrorManager errorManager, CommonUsedWatcher uploadWatcher)
        {
            TaskDetails = task;
            _ErrorManager = errorManager;
            Settings = settings;
            SettingsFU = settingsFu;
            _UploadWatcher = uploadWatcher;
            // Sized from the enum's name count, so adding a ChangeType value makes room for its
            // counter.
            OperationCounters = new int[Enum.GetNames(typeof (ChangeType)).Length];
        }

        /// <summary>
        /// Returns Break when stopped or aborted, otherwise ExecuteNextAfterPause. An unexpected
        /// error ends the scan early but still updates the last scan time and starts the upload
        /// watcher.
        /// </summary>
        public override SubsequentAction Execute()
        {
            try
            {
                // Reset so that every scan can trigger one early upload start.
                UploadWasStarted = false;
                _ErrorManager.Log("Loading file upload queue...");
                _Files = SettingsFU.FileSetFiles.GetForTaskId(TaskDetails.Id);
                if (Stopped)
                {
                    return ExitOnStop();
                }
                _ErrorManager.Log("File upload queue has been successfully loaded.");

                // Increments before any file is stamped, so stamps from the previous pass are
                // always lower than the current number.
                ScanTimestamp++;
                Array.Clear(OperationCounters, 0, OperationCounters.Length);

                // The template is a semicolon-separated list; empty parts are dropped and trailing
                // backslashes are removed so the prefix test below adds exactly one separator.
                var templates = TaskDetails.Template.Split(new[] {';'}, StringSplitOptions.RemoveEmptyEntries);
                // This query is deferred, so it is re-evaluated each time it is enumerated below.
                var normalizedTemplates = templates.Select(x => x.TrimEnd('\\'));
                FileBackupStatusModel.Inst.ScanNow(normalizedTemplates);

                foreach (var name in normalizedTemplates)
                {
                    if (Stopped)
                    {
                        return ExitOnStop();
                    }

                    try
                    {
                        // Paths that are neither an existing file nor an existing folder are
                        // passed over; their stored entries are handled by the missing-entry pass
                        // below.
                        if (File.Exists(name))
                        {
                            FileInfo fileInfo = new FileInfo(name);
                            ProcessFile(fileInfo);
                        }
                        else if (Directory.Exists(name))
                        {
                            ProcessFolder(name);
                        }
                    }
                    catch (Exception ex)
                    {
                        // IO, access and security errors for one template are logged and the scan
                        // moves on to the next; any other exception aborts the whole scan.
                        if (!ProcessStandardException(ex))
                        {
                            throw;
                        }
                    }

                }
                List<FileSetFile> itemsForDelete = new List<FileSetFile>();
                foreach (FileSetFile file in _Files.Values)
                {
                    if (Stopped)
                    {
                        return ExitOnStop();
                    }
                    // An entry with an old stamp was not found on disk during this pass.
                    if (file.ScanTimestamp < ScanTimestamp)
                    {
                        bool bInside = false;
                        foreach (string templateName in normalizedTemplates)
                        {
                            // Case-insensitive: the entry lies under a template if its full name
                            // equals it, its folder equals it, or its folder starts with the
                            // template plus a separator, so C:\Data matches C:\Data\a but not
                            // C:\Data2.
                            if (string.Compare(file.FullName, templateName, true) == 0 || string.Compare(file.Path, templateName, true) == 0 || file.Path.StartsWith(templateName + Path.DirectorySeparatorChar, StringComparison.InvariantCultureIgnoreCase))
                            {
                                bInside = true;
                                break;
                            }
                        }
                        if (!bInside)
                        {
                            // Entries outside every template are collected and deleted together
                            // after the loop, which avoids changing the dictionary while it is
                            // being enumerated.
                            itemsForDelete.Add(file);
                        }
                        else
                        {
                            // An entry still under a template but missing from disk is set back to
                            // Pending with its size and time unchanged, and is counted as
                            // DeleteFile.
                            UpdateFileInQueue(file, null);
                            OperationCounters[(int) ChangeType.DeleteFile]++;
                        }
                    }
                }
                if (itemsForDelete.Count > 0)
                {
                    SettingsFU.FileSetFiles.DeleteItems(itemsForDelete);
                    foreach (FileSetFile file in itemsForDelete)
                    {
                        _Files.Remove(file.FullName);
                    }
                    OperationCounters[(int) ChangeType.ExcludeFile] += itemsForDelete.Count;
                }
                // Only non-zero counters other than None are logged; if none are, a no-changes
                // line is written instead.
                int cnt = 0;
                for (int i = 0; i < OperationCounters.Length; i++)
                {
                    int n = OperationCounters[i];
                    ChangeType ct = (ChangeType) i;
                    if (n > 0 && ct != ChangeType.None)
                    {
                        _ErrorManager.Log("{0} : {1}", ct, n);
                        cnt++;
                    }
                }
                if (cnt == 0)
                {
                    _ErrorManager.Log("There are no changes detected.");
                }
            }
            catch (ThreadAbortException)
            {
                _ErrorManager.Log("Thread was aborted.");
                return SubsequentAction.Break;
            }
            catch (Exception ex)
            {
                _ErrorManager.AddError(ex);
                Settings.Events.RegisterError(EventsType.Error, ActionType.FileBackup, EventId.Exception,
                    "Error 0x318", 0, ErrorLinkType.None, Environment.MachineName, string.Empty);
                ServiceManager.InstGuiStateSaver.SetGuiState(EGuiState.ErrorAndWaiting);
            }
            // Runs after both normal completion and a caught error, so uploads are started even
            // when the scan failed part way.
            FileBackupStatusModel.Inst.UpdateLastScanTime();
            if (_UploadWatcher != null)
            {
                _UploadWatcher.Start();
            }
            return SubsequentAction.ExecuteNextAfterPause;
        }

        /// <summary>
        /// Returns true for IO, unauthorized-access and security errors after logging them,
        /// registering an event and setting the GUI error state; callers rethrow anything else.
        /// </summary>
        private bool ProcessStandardException(Exception ex)
        {
            if (ex is IOException || ex is UnauthorizedAccessException || ex is SecurityException)
            {
                _ErrorManager.Log(ex.Message);
                Settings.Events.RegisterError(EventsType.Error, ActionType.FileBackup, EventId.Exception,
                    ex.Message, 0, ErrorLinkType.None, Environment.MachineName, string.Empty);
                ServiceManager.InstGuiStateSaver.SetGuiState(EGuiState.ErrorAndWaiting);
                return true;
            }

            return false;
        }

        private SubsequentAction ExitOnStop()
        {
            _ErrorManager.Log("Thread was stopped.");
            return SubsequentAction.Break;
        }

        /// <summary>
        /// Classifies one file: not in the dictionary means NewFile; an Ok entry whose size differs
        /// or whose stored time is earlier than the disk time means ModifyFile; otherwise None. The
        /// entry is then stamped and counted.
        /// </summary>
        private void ProcessFile(FileInfo fileInfo)
        {
            ChangeType changeType = ChangeType.None;

            FileSetFile file = null;
            _Files.TryGetValue(fileInfo.FullName, out file);
            if (file == null)
            {
                file = AddFileToQueue(fileInfo);
                changeType = ChangeType.NewFile;
            }
            else
            {
                // Pending and Uploading entries are already queued for upload, so they are not
                // checked for changes.
                switch (file.Status)
                {
                    case FileSetFileStatus.Pending:
                    case FileSetFileStatus.Uploading:
                        break;
                    case FileSetFileStatus.Ok:
                        // Uses second precision, so a disk time later only by milliseconds is not
                        // treated as a change.
                        if (file.Size != fileInfo.Length || DateCompare(file.LastModified, fileInfo.LastWriteTimeUtc) < 0)
                        {
                            UpdateFileInQueue(file, fileInfo);
                            changeType = ChangeType.ModifyFile;
                        }
                        break;
                    default:
                        // An unknown status is not a standard IO error, so it propagates past the
                        // folder and template handlers and ends the scan.
                        throw new NotSupportedException(file.Status.ToString());
                }
            }
            FileBackupStatusModel.Inst.ProcessFile(file, changeType);

            // Stamping marks the entry as seen, which keeps it out of the missing-entry pass in
            // Execute.
            file.ScanTimestamp = ScanTimestamp;

            int index = (int) changeType;
            OperationCounters[index]++;
            // Starts uploading once any single counter reaches 20, including the None counter, so
            // 20 unchanged files also trigger it; this happens at most once per scan.
            if (!UploadWasStarted && OperationCounters[index] >= 20)
            {
                // to start to upload files when we found some new ones.
                UploadWasStarted = true;
                if (_UploadWatcher != null)
                {
                    _UploadWatcher.Start();
                }
            }
        }

        /// <summary>
        /// Saves a new Pending entry for the task and adds it to the dictionary under its full
        /// name, so later lookups in this scan find it.
        /// </summary>
        private FileSetFile AddFileToQueue(FileInfo fileInfo)
        {
            string path = fileInfo.DirectoryName;
            FileSetFile file = new FileSetFile
            {
                Status = FileSetFileStatus.Pending,
                Id = 0,
                ParentId = -1,
                TaskId = TaskDetails.Id,
                EntityType = FileSystemObjectType.File,
                LastModified = fileInfo.LastWriteTimeUtc,
                Name = fileInfo.Name,
                Path = path,
                Size = fileInfo.Length
            };
            SettingsFU.FileSetFiles.Save(file);
            // refresh dictionary to keep changes
            _Files.Add(file.FullName, file);
            return file;
        }

        /// <summary>
        /// Resets the entry to Pending so it is uploaded again; with a null fileInfo the stored
        /// size and time are kept.
        /// </summary>
        private void UpdateFileInQueue(FileSetFile fileInDb, FileInfo fileInfo)
        {
            fileInDb.Status = FileSetFileStatus.Pending;
            if (fileInfo != null)
            {
                fileInDb.Size = fileInfo.Length;
                fileInDb.LastModified = fileInfo.LastWriteTimeUtc;
            }
            SettingsFU.FileSetFiles.Save(fileInDb);
        }

        /// <summary>
        /// Walks the folder recursively. Errors for a single child are handled per item, so one
        /// unreadable file or subfolder does not stop the rest; an error while listing this folder
        /// itself goes to the caller's handler.
        /// </summary>
        private void ProcessFolder(string folder)
        {
            if (Stopped)
            {
                return;
            }

            DirectoryInfo dirInfo = new DirectoryInfo(folder);

            foreach (var subItem in dirInfo.GetFileSystemInfos())
            {
                try
                {
                    if (subItem is FileInfo)
                    {
                        ProcessFile((FileInfo)subItem);
                    }
                    else
                    {
                        ProcessFolder(subItem.FullName);
                    }
                }
                catch (Exception ex)
                {
                    if (!ProcessStandardException(ex))
                    {
                        throw;
                    }
                }
            }
        }
    }
}

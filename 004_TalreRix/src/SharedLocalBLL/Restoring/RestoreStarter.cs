/*
 * Converts stored backup revisions into standalone backup files and restores a chain of revisions
 * through BackupWorker, raising RestoreProgress as the worker reports progress and keeping
 * per-revision status in RestoreItems. Every operation reads the shared _ErrorManager, which comes
 * from the constructor or is replaced by Convert and GetDataFilesForRevision with one that writes
 * to restoring.log and also collects errors in a SpyListener. Revision lists are built through
 * DbViewer, and each revision is then handed to BackupWorker as a copied configuration.
 * GetRestoreLog reads RestoreItems, so it must be called after ExecuteRestore; before that
 * RestoreItems is null and its foreach throws NullReferenceException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TalreRix.AgentBLL.BackupDB;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Domain;
using TalreRix.RepositoryBLL.ErrorListeners;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.RepoSections;
using TalreRix.RepositoryBLL.Utils;
using TalreRix.SharedLocalBLL.BackupDB;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.SharedLocalBLL.Downloading;
using TalreRix.StorageSharedTypes;

namespace TalreRix.SharedLocalBLL.Restoring
{
    public class RestoreStarter
    {
        /// <summary>
        /// Raised from BackupWorker.OperationProgress with the worker's sender passed through,
        /// carrying the summed size of all revisions and the bytes processed so far.
        /// </summary>
        public event EventHandler<RestoreEventArgs> RestoreProgress;

        /// <summary>
        /// Shared by every operation below; Convert and GetDataFilesForRevision overwrite it, so a
        /// manager passed to the constructor is replaced after either call.
        /// </summary>
        private IErrorManager _ErrorManager;

        /// <summary>
        /// Holds one item per revision, in the same order as the revision list built by
        /// ExecuteRestore, so positions in the two lists match.
        /// </summary>
        public List<RestoreTaskItem> RestoreItems { get; private set; }

        /// <summary>
        /// Only Convert builds its log path from this folder; GetDataFilesForRevision always uses
        /// AppInfo.AppLogFolder.
        /// </summary>
        public string LogsFolder = AppInfo.AppLogFolder;

        #region CTOR

        public RestoreStarter()
        {
        }

        public RestoreStarter(IErrorManager errorManager)
        {
            _ErrorManager = errorManager;
        }

        #endregion

        #region Convert

        /// <summary>
        /// Returns every exception the SpyListener caught during the conversion, so an empty list
        /// means none were recorded. Existing target files may be overwritten, except files created
        /// earlier in the same run.
        /// </summary>
        public List<Exception> Convert(ConfigurationConvert config)
        {
            var spyListener = new SpyListener();

            var logFilename = Path.Combine(LogsFolder, "restoring.log");

            using (var errorListener = new DebugTextLogWriter(logFilename))
            {
                errorListener.Log(string.Format("Конвертация из файла {0}", config.StorageFile));

                _ErrorManager = new ErrorManager(spyListener, errorListener);

                // Runs while the log writer is still open; the writer is disposed as soon as the
                // conversion returns or throws.
                ExecuteConvert(config, true);
            }

            return spyListener.Exceptions;
        }

        #endregion

        public ServiceQueryResult<BackupFileInfo[]> GetDataFilesForRevision(ConfigurationRestore config)
        {
            // A missing storage file is reported before any log file or error manager is created.
            if (!File.Exists(config.StorageFile))
                return new ServiceQueryResult<BackupFileInfo[]> { Error = string.Format("File '{0}' was not found.", config.StorageFile), FailReason = ServiceFailReason.Error };


            var spyListener = new SpyListener();

            var logFilename = Path.Combine(AppInfo.AppLogFolder, "restoring.log");

            using (var errorListener = new DebugTextLogWriter(logFilename))
            {
                errorListener.Log(string.Format("Получение списка файлов для {0}, {1}", config.StorageFile, config.RevisionId));

                _ErrorManager = new ErrorManager(spyListener, errorListener);

                // Runs a file-list-only restore of the single revision named in config.
                var fileList = ExtractFileList(config);
                
                //проверить наличие ошибки
                if (_ErrorManager.HasErrors)
                    return new ServiceQueryResult<BackupFileInfo[]> { FailReason = ServiceFailReason.Error, Error = spyListener.ToString() };
                

                // Reached only when the error manager recorded no error during the extraction.
                return new ServiceQueryResult<BackupFileInfo[]> { Value = fileList.ToArray() };
            }
        }

        #region Process conversion

        /// <summary>
        /// Each RevisionSet entry may name a different storage file, and the result keeps the order
        /// of config.RevisionSet. One DbViewer is opened per distinct file name and reused by later
        /// entries for the same file. The finally block disposes all of them even if a lookup
        /// throws, so no viewer outlives the call.
        /// </summary>
        private List<RevisionForRestore> GetRevisionsChainForConvert(ConfigurationConvert config)
        {
            var retvalue = new List<RevisionForRestore>();

            var dict = new Dictionary<string, DbViewer>();
            try
            {
                foreach (var revset in config.RevisionSet)
                {
                    DbViewer view;
                    if (!dict.TryGetValue(revset.FileName, out view))
                    {
                        view = new DbViewer(revset.FileName, _ErrorManager);
                        dict.Add(revset.FileName, view);
                    }

                    var revision = view.GetRevision(revset.RevisionId);
                    // The header read at the revision's offset supplies the backup type, start
                    // time and size used later for naming and progress.
                    var revHeader = view.GetRevisionInfo(revision.Offset);
                    retvalue.Add(new RevisionForRestore(revset.FileName, revision.ID, revHeader));

                }
            }
            finally
            {
                foreach (var dbviewer in dict.Values)
                {
                    dbviewer.Dispose();
                }
            }

            return retvalue;
        }

        /// <summary>
        /// Without the single-revision setting, the viewer builds the revision list itself from the
        /// storage file and revision id. With the setting, the list holds only the requested
        /// revision.
        /// </summary>
        private List<RevisionForRestore> GetRevisionsChainForRestore(ConfigurationRestore config)
        {
            using (var view = new DbViewer(config.StorageFile, _ErrorManager))
            {
                if (!config.RestoreSettings.RestoreSingleRevision)
                    return view.GetRevisionsForRestore(config.StorageFile, config.RevisionId, false, true);

                var retvalue = new List<RevisionForRestore>();

                var revision = view.GetRevision(config.RevisionId);
                var revHeader = view.GetRevisionInfo(revision.Offset);

                retvalue.Add(new RevisionForRestore(config.StorageFile, revision.ID, revHeader));

                return retvalue;
            }

        }

        /// <summary>
        /// Merges each revision into its own output file, whose name comes from
        /// BackupFilenameTemplate treated as a file path. Progress uses three counters: the total
        /// size of all revisions, the bytes of revisions already finished, and the bytes the worker
        /// reports for the current one. For example, with revisions of 100 and 50 bytes, a report
        /// of 20 bytes during the second revision raises RestoreProgress with total 150 and
        /// processed 120.
        /// </summary>
        public void ExecuteConvert(ConfigurationConvert config, bool overridePreviousFile)
        {
            long iTotalDataLength = 0;
            long iProcessedDataLength = 0;
            long iTempProcessedLength = 0;

            var dbBackupWorker = new BackupWorker(_ErrorManager);

            // The handler captures the counters by reference, so it sees the total that is
            // computed only after this subscription.
            dbBackupWorker.OperationProgress += (s, e) =>
            {
                iTempProcessedLength = e.ProcessedDataLength;

                if (RestoreProgress != null)
                    RestoreProgress(s, new RestoreEventArgs(iTotalDataLength, iProcessedDataLength + iTempProcessedLength));
            };


            var revisions = GetRevisionsChainForConvert(config);

            // This viewer is opened only to read the storage header, whose instance and database
            // names feed the file-name template.
            using (var view = new DbViewer(config.StorageFile, _ErrorManager))
            {
                foreach (var revision in revisions)
                {
                    iTotalDataLength += revision.Header.BackupSize;
                }

                var storageHeader = view.GetFileHeader();

                var processedFiles = new List<string>();

                for (int index = 0; index < revisions.Count; index++)
                {
                    var revision = revisions[index];

                    // Passing false selects the file-path branch, and processedFiles stops a later
                    // revision from overwriting a file written earlier in this run.
                    var targetFilename = GetTargetFileName(false, revision.FileName, config.BackupFilenameTemplate, index + 1, revision.Header, storageHeader, overridePreviousFile, processedFiles);

                    processedFiles.Add(targetFilename);

                    var folder = Path.GetDirectoryName(targetFilename);
                    if (!Directory.Exists(folder))
                    {
                        Directory.CreateDirectory(folder);
                    }

                    try
                    {
                        // A ThreadAbortException is raised again by the runtime at the end of the
                        // catch block, so after an abort the partial file is removed but the loop
                        // does not go on to the next revision.
                        dbBackupWorker.Merge(revision.FileName, revision.Id, targetFilename, config.PassPhrase, true);
                    }
                    catch (System.Threading.ThreadAbortException)
                    {
                        //если загрузка была прервана - то фал может остаться незаконченный - удалить его
                        try
                        {
                            if (File.Exists(targetFilename))
                                File.Delete(targetFilename);
                        }
                        catch
                        { }

                    }
                    // Moves the finished revision's reported bytes into the running total and
                    // clears the per-revision counter before the next merge starts.
                    iProcessedDataLength += iTempProcessedLength;
                    iTempProcessedLength = 0;
                }
            }
        }

        /// <summary>
        /// With folder false, backupPath is a file path, whose directory is created if missing and
        /// whose extension defaults to .bak. A '%' in the name makes it expand as a template from
        /// instance, database, backup-type string and local start time. An existing file gets a
        /// numeric suffix when it was produced earlier in this run or overriding is not allowed: if
        /// out\db.bak exists, out\db_1.bak is tried, then out\db_2.bak, until a free name is found.
        /// With folder true, the name is built as storage name, index and type, with no existence
        /// check.
        /// </summary>
        private string GetTargetFileName(bool folder, string storageFile, string backupPath, int index, RevHeader revHeader,
            StorageInfo storageInfo, bool overridePrevious, List<string> processedFiles)
        {
            var backupTime = StorageFileNameGenerator.BackupTypeToShortString(revHeader.RevBackupType, RevStorageType.AllFragments);

            //путь указанный для файла
            if (!folder)
            {
                var path = Path.GetDirectoryName(backupPath);

                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);

                var fileName = Path.GetFileNameWithoutExtension(backupPath);


                var ext = Path.GetExtension(backupPath);
                if (string.IsNullOrEmpty(ext))
                    ext = ".bak";

                if (fileName.Contains("%"))
                {
                    fileName = StorageFileNameGenerator.GetFileNameWithTemplate(
                        storageInfo.Instance,
                        storageInfo.Database,
                        backupTime,
                        fileName, revHeader.StartBackupTime.Local, true);
                }

                var targetFilename = Path.Combine(path, fileName + ext);

                var i = 0;

                //если файл с таким имменем уже существует - то вставить номер
                if (File.Exists(targetFilename))
                {

                    // An existing file that was not written in this run keeps its name when
                    // overriding is allowed, so it becomes the target again.
                    if (processedFiles.Contains(targetFilename) || !overridePrevious)
                    {

                        do
                        {
                            i++;
                            targetFilename = Path.Combine(path, string.Format("{0}_{1}{2}", fileName, i, ext));
                        } while (File.Exists(targetFilename));
                    }
                }

                return targetFilename;
            }
            //путь указывает папку - формируем имя файла
            var folderPath = backupPath;
            var storageFileName = Path.GetFileNameWithoutExtension(storageFile);

            // For example, storage file sales.tbk with index 2 gives sales_2_ followed by the
            // short type string and .bak inside backupPath.
            return Path.Combine(folderPath, string.Format("{0}_{1}_{2}.bak", storageFileName, index, backupTime));
        }

        /// <summary>
        /// Builds the readable backup-type label used in log lines; a value outside the four listed
        /// members throws NotSupportedException, which stops the calling restore or log build.
        /// </summary>
        private static string BackupTypeToString(RevBackupType backupType)
        {
            switch (backupType)
            {
                case RevBackupType.Unknown:
                    return "Unknown";
                case RevBackupType.Full:
                    return "full";
                case RevBackupType.Differential:
                    return "differential";
                case RevBackupType.TransactionLog:
                    return "transaction log";
                default:
                    throw new NotSupportedException(backupType.ToString());
            }
        }
        #endregion

        #region Process restore

        /// <summary>
        /// Restores every revision in the chain in order, stopping at the first one BackupWorker
        /// reports as failed. Each step uses a copy of config that points at that revision's file
        /// and id and carries the operation type matching the revision. Only the last step gets the
        /// caller's recovery mode and stop settings.
        /// </summary>
        public void ExecuteRestore(ConfigurationRestore config)
        {
            long iTotalDataLength = 0;
            long iProcessedDataLength = 0;
            long iTempProcessedLength = 0;

            var dbBackupWorker = new BackupWorker(_ErrorManager);

            if (config.RestoreSettings.DataFiles != null)
                dbBackupWorker.FileList = new List<BackupFileInfo>(config.RestoreSettings.DataFiles);

            dbBackupWorker.OperationProgress += (s, e) =>
            {
                iTempProcessedLength = e.ProcessedDataLength;

                if (RestoreProgress != null)
                    RestoreProgress(s, new RestoreEventArgs(iTotalDataLength, iProcessedDataLength + iTempProcessedLength));
            };

            var revisions = GetRevisionsChainForRestore(config);

            // Every item starts as Pending; items after a failed revision keep that status, and
            // GetRestoreLog skips them.
            RestoreItems = new List<RestoreTaskItem>();
            if (revisions != null)
            {
                foreach (var revision in revisions)
                {
                    RestoreItems.Add(new RestoreTaskItem
                    {
                        Header = revision.Header,
                        Status = UniversalTaskStatus.Pending
                    });
                }
            }

            using (var view = new DbViewer(config.StorageFile, _ErrorManager))
            {
                foreach (var revision in revisions)
                {
                    iTotalDataLength += revision.Header.BackupSize;
                }

                for (var index = 0; index < revisions.Count; index++)
                {
                    var revision = revisions[index];
                    RestoreItems[index].Status = UniversalTaskStatus.InProgress;
                    RestoreItems[index].DateStartedUtc = DateTime.UtcNow;
                    string backupType = BackupTypeToString(revision.Header.RevBackupType);
                    DateTime backupTimeUtc = revision.Header.StartBackupTime.Utc;
                    string localDate = DateTimeController.GetLocalDateTimeString(backupTimeUtc);

                    _ErrorManager.Log("Restore {0} backup created on {1}", backupType, localDate);

                    OperationType opType;
                    // In file-list-only mode every revision uses that operation. Otherwise the
                    // operation follows the revision's backup type, and an Unknown or unlisted
                    // type throws.
                    if (config.OperationType == OperationType.RestoreFileListOnly)
                    {
                        opType = OperationType.RestoreFileListOnly;
                    }
                    else
                    {
                        switch (revision.Header.RevBackupType)
                        {
                            case RevBackupType.Full:
                                opType = OperationType.Restore;
                                break;
                            case RevBackupType.Differential:
                                opType = OperationType.RestoreDifferential;
                                break;
                            case RevBackupType.TransactionLog:
                                opType = OperationType.RestoreTransactionLog;
                                break;
                            default:
                                throw new NotSupportedException(revision.Header.RevBackupType.ToString());
                        }

                    }

                    //индикатор передачи RecoveryMode к BackupWorker
                    RestoreRecoveryType Indicator_RestoreRecoveryType;
                    // Earlier revisions are restored with NoRecovery so the database stays ready
                    // to take the next backup in the chain. The caller's recovery mode and stop
                    // settings apply only when the final revision is restored.
                    if (index == revisions.Count - 1)
                    {
                        Indicator_RestoreRecoveryType = config.RestoreSettings.RecoveryMode;
                    }
                    else
                    {
                        Indicator_RestoreRecoveryType = RestoreRecoveryType.NoRecovery;
                    }

                    //индикатор передачи UseStopSettings к BackupWorker
                    bool UseStopSettings = (index == revisions.Count - 1);


                    // The copy takes its file and id from the revision, so revisions in a chain
                    // may come from different storage files.
                    var restoreConfig = new ConfigurationRestore(config)
                    {
                        StorageFile = revision.FileName,
                        RevisionId = revision.Id,
                        OperationType = opType
                    };
                    restoreConfig.RestoreSettings.RecoveryMode = Indicator_RestoreRecoveryType;
                    restoreConfig.RestoreSettings.UseStopSettings = UseStopSettings;

                    bool bRestoredSuccess = dbBackupWorker.BackupOrRestore(
                        restoreConfig
                        );

                    RestoreItems[index].Status = bRestoredSuccess ? UniversalTaskStatus.Completed : UniversalTaskStatus.Failed;

                    // A failed revision ends the loop at once; its item is marked Failed and later
                    // items stay Pending.
                    if (!bRestoredSuccess)
                        break;

                    if (revisions.Count > 1)
                    {
                        _ErrorManager.Log("successfully completed.");
                    }
                }

                // The closing message depends on whether the shared error manager holds any error,
                // not on the last worker result.
                if (!_ErrorManager.HasErrors)
                {
                    _ErrorManager.Log("Restore successfully completed\r\n");
                }
                else
                {
                    _ErrorManager.Log("\r\n");
                }
            }
        }

        /// <summary>
        /// Restores one revision in file-list-only mode and returns the list the worker holds
        /// afterwards, or null when the worker reports failure. The viewer is used only to look up
        /// the revision's type and start time for the log line.
        /// </summary>
        private List<BackupFileInfo> ExtractFileList(ConfigurationRestore config)
        {
            var dbBackupWorker = new BackupWorker(_ErrorManager);

            using (var view = new DbViewer(config.StorageFile, _ErrorManager))
            {
                var revision = view.GetRevision(config.RevisionId);
                var revHeader = view.GetRevisionInfo(revision.Offset);

                var backupType = BackupTypeToString(revHeader.RevBackupType);

                _ErrorManager.Log("Восстановление {0} ревизии, созданной {1}", backupType, revHeader.StartBackupTime.Local);

                var restoreConfig = new ConfigurationRestore(config)
                {
                    OperationType = OperationType.RestoreFileListOnly
                };

                bool bRestoredSuccess = dbBackupWorker.BackupOrRestore(restoreConfig);

                if (!bRestoredSuccess)
                {
                    _ErrorManager.Log("завершено неуспешно.");
                    return null;
                }

                _ErrorManager.Log("завершено.");

                return dbBackupWorker.FileList;
            }



        }
        #endregion

        /// <summary>
        /// Writes one line per started item, stamped with its local start time, and skips items
        /// still Pending. A Completed item ends with successfully completed. Any other started item
        /// is labelled failed or in progress according to wasFailed alone, whatever its own status
        /// is.
        /// </summary>
        public string GetRestoreLog(bool wasFailed)
        {
            var retvalue = new System.Text.StringBuilder();

            foreach (var item in RestoreItems)
            {
                if (item.Status == UniversalTaskStatus.Pending)
                    continue;
                string                 backupType = BackupTypeToString(item.Header.RevBackupType);
                DateTime backupTimeUtc = item.Header.StartBackupTime.Utc;
                string                 localDate = DateTimeController.GetLocalDateTimeString(backupTimeUtc);

                string restoreStateLogText = string.Format("Restore {0} backup created on {1}", backupType, localDate);


                // TrimEnd removes trailing whitespace and line breaks from the formatted text, so
                // the status suffix stays on the same line.
                retvalue.Append(TextWorker.FormatWithDate(item.DateStartedUtc.ToLocalTime(), restoreStateLogText).TrimEnd());


                if (item.Status == UniversalTaskStatus.Completed)
                {
                    retvalue.Append(" successfully completed.\r\n");
                }
                else if (wasFailed)
                {
                    retvalue.Append("- failed\r\n");
                }
                else
                {
                    retvalue.Append(" - in progress.\r\n");
                }
            }

            return retvalue.ToString();
        }
    }
}

/*
 * Runs SQL Server backup and restore through a virtual device set, and can also rebuild a plain
 * backup file from one stored revision. BackupOrRestore opens a SqlAdapter, picks the device set
 * name, builds one data handler (a writer for backup, a reader for restore) and an executor.
 * CreateBackup then starts the SQL statement, opens a device and hooks the handler's callbacks
 * onto a DeviceThread that moves the data. Failures are collected in the shared error manager
 * rather than thrown, so the final result is read from its HasErrors flag. Merge streams a
 * revision out through a reader and can check it against the checksum stored in the revision
 * header.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.IO;
using System.Threading;
using TalreRix.AgentBLL.BackupDB.Adapters;
using TalreRix.AgentBLL.VDI_wrappers;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Crypting;
using TalreRix.RepositoryBLL.Domain;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.RepoSections;
using TalreRix.RepositoryBLL.Utils;
using TalreRix.SharedLocalBLL;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.SharedLocalBLL.Restoring;
using SqlAdapter = TalreRix.AgentBLL.BackupDB.Adapters.SqlAdapter;

namespace TalreRix.AgentBLL.BackupDB {
    public class BackupWorker {
        /// <summary>
        /// Running byte total for restore progress, added to by CalcRestoreProgress; nothing shown
        /// here resets it between operations.
        /// </summary>
        private long _RestoreProcessedDataLength;
        /// <summary>
        /// Created lazily by CreateDataHandlers and cleared on each call, so it is null until the
        /// first BackupOrRestore reaches that step.
        /// </summary>
        private List<IBackupDataHandler> _DataHandlers;
        /// <summary>
        /// Filled only when the executor is a RestoreFileListExecuter; otherwise it keeps whatever
        /// value it already had.
        /// </summary>
        public List<BackupFileInfo> FileList;
        private readonly IErrorManager _ErrorManager;

        /// <summary>
        /// Raised with a cumulative byte count: bytes written so far in Merge, or bytes processed
        /// so far during a restore.
        /// </summary>
        public event EventHandler<OperationEventArgs> OperationProgress;

        public BackupWorker() {
        }

        public BackupWorker(IErrorManager errorManager) {
            _ErrorManager = errorManager;
        }

        /// <summary>
        /// Returns true only when no error was recorded, including errors that CreateBackup logs
        /// without throwing.
        /// </summary>
        public bool BackupOrRestore(ConfigurationBackup configuration) {
            // The collector is cleared first so that errors from an earlier operation don't make
            // this call fail.
            _ErrorManager.DataCollector.Clear();

            var needDeleteStorageFile = false;
            ITransferDatabaseInfo transfer = null;
            //launching backup
            try {
                using (var adapter = new SqlAdapter(_ErrorManager)) {
                    if(!adapter.Open(configuration)) {
                        return false;
                    }
                    string sDeviceSetName;
                    // A backup with a known revision GUID reuses it as the device set name;
                    // restores and backups without a GUID get a fresh random name.
                    if(configuration.IsBackupOperation && configuration.RevisionGuid != Guid.Empty) {
                        sDeviceSetName = configuration.RevisionGuid.ToString();
                    } else {
                        sDeviceSetName = Guid.NewGuid().ToString();
                    }
                    //set and open data handler
                    transfer = CreateDataHandlers(configuration, sDeviceSetName);
                    var cryptoOptions = CryptoOptions.GetAES_128();
                    // The executor and the data handler share the transfer object, which is
                    // disposed in the finally block whatever the outcome.
                    adapter.CreateExecutor(configuration, cryptoOptions, transfer, adapter.DatabaseFiles);

                    //don't have execute operation on sql instance - there are errors
                    if(!adapter.CanExecuteOperation) {
                        // When the adapter reports it can't run the operation, the handlers built
                        // above are disposed and dropped, and false is returned before any device
                        // set is created.
                        foreach(var backupDataHandler in _DataHandlers) {
                            backupDataHandler.Dispose();
                        }
                        _DataHandlers.Clear();
                        return false;
                    }
                    // CreateBackup catches its own exceptions and records them in the error
                    // manager, so control reaches the checks below even after a failed transfer.
                    CreateBackup(configuration, adapter.SqlExecuter, sDeviceSetName);
                    if(adapter.SqlExecuter is RestoreFileListExecuter) {
                        FileList = (adapter.SqlExecuter as RestoreFileListExecuter).DataFiles;
                    }
                    // Check backup type or transaction log chain, as there are no way to get full revision info when no file is created.
                    if(configuration.IsBackupOperation && (configuration.ChainNodes & ChainNode.Save) == ChainNode.Save &&
                       File.Exists(configuration.StorageFile)) {
                        // Only for backups whose chain includes Save, checked by bit mask: with
                        // ChainNodes = Save|Compress, (ChainNodes & Save) == Save holds. A storage
                        // file with no revisions is marked for deletion in the finally block.
                        using(var dbViewer = new DbViewer(configuration.StorageFile, _ErrorManager)) {
                            var revisions = dbViewer.GetRevisions();
                            if(revisions.Count != 0) {
                                TextLogWriter.Inst.Log(string.Format("Revision size: {0} bytes", revisions[revisions.Count - 1].Length));
                            } else {
                                needDeleteStorageFile = true;
                            }
                        }
                    }
                }
            } catch(Exception ex) {
                // Exception.Data.Add throws on a duplicate key, so the configuration text is
                // attached only if an inner layer hasn't already added it.
                if(!ex.Data.Contains("cfg")) {
                    ex.Data.Add("cfg", configuration.ToString());
                }
                _ErrorManager.AddError(ex);
                return false;
            } finally{
                // The transfer handler is released before the empty storage file is deleted. A
                // failed delete is only logged and doesn't change the result.
                MemoryWorker.Dispose(ref transfer);
                if(needDeleteStorageFile) {
                    string error = IoWorker.DeleteFile(configuration.StorageFile);
                    if(!string.IsNullOrEmpty(error)) {
                        _ErrorManager.Log(error);
                    }
                }
            }
            return !_ErrorManager.HasErrors;
        }

        /// <summary>
        /// Reads revision revisionId out of filename and writes its decoded bytes to
        /// targetFilename. When validateCheckSum is set, it compares the hash of those bytes with
        /// the checksum saved in the revision header and records a mismatch as an error.
        /// </summary>
        public void Merge(string filename, int revisionId, string targetFilename, string passphrase, bool validateCheckSum) {
            var hashWorker = CheckSumCalculatorFactory.GetCalculator();
            // The 64 KiB buffer is reused for every read, and the same size is passed to
            // ProcessData as the read limit.
            var buffer = new Byte[65536];
            using(FileStream fs = StreamCreator.GetCreatingStream(targetFilename)) {
                using(var reader = BackupDataReaderFactory.GetReader(revisionId, filename, _ErrorManager, passphrase, false)) {
                    reader.StartProcess();
                    int dataRead = 0;
                    do {
                        // The loop ends when ProcessData returns 0. On that last pass the Write
                        // call below writes nothing, so it adds no bytes.
                        dataRead = reader.ProcessData(buffer, 65536, 0);
                        if(dataRead > 0) {
                            if(validateCheckSum) {
                                hashWorker.AddData(buffer, 0, dataRead);
                            }
                        }
                        fs.Write(buffer, 0, dataRead);
                        if (OperationProgress != null) {
                            // Progress is the target stream length, a running total: two full
                            // reads report 65536, then 131072.
                            OperationProgress(this, new OperationEventArgs(fs.Length));
                        }
		            } while(dataRead != 0);
                    reader.EndProcess();
                }
                //the additional check sum validation
                if(validateCheckSum) {
                    // Looks up the revision by id, then its header by the revision GUID.
                    // CompareBytes returning anything other than 0 counts as a mismatch.
                    using(var dbViewer = new DbViewer(filename, _ErrorManager)) {
                        var revision = dbViewer.GetRevision(revisionId);
                        var revHeader = dbViewer.GetRevisionInfo(revision.GUID);
                        var originalCheckSum = revHeader.OriginalBackupCheckSum;
                        var actual = hashWorker.GetResult();
                        var compare = ByteArray.CompareBytes(originalCheckSum, actual);
                        if(compare != 0) {
                            _ErrorManager.AddError("An error occurred when attempting to validate CRC-64 checksum for restored SQL Server backup file.");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Starts the executor, then, unless it already finished, configures the virtual device
        /// set, opens one device and lets a DeviceThread feed data through the handlers. Exceptions
        /// are turned into error-manager entries rather than rethrown.
        /// </summary>
        private void CreateBackup(ConfigurationBackup backupConfig, IBackupExecutor backupExecutor, string sDeviceSetName) {
            //create virtual device to be used with the restore statement
            #region local variables
            var databases = new List<string>();
            // The device set name is both the single entry passed to Start and the name of the
            // only device opened below.
            databases.Add(sDeviceSetName);
            //backup status
            var backupStarted = false;
            var backupCompleted = false;
            #endregion
            try {
                using(var vds = new VirtualDeviceSetWrapper(backupConfig.InstanceForVDS, sDeviceSetName)) {
                    DeviceThread mainThread = null;
                    backupExecutor.Start(databases);
                    backupStarted = true;
                    // After the short pause, an executor that has already completed skips device
                    // setup and goes straight to End.
                    Thread.Sleep(300);

                    if(!backupExecutor.IsCompleted) {
                        vds.InitConfiguration(TimeSpan.FromSeconds(backupConfig.Timeout));

                        //open execution threads
                        var lDevices = new List<VirtualDeviceWrapper>();
                        foreach(string s in databases) {
                            // Opens one device per list entry; only the first, lDevices[0], is
                            // given to the DeviceThread.
                            lDevices.Add(vds.OpenDevice(s, null));
                        }
                        mainThread = new DeviceThread(_ErrorManager);
                        mainThread.Initialize(lDevices[0], vds, backupConfig);
                        foreach(var dataHandler in _DataHandlers) {
                            // Every handler's callbacks are attached to the thread's events, so
                            // the thread drives the start, data, end and dispose steps of each
                            // handler.
                            mainThread.ProccessData += dataHandler.ProcessData;
                            mainThread.EndProccess += dataHandler.EndProcess;
                            mainThread.StartProcess += dataHandler.StartProcess;
                            mainThread.DisposeProcess += dataHandler.Dispose;
                        }
                        if(backupConfig.IsRestoreOperation) {
                            // Progress counting is added only for restores; backups report no
                            // progress from here.
                            mainThread.ProccessData += CalcRestoreProgress;
                        }
                        mainThread.BeginCopy();
                    }
                    // End runs before EndCopy, and backupCompleted is set between them, so an
                    // exception from EndCopy doesn't cause a second End in the catch block.
                    backupExecutor.End();
                    backupCompleted = true;
                    if(mainThread != null) {
                        mainThread.EndCopy();
                    }
                }
            } catch(Exception ex) {
                // Only wrapped exceptions with an inner exception are rewritten. The new
                // InvalidProgramException keeps the inner exception and the original Source.
                if(ex is System.Reflection.TargetInvocationException && ex.InnerException != null) {
                    var operation = backupConfig.GetOperationString();
                    var message = ex.InnerException.Message;
                    if (message.Contains("80070005")) {
                        var description = string.Empty;
                        if (Environment.UserInteractive) {
                            description = string.Format(
                                "Insufficient permissions. You should run the GalviRen Backup console as Administrator " +
                                "to perform {0} operation on local SQL Server instance. Error 0x80007005.", operation.ToLower());
                        } else {
                            description = string.Format(
                                "Insufficient permissions. GalviRen Backup agent on the {0} server must be running with SeCreateGlobalPrivilege privilege " +
                                "to perform the {1} operation. Error 0x80007005.", backupConfig.Instance, operation.ToLower());
                        }
                        ex = new InvalidProgramException(description, ex.InnerException) { Source = ex.Source };
                    //User-defined exception. Format: Can't {CREATE/CONFIGURE} vds: 0x854781
                    } else if (message.Contains("Can't configure vds: ")) {
                        // The code is everything after the prefix's length, so the message must
                        // start with the prefix: "Can't configure vds: 0x80770003" gives
                        // "0x80770003", which GetVdiErrorDescription turns into the timeout text.
                        var errorCode = message.Substring("Can't configure vds: ".Length).Trim();
                        var newErrorMessage = string.Format("SQL Server Virtual Device Interface: {0} ({1})", GetVdiErrorDescription(errorCode), errorCode);
                        ex = new InvalidProgramException(newErrorMessage, ex.InnerException) { Source = ex.Source };
                    } else if (message.Contains("Can't create vds: ")) {
                        var errorCode = message.Substring("Can't create vds: ".Length).Trim();
                        var newErrorMessage = string.Format("SQL Server Virtual Device Interface: {0} ({1})", GetVdiErrorDescription(errorCode), errorCode);
                        ex = new InvalidProgramException(newErrorMessage, ex.InnerException) { Source = ex.Source };
                    }
                }
                _ErrorManager.AddError(ex);

                //if not completed, close Backup DB
                if(backupStarted && !backupCompleted) {
                    // If the statement was started but not ended, End is called once more so the
                    // SQL side is closed. An InvalidOperationException from that call is ignored.
                    try {
                        backupExecutor.End();
                    } catch(InvalidOperationException) {//the error occur when the SQLDMO has not been opened
                    }

                    backupCompleted = true;//just-in-case use
                }
            }
        }

        /// <summary>
        /// Trims and lower-cases the code, so " 0x8077000A" matches "0x8077000a". A null or unknown
        /// code returns an empty string, which leaves empty text before the bracketed code in the
        /// message.
        /// </summary>
        private string GetVdiErrorDescription(string errorCode) {
            if (errorCode != null) {
                errorCode = errorCode.Trim().ToLower();
            }
            if (errorCode == "0x80770002") {
                return "The object was not open";
            } else if (errorCode == "0x80770003") {
                return "The virtual device was waiting and the timeout interval had elapsed.";
            } else if (errorCode == "0x80770004") {
                return "An abort request is preventing anything except termination actions.";
            } else if (errorCode == "0x80770005") {
                return "Failed to create security environment.";
            } else if (errorCode == "0x80770006") {
                return "An invalid parameter was supplied";
            } else if (errorCode == "0x80770007") {
                return "Failed to recognize the SQL Server instance name";
            } else if (errorCode == "0x80770009") {
                return "The requested configuration is invalid";
            } else if (errorCode == "0x8077000a") {
                return "Out of memory";
            } else if (errorCode == "0x8077000b") {
                return "Unexpected internal error";
            } else if (errorCode == "0x8077000c") {
                return "Protocol error";
            } else if (errorCode == "0x8077000d") {
                return "All devices are open";
            } else if (errorCode == "0x8077000e") {
                return "the object is now closed";
            } else if (errorCode == "0x8077000f") {
                return "the resource is busy";
            }
            return string.Empty;
        }
        #region handlers
        /// <summary>
        /// Resets the handler list to exactly one handler: a writer built from the storage file,
        /// chain nodes, operation type and revision GUID for backups, or a reader for the revision
        /// id otherwise.
        /// </summary>
        private ITransferDatabaseInfo CreateDataHandlers(ConfigurationBackup config, string virtualDeviceName) {
            IBackupDataHandler handler;
            if (_DataHandlers == null) {
                _DataHandlers = new List<IBackupDataHandler>();
            } else {
                _DataHandlers.Clear();
            }
            if (config.IsBackupOperation) {
                handler = BackupDataWriterFactory.GetWriter(config.StorageFile, _ErrorManager, config.PassPhrase,
                    config.ChainNodes, config.OperationType, virtualDeviceName, config.RevisionGuid);
            } else {
                // Any configuration that is not a backup is cast to ConfigurationRestore; any
                // other type throws InvalidCastException here, which BackupOrRestore records as an
                // error.
                var cfg = ((ConfigurationRestore)config);
                handler = BackupDataReaderFactory.GetReader(cfg.RevisionId, config.StorageFile, _ErrorManager, 
                    config.PassPhrase, true);
            }
            _DataHandlers.Add(handler);
            // The same object is both stored in the list and returned, so BackupOrRestore's
            // finally block and the DeviceThread's dispose hook both reach it.
            return handler;
        }

        /// <summary>
        /// event caller for restoring operation
        /// </summary>
        /// <param name="data"></param>
        /// <param name="size"></param>
        /// <param name="blockType"> </param>
        private int CalcRestoreProgress(byte[] data, int size, BackupSectionType blockType) {
            // Adds each chunk to the running total: chunks of 65536 and 1000 bytes report 65536,
            // then 66536. Returning size unchanged reports the whole chunk as handled.
            _RestoreProcessedDataLength += size;
            if (OperationProgress != null) {
                OperationProgress(this, new OperationEventArgs(_RestoreProcessedDataLength));
            }
            return size;
        }
        #endregion
    }
}

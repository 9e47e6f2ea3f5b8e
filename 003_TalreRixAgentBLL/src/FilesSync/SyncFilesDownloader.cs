/*
 * Downloads queued sync files one at a time from Azure blob storage to their local target paths.
 * Each Execute call takes the next pending entry from the download queue, makes sure the task
 * settings and the container URL for that file's storage are known, applies the task's overwrite
 * rule, then streams the blob into the file and records the outcome in the queue. Container URLs
 * come from the UMS adapter and are cached per storage id; the cache is emptied whenever the
 * task's agent id changes. Progress and per-file results go to FileDownloadStatusModel, and the
 * returned SubsequentAction tells the caller whether to run again at once or pause first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using CloudBLL.BLL;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.Services;
using TalreRix.SharedLocalBLL.Azure;
using TalreRix.AgentBLL.DAL;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.AgentBLL.DalServiceObjects.FileUpload;
using TalreRix.SharedLocalBLL.Crypting;
using TalreRix.SharedLocalBLL.DALSerializable;
using TalreRix.SharedLocalBLL.Ums;
using UmsForAgent;

namespace TalreRix.AgentBLL.FilesSync
{
    internal class SyncFilesDownloader : BaseOperationExecutor
    {
        private readonly IErrorManager _ErrorManager;

        private readonly SettingsStorageFU _SettingsFU;
        private readonly SettingsStorage _Settings;

        private AzureWorker _AzureWorker;

        private readonly IUploadFileUmsAdapter UmsAdapter;
        /// <summary>
        /// Cache of container URLs keyed by storage id, filled by ExtractAzureCredentials and valid
        /// only for _CurrentAgentId.
        /// </summary>
        private readonly Dictionary<int, string> storage_2_url = new Dictionary<int, string>();
        /// <summary>
        /// Task settings used by Execute (overwrite mode, passphrase, agent id); loaded lazily from
        /// DownloadTasks when null.
        /// </summary>
        private DownloadFileSetTask TaskDetails;
        private Guid _CurrentAgentId;

        #region Constructor

        public SyncFilesDownloader(IErrorManager errorManager, SettingsStorage settings, SettingsStorageFU settingsFU, IUploadFileUmsAdapter umsAdapter, IAzureCore azureCore)
        {
            _ErrorManager = errorManager;
            _Settings = settings;
            _SettingsFU = settingsFU;
            UmsAdapter = umsAdapter;
            _AzureWorker = new AzureWorker(azureCore, true);
            // Byte counts reported by the worker during a transfer are forwarded to the shared
            // status model so progress shows while a blob is still streaming.
            _AzureWorker.DownloadProgress += (s, e) => FileDownloadStatusModel.Inst.UpdateDownloadProgress(e.DownloadedByteCount);            
        }

        #endregion

        /// <summary>
        /// Passing null clears the task, so the next Execute reloads it from storage, but the URL
        /// cache is kept. A task for a different agent empties the cache, because URLs were fetched
        /// for the previous agent id.
        /// </summary>
        public void SetTaskDetails(DownloadFileSetTask task)
        {
            TaskDetails = task;
            if (TaskDetails == null) return;

            if (TaskDetails.AgentId != _CurrentAgentId)
            {
                storage_2_url.Clear();
                _CurrentAgentId = TaskDetails.AgentId;
            }
        }

        /// <summary>
        /// Processes exactly one queue entry per call. Returns ExecuteNextWithoutPause after a file
        /// is downloaded or skipped, so the queue drains without delay, and ExecuteNextAfterPause
        /// when the queue is empty, no task or credentials are available, or an error occurred.
        /// </summary>
        public override SubsequentAction Execute()
        {
            DownloadTaskFile ti = null;
            try
            {
                // Takes the next pending entry; null means nothing is left, so the status model is
                // told the whole download has finished.
                ti = _SettingsFU.DownloadQueue.PendNextFileForDownload();
                if (ti == null)
                {
                    FileDownloadStatusModel.Inst.DownloadFullCompleted();
                    return SubsequentAction.ExecuteNextAfterPause;
                }
                // Totals (file count and bytes) are pushed only when the status model asks for
                // them, not on every file.
                if (FileDownloadStatusModel.Inst.NeedUpdateTaskDetails())
                {
                    int total;
                    Int64 amountToDownload;
                    _SettingsFU.DownloadQueue.GetDownloadTotalInfo(out total, out amountToDownload);
                    FileDownloadStatusModel.Inst.SetTaskDetails(total, amountToDownload);
                }

                if (TaskDetails == null)
                {
                    var task = _SettingsFU.DownloadTasks.GetTask();
                    SetTaskDetails(task);
                    if (TaskDetails == null)
                    {
                        return SubsequentAction.ExecuteNextAfterPause;
                    }
                }

                // Credentials are requested only on the first file from a given storage; later
                // files reuse the cached URL. On failure the entry is left as it is and the call
                // pauses.
                if (!storage_2_url.ContainsKey(ti.StorageId))
                {
                    var success = ExtractAzureCredentials(ti.StorageId);
                    if (!success)
                        return SubsequentAction.ExecuteNextAfterPause;
                }

                _ErrorManager.Log("Download started: {0}", ti.TargetPath);
                FileDownloadStatusModel.Inst.StartDownloadFile(ti);

                // Creates any missing parent folders; a target path with no directory part yields
                // an empty name and is left alone.
                string dir = Path.GetDirectoryName(ti.TargetPath);
                if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }

                // With NoOverwrite any existing file is kept; with OverwriteOlderOnly it is kept
                // unless it is older than the remote version; every other mode falls through and
                // overwrites.
                bool alreadyExists = false;
                if (File.Exists(ti.TargetPath))
                {
                    switch (TaskDetails.OverwriteFilesMode)
                    {
                        case OverwriteFilesVariant.NoOverwrite:
                            alreadyExists = true;
                            break;
                        case OverwriteFilesVariant.OverwriteOlderOnly:
                            var fileInfo = new FileInfo(ti.TargetPath);
                            // Compares at whole-second precision: local 12:00:05.7 and remote
                            // 12:00:05.2 both become 12:00:05, the result is 0, and the download
                            // is skipped.
                            if (SyncFilesScanner.DateCompare(fileInfo.LastWriteTimeUtc, ti.LastModified) >= 0)
                            {
                                alreadyExists = true;
                            }
                            break;
                    }
                }

                if (alreadyExists)
                {
                    _ErrorManager.Log("The file is already exists, download is skipped.");
                    _SettingsFU.DownloadQueue.MarkAs(ti.Id, DownloadTaskFileStatus.Skipped);
                }
                else
                {
                    try
                    {
                        // The stream is disposed before the size check and timestamp update below,
                        // so the file is complete and closed when its metadata is set.
                        using (var stream = StreamCreator.GetCreatingStream(ti.TargetPath))
                        {
                            string uri = storage_2_url[ti.StorageId];
                            // Decryption parameters are derived from the task passphrase and
                            // passed with the decompress flag so the worker can restore the
                            // original content.
                            CryptoKey ck = CryptoParamsLoader.GetDefaultCryptoParams(TaskDetails.Passphrase);
                            _AzureWorker.DownloadFileToStream(uri, ti.BlobId, ti.Decompress, ck, stream);                    
                        }
                    }
                    catch
                    {
                        // Any failure removes the partly written file so a truncated copy is not
                        // left at the target path; a failed delete is logged but does not hide the
                        // original error.
                        try
                        {
                            if (File.Exists(ti.TargetPath))
                                File.Delete(ti.TargetPath);
                        }
                        catch (Exception delEx)
                        {
                            _ErrorManager.AddError(delEx);
                        }
                        // Rethrows to the outer handler, which records the error and ends the file
                        // as failed.
                        throw;
                    }

                    var fi = new FileInfo(ti.TargetPath);
                    // A size mismatch is only logged; the file is still marked as downloaded.
                    if (fi.Length != ti.Size)
                    {
                        _ErrorManager.Log("{0}: actual size: {1}; expected {2}", ti.TargetPath, fi.Length, ti.Size);
                    }

                    // Restores the remote modification time, which OverwriteOlderOnly relies on in
                    // later runs to decide whether to download again.
                    fi.LastWriteTimeUtc = ti.LastModified;
                    // Zero attributes means none were recorded, so the file keeps whatever
                    // attributes it was created with.
                    if (ti.Attributes != 0)
                    {
                        fi.Attributes = (FileAttributes) ti.Attributes;
                    }

                    _SettingsFU.DownloadQueue.MarkAs(ti.Id, DownloadTaskFileStatus.Downloaded);
                    _ErrorManager.Log("Download has been completed.");
                    FileDownloadStatusModel.Inst.EndDownloadFile(ti, true);
                }
            }
            catch (ThreadAbortException)
            {
                // The runtime raises a ThreadAbortException again at the end of this block unless
                // the abort is reset, so the return below is not reached on a real abort.
                _ErrorManager.Log("Thread was aborted.");
            }
            catch (Exception ex)
            {
                // Logs the error, registers an event and switches the GUI to the error state; the
                // current file, if one was taken, is reported as failed.
                _ErrorManager.AddError(ex);
                _Settings.Events.RegisterError(EventsType.Error, ActionType.DownloadFile, EventId.Exception,
                    "Error 0x315", 0, ErrorLinkType.None, Environment.MachineName, string.Empty);
                ServiceManager.InstGuiStateSaver.SetGuiState(EGuiState.ErrorAndWaiting);
                if (ti != null)
                    FileDownloadStatusModel.Inst.EndDownloadFile(ti, false);
                return SubsequentAction.ExecuteNextAfterPause;
            }
            return SubsequentAction.ExecuteNextWithoutPause;
        }

        /// <summary>
        /// Logs in to UMS and asks for the container info of the storage for the current agent,
        /// caching its URL on success. Returns false, after logging a short error message, if
        /// either call fails. Requires TaskDetails to be set.
        /// </summary>
        private bool ExtractAzureCredentials(int storageId)
        {
            var hs_ok = UmsAdapter.LoginAndHandshake(AgentConnectionReason.SyncFiles);
            if (hs_ok.Type != ResultType.Success)
            {
                string msg = UmsResultManager.GetShortErrorMessage(hs_ok.FailReason);
                _ErrorManager.AddError(msg);
                return false;
            }

            var containerInfoData = UmsAdapter.GetContainerInfo(TaskDetails.AgentId, storageId);

            if (containerInfoData.Type != ResultType.Success)
            {
                string msg = UmsResultManager.GetShortErrorMessage(containerInfoData.FailReason);
                _ErrorManager.AddError(msg);
                return false;
            }

            // The entry is keyed by the storage id returned by the service; Add throws if that key
            // is already cached, and the outer handler in Execute then catches it.
            storage_2_url.Add(containerInfoData.Data.StorageId, containerInfoData.Data.Url);
            return true;
        }

        /// <summary>
        /// Asks the worker to stop the transfer in progress; a download interrupted this way goes
        /// through the failure path in Execute, which deletes the partial file.
        /// </summary>
        public void Abort()
        {
            if (_AzureWorker != null)
            {
                _AzureWorker.AbortDownload();
            }
        }
    }
}

/*
 * Rebuilds the local download queue from the file list that UMS returns for a download task. After
 * logging in, it asks for the files of the task's items, either as of the task's point in time or,
 * for other version types, with DateTime.MinValue; it then empties the queue and saves one pending
 * entry per returned file with its target path, blob reference and metadata. Failures are logged
 * and reported rather than thrown, so the caller never sees an exception.
 */
using System;
using TalreRix.AgentBLL.DAL;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.AgentBLL.DalServiceObjects.FileUpload;
using TalreRix.SharedLocalBLL.DALSerializable;
using UmsForAgent;
using CloudBLL.BLL;
using TalreRix.SharedLocalBLL.Ums;
using TalreRix.RepositoryBLL.Interfaces;


namespace TalreRix.AgentBLL.FilesSync
{
    public class SyncFilesFileListDownloader
    {
        private readonly SettingsStorage Settings;
        private readonly SettingsStorageFU SettingsFU;
        private readonly IUploadFileUmsAdapter UmsAdapter;
        private readonly IErrorManager _ErrorManager;

        public SyncFilesFileListDownloader(SettingsStorage settings, SettingsStorageFU settingsFu, IErrorManager errorManager, IUploadFileUmsAdapter umsAdapter)
        {
            _ErrorManager = errorManager;
            Settings = settings;
            SettingsFU = settingsFu;
            UmsAdapter = umsAdapter;
        }

        /// <summary>
        /// Returns without touching the queue if login or the list request fails; a successful
        /// reply with null data also leaves the existing queue unchanged.
        /// </summary>
        public void DownloadList(DownloadFileSetTask task)
        {
            try
            {
                OperationResult hs_ok = UmsAdapter.LoginAndHandshake(AgentConnectionReason.SyncFiles);
                if (hs_ok.Type != ResultType.Success)
                {
                    string msg = UmsResultManager.GetShortErrorMessage(hs_ok.FailReason);
                    _ErrorManager.AddError(msg);
                    return;
                }

                // Only a Version task sends its PointInTime; any other version type sends
                // DateTime.MinValue.
                DateTime pointInTime = task.VersionType == DownloadFilesVersionType.Version ? task.PointInTime : DateTime.MinValue;
                var listResult = UmsAdapter.GetDownloadFilesList(task.AgentId, pointInTime, task.ItemIds);
                if (listResult.Type != ResultType.Success)
                {
                    string msg = UmsResultManager.GetShortErrorMessage(listResult.FailReason);
                    _ErrorManager.AddError(msg);
                    return;
                }

                if (listResult.Data != null)
                {
                    // The 1=1 condition is true for every row, so the previous queue is emptied
                    // before the new list is saved.
                    SettingsFU.DownloadQueue.Delete("1=1");
                    _ErrorManager.Log("{0} files will be downloaded", listResult.Data.Length);

                    foreach (var file in listResult.Data)
                    {
                        // The remote full name is mapped to a local path by the task, so each
                        // entry already holds the final location SyncFilesDownloader writes to.
                        var targetName = task.GetTargetPath(file.FullName);
                        var ti = new DownloadTaskFile
                        {
                            StorageId = file.StorageId,
                            BlobId = file.BlobId,
                            Size = file.Size,
                            LastModified = file.LastModified,
                            TargetPath = targetName,
                            Decompress = file.Compressed,
                            PassphraseHash = file.PassphraseHash,
                            Status = DownloadTaskFileStatus.Pending,
                            Attributes = file.Attributes
                        };
                        // Every entry starts as Pending so the downloader picks it up; the
                        // compressed flag becomes Decompress, telling the downloader to unpack the
                        // blob.
                        SettingsFU.DownloadQueue.Save(ti);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any unexpected error is logged, registered as an event and puts the GUI into the
                // error-and-waiting state; the exception is not rethrown.
                _ErrorManager.AddError(ex);
                Settings.Events.RegisterError(EventsType.Error, ActionType.DownloadDirManifest, EventId.Exception,
                    "Error 0x316", 0, ErrorLinkType.None, Environment.MachineName, string.Empty);
                ServiceManager.InstGuiStateSaver.SetGuiState(EGuiState.ErrorAndWaiting);
            }
        }
    }
}

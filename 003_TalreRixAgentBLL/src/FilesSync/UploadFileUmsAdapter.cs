namespace TalreRix.AgentBLL.FilesSync
{
    using System;
    using UmsForAgent;

    using CloudBLL.BLL;

    using System.Xml.Serialization;

    using TalreRix.SharedLocalBLL;
    using TalreRix.SharedLocalBLL.UmsLight;
    using TalreRix.SharedLocalBLL.Ums;

    using TalreRix.SharedLocalBLL.DALSerializable;

    /// <summary>
    /// UploadFileUmsAdapter group is related to retrieving data for working with
    /// FilesSync functioanlity. Basically it delegates appropriate method calls
    /// of w_Agent web-method to appropriately interface realization. So it's to
    /// keep BLL free of this knowledge. Provided interface is used further to store
    /// uploaded files. It may be both local folder or Azure Storage.
    /// </summary>
    public class UploadFileUmsAdapter : BaseUmsAdapter, IUploadFileUmsAdapter
    {
        /// <summary>
        /// Base constructor. Calls base constructro with all parameters
        /// </summary>
        /// <param name="credentials">w_Agent credentials.</param>
        /// <param name="errorManager">Error manager to log all errors and messages.</param>
        /// <param name="debugInfoRequestHandler">Event handler to provide user with debug messages.</param>
        /// <param name="defaultServiceExceptionTimeout">Default timeout to wait in case of service exception.</param>
        /// <param name="waitHere">True if local thread should be blocked during s_Agent request hanling, false otherwise</param>
        /// <see cref="BaseUmsAdapter"/>
        public UploadFileUmsAdapter(IAuthCredentials credentials,
            RepositoryBLL.Interfaces.IErrorManager errorManager,
            EventHandler<DebugInfoArgs> debugInfoRequestHandler,
            int defaultServiceExceptionTimeout, 
            bool waitHere)
            : base(credentials, errorManager, debugInfoRequestHandler, defaultServiceExceptionTimeout, waitHere)
        { }

        /// <summary>
        /// Calls w_Agent method to inform the server that files will be uploaded soon.
        /// Server responses by describing which files should be uploaded and where
        /// they shoud be uploaded.
        /// </summary>
        /// <param name="files">List of files to upload actually.</param>
        /// <returns>Description of files to upload.</returns>
        /// <see cref="UmsForAgent.FileForUpload2"/>
        /// <see cref="TalreRix.AgentBLL.UmsForAgent.StartUploadingFilesResult_File"/>
        public OperationResult<StartUploadingFilesResult_File[]> StartUploadFiles(FileForUpload2[] files)
        {
            // UmsDoIt wraps the call; on failure it may return a plain OperationResult rather than
            // the typed one, so the result is type-checked below.
            OperationResult res = this.UmsDoIt(() =>
            {
                var proxy = new RepoProxy2Common(_ErrorManager);
                OperationResultString2OfArrayOfStartUploadingFilesResult_File opRes = 
                    _Service.StartUploadingFilesA(files);
                // The proxy converts the service-side result type into the shared OperationResult
                // type used by the rest of the agent.
                return proxy.ToSharedType<OperationResultString2OfArrayOfStartUploadingFilesResult_File,
                    OperationResult<StartUploadingFilesResult_File[]>>(
                        opRes);
            });

            // A non-generic result here means the call failed inside UmsDoIt; it is rewrapped as a
            // typed failure so callers always get the generic type.
            if (res is OperationResult<StartUploadingFilesResult_File[]>)
                return (OperationResult<StartUploadingFilesResult_File[]>)res;

            // The fail details are carried over from the untyped result, so callers still see why
            // the call failed.
            return UmsResultFactory.GetFailOperation<StartUploadingFilesResult_File[]>(res);
        }

        /// <summary>
        /// Calls w_Agent method to mark files as deleted.
        /// </summary>
        /// <param name="files">IDs of  files to delete.</param>
        /// <returns>Operation result.</returns>
        /// <see cref="CloudBLL.BLL.OperationResult"/>
        public OperationResult MarkAsDeleted(string[] files)
        {
            // Deleted files are only marked here; the result is passed through as is, since no
            // typed data has to be recovered.
            OperationResult res = this.UmsDoIt(() =>
            {
                var proxy = new RepoProxy2Common(_ErrorManager);
                OperationResultString opRes = _Service.MarkFilesAsDeleted(files);
                return proxy.ToSharedType< OperationResultString , OperationResult > (
                        opRes);
            });

            return res;
        }

        /// <summary>
        /// Calls w_Agent method to seal up FilesSync container temporary status
        /// to the final one.
        /// </summary>
        /// <param name="storageId">ID of the storage.</param>
        /// <param name="files">List of committed file IDs.</param>
        /// <param name="expireAfterDays">Specifies how many days uploaded files should be keeped at the storeage.</param>
        /// <returns>Operation result.</returns>
        /// <see cref="CloudBLL.BLL.OperationResult"/>
        /// <see cref="TalreRix.AgentBLL.UmsForAgent.CommittedFile"/>
        public OperationResult CommitUploadingFiles(int storageId, CommittedFile[] files, int expireAfterDays)
        {
            // Until this call succeeds the uploaded files stay in the temporary state set up by
            // StartUploadFiles.
            OperationResult res = this.UmsDoIt(() =>
            {
                var proxy = new RepoProxy2Common(_ErrorManager);
                OperationResultString opRes = _Service.CommitUploadingFilesC(storageId, files, expireAfterDays);
                return proxy.ToSharedType<OperationResultString, OperationResult>(
                        opRes);
            });

            return res;
        }

        /// <summary>
        /// Calls w_Agent method to retrieve Azure credentails to upload files directly to Azure.
        /// </summary>
        /// <param name="agentId">Current agent ID.</param>
        /// <returns>Azure compatible upload credentials.</returns>
        public OperationResult<string> GetAzureCredentials(Guid agentId)
        {
            // Same pattern as StartUploadFiles: a typed result on success, a rebuilt typed failure
            // otherwise.
            OperationResult res = this.UmsDoIt(() =>
            {
                var proxy = new RepoProxy2Common(_ErrorManager);
                OperationResultString2OfString opRes = _Service.GetAzureCredentials(agentId);

                return proxy.ToSharedType<OperationResultString2OfString, OperationResult<string>>(
                        opRes);
            });

            if (res is OperationResult<string>)
                return (OperationResult<string>)res;

            return UmsResultFactory.GetFailOperation<string>(res);
        }

        /// <summary>
        /// Calls w_Agent method to inform server to generate temporary amount of space
        /// to be sure that there will be no space deficiency during copy.
        /// </summary>
        /// <param name="template">Container template name.</param>
        /// <param name="passphraseHash">Passparse hash.</param>
        /// <returns>Operaton result.</returns>
        public OperationResult PrepareContainer(string template, string passphraseHash)
        {
            // Called before uploading so the server reserves space; the passphrase hash is
            // forwarded unchanged.
            OperationResult res = this.UmsDoIt(() =>
            {
                var proxy = new RepoProxy2Common(_ErrorManager);
                OperationResultString opRes = _Service.PrepareForUploadFiles(template, passphraseHash);
                return proxy.ToSharedType<OperationResultString, OperationResult>(
                        opRes);
            });

            return res;
        }

        /// <summary>
        /// Calls w_Agent method to obtain list of file servers which states supports
        /// FilesSync functionality.
        /// </summary>
        /// <returns>List of FilesSync servers and settings.</returns>
        /// <see cref="UmsForAgent.FileServerInfo"/>
        public OperationResult<FileServerInfo[]> GetFileServerList()
        {
            // The service result is converted by the proxy, so its status is kept.
            OperationResult res = this.UmsDoIt(() =>
            {
                var proxy = new RepoProxy2Common(_ErrorManager);
                OperationResultString2OfArrayOfFileServerInfo opRes = _Service.GetServersWithFiles();

                return proxy.ToSharedType<OperationResultString2OfArrayOfFileServerInfo,
                    OperationResult<FileServerInfo[]>>(opRes);
            });

            // A fail inside UmsDoIt loses its reason here; the fixed FailProcessingRequest with a
            // value of 1 is returned instead.
            if (res is OperationResult<FileServerInfo[]>)
                return (OperationResult<FileServerInfo[]>)res;

            return OperationResult<FileServerInfo[]>.GetFailed(UmsFailReason.FailProcessingRequest, 1);
        }


        /// <summary>
        /// Calls w_Agent method to retrieve content of remote folder.
        /// </summary>
        /// <param name="agentId">Current agent ID.</param>
        /// <param name="folderId">Folder ID to retrieve content for.</param>
        /// <param name="showDeleted">True if should also retrieve deleted files.</param>
        /// <returns>List of files and folder in specified folder.</returns>
        /// <see cref="UMS.SharedTypes.UploadedFileForDownload"/>
        public OperationResult<UploadedFileForDownload[]> GetFolderContent(Guid agentId, int folderId, bool showDeleted)
        {
            // The call runs inside UmsDoIt; a failed service result is returned as a typed failure.
            OperationResultString2OfArrayOfUploadedFileForDownloadString opRes = null;
            OperationResult res = this.UmsDoIt(() =>
            {
                var proxy = new RepoProxy2Common(_ErrorManager);
                opRes = _Service.GetFolderContent(agentId, folderId, showDeleted);
                return proxy.ToSharedType<OperationResultString2OfArrayOfUploadedFileForDownloadString,
                    OperationResult>(opRes);
            });

            if (res.Type != ResultType.Success)
                return UmsResultFactory.GetFailOperation<UploadedFileForDownload[]>(res);


            // Each entry is rebuilt into the shared type; EntityType is compared
            // case-insensitively and any value other than "folder" becomes File.
            UploadedFileForDownload[] files = new UploadedFileForDownload[opRes.Data.Length];
            for (int i = 0; i < opRes.Data.Length; ++i)
            {
                files[i] = new UploadedFileForDownload()
                             {
                                 Id = opRes.Data[i].Id, 
                                 TreeId = opRes.Data[i].TreeId, 
                                 Name = opRes.Data[i].Name, 
                                 LastModifiedUtc = opRes.Data[i].LastModifiedUtc, 
                                 OriginalSize = opRes.Data[i].OriginalSize, 
                                 EntityType = opRes.Data[i].EntityType.ToLower() == "folder" ? 
                                                        FileSystemObjectType.Folder : FileSystemObjectType.File
                             };
            }



            // Reported as Success with no wait time once the service result is a success.
            return new OperationResult<UploadedFileForDownload[]>()
                    {
                        Data = files,
                        Type = ResultType.Success,
                        MinutesToWait = 0
                    };
        }

        /// <summary>
        /// Calls w_Agent method to get list of files and folders to be downloaded.
        /// If no file or folder list provided then download procedure will assumed
        /// that should recover data with all subsequent folders and files.
        /// </summary>
        /// <param name="agentId">Current agent ID.</param>
        /// <param name="date">Date by which should restore.</param>
        /// <param name="objectIds">List of files and folders to restore.</param>
        /// <returns>List of files and folders to restore.</returns>
        /// <see cref="UmsForAgent.DownloadedFileInfo"/>
        public OperationResult<DownloadedFileInfo[]> GetDownloadFilesList(Guid agentId, DateTime date, string[] objectIds)
        {
            // Passing no object IDs asks the server for the whole tree as of the given date.
            OperationResult res = this.UmsDoIt(() =>
            {
                var proxy = new RepoProxy2Common(_ErrorManager);
                OperationResultString2OfArrayOfDownloadedFileInfo opRes = 
                                                _Service.GetFilesListForDownload(agentId, date, objectIds);

                return proxy.ToSharedType<OperationResultString2OfArrayOfDownloadedFileInfo,
                    OperationResult<DownloadedFileInfo[]>>(opRes);
            });

            // As in GetFileServerList, a failure is replaced by a generic FailProcessingRequest
            // result.
            if (res is OperationResult<DownloadedFileInfo[]>)
                return (OperationResult<DownloadedFileInfo[]>)res;

            return OperationResult<DownloadedFileInfo[]>.GetFailed(UmsFailReason.FailProcessingRequest, 1);
        }

        /// <summary>
        /// Calls w_Agent method to check if files are available for downloading. Actually, is muststay
        /// local and blaced before activity to check if user is allowed to perform this entity recovery.
        /// </summary>
        /// <param name="agentId">Current agent ID.</param>
        /// <param name="date">Date by which should restore.</param>
        /// <param name="objectIds">List of files and folders to restore.</param>
        /// <param name="passphraseHash">Passphrase hash.</param>
        /// <returns>Operation result.</returns>
        public OperationResult CanDownloadFiles(Guid agentId, DateTime date, string[] objectIds, string passphraseHash)
        {
            OperationResult res = this.UmsDoIt(() =>
            {
                // The passphrase hash is checked by the server along with the date and object
                // list.
                OperationResultString opRes = _Service.CanDownloadFiles(agentId, date, objectIds, passphraseHash);
                var proxy = new RepoProxy2Common(_ErrorManager);
                return proxy.ToSharedType<OperationResultString, OperationResult>(opRes);
            });

            return res;
        }
        
        /// <summary>
        /// Calls w_Agent to request that all data should be deleted by the server. In fact, all data
        /// are marked as deleted and cleaned during next background cleaning activity.
        /// </summary>
        /// <returns>Operation result.</returns>
        public OperationResult DeleteAllFileBackups()
        {
            OperationResult res = this.UmsDoIt(() =>
            {
                // The server only marks everything as deleted; actual removal happens later in its
                // background cleanup.
                OperationResultString opRes = _Service.MarkAllFilesAsDeleted();
                var proxy = new RepoProxy2Common(_ErrorManager);
                return proxy.ToSharedType<OperationResultString, OperationResult>(opRes);
            });

            return res;
        }


        /// <summary>
        /// Calls w_Agent to store user defined storage ID.
        /// </summary>
        /// <param name="storageId">Storage ID to use for uploading/downloading files.</param>
        /// <returns>Operation result.</returns>
        public OperationResult SelectStorage(int storageId)
        {
            OperationResult res = this.UmsDoIt(() =>
            {
                OperationResultString opRes = _Service.SelectStorage(storageId);
                var proxy = new RepoProxy2Common(_ErrorManager);
                return proxy.ToSharedType<OperationResultString, OperationResult>(opRes);
            });

            return res;
        }

        /// <summary>
        /// Calls w_Agent server to reqeust all storage configured for current account.
        /// </summary>
        /// <returns>List of available storages.</returns>
        public OperationResult<StorageInfo[]> GetAvailableStorages()
        {
            // The service result is converted by the proxy, so its status is kept.
            OperationResult res = this.UmsDoIt(() =>
            {
                var proxy = new RepoProxy2Common(_ErrorManager);
                OperationResultString2OfArrayOfStorageInfo opRes = _Service.GetAvailableStorages();

                return proxy.ToSharedType<OperationResultString2OfArrayOfStorageInfo,
                    OperationResult<StorageInfo[]>>(opRes);
            });

            if (res is OperationResult<StorageInfo[]>)
                return (OperationResult<StorageInfo[]>)res;

            return OperationResult<StorageInfo[]>.GetFailed(UmsFailReason.FailProcessingRequest, 1);
        }


        /// <summary>
        /// Calls w_Agent method to save measured data to calculate transfer rate.
        /// </summary>
        /// <param name="storages">List of measured speed results.</param>
        /// <returns>Operation result.</returns>
        public OperationResult SaveSpeedStats(SpeedTestStorageInfo[] storages)
        {
            OperationResult res = this.UmsDoIt(() =>
            {
                OperationResultString opRes = _Service.SaveSpeedStats(storages);
                var proxy = new RepoProxy2Common(_ErrorManager);
                return proxy.ToSharedType<OperationResultString, OperationResult>(opRes);
            });

            return res;
        }


        /// <summary>
        /// Calls w_Agent method to retrieve information to transfer file data directly to Azure.
        /// </summary>
        /// <param name="agentId">Current agent ID.</param>
        /// <param name="storageId">Storage ID to use.</param>
        /// <returns>Operation result.</returns>
        public OperationResult<ContainerInfo> GetContainerInfo(Guid agentId, int storageId)
        {
            // Returns what is needed to write file data straight to Azure for the given storage.
            OperationResult res = this.UmsDoIt(() =>
            {
                var proxy = new RepoProxy2Common(_ErrorManager);
                OperationResultString2OfContainerInfo opRes = 
                                                _Service.GetContainerInfo(agentId, storageId);

                return proxy.ToSharedType<OperationResultString2OfContainerInfo, 
                    OperationResult<ContainerInfo>>(
                        opRes);
            });

            // Same typed-or-rebuilt-failure pattern as StartUploadFiles.
            if (res is OperationResult<ContainerInfo>)
                return (OperationResult<ContainerInfo>)res;

            return UmsResultFactory.GetFailOperation<ContainerInfo>(res);
        }

        /// <summary>
        /// Calls w_Agent to inform server that uploading of files should terminate.
        /// </summary>
        /// <returns>Operation result.</returns>
        public OperationResult StopFilesUploading()
        {
            OperationResult res = this.UmsDoIt(() =>
            {
                OperationResultString opRes = _Service.StopFilesUploading();
                var proxy = new RepoProxy2Common(_ErrorManager);
                return proxy.ToSharedType<OperationResultString, OperationResult>(opRes);
            });

            return res;
        }
    }
}

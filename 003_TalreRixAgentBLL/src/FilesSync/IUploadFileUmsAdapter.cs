/*
 * Declares the file-backup calls to the user management service, each returning an
 * OperationResult. They cover login and handshake, starting and committing uploads, and listing
 * and downloading files. They also cover deletion, container and storage selection, speed
 * statistics, and stopping uploads.
 */
using System;
using System.Xml.Serialization;
using CloudBLL.BLL;
using UmsForAgent;

namespace TalreRix.AgentBLL.FilesSync
{
    public interface IUploadFileUmsAdapter
    {
        OperationResult LoginAndHandshake(AgentConnectionReason connectionReason);
        OperationResult<StartUploadingFilesResult_File[]> StartUploadFiles(FileForUpload2[] files);
        /// <summary>
        /// expireAfterDays travels with the committed files for one storage id.
        /// </summary>
        OperationResult CommitUploadingFiles(int storageId, CommittedFile[] files, int expireAfterDays);
        OperationResult<string> GetAzureCredentials(Guid agentId);
        OperationResult<DownloadedFileInfo[]> GetDownloadFilesList(Guid agentId, DateTime date, string[] objectIds);
        OperationResult<FileServerInfo[]> GetFileServerList();
        OperationResult<UploadedFileForDownload[]> GetFolderContent(Guid agentId, int folderId, bool showDeleted);
        OperationResult MarkAsDeleted(string[] files);
        OperationResult DeleteAllFileBackups();
        /// <summary>
        /// This call and CanDownloadFiles take a passphrase hash, not a passphrase.
        /// </summary>
        OperationResult PrepareContainer(string template, string passphraseHash);
        /// <summary>
        /// Takes the same agent, date and object ids as GetDownloadFilesList, plus a passphrase
        /// hash.
        /// </summary>
        OperationResult CanDownloadFiles(Guid agentId, DateTime date, string[] objectIds, string passphraseHash);
        OperationResult SelectStorage(int storageId);
        OperationResult<StorageInfo[]> GetAvailableStorages();
        OperationResult SaveSpeedStats(SpeedTestStorageInfo[] storages);
        OperationResult<ContainerInfo> GetContainerInfo(Guid agentId, int storageId);
        OperationResult StopFilesUploading();
    }
}

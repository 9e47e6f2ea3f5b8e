/*
 * Uploads one backup file to Azure through an AzureWorker and reports progress to the shared file
 * backup status model. Upload first checks that the file still exists. It then watches the file so
 * that deleting or changing it during the upload aborts the worker, and returns the md5Hash the
 * worker produced.
 */
using System.IO;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.SharedLocalBLL.Azure;
using TalreRix.SharedLocalBLL.Crypting;
using TalreRix.SharedLocalBLL.DALSerializable;


namespace TalreRix.AgentBLL.FilesSync
{
    class AzureFileUploader
    {
        string _AzureUrl;
        AzureWorker _Worker;
        readonly IErrorManager _ErrorManager;

        public AzureFileUploader(IAzureCore azureCore, string url, IErrorManager errorManager)
        {
            _ErrorManager = errorManager;

            _Worker = new AzureWorker(azureCore, true);
            _AzureUrl = url;
            // Each progress event passes the uploaded byte count to the status model.
            _Worker.UploadProgress +=
                (s, e) => FileBackupStatusModel.Inst.UpdateUpload(e.UploadedBytes);
        }

        public AzureFileUploader(string url, IErrorManager errorManager)
            : this(new AzureCore(errorManager), url, errorManager)
        { }

        public FileUploadResult Upload(FileSetFile file, string blobId, bool compress, CryptoKey key)
        {
            #region check if file was not deleted and wasn't modified

            FileSystemWatcher fileWatcher = null;
            try
            {
                // A file gone before the upload starts is removed from the status model and
                // reported as Deleted, with no upload attempted.
                if (!File.Exists(file.FullName))
                {
                    FileBackupStatusModel.Inst.RemoveFile(file);
                    return new FileUploadResult(FileUploadResultReaction.Deleted);
                }

                string directory = Path.GetDirectoryName(file.FullName);
                // The watcher covers only this file name in its directory and is disposed in the
                // finally block whether the upload returns or throws.
                fileWatcher = new FileSystemWatcher(directory, file.Name);

                fileWatcher.Deleted += (s, e) => _Worker.AbortUpload();
                fileWatcher.Changed += (s, e) => _Worker.AbortUpload();
                fileWatcher.EnableRaisingEvents = true;

                #endregion

                byte[] md5Hash = null;
                using (var inputStream = StreamCreator.GetReadStream(file.FullName))
                {
                    md5Hash = _Worker.UploadFileFromStream(inputStream, _AzureUrl, blobId, compress, key, false);
                }
                return new FileUploadResult(FileUploadResultReaction.Ok, md5Hash);
            }
            finally
            {
                if (fileWatcher != null)
                {
                    fileWatcher.Dispose();
                }
            }
        }
    }
}

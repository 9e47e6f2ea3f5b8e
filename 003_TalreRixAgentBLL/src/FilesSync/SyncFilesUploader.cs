/*
 * Uploads queued backup entries to cloud storage in batches of up to FILE_PACK_COUNT, driven by
 * repeated calls to Execute, whose return value tells the caller whether to run the next pass
 * immediately or after a pause. Each pass takes pending entries from the local settings store and
 * logs in to UMS. It splits the entries into ones still on disk and ones to mark deleted, then
 * asks UMS for a blob id per file. Blobs go up through an AzureFileUploader kept per storage id,
 * and successful uploads are committed to UMS per storage id before being marked Committed
 * locally. TaskDetails, PassphraseHash and the uploader dictionary persist across passes, while
 * the two file lists are rebuilt every pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.IO;
using System.Threading;
using CloudBLL.BLL;
using TalreRix.AgentBLL.DalServiceObjects.FileUpload;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.Services;
using TalreRix.SharedLocalBLL;
using TalreRix.SharedLocalBLL.Azure;
using TalreRix.SharedLocalBLL.Crypting;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.SharedLocalBLL.DALSerializable;
using UmsForAgent;
using TalreRix.SharedLocalBLL.Ums;

namespace TalreRix.AgentBLL.FilesSync
{
    public class SyncFilesUploader : BaseOperationExecutor
    {

        /// <summary>
        /// Batch size passed to PendNextFilesForUpload; a pass never handles more entries than
        /// this.
        /// </summary>
        public const int FILE_PACK_COUNT = 20;        
        private readonly IErrorManager _ErrorManager;

        /// <summary>
        /// Local store that holds the upload queue (FileSetFiles) and the backup task settings
        /// (FileSetTasks).
        /// </summary>
        private readonly SettingsStorageFU SettingsFU;
        /// <summary>
        /// Settings used for the agent id when requesting storage credentials and for registering
        /// error events.
        /// </summary>
        private readonly DAL.SettingsStorage Settings;
        private readonly IUploadFileUmsAdapter UmsAdapter;
      
        /// <summary>
        /// Cached uploaders keyed by storage id; an entry is created on the first file for a
        /// storage id and reused by later files and later passes.
        /// </summary>
        private Dictionary<int, AzureFileUploader> AzureUploaders;
        /// <summary>
        /// Entries to be reported to UMS as deleted. SortFilesByCategories refills it each pass,
        /// and Execute adds files whose upload reports Deleted.
        /// </summary>
        private readonly List<FileSetFile> FilesForDeletion;
        /// <summary>
        /// Entries that still exist on disk and are not case-insensitive duplicates; its indexes
        /// line up with the blob id array returned by StartUploadFiles.
        /// </summary>
        private readonly List<FileSetFile> FilesForUpload;

        /// <summary>
        /// Loaded on the first pass that has work and then kept, so a task change after that is not
        /// reread by this instance.
        /// </summary>
        private FileSetTask TaskDetails;
        /// <summary>
        /// Encrypted form of the task passphrase, computed together with TaskDetails and sent with
        /// every file entry in CreateFilelistForUms.
        /// </summary>
        private string PassphraseHash;
        private readonly IAzureCore _AzureCore;


        /// <summary>
        /// Only stores the dependencies and creates empty collections; no UMS or storage call
        /// happens until Execute.
        /// </summary>
        public SyncFilesUploader(IErrorManager errorManager,DAL.SettingsStorage settings, 
            SettingsStorageFU settingsFU, IAzureCore azureCore, IUploadFileUmsAdapter umsAdapter)
        {
            _ErrorManager = errorManager;
            Settings = settings;
            SettingsFU = settingsFU;
            _AzureCore = azureCore;
            UmsAdapter = umsAdapter;

            FilesForDeletion = new List<FileSetFile>();
            FilesForUpload = new List<FileSetFile>();
            AzureUploaders = new Dictionary<int, AzureFileUploader>();
        }

        /// <summary>
        /// Runs one upload pass. It returns ExecuteNextWithoutPause when the pass completed, so the
        /// caller fetches the next batch at once. It returns ExecuteNextAfterPause when the queue
        /// is empty, a file broke the upload, or an exception was caught, and Break when the thread
        /// is aborted. A UMS failure returns whatever ProcessUmsFailResult decides.
        /// </summary>
        public override SubsequentAction Execute()
        {
            bool iRollbackRequired = false;
            // Time accumulated per category across the pass; each section adds DateTime.Now -
            // start to its slot and resets start, so the three slots sum to the pass duration.
            var timestats = new TimeSpan[3]; // 0 - local, 1 - WCF, 2 - file upload
            try
            {
                var start = DateTime.Now;
                _ErrorManager.Log("Retrieve download queue...");                
                FileBackupStatusModel.Inst.PreparingUpload();
                // Takes at most FILE_PACK_COUNT (20) queued entries per pass; ExecuteNextWithoutPause at
                // the end makes the caller run the next batch straight away.
                var fileSetFiles = SettingsFU.FileSetFiles.PendNextFilesForUpload(FILE_PACK_COUNT);

                // An empty queue ends the pass before login, so UMS is contacted only when there
                // is something to send.
                if(fileSetFiles == null || fileSetFiles.Length == 0)
                {
                    _ErrorManager.Log("There are no files to upload.");                    
                    FileBackupStatusModel.Inst.UploadingFullCompleted();
                    
                    return SubsequentAction.ExecuteNextAfterPause;                    
                }

                // TaskDetails must be set before CreateFilelistForUms and UploadToAzure, which
                // read Compress, Passphrase and ExpireAfterDays from it.
                if(TaskDetails == null)
                {
                    TaskDetails = SettingsFU.FileSetTasks.GetTask();                
                    PassphraseHash = SettingsCrypter.StringEncrypter.EncryptValue(TaskDetails.Passphrase);
                }

                timestats[0] += DateTime.Now - start;
                start = DateTime.Now;

                // Login happens on every pass that has work; a failure returns before any local
                // state for this batch changes.
                var starResult = UmsAdapter.LoginAndHandshake(UmsForAgent.AgentConnectionReason.Backup);
                if (starResult.Type != ResultType.Success)
                {
                    return ProcessUmsFailResult("LoginAndHandshake", starResult);
                }
                timestats[1] += DateTime.Now - start;
                start = DateTime.Now;

                _ErrorManager.Log("There are {0} files added to upload queue.", fileSetFiles.Length);                                                
               
                // Rebuilds FilesForUpload and FilesForDeletion from this batch; everything below
                // reads those two lists.
                SortFilesByCategories(fileSetFiles);

                // Starts empty so that, when every entry was sorted into deletion, the upload loop
                // runs zero times without touching the array.
                StartUploadingFilesResult_File[] blobIds = new StartUploadingFilesResult_File[0];
                if (FilesForUpload.Count > 0)
                {
                    var fileForUploads = CreateFilelistForUms(FilesForUpload);
                    timestats[0] += DateTime.Now - start;
                    start = DateTime.Now;

                    var startUploadResult = UmsAdapter.StartUploadFiles(fileForUploads);
                    timestats[1] += DateTime.Now - start;
                    start = DateTime.Now;

                    if (startUploadResult.Type == ResultType.Fail)
                    {
                        return ProcessUmsFailResult("StartUploadFiles", startUploadResult);
                    }
                    blobIds = startUploadResult.Data;
                    // The loop below indexes blobIds by the same position as FilesForUpload, so a
                    // count mismatch would misassign blobs; the exception is caught below and
                    // leads to ExecuteNextAfterPause.
                    if (blobIds.Length != FilesForUpload.Count)
                    {
                        throw new Exception(String.Format("blobIds.Count={0}, FilesForUpload.Count={1}", blobIds.Length, FilesForUpload.Count));
                    }
                }

                var committedBlobNames = new List<string>();
                var committedFiles = new List<FileSetFile>();
                var committedFileHashes = new List<byte[]>();
                var filesUploadedEarlier = new List<FileSetFile>();
                var committedStorageIds = new List<int>();
                // Zero means no storage chosen yet. Only the first storage id of a newly uploaded
                // file in this batch is kept here; commits are grouped by each file's own storage
                // id.
                int iCommittedStorageId = 0;
                // Example: three files where UMS reports file 0 as already uploaded, file 1 on
                // storage 5 and file 2 on storage 7. File 0 goes to filesUploadedEarlier, files 1
                // and 2 are uploaded, and the commit step makes one call for storage 5 and one for
                // storage 7.
                for (int i = 0; i < FilesForUpload.Count; i++)
                {
                    if (blobIds[i].WasUploaded)
                    {
                        filesUploadedEarlier.Add(FilesForUpload[i]);
                        _ErrorManager.Log("The file was uploaded earlier", FilesForUpload[i].FullName);
                        continue;
                    }

                    if (iCommittedStorageId == 0)
                    {
                        iCommittedStorageId = blobIds[i].StorageId;
                    }
                                 
                    // AddNewAzureUploader returns Unknown on success; any other value means the
                    // credentials request failed, and returning it here skips the commit step for
                    // files already uploaded in this pass.
                    if(!AzureUploaders.ContainsKey(blobIds[i].StorageId))
                    {
                        timestats[0] += DateTime.Now - start;
                        start = DateTime.Now;

                        var actionResult = AddNewAzureUploader(blobIds[i].StorageId);
                        if(actionResult != SubsequentAction.Unknown)
                        {
                            return actionResult;
                        }

                        timestats[1] += DateTime.Now - start;
                        start = DateTime.Now;
                    }
                    timestats[0] += DateTime.Now - start;
                    start = DateTime.Now;

                    // Returns null only if the uploader itself returned null, in which case the
                    // file is neither committed nor deleted.
                    var uploadResult = UploadToAzure(FilesForUpload[i], blobIds[i].StorageId, blobIds[i].BlobId);

                    timestats[2] += DateTime.Now - start;
                    start = DateTime.Now;

                    if(uploadResult != null)
                    {
                        // BreakUpload stops the batch at this file. Files already uploaded in this
                        // pass are still committed below, but the pass then returns ExecuteNextAfterPause
                        // instead of fetching the next batch.
                        if(uploadResult.Reaction == FileUploadResultReaction.BreakUpload)
                        {
                            iRollbackRequired = true;
                            break;
                        }
                        switch(uploadResult.Reaction)
                        {
                            case FileUploadResultReaction.Ok:
                                _ErrorManager.Log("The file has been successfully uploaded.");
                                
                                committedBlobNames.Add(blobIds[i].BlobId);
                                committedFiles.Add(FilesForUpload[i]);
                                committedFileHashes.Add(uploadResult.Crc64);                                                                
                                committedStorageIds.Add(blobIds[i].StorageId);
                                break;
                            // The file stays out of every list, so it is neither committed nor
                            // deleted in this pass.
                            case FileUploadResultReaction.RepeateLater:
                                _ErrorManager.Log("The file was not uploaded at first attempt.");
                                
                                break;
                            // Added to FilesForDeletion after sorting, so it is reported to UMS
                            // together with the entries found missing on disk.
                            case FileUploadResultReaction.Deleted:
                                _ErrorManager.Log("The file has been deleted before upload started.");
                                FilesForDeletion.Add(FilesForUpload[i]);
                                break;
                            default:
                                throw new NotSupportedException(uploadResult.Reaction.ToString());
                        }
                    }
                }

                if(FilesForDeletion.Count > 0)
                {
                    if(FilesForDeletion.Count == 1)
                    {
                        _ErrorManager.Log("File {0} was marked as deleted", FilesForDeletion[0].FullName);
                    }
                    else
                    {
                        _ErrorManager.Log("{0} files were marked as deleted.", FilesForDeletion.Count);
                    }
                    timestats[0] += DateTime.Now - start;
                    start = DateTime.Now;
                    // UMS receives only full names; local entries are removed only after this call
                    // succeeds, so a failure leaves them in the local store.
                    var deleteResult = UmsAdapter.MarkAsDeleted(
                        (from x in FilesForDeletion
                         select x.FullName).ToArray());
                    if (deleteResult.Type != ResultType.Success)
                        return ProcessUmsFailResult("MarkAsDeleted", deleteResult);
                    timestats[1] += DateTime.Now - start;
                    start = DateTime.Now;

                    SettingsFU.FileSetFiles.DeleteItems(FilesForDeletion);
                }
                
                if(committedFiles.Count > 0 || filesUploadedEarlier.Count > 0)
                {
                    if(committedFiles.Count > 0)
                    {
                        // Distinct keeps first-seen order, so commits go out in the order storage
                        // ids first appeared in the batch; each call carries only the files whose
                        // committedStorageIds entry matches, since the four committed lists share
                        // indexes.
                        foreach(var storageId in committedStorageIds.Distinct())
                        {
                        var confimedFiles = new List<CommittedFile>();
                        for(int i = 0;i < committedFiles.Count;i++)
                        { 
                            if(committedStorageIds[i] != storageId) continue;
                            var commitedFile = new CommittedFile 
                            {
                                BlobName = committedBlobNames[i],
                                FullName = committedFiles[i].FullName,
                                Hash     = committedFileHashes[i] != null
                                    ? BitConverter.ToInt64(committedFileHashes[i],0)
                                    : 0L
                            };
                            
                            confimedFiles.Add(commitedFile);
                        }
                        timestats[0] += DateTime.Now - start;
                        start = DateTime.Now;

                        // Each storage id is committed separately; if one call fails the method
                        // returns, so storage ids already committed stay committed in UMS while no
                        // file is marked Committed locally.
                        var commitResult = UmsAdapter.CommitUploadingFiles(storageId,confimedFiles.ToArray(),TaskDetails.ExpireAfterDays);
                        if (commitResult.Type != ResultType.Success)
                            return ProcessUmsFailResult("CommitUploadingFiles", commitResult);
                        timestats[1] += DateTime.Now - start;
                        start = DateTime.Now;
                        }
                    }

                    // Sums sizes of newly uploaded files only, taken before filesUploadedEarlier
                    // is appended; for example, sizes 100 and 250 give 350, which is logged with
                    // the timings.
                    var rd = committedFiles.Sum(x => x.Size);
                    committedFiles.AddRange(filesUploadedEarlier);
                    // Files UMS already had are marked Committed here too, so they leave the queue
                    // without a new upload.
                    SettingsFU.FileSetFiles.MarkAs(committedFiles, FileSetFileStatus.Committed);

                    timestats[0] += DateTime.Now - start;
                    start = DateTime.Now;

                    _ErrorManager.Log("TIMESTATS: {0}; {1}; {2}; {3}", rd, timestats[0], timestats[1], timestats[2]);
                }
            }             
            catch (ThreadAbortException)
            {
                _ErrorManager.Log("Thread was aborted.");

                return SubsequentAction.Break;
            }
            catch (Exception exception)
            {
                // Any unexpected error, including the blob count mismatch, sets the GUI state to
                // BackupThreadFail and leads to ExecuteNextAfterPause.
                ProcessException("Error 0x317", exception);
                
                iRollbackRequired = true;
            }           

            if (!iRollbackRequired)
            {
                return SubsequentAction.ExecuteNextWithoutPause;
            }
            else
            {
                return SubsequentAction.ExecuteNextAfterPause;
            }
        }

        /// <summary>
        /// Reports a failed UMS call and chooses the next action. It logs the short error message
        /// prefixed with the operation label and registers an event only when the fail reason maps
        /// to a known event id. When UMS supplies MinutesToWait, the GUI is told about the pause
        /// and this thread sleeps that long. For example, 3 minutes blocks for 3 minutes and then
        /// returns ExecuteNextWithoutPause, so the caller adds no further pause. Otherwise it
        /// returns ExecuteNextAfterPause.
        /// </summary>
        private SubsequentAction ProcessUmsFailResult(string methodName, CloudBLL.BLL.OperationResult result)
        {
            string err = UmsResultManager.GetShortErrorMessage(result.FailReason);
           

            _ErrorManager.AddError(String.Format("{0}: {1}", methodName,err));
            var eventId = UmsResultManager.GetEventIdByFailReason(result.FailReason);
            if (UmsResultManager.IsKnownEventId(eventId))
            {
                Settings.Events.RegisterError(EventsType.InnerError, ActionType.FileUploading,
                   eventId, String.Empty,
                   0, ErrorLinkType.None, System.Environment.MachineName, String.Empty);
            }
            if(result.MinutesToWait > 0)
            {
                FileBackupStatusModel.Inst.NotifyAboutPause(TimeSpan.FromMinutes(result.MinutesToWait));

                Thread.Sleep(TimeSpan.FromMinutes(result.MinutesToWait));
                return SubsequentAction.ExecuteNextWithoutPause;

            }
            return SubsequentAction.ExecuteNextAfterPause;

        }

        /// <summary>
        /// Records the exception and switches the GUI to the backup-failure state.
        /// </summary>
        private void ProcessException(string errorText, Exception ex)
        {
            _ErrorManager.AddError(ex);           
			ServiceManager.InstGuiStateSaver.SetGuiState(EGuiState.BackupThreadFail);			
        }                               

        /// <summary>
        /// Builds the UMS request entries in the same order as files, so the returned blob ids
        /// match FilesForUpload by index. Every entry shares the task's compression flag and
        /// passphrase hash.
        /// </summary>
        private FileForUpload2[] CreateFilelistForUms(List<FileSetFile> files)
        {            
            var filelist = (from x in files
                            select new FileForUpload2
                            {
                                FullName = x.FullName,
                                LastModified = x.LastModified,
                                Size = x.Size,
                                Compressed = TaskDetails.Compress,
                                PassphraseHash = PassphraseHash,
                                Permissions = String.Empty,
                            }).ToArray();
            foreach(var file in filelist)
            {
                var fileInfo = new FileInfo(file.FullName);
                if(fileInfo.Exists)
                {
                    // For FileAttributes the enum hash code equals its integer flag value; a file
                    // that vanished since sorting keeps the default Attributes.
                    file.Attributes = fileInfo.Attributes.GetHashCode();        
                }                
            }
            return filelist;
        }

        /// <summary>
        /// Fetches storage credentials for the agent and caches a new uploader under iStorageId. It
        /// returns Unknown as the success marker; on failure it returns the action from
        /// ProcessUmsFailResult and caches nothing, so the next file or pass for that storage id
        /// retries.
        /// </summary>
        private SubsequentAction AddNewAzureUploader(int iStorageId)
        {
            var credentialsResult = UmsAdapter.GetAzureCredentials(Settings.AgentID);
            if (credentialsResult.Type != ResultType.Success)
            {
                return ProcessUmsFailResult("GetAzureCredentials", credentialsResult);
            }

            var uploader = new AzureFileUploader(_AzureCore,credentialsResult.Data, _ErrorManager);
            AzureUploaders.Add(iStorageId,uploader);                                        
            return SubsequentAction.Unknown;
        }

        /// <summary>
        /// Splits a batch into FilesForUpload and FilesForDeletion. Files or directories missing on
        /// disk go to deletion, and any other EntityType throws. IO, access and security errors are
        /// handled by ProcessStandardException and skip the entry, leaving it in neither list,
        /// while other errors propagate to Execute. Names are compared in lower case, so "C:\A.txt"
        /// followed by "c:\a.TXT" keeps only the first.
        /// </summary>
        private void SortFilesByCategories(FileSetFile[] files)
        {
            var addedNames = new List<string>();
            FilesForUpload.Clear();
            FilesForDeletion.Clear();
            foreach (var file in files)
            {
                try
                {
                    switch (file.EntityType)
                    {
                        case FileSystemObjectType.File:
                            if (!System.IO.File.Exists(file.FullName))
                            {
                                FilesForDeletion.Add(file);
                                continue;
                            }
                            break;
                        case FileSystemObjectType.Directory:
                            if (!Directory.Exists(file.FullName))
                            {
                                FilesForDeletion.Add(file);
                                continue;
                            }
                            break;
                        default:
                            throw new NotSupportedException(file.EntityType.ToString());
                    }
                }
                catch (Exception ex)
                {
                    // On a handled error, continue skips the duplicate check and the add below.
                    if (ProcessStandardException(ex, ActionType.FileScanning)) { continue; }
                    else { throw; }
                }

                var lowerName = file.FullName.ToLower();
                if (addedNames.Contains(lowerName))
                {                    
                    _ErrorManager.Log("The file '{0}' already exists and will be skipped.",file.FullName);
                    continue;
                }                
                FilesForUpload.Add(file);
                addedNames.Add(lowerName);
            }
        }        

        /// <summary>
        /// Returns true for IOException, UnauthorizedAccessException and SecurityException after
        /// logging, registering a SystemIOError event under the given category and setting the GUI
        /// failure state. It returns false for any other type so the caller decides, either by
        /// rethrowing or by calling ProcessException.
        /// </summary>
        private bool ProcessStandardException(Exception ex, ActionType category)
        {
            if (ex is IOException || ex is UnauthorizedAccessException || ex is System.Security.SecurityException)
            {                
                _ErrorManager.Log(ex.Message);
                Settings.Events.RegisterError(EventsType.InnerError, category,
                    EventId.SystemIOError, ex.Message,
                    0, ErrorLinkType.None, System.Environment.MachineName, String.Empty);
					
				ServiceManager.InstGuiStateSaver.SetGuiState(EGuiState.BackupThreadFail);				
				
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Uploads one file with the cached uploader for storageId, which must already exist in
        /// AzureUploaders. A new AES-128 key is built from the task passphrase for each file.
        /// Storage errors and unexpected errors become BreakUpload, and UploadAbortException,
        /// raised when the file changed while uploading, becomes RepeateLater. These exception
        /// paths return before EndUpload is called.
        /// </summary>
        private FileUploadResult UploadToAzure(FileSetFile file, int storageId, string blobId)
        {
            _ErrorManager.Log("Upload started: File={0}, storageId={1}, blobId={2}",file.FullName,storageId,blobId);
            FileBackupStatusModel.Inst.StartUpload(file);
            var key = new CryptoKey(TalreRix.RepositoryBLL.Crypting.CryptoOptions.GetAES_128(), TaskDetails.Passphrase);
            var uploader = AzureUploaders[storageId];
            FileUploadResult result = null;            

            try
            {
                result = uploader.Upload(file, blobId, TaskDetails.Compress, key);
            }
            catch(Microsoft.WindowsAzure.Storage.StorageException storageException)
            {
                // Copies the HTTP status and the extended error code and message into the
                // exception's Data before logging it, so the logged error carries the service
                // details.
                if (storageException.RequestInformation != null)
                {
                    storageException.Data.Add("HttpStatusCode", storageException.RequestInformation.HttpStatusCode);
                    if (storageException.RequestInformation.ExtendedErrorInformation != null)
                    {
                        var extInfo = storageException.RequestInformation.ExtendedErrorInformation;
                        storageException.Data.Add("errorCode2", extInfo.ErrorCode);
                        storageException.Data.Add("errorMessage2", extInfo.ErrorMessage);
                    }                    
                }
                
                _ErrorManager.AddError(storageException);

                var errorMessage = "An error occurred during file uploading: " + storageException.Message;
                if (storageException.RequestInformation != null && storageException.RequestInformation.ExtendedErrorInformation != null)
                {
                    var errDetails = storageException.RequestInformation.ExtendedErrorInformation;
                    errorMessage += String.Format(" (code={0},  status code={1})",errDetails.ErrorCode, storageException.RequestInformation.HttpStatusCode);
                }
                
                Settings.Events.RegisterError(EventsType.InnerError, ActionType.FileUploading,
                    EventId.SystemIOError, storageException.Message,
                    0, ErrorLinkType.None, System.Environment.MachineName, String.Empty);
                return new FileUploadResult(FileUploadResultReaction.BreakUpload);                
            }            
            catch (UploadAbortException)
            {                
                _ErrorManager.Log("File {0} was changed when uploaded.",file.FullName);
                return new FileUploadResult(FileUploadResultReaction.RepeateLater);
            }
            catch (Exception ex)
            {
                if (!ProcessStandardException(ex, ActionType.FileUploading))
                {
                    ProcessException("Error 0x320", ex);
                }
                return new FileUploadResult(FileUploadResultReaction.BreakUpload);
            }
            // EndUpload reports success for Ok and Deleted results and failure for null,
            // RepeateLater and BreakUpload.
            FileBackupStatusModel.Inst.EndUpload(file,result != null && result.Reaction != FileUploadResultReaction.RepeateLater && result.Reaction != FileUploadResultReaction.BreakUpload);
            return result;
        }      

        #region Public Members

        /// <summary>
        /// Asks UMS to stop the current file uploads. A failure goes through ProcessUmsFailResult,
        /// whose returned action is ignored, although it may still block this thread for
        /// MinutesToWait.
        /// </summary>
        public void StopUploadInUms()
        {
            _ErrorManager.Log("Rollback all current file uploads");            
            var result = UmsAdapter.StopFilesUploading();
            if (result.Type != ResultType.Success)
            {
                ProcessUmsFailResult("GetAzureCredentials", result);
            }
        }

        #endregion

    }
}

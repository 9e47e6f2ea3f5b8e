/*
 * Collects log files chosen by the pending arguments into a zip archive and uploads it to a
 * debug-info service through a login, start, send and commit sequence, rolling back on failure.
 * SetArgs must be called before Execute. Execute copies the pending arguments, builds the
 * DIUploadWrapper service from their URLs, prepares the archive and checksums it. It then runs up
 * to AttemptCount upload attempts. Each attempt logs in again and stores the session key in
 * _SessionKey, which the start, send, commit and rollback calls all share. The archive file is
 * always deleted when Execute finishes, and every returning path returns Break.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Ionic.Zip;
using TalreRix.AgentBLL.DAL;
using TalreRix.AgentBLL.Interfaces;
using TalreRix.AgentBLL.Uploading;
using TalreRix.AgentBLL.Uploading.DataSending;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.Services;
using TalreRix.RepositoryBLL.Utils;
using TalreRix.SharedLocalBLL.UmsLight;
using TalreRix.StorageSharedTypes;
using UmsForAgent;

namespace TalreRix.AgentBLL.DebugInfoUploading
{
    public class DebugInfoUploader2 : ServiceRequestExecutor, IOperationExecutor
    {
        /// <summary>
        /// Read size in bytes shared by the checksum pass and the data sender, so both walk the
        /// archive in the same portion sizes.
        /// </summary>
        private const int PORTION_SIZE = 2097152; // 2 megabytes

        protected bool Stopped = false;

        /// <summary>
        /// Written by SetArgs and copied into _Args at the start of Execute, so arguments set
        /// during a run only take effect on the next Execute.
        /// </summary>
        private DownloadDebugInfoArgs _PendingArgs;
        private DownloadDebugInfoArgs _Args;

        private IDebugInfoErrorService _Service;
        
        private readonly Guid _AgentId;
        /// <summary>
        /// Session key from the last LoginAndHandshake, or Guid.Empty after a failed login; every
        /// service call of the current attempt and the rollback use it.
        /// </summary>
        private Guid _SessionKey;

        private readonly IAuthServiceAdapter AuthService;
        
        /// <summary>
        /// How long Execute blocks before returning when a URL argument is missing.
        /// </summary>
        private TimeSpan LongTimeout = TimeSpan.FromHours(1);

        public void Stop()
        {
            Stopped = true;
        }

        public DebugInfoUploader2(IErrorManager errorManager, SettingsStorage settings)
            : base(errorManager, settings)
        {
            ServiceFactory factory = new ServiceFactory();
            // Built once with the settings' default service exception timeout and reused for every
            // login of this uploader.
            AuthService = factory.CreateAuthServiceAdapter(_ErrorManager, _SettingsStorage, _SettingsStorage.DefaultServiceExceptionTimeout);

            _AgentId = settings.AgentID;
        }
        
        public SubsequentAction Execute()
        {
            _Args = _PendingArgs; 
            if (_Args == null)
            {
                throw new NullReferenceException("args");
            }

            if (string.IsNullOrEmpty(_Args.HttpHandlerUrl))
            {
                _ErrorManager.AddError("HttpHandlerUrl is empty");
                // Blocks the calling thread for the full hour before returning Break.
                Thread.Sleep(LongTimeout);
                return SubsequentAction.Break;
            }

            if (string.IsNullOrEmpty(_Args.ServiceUrl))
            {
                _ErrorManager.AddError("ServiceUrl is empty");
                Thread.Sleep(LongTimeout);
                return SubsequentAction.Break;
            }

            // Rebuilt on each Execute from the current argument URLs, so new URLs in later
            // arguments apply to the next run.
            _Service = new DIUploadWrapper(_ErrorManager, _SettingsStorage, _Args.ServiceUrl, _Args.HttpHandlerUrl);

            // Fixed path under the upload root, so only one archive exists at a time; the folder
            // is created when missing.
            string archiveFilename = GetLogArchiveFilename();

            try
            {
                // An empty result means success or a reused recent archive; any other value is the
                // error text.
                string prepareErrorMessage = PrepareLogsArchive(archiveFilename);

                if (!string.IsNullOrEmpty(prepareErrorMessage))
                {
                    _ErrorManager.AddError(prepareErrorMessage);
                    
                    // A session is opened only to report the preparation failure to the server
                    // through rollback; if login fails, only the login error is logged.
                    string loginErrorMessage = LoginAndHandshake();
                    if (!string.IsNullOrEmpty(loginErrorMessage))
                    {
                        _ErrorManager.AddError(loginErrorMessage);
                    }
                    else
                    {                        
                        TryRollbackUpload(prepareErrorMessage);
                    }
                    return SubsequentAction.Break;
                }

                // Computed once over the whole archive and sent with both the start and the commit
                // call of every attempt.
                byte[] checkSum = GetCheckSum(archiveFilename);

                // Each attempt repeats the whole login, start, send and commit sequence, and the
                // loop stops at the first success; with AttemptCount 0 or less no upload is tried.
                // Failures after a session was opened are rolled back before the next attempt, but
                // login failures are not, since there is no session to roll back.
                for (int attempt = 0; attempt < _SettingsStorage.AttemptCount; attempt++)
                {
                    var result = UploadDebugInfo_Body(archiveFilename, checkSum);
                    if (string.IsNullOrEmpty(result.ErrorMessage))
                    {
                        break;
                    }

                    _ErrorManager.AddError(result.ErrorMessage);

                    if (result.NeedRollback == false)
                    {
                        continue;
                    }

                    TryRollbackUpload(result.ErrorMessage);
                }
            }
            finally
            {
                // Runs on success, failure and exception alike; a failed delete is only logged.
                string deleteErrMessage = IoWorker.DeleteFile(archiveFilename);
                if (!string.IsNullOrEmpty(deleteErrMessage))
                {
                    _ErrorManager.AddError(deleteErrMessage);
                }
            }
            
            return SubsequentAction.Break;
        }

        #region private methods

        /// <summary>
        /// Rollback failures are only logged, and the caller continues either way.
        /// </summary>
        private void TryRollbackUpload(string errorMessage)
        {
            OperationResult result = RepoDoIt("RollbackDebugInfo", () => _Service.RollbackDebugInfo(_SessionKey, errorMessage));
            if (result.Type != ResultType.Success)
            {
                string logMessage = result.GetMessageForLog("RollbackDebugInfo");
                _ErrorManager.AddError(logMessage);
            }
        }
        
        /// <summary>
        /// Returns NeedRollback false only for a login failure; every later failure asks for
        /// rollback, because by then a session and a started upload exist.
        /// </summary>
        private UploadAttemptResult UploadDebugInfo_Body(string archiveFilename, byte[] checksum)
        {
            string loginErrorMessage = LoginAndHandshake();
            if (!string.IsNullOrEmpty(loginErrorMessage))
            {
                return UploadAttemptResult.GetFailed(false, loginErrorMessage);
            }

            OperationResult prepareUploadResult = RepoDoIt("StartUploadDebugInfo", () => _Service.StartUploadDebugInfo(_SessionKey, checksum));
            string msg = prepareUploadResult.GetMessageForLog("StartUploadDebugInfo");
            if (prepareUploadResult.Type == ResultType.Success)
            {
                _ErrorManager.Log(msg);
            }
            else
            {
                return UploadAttemptResult.GetFailed(true, msg);
            }

            FileInfo archiveFile = new FileInfo(archiveFilename);
            long dataLength = archiveFile.Length;

            // How much of the data the server already holds from an earlier attempt, or 0 when the
            // start result carries no writer position.
            long resumeOffset = GetResumeOffset(prepareUploadResult);

            // An offset beyond the local file means the server and the archive disagree, e.g.
            // offset 3000000 for a 2000000-byte file, so the attempt fails and is rolled back.
            if (resumeOffset > dataLength)
            {
                string errMessage = string.Format("File = {0}, resume offset = {1}", archiveFilename, resumeOffset);
                return UploadAttemptResult.GetFailed(true, errMessage);
            }

            // Only the remaining bytes are sent, from resumeOffset to the end of the file.
            OperationResult sendingDataResult = SendData(_SessionKey, archiveFilename, resumeOffset, dataLength);
            if (sendingDataResult.Type != ResultType.Success)
            {
                string fm = sendingDataResult.GetMessageForLog("SendData(71)");
                return UploadAttemptResult.GetFailed(true, fm);
            }

            OperationResult commitResult = RepoDoIt("CommitDebugInfo", () => _Service.CommitDebugInfo(_SessionKey, checksum));
            string commitMsg = commitResult.GetMessageForLog("CommitDebugInfo");
            if (commitResult.Type == ResultType.Success)
            {
                _ErrorManager.Log(commitMsg);
            }
            else
            {
                return UploadAttemptResult.GetFailed(true, commitMsg);
            }

            return UploadAttemptResult.GetSuccessful();
        }
                
        private string LoginAndHandshake()
        {
            // Cleared first so that a failed login never leaves the previous attempt's key for
            // later calls.
            _SessionKey = Guid.Empty;
                        
            AgentConnectionReason connectionReason = AgentConnectionReason.ServiceAction;
            CloudBLL.BLL.OperationResult loginResult = AuthService.TryLoginAndHandshake(true, connectionReason);
            if (loginResult.Type != CloudBLL.BLL.ResultType.OperationSuccesfullyPerformed)
            {
                string errorMessage = string.Format("LoginAndHandshake: operationCode=71, failReason={0}", loginResult.FailReason);
                return errorMessage;
            }

            _SessionKey = AuthService.SessionKey;
            return string.Empty;
        }

        private byte[] GetCheckSum(string filename)
        {
            ICheckSumCalculator checker = CheckSumCalculatorFactory.GetCalculator();

            long sectionStart = 0; 
            long sectionLength = new FileInfo(filename).Length;

            // Reads the whole file from offset 0 in PORTION_SIZE chunks.
            using (FileDataPresenter dataSource = new FileDataPresenter(filename, sectionStart, sectionLength, PORTION_SIZE))
            {
                _ErrorManager.Log("Checksum calculating ({0}-{1})...", new object[]{sectionStart, sectionLength});

                while (true)
                {
                    byte[] portion = dataSource.GetNextChunk();
                    // A chunk with DataLength 0 marks the end. Only the first DataLength bytes of
                    // each portion are hashed, since the last chunk can be shorter than the
                    // buffer.
                    if (dataSource.DataLength == 0)
                    {
                        break;
                    }

                    checker.AddData(portion, 0, dataSource.DataLength);
                }
            }
            
            byte[] result = checker.GetResult();

            return result;
        }
        
        #endregion



        #region IOperationExecutor Members

        public void SetArgs(DownloadDebugInfoArgs args)
        {
            _PendingArgs = args;
        }

        #endregion



        #region private methods: preparation

        /// <summary>
        /// Catches every exception and returns its message, so the caller gets an error text
        /// instead of a throw, or an empty string on success.
        /// </summary>
        private string PrepareLogsArchive(string filename)
        {
            try
            {
                // An existing archive up to seven days old is kept and reused without rebuilding.
                // An older one is deleted and rebuilt, and a failed delete stops preparation with
                // its message.
                if (File.Exists(filename))
                {
                    FileInfo fi = new FileInfo(filename);
                    TimeSpan passedSinceFileCreated = DateTime.UtcNow - fi.CreationTimeUtc;

                    if (passedSinceFileCreated > TimeSpan.FromDays(7))
                    {
                        string deleteMessage = IoWorker.DeleteFile(filename);
                        if (!string.IsNullOrEmpty(deleteMessage))
                        {
                            return deleteMessage;
                        }
                    }
                    else
                    {
                        return string.Empty;
                    }
                }

                string rootFolder;
                // An empty Path means the application log folder. A Path starting with \.. is
                // appended to that folder, so \..\Other gives AppLogFolder\..\Other, one level up.
                // Any other Path is used as is.
                if (string.IsNullOrEmpty(_Args.Path))
                {
                    rootFolder = AppInfo.AppLogFolder;
                }
                else if (_Args.Path.StartsWith(@"\.."))
                {
                    rootFolder = AppInfo.AppLogFolder + _Args.Path;
                }
                else
                {
                    rootFolder = _Args.Path;
                }

                DirectoryInfo dir = new DirectoryInfo(rootFolder);
                SearchOption option = _Args.Recursive
                                        ? SearchOption.AllDirectories
                                        : SearchOption.TopDirectoryOnly;
                // FileNameFilter is the search pattern, and Recursive decides whether subfolders
                // are searched too.
                FileInfo[] foundFiles = dir.GetFiles(_Args.FileNameFilter, option);

                // Streams for sdf files must stay open until zipFile.Save reads them, so they are
                // collected here and disposed only after the save finishes or fails.
                List<Stream> openedFiles = new List<Stream>(); 
                try
                {
                    using (ZipFile zipFile = new ZipFile())
                    {
                        foreach (FileInfo foundFile in foundFiles)
                        {
                            // A listed file can be gone by the time it is added, so it is checked
                            // again.
                            if (File.Exists(foundFile.FullName))
                            {
                                // A MaxFileSize of 0 or less means no size limit; larger files are
                                // logged and skipped.
                                if ((_Args.MaxFileSize > 0) && (foundFile.Length > _Args.MaxFileSize))
                                {
                                    _ErrorManager.Log("Skip {0} file with size={1}", new object[]{foundFile.Name, foundFile.Length});
                                }
                                else if (foundFile.Name.EndsWith("sdf"))
                                {
                                    // Names ending in sdf are added from a read stream made by
                                    // StreamCreator instead of by path. The entry name is the full
                                    // path without its root, so C:\Data\app.sdf becomes
                                    // Data\app.sdf.
                                    FileStream fs = StreamCreator.GetReadStream(foundFile.FullName);
                                    openedFiles.Add(fs);
                                    zipFile.AddEntry(foundFile.FullName.Substring(Path.GetPathRoot(foundFile.FullName).Length), fs);
                                }
                                else
                                {
                                    // Other files are added by path and read by the zip library
                                    // when it saves.
                                    zipFile.AddFile(foundFile.FullName);
                                }
                            }
                        }

                        zipFile.Save(filename);
                    }
                }
                finally
                {
                    foreach (Stream stream in openedFiles)
                    {
                        if (stream != null)
                        {
                            stream.Dispose();
                        }
                        
                    }
                }

                return string.Empty;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Same path on every call: debug.packet in the upload root, whose folder is created when
        /// missing.
        /// </summary>
        private string GetLogArchiveFilename()
        {
            string folder = DirLocator.RootFilesForUpload;
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
            string filename = Path.Combine(folder, "debug.packet");
            return filename;
        }

        #endregion

        #region private methods: upload

        /// <summary>
        /// Only a PrepareDebugInfoUploadResult carries a writer position; any other result type
        /// gives offset 0, so the upload starts from the beginning.
        /// </summary>
        private long GetResumeOffset(OperationResult prepareUploadResult)
        {
            long lastResumePosition = 0;

            if (prepareUploadResult is PrepareDebugInfoUploadResult)
            {
                PrepareDebugInfoUploadResult typedStartResult = ((PrepareDebugInfoUploadResult)(prepareUploadResult));
                lastResumePosition = typedStartResult.WriterPosition;
            }

            return lastResumePosition;
        }

        private OperationResult SendData(
            Guid sessionKey, string sourceFileName, 
            long resumeOffset, long dataLength) 
        {
            // The sender and the chunk reader are both disposed when sending ends, whether or not
            // it succeeds. The presenter covers dataLength - resumeOffset bytes, e.g. a
            // 5000000-byte file with offset 2097152 leaves 2902848 bytes to send.
            using (SectionSender sectionSender = new SectionSender(_ErrorManager, _SettingsStorage, _Service, sessionKey, _AgentId, BaseRevisionSender.PacketCountInSet, BaseRevisionSender.PacketSize))
            using (FileDataPresenter fileDataPresenter = new FileDataPresenter(
                sourceFileName, 
                resumeOffset, 
                dataLength - resumeOffset,
                PORTION_SIZE))
            {
                OperationResult sendDataResult = sectionSender.UploadData(fileDataPresenter, null, null);
                string msgForLog = sendDataResult.GetMessageForLog("UploadDebugData");
                _ErrorManager.Log(msgForLog);

                return sendDataResult;
            }
        }

        #endregion



        #region class UploadAttemptResult
        
        /// <summary>
        /// Outcome of one upload attempt: an empty ErrorMessage means success, and NeedRollback
        /// tells Execute whether a server-side rollback is needed before the next try.
        /// </summary>
        private class UploadAttemptResult
        {
            public bool NeedRollback;
            public string ErrorMessage;

            public static UploadAttemptResult GetSuccessful()
            {
                return new UploadAttemptResult
                {
                    NeedRollback = false,
                    ErrorMessage = string.Empty
                };
            }

            public static UploadAttemptResult GetFailed(bool needRollback, string errorMessage)
            {
                return new UploadAttemptResult
                {
                    NeedRollback = needRollback,
                    ErrorMessage = errorMessage
                };
            }
        }

        #endregion
    }
}

/*
 * Downloads one backup revision over HTTP after a UMS connection has the server prepare it.
 * DownloadRevision picks the target zip path from the download mode and calls RequestDownloadLink,
 * which logs in, requests preparation and polls until the download list is Ready or Failed. The
 * URL is then built from the list's repository URL and download key. DownloadFile streams the
 * response into the file in 64 KB chunks, resuming from GetCurrentPos, obeying pause and cancel
 * through State.Status and saving progress on a timer. RenameFiles runs after every attempt, and
 * most WebExceptions lead to a wait and another attempt.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using CloudBLL.BLL;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.ErrorListeners;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.SharedLocalBLL.Ums.UmsLight;

namespace TalreRix.SharedLocalBLL.Downloading
{
  /// <summary>
  /// This class can only work with agents!
  /// </summary>
  public class StorageServiceDownloader : BaseMultiFilesDownloader
  {
    /// <summary>
    /// Read buffer size; each Read call returns at most 64 KiB.
    /// </summary>
    private const int BUFFER_SIZE = 65536;

    private readonly UmsConnectionSettings _UmsConnectionSettings;
    /// <summary>
    /// Set by DownloadRevision from the prepared list; its RepositoryURL and DownloadKey form the
    /// request URL.
    /// </summary>
    private DownloadListInfo _DownloadInfo;

    public StorageServiceDownloader(IErrorManager errorManager, FlatSpyListener logListener, UmsConnectionSettings umsConnectionSettings, IProgressSaver progressSaver)
      : base(errorManager, logListener, progressSaver)
    {
      _UmsConnectionSettings = umsConnectionSettings;
    }

    /// <summary>
    /// Uses a fresh adapter for each call, then polls CheckBackupPreparation every
    /// WaitTimeInMilliseconds with no time limit: Unknown keeps polling, Ready is returned as is,
    /// Failed is returned with Type forced to Failed, and any other status throws
    /// NotSupportedException.
    /// </summary>
    private OperationResult<DownloadListInfo> RequestDownloadLink(Guid revisionId, RevRetrievingMode downloadMode)
    {
      var connectionAdapter = new UmsDownloadAdapter(_ErrorManager, _UmsConnectionSettings, true);

      OperationResult connectionResult = connectionAdapter.LoginAndHandshake(UmsForAgent.AgentConnectionReason.Download);
      if (connectionResult.Type != ResultType.Successful)
      {
        string errorMessage = string.Format("Connection failed: {0}", connectionResult.FailReason);
        LogListener.Log(errorMessage);
        _ErrorManager.AddError(errorMessage);
        // Passes on the connection's fail reason and minutes to wait.
        return OperationResult<DownloadListInfo>.GetFailed(connectionResult.FailReason, connectionResult.MinutesToWait);
      }

      var prepareResult = connectionAdapter.PrepareBackup(revisionId, downloadMode);
      // Only a Failed type stops here; any other result type goes on to polling.
      if (prepareResult.Type == ResultType.Failed)
      {
        string errorMessage = string.Format("PrepareBackup was failed with status {0}", prepareResult.FailReason);
        LogListener.Log(errorMessage);
        _ErrorManager.AddError(errorMessage);
        return prepareResult;
      }

      _ErrorManager.Log("Request backup {0}. Status – {1}", revisionId, prepareResult.Data.Status);

      while (true)
      {
        var checkResult = connectionAdapter.CheckBackupPreparation(revisionId, downloadMode);
        if (checkResult.Type == ResultType.Failed)
        {
          const string errorMessage = "PrepareBackup was failed";
          LogListener.Log(errorMessage);
          _ErrorManager.AddError(errorMessage);
          return checkResult;
        }

        _ErrorManager.Log("Backup set preparation status has been checked. Current status: {0}", checkResult.Data.Status);

        switch (checkResult.Data.Status)
        {
          case DownloadListStatus.Ready:
            return checkResult;
          case DownloadListStatus.Failed:
            string errorMessage = string.Format("Download preparation for backup {0} was failed.", revisionId);
            LogListener.Log(errorMessage);
            _ErrorManager.AddError(errorMessage);
            // The check call itself succeeded, so its Type is overwritten to make the caller's
            // Successful test fail.
            checkResult.Type = ResultType.Failed;
            return checkResult;
          case DownloadListStatus.Unknown:
            break;
          default:
            throw new NotSupportedException(checkResult.Data.Status.ToString());
        }

        // Only the Unknown status reaches this wait.
        Thread.Sleep(WaitTimeInMilliseconds);
      }
    }

    public override OperationResult DownloadRevision(DownloadTask task)
    {
      State.Status = UniversalTaskStatus.InProgress;

      TargetPath = task.TargetPath;
      TaskId = task.Id;

      string targetFolder;
      string targetZipFileName;
      // ByRevisionId treats TargetPath as a folder (created if missing) and writes "backup." plus
      // the extension inside it; other modes treat TargetPath as the full zip path.
      if (task.DownloadMode == RevRetrievingMode.ByRevisionId)
      {
        targetFolder = TargetPath;
        if (!Directory.Exists(targetFolder))
          Directory.CreateDirectory(targetFolder);
        targetZipFileName = Path.Combine(targetFolder, "backup." + AppInfo.Extension);
      }
      else
      {
        targetFolder = Path.GetDirectoryName(TargetPath);
        targetZipFileName = TargetPath;
      }

      OperationResult<DownloadListInfo> prepareResult = RequestDownloadLink(task.RevisionId, task.DownloadMode);
      if (prepareResult.Type != ResultType.Successful)
        return prepareResult;
      _DownloadInfo = prepareResult.Data;

      // Without both parts there is no usable URL, so the task fails as a bad server response.
      if (string.IsNullOrEmpty(_DownloadInfo.RepositoryURL) || string.IsNullOrEmpty(_DownloadInfo.DownloadKey))
      {
        const string errorMessage = "Download link is empty";
        LogListener.Log(errorMessage);
        _ErrorManager.AddError(errorMessage);
        return OperationResult<DownloadListInfo>.GetFailed(UmsFailReason.BadServerResponse, WaitTimeInMilliseconds);
      }

      // Plain concatenation, so RepositoryURL must end exactly where the key should start.
      string url = string.Format("{0}{1}", _DownloadInfo.RepositoryURL, _DownloadInfo.DownloadKey);

      State.Status = UniversalTaskStatus.InProgress;
      // A WebException restarts the download after a wait, and DownloadFile resumes from the saved
      // position. There is no retry limit, but a persistent HTTP error ends the download.
      while (true)
      {
        try
        {
          // False means a read broke with an IOException, and the loop retries at once without
          // waiting. The rename runs after every attempt, finished or not.
          bool downloadingCompleted = DownloadFile(url, targetZipFileName);
          var bkpNames = new System.Collections.Generic.List<File_and_Guid>();
          bkpNames.Add(new File_and_Guid(targetZipFileName, task.RevisionId));
          RenameFiles(task.RevisionId, TargetPath, bkpNames);

          if (downloadingCompleted)
            break;
        }
        catch (WebException ex)
        {
          var httpResponse = ex.Response as HttpWebResponse;
          // Only 404, 403, 401 and 410 protocol errors end the download; every other WebException,
          // such as a timeout, waits and retries.
          if (ex.Status == WebExceptionStatus.ProtocolError && httpResponse != null &&
              (httpResponse.StatusCode == HttpStatusCode.NotFound || httpResponse.StatusCode == HttpStatusCode.Forbidden ||
               httpResponse.StatusCode == HttpStatusCode.Unauthorized || httpResponse.StatusCode == HttpStatusCode.Gone))
          {
            string errorMessage = string.Format("Download failed with status {0}", httpResponse.StatusCode);
            LogListener.Log(errorMessage);
            _ErrorManager.AddError(errorMessage);
            return OperationResult<DownloadListInfo>.GetFailed(UmsFailReason.BadServerResponse, WaitTimeInMilliseconds);
          }
          Thread.Sleep(WaitTimeInMilliseconds);
          continue;
        }
      }

      // A Cancelled status set during the download is kept, though success is still returned; only
      // InProgress becomes Completed.
      if (State.Status == UniversalTaskStatus.InProgress)
        State.Status = UniversalTaskStatus.Completed;
      return OperationResult.GetSuccessful();
    }

    /// <summary>
    /// Returns true when the body ends or the task is cancelled, and false when reading throws an
    /// IOException.
    /// </summary>
    private bool DownloadFile(string url, string targetFile)
    {
      // A negative position means nothing to resume, so an existing file is deleted, with its
      // attributes reset first so that read-only does not block Delete.
      long currentPos = GetCurrentPos();
      if (currentPos < 0 && File.Exists(targetFile))
      {
        File.SetAttributes(targetFile, FileAttributes.Normal);
        File.Delete(targetFile);
      }

      using (FileStream fs = StreamCreator.GetReadWriteStream(targetFile))
      {
        var bw = new BinaryWriter(fs);

        byte[] data = new byte[BUFFER_SIZE];
        var req = ((HttpWebRequest)WebRequest.Create(url));
        // The Range header asks only for bytes from currentPos on, so ContentLength then counts
        // just the remainder.
        if (currentPos > 0)
          req.AddRange(currentPos);
        System.Net.WebResponse res = req.GetResponse();
        if (currentPos > 0)
        {
          fs.Position = currentPos;
        }
        else
        {
          // A fresh download sizes the file to the full reported length up front.
          fs.SetLength(res.ContentLength);
        }

        DateTime lastProgressSavingTime = DateTime.UtcNow;

        using (Stream inputStream = res.GetResponseStream())
        {
          while (true)
          {
            // Checked before each chunk: Cancelled stops and leaves the partial file, and Paused
            // sleeps and rechecks without reading while the response stays open.
            switch (State.Status)
            {
              case UniversalTaskStatus.Cancelled:
                return true;
              case UniversalTaskStatus.Paused:
                Thread.Sleep(WaitTimeInMilliseconds);
                continue;
            }

            // Total equals bytes already held plus the remaining body. For example, resuming at 40
            // MB with 60 MB left gives 100 MB, so percentages cover the whole file.
            long dataSize = currentPos + res.ContentLength;
            // Saves the writer position and total at most once per ProgressSavingTimeout.
            if (ProgressSaver != null && DateTime.UtcNow - lastProgressSavingTime >= ProgressSavingTimeout)
            {
              ProgressSaver.SaveState(TaskId, bw.BaseStream.Position, dataSize);
              lastProgressSavingTime = DateTime.UtcNow;
            }
            int dataSizeToRead = data.Length;
            int bytesRead;
            try
            {
              bytesRead = inputStream.Read(data, 0, dataSizeToRead);
            }
            catch (IOException)
            {
              // The caller then calls DownloadFile again, which restarts from GetCurrentPos.
              return false;
            }
            // Zero bytes marks the end of the body.
            if (bytesRead == 0)
              break;
            bw.Write(data, 0, bytesRead);

            State.Percents = QueuedTaskInfo.GetPercents(fs.Position, dataSize);
          }
        }
      }
      return true;
    }
  }
}

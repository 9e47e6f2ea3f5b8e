/*
 * Downloads a backup revision, together with the chain of revisions returned for it, from an FTP
 * upload location into local files and reports progress through the base class State.
 * DownloadRevision resolves the location and the revision chain and sizes the whole chain. It then
 * calls DownloadOneRevision for each revision, which retries DownloadRevision_body until that
 * returns or the task is canceled. TotalDataSize and CurrentDownloadedSize are shared by these
 * calls, so the percentage covers the whole chain. In directory mode every revision lands in a
 * numbered temp file that RenameFiles handles afterwards; in file mode the requested revision is
 * written straight to the target path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using CloudBLL.BLL;
using TalreRix.AgentBLL.DAL;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.SharedLocalBLL.Downloading;
using TalreRix.AgentBLL.DalFactories.SpecificWorkers;

namespace TalreRix.AgentBLL.Uploading.Ftp
{
    public class FtpFileDownloader : BaseMultiFilesDownloader
    {
        /// <summary>
        /// Sum of FileSize over the revision chain, used as the progress denominator; replaced by
        /// the FTP stream length when only one revision is downloaded.
        /// </summary>
        long TotalDataSize;
        /// <summary>
        /// Bytes written so far across the whole chain; each retry of a revision rolls it back to
        /// the value it had before that revision started.
        /// </summary>
        long CurrentDownloadedSize;

        readonly SettingsStorage _SettingsStorage;

        public FtpFileDownloader(IErrorManager errorManager, RepositoryBLL.ErrorListeners.FlatSpyListener logListener, SettingsStorage settings) :
            base(errorManager, logListener, null)
        {
            this._SettingsStorage = settings;
        }

        public override OperationResult DownloadRevision(DownloadTask task)
        {
            _Task = task;

            TargetPath = task.TargetPath;

            string directory;
            string extension;
            // In file mode the target path names the result file itself, so the directory and
            // extension are taken from it; otherwise the target path is a folder and temp files
            // get the application extension.
            if (IsFile)
            {
                directory = Path.GetDirectoryName(TargetPath);
                extension = Path.GetExtension(TargetPath);
                RootFileName = TargetPath;
            }
            else
            {
                directory = TargetPath;
                extension = "." + RepositoryBLL.AppInfo.Extension;
            }

            var allLocations = _SettingsStorage.UploadLocations.GetUploadLocations();
            // The task's LocationId indexes the configured upload locations, and the entry is cast
            // to an FTP location.
            var location = (FtpUploadStorage)allLocations[task.LocationId];

            if (location == null)
            {
                _ErrorManager.Log("FTP download configuration error");
                return OperationResult.GetFailed(UmsFailReason.FtpDownloadConfigurationError, 0);
            }

            var revChainCreator = new RevChainCreator(_SettingsStorage);
            // The chain returned here is downloaded in its own order, one file per revision.
            var revisions = revChainCreator.GetRevisionChain(task.RevisionId, task.LocationId, task.DownloadMode);
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            _ErrorManager.Log("Connecting to {0}...", location.Host);

            State.Status = UniversalTaskStatus.Receiving;

            // Summing every FileSize first lets the percentage reflect progress through the whole
            // chain rather than restarting per file.
            TotalDataSize = 0;
            foreach (var rev in revisions)
            {
                TotalDataSize += rev.FileSize;
            }

            CurrentDownloadedSize = 0;
            var fileChain = new List<File_and_Guid>();
            string fileName, revFilename;
            int num = 1;
            foreach (var rev in revisions)
            {
                // Only the requested revision in file mode goes straight to the target path; every
                // other revision gets a numbered temp name, e.g. the first two become temp_1 and
                // temp_2 plus the extension, since num advances only on that branch.
                if (IsFile && rev.Guid == task.RevisionId)
                {
                    fileName = task.TargetPath;
                }
                else
                {
                    revFilename = string.Format("temp_{0}{1}", num++, extension);
                    fileName = Path.Combine(directory, revFilename);
                }
                // With exactly one revision the body resets progress and takes the total from the
                // FTP stream length instead of the stored FileSize.
                DownloadOneRevision(location, rev, fileName, revisions.Count == 1);
                fileChain.Add(new File_and_Guid(fileName, rev.Guid));
            }
            // The file/GUID pairs, collected in chain order, let RenameFiles tie each temp file to
            // its revision in directory mode.
            if (!IsFile)
            {
                RenameFiles(task.RevisionId, directory, fileChain);
            }

            // Only a task still Receiving is moved to Finished, so a Canceled status set during
            // the download is kept; the method still reports success in that case.
            if (State.Status == UniversalTaskStatus.Receiving)
            {
                State.Status = UniversalTaskStatus.Finished;
            }

            return OperationResult.GetSuccessful();
        }

        void DownloadOneRevision(FtpUploadStorage location, 
                                 LocalRevisionInfo revision, 
                                 string targetFilename,
                                 bool singleFile)
        {
            if (revision == null)
            {
                throw new NullReferenceException(string.Format("ftp upload, revision GUID={0}", revision.Guid));
            }
            if (! revision.HasRev2Loc)
            {
                throw new NullReferenceException(string.Format("ftp upload, revision GUID={0}, location = null", revision.Guid));
            }
            if (string.IsNullOrEmpty(revision.UploadLocation.XmlParameters))
            {
                throw new NullReferenceException(string.Format("ftp upload, revision GUID={0}, xml parameters = null", revision.Guid));
            }

            var taskInfo = FtpUploadTaskInfo.CreateFromXml(revision.UploadLocation.XmlParameters);

            // The remote path is built from the location root and the path template stored in the
            // revision's upload-location XML.
            var path = FtpUploader.GetPath(revision, location.RootPath, taskInfo.PathTemplate);
            
            // Remembered so each retry restarts the count from where this revision began instead
            // of adding its bytes twice; e.g. with 500 bytes done before it and 300 read in a
            // failed attempt, the next attempt resets 800 back to 500.
            var oldProgress = CurrentDownloadedSize;

            // The whole file is fetched again, after a pause, until the body returns true without
            // a WebException or the task is canceled. Other exceptions propagate to the caller.
            while (true)
            {
                if (State.Status == UniversalTaskStatus.Canceled)
                {
                    break;
                }
                CurrentDownloadedSize = oldProgress;
                try
                {
                    bool success = DownloadRevision_body(location, path, targetFilename, singleFile);
                    if (!success)
                    {
                        Thread.Sleep(WaitTimeInMilliseconds);
                        continue;
                    }
                }
                catch (System.Net.WebException ex)
                {
                    _ErrorManager.Log("FTP download failed, retrying: {0}", ex.Message);
                    Thread.Sleep(WaitTimeInMilliseconds);
                    continue;
                }
                break;
            }
        }

        bool DownloadRevision_body(FtpUploadStorage location, string sourceFilename, string targetFilename,
            bool singleFile)
        {
            // A partial file from a failed attempt is removed before writing; attributes are reset
            // to Normal first because File.Delete fails on a read-only file.
            if (File.Exists(targetFilename))
            {
                File.SetAttributes(targetFilename, FileAttributes.Normal);
                File.Delete(targetFilename);
            }

            // 640 KB read buffer (65536 × 10 bytes).
            var buffer = new byte[65536*10];
            using (var client = FtpUploader.CreateFtpClient(location))
            using (var inputStream = client.OpenRead(sourceFilename))
            {
                if (singleFile)
                {
                    CurrentDownloadedSize = 0;
                    TotalDataSize = inputStream.Length;
                }
                using (var readStream = new BinaryReader(inputStream))
                using (var outputStream = StreamCreator.GetBinaryWriter(targetFilename))
                {
                    while (true)
                    {
                        // Status is checked before every chunk: Suspended waits and re-checks
                        // without reading, leaving the stream position where it was.
                        switch (State.Status)
                        {
                            case UniversalTaskStatus.Canceled:
                                return true; // чтобы не перезапускалась
                            case UniversalTaskStatus.Suspended:
                                Thread.Sleep(WaitTimeInMilliseconds);
                                continue;
                        }

                        var r = readStream.Read(buffer, 0, buffer.Length);
                        // A zero-length read marks the end of the remote stream.
                        if (r == 0)
                            break;

                        outputStream.Write(buffer, 0, r);

                        CurrentDownloadedSize += r;
                        // The percentage uses the chain-wide counters, so in a three-file chain it
                        // keeps rising across files instead of restarting at zero.
                        State.Percents = QueuedTaskInfo.GetPercents(CurrentDownloadedSize, TotalDataSize);
                    }
                }
            }

            return true;
        }
    }
}

/*
 * Measures throughput to a blob container: it uploads a generated stream of a given size,
 * downloads it back, and times each step with a stopwatch. The speeds are bytes per second.
 * Failures are logged and kept in ErrorMessage rather than thrown, and the test blob is deleted
 * both before and after the run.
 */
using System;
using System.Diagnostics;
using TalreRix.RepositoryBLL.Interfaces;

namespace TalreRix.SharedLocalBLL.Azure.SpeedTest
{
    public class StorageSpeedTester
    {
        private readonly AzureWorker _Worker;
        private readonly IErrorManager _ErrorManager;
        /// <summary>
        /// The constructor always overwrites this default with testDataSize.
        /// </summary>
        private long TEST_UPLOAD_DATA_SIZE = 100*1024*1024;
        public string ErrorMessage { get; private set; }

        public int UploadSpeed { get; private set; }

        public int DownloadSpeed { get; private set; }

        public StorageSpeedTester(long testDataSize, IErrorManager errorManager)
        {
            TEST_UPLOAD_DATA_SIZE = testDataSize;
            _ErrorManager = errorManager;
            // There is no timer, and the plain worker overloads are used, so test bytes go neither
            // compressed nor encrypted.
            _Worker = new AzureWorker(new AzureCore(errorManager), false);
        }

        public void Run(string container, string blobName)
        {
            try
            {
                // Clears a leftover blob; delete errors are only logged, so the run continues.
                DeleteBlob(container, blobName);
                // A failed upload skips the download, and the finally block still deletes the
                // blob.
                if(!StartUploadTest(container, blobName))
                {
                    return;
                }
                StartDownloadTest(container, blobName);
            }
            finally
            {
                DeleteBlob(container, blobName);
            }
        }

        private bool StartUploadTest(string container, string blobName)
        {
            var uploadStream = new TestSpeedUploadStream(TEST_UPLOAD_DATA_SIZE);
            var stopwatch = new Stopwatch();
            stopwatch.Start();
            try
            {
                _Worker.UploadFileFromStream(uploadStream, container, blobName);
            }
            catch (Exception ex)
            {
                _ErrorManager.Log(ErrorManager.PrepareErrorText(ex, string.Empty));
                ErrorMessage = ex.Message;
                return false;
            }
            finally
            {
                stopwatch.Stop();
            }
            // Guards the division against a zero elapsed time. For example, 100 MiB in 20 seconds
            // gives 104857600/20 = 5242880 bytes per second.
            if (stopwatch.Elapsed.TotalSeconds == 0)
            {
                UploadSpeed = (int)(uploadStream.Length / 1);
            }
            else
            {
                UploadSpeed = (int)(uploadStream.Length / stopwatch.Elapsed.TotalSeconds);
            }
            return true;
        }

        private bool StartDownloadTest(string container, string blobName)
        {
            var downloadStream = new TestSpeedDownloadStream();
            var stopwatch = new Stopwatch();
            stopwatch.Start();
            try
            {
                _Worker.DownloadFileToStream(container, blobName, downloadStream);
            }
            catch (Exception ex)
            {
                _ErrorManager.Log(ErrorManager.PrepareErrorText(ex, string.Empty));
                ErrorMessage = ex.Message;
                return false;
            }
            finally
            {
                stopwatch.Stop();
            }
            // Same guard and calculation as the upload, using the length of the download stream.
            if (stopwatch.Elapsed.TotalSeconds == 0)
            {
                DownloadSpeed = (int)(downloadStream.Length / 1);
            }
            else
            {
                DownloadSpeed = (int)(downloadStream.Length / stopwatch.Elapsed.TotalSeconds);
            }
            return true;
        }

        private void DeleteBlob(string container, string blobName)
        {
            try
            {
                _Worker.DeleteBlob(container, blobName);
            }
            catch (Exception ex)
            {
                _ErrorManager.Log(ErrorManager.PrepareErrorText(ex, string.Empty));
            }
        }
    }
}

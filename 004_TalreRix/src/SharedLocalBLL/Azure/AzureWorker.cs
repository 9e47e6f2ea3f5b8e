/*
 * Wraps an IAzureCore in a stream pipeline. An upload is read, checksummed, optionally compressed
 * and always encrypted on its way out, and a download is decrypted, optionally decompressed,
 * checksummed and written on its way in. While a transfer runs, an optional one-second timer reads
 * the position of the caller's stream and raises progress events, and a lock on the instance
 * orders the abort flags against the exception handlers. Aborting disposes the caller's stream so
 * that the transfer fails, and the catch block turns that failure into an abort exception. Each
 * direction keeps one set of fields, so only one upload and one download are tracked at a time.
 */
using System;
using System.IO;
using System.Security.Principal;
using System.Threading;
using System.Timers;
using Microsoft.WindowsAzure;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Auth;
using Microsoft.WindowsAzure.Storage.Blob;
using Microsoft.WindowsAzure.Storage.RetryPolicies;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.SharedLocalBLL.Azure.Streams;
using TalreRix.SharedLocalBLL.BackupDB.Streams;
using TalreRix.SharedLocalBLL.Crypting;

namespace TalreRix.SharedLocalBLL.Azure
{
    public class AzureWorker
    {
        private IAzureCore _Core;

        public event EventHandler<UploadProgressAzureArgs> UploadProgress;

        public event EventHandler<DownloadProgressAzureArgs> DownloadProgress;

        /// <summary>
        /// Null when the worker is built with startTimer false; every use checks for that, and then
        /// only the final progress report of each transfer is made.
        /// </summary>
        private System.Timers.Timer _progressTimer;

        private bool _UploadWasAborted;
        private Stream _uploadStream;
        private long _uploadDataLength;
        /// <summary>
        /// The last whole percentage reported; an event fires only when it changes, so one upload
        /// raises at most about a hundred events.
        /// </summary>
        private int _uploadPercent;

        private bool _DownloadWasAborted;
        private Stream _downloadStream;
        private long _prevDownloadedBytes;

        public AzureWorker(IAzureCore core, bool startTimer)
        {
            _Core = core;
            if (startTimer)
            {
                _progressTimer = new System.Timers.Timer(1000);
                _progressTimer.Enabled = false;
                _progressTimer.AutoReset = true;
                // The timer fires on a thread-pool thread while the transfer thread may clear the
                // stream fields, so both handlers check for null and wrap the Position read in a
                // try.
                _progressTimer.Elapsed += (s, e) =>
                {
                    OnUploadProgress(false);
                    OnDownloadProgress(false);
                };
            }
        }

        /// <summary>
        /// Measures progress by the position of the source stream, not by bytes sent, since
        /// compression and encryption change the size; finish reports the full length. For example,
        /// 30 MB read of 120 MB gives 30*100/120 = 25 percent.
        /// </summary>
        private void OnUploadProgress(bool finish)
        {
            // A zero length means no upload is being tracked, and it also guards the percentage
            // division below.
            if (UploadProgress == null || _uploadDataLength == 0)
            {
                return;
            }
            long byteCount = 0;
            if (finish)
            {
                byteCount = _uploadDataLength;
            }
            else
            {
                if (_uploadStream == null)
                {
                    return;
                }
                try
                {
                    byteCount = _uploadStream.Position;
                }
                catch
                {
                }
            }
            var uploadProgressAzureArgs = new UploadProgressAzureArgs(byteCount, _uploadDataLength);
            var percentLoaded = (int)(byteCount*100/_uploadDataLength);
            if (percentLoaded != _uploadPercent)
            {
                _uploadPercent = percentLoaded;
                UploadProgress(this, uploadProgressAzureArgs);
            }
        }

        /// <summary>
        /// The total size of a download is unknown, so it reports the raw byte count of the
        /// destination stream, and only when that count has changed since the last report.
        /// </summary>
        private void OnDownloadProgress(bool finish)
        {
            if (DownloadProgress == null || _downloadStream == null)
            {
                return;
            }
            long byteCount = 0;
            try
            {
                byteCount = _downloadStream.Position;
            }
            catch
            {
            }
            if (byteCount != _prevDownloadedBytes)
            {
                _prevDownloadedBytes = byteCount;
                var downloadProgressAzureArgs = new DownloadProgressAzureArgs(byteCount);
                DownloadProgress(this, downloadProgressAzureArgs);
            }
        }

        /// <summary>
        /// Returns the result of the calculator passed to the innermost read stream, after the core
        /// has drained the chain.
        /// </summary>
        public byte[] UploadFileFromStream(Stream stream, string containerSAS, string blobName, bool compress, CryptoKey key, bool retry)
        {
            ICheckSumCalculator checkSumCalculator = CheckSumCalculatorFactory.GetCalculator();
            var chainState = new LogStreamChainState();
            // first reads from file, then optionally compress, then optional encrypt, then write
            BaseStream chaindStream = new ReadFileForUploadStream(stream, chainState, checkSumCalculator);
            if (compress)
            {
                chaindStream = new ReadAndCompressStream(chaindStream, chainState);
            }
            // Encryption is the outermost layer, so the core reads encrypted, and optionally
            // compressed, bytes. The data size 0 given to the core keeps its default 4 MiB blocks.
            chaindStream = new ReadAndEncryptStream(chaindStream, key, chainState);
            lock (this)
            {
                _UploadWasAborted = false;
            }
            try
            {
                // Progress uses the raw source stream and its length, not the chained stream, so
                // percentages show how much of the input has been read.
                _uploadDataLength = stream.Length;
                _uploadStream = stream;
                if (_progressTimer != null)
                {
                    _progressTimer.Start();
                }
                _Core.UploadFromStream(chaindStream, 0, containerSAS, blobName, retry);
                OnUploadProgress(true);
            }
            catch (Exception)
            {
                // After an abort, any exception becomes an UploadAbortException; the flag is read
                // under the same lock that AbortUpload sets it with.
                lock (this)
                {
                    if (_UploadWasAborted)
                    {
                        throw new UploadAbortException("Uploading aborted.");
                    }
                }
                throw;
            }
            finally
            {
                if(_progressTimer != null)
                {
                    _progressTimer.Stop();
                }
                // Cleared so that later timer ticks report nothing for this upload.
                _uploadStream = null;
            }
            return checkSumCalculator.GetResult();
        }

        /// <summary>
        /// The core writes the downloaded bytes into the decrypting stream at the head of the
        /// chain. FlushData then pushes out data still held in the chain, before the final progress
        /// event, and the result comes from the innermost writer's calculator.
        /// </summary>
        public byte[] DownloadFileToStream(string containerSAS, string blobName, bool decompress, CryptoKey key, Stream downloadStream)
        {
            ICheckSumCalculator checkSumCalculator = CheckSumCalculatorFactory.GetCalculator();
            var chainState = new LogStreamChainState();
            // first reads from blob, then decrypt, then optional decompress, then write
            BaseStream chaindStream = new WriteFileForDownloadStream(downloadStream, chainState, checkSumCalculator);
            if (decompress)
            {
                chaindStream = new QuickLzDecompressAndWriteStream(chaindStream, chainState);
            }
            chaindStream = new AzureDecryptAndWriteStream(chaindStream, key, chainState);
            lock (this)
            {
                _DownloadWasAborted = false;
            }
            try
            {
                _downloadStream = downloadStream;
                if (_progressTimer != null)
                {
                    _progressTimer.Start();
                }
                _Core.DownloadToStream(containerSAS, blobName, chaindStream);
                chaindStream.FlushData();
                OnDownloadProgress(true);
            }
            catch (Exception)
            {
                lock (this)
                {
                    if (_DownloadWasAborted)
                    {
                        throw new DownloadAbortException("Downloading aborted.");
                    }
                }
                throw;
            }
            finally
            {
                if(_progressTimer != null)
                {
                    _progressTimer.Stop();
                }
                _downloadStream = null;
            }
            return checkSumCalculator.GetResult();
        }

        /// <summary>
        /// These overloads skip the pipeline, the timer and abort handling, so bytes pass unchanged
        /// in both directions.
        /// </summary>
        public void UploadFileFromStream(Stream stream, string containerSAS, string blobName)
        {
            _Core.UploadFromStream(stream, 0, containerSAS, blobName, false);
        }

        public void DownloadFileToStream(string containerSAS, string blobName, Stream downloadStream)
        {
            _Core.DownloadToStream(containerSAS, blobName, downloadStream);
        }

        /// <summary>
        /// A second call returns at once. It must be called while an upload is running, because it
        /// disposes the stored stream, which makes the next read fail and lets UploadFileFromStream
        /// report the abort.
        /// </summary>
        public void AbortUpload()
        {
            lock (this)
            {
                if (_UploadWasAborted)
                {
                    return;
                }
                _UploadWasAborted = true;
                _uploadStream.Dispose();
                _uploadStream = null;
            }
        }

        /// <summary>
        /// Like AbortUpload: it must be called during a download, and disposing the destination
        /// makes the next write fail.
        /// </summary>
        public void AbortDownload()
        {
            lock (this)
            {
                if (_DownloadWasAborted)
                {
                    return;
                }
                _DownloadWasAborted = true;
                _downloadStream.Dispose();
                _downloadStream = null;
            }
        }

        internal void DeleteBlob(string container, string blobName)
        {
            _Core.DeleteBlob(container, blobName);
        }
    }

    /// <summary>
    /// TotalBytes is the length of the source stream, not the number of bytes sent.
    /// </summary>
    public class UploadProgressAzureArgs : EventArgs
    {
        public readonly long UploadedBytes;
        public readonly long TotalBytes;

        public UploadProgressAzureArgs(long uploadedBytes, long totalBytes)
        {
            UploadedBytes = uploadedBytes;
            TotalBytes = totalBytes;
        }
    }

    public class DownloadProgressAzureArgs : EventArgs
    {
        public readonly long DownloadedByteCount;

        public DownloadProgressAzureArgs(long uploadedBytes)
        {
            DownloadedByteCount = uploadedBytes;
        }
    }

    public class UploadAbortException : Exception
    {
        public UploadAbortException(string message): base(message)
        {            
        }
    }

    public class DownloadAbortException : Exception
    {
        public DownloadAbortException(string message)
            : base(message)
        {
        }
    }
}

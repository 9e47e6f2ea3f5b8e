/*
 * Moves data between local files or streams and Azure block blobs, each addressed through a
 * container SAS URI. An upload cuts the input stream into fixed-size blocks with sequential ids,
 * can skip blocks the service already holds, and then commits the list in order. A download either
 * mirrors each blob to its own file or joins matching blobs into one file. Every call builds its
 * own container from the SAS, so the only state kept is the error manager and a static counter of
 * TLS-related storage failures.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using Microsoft.WindowsAzure.Storage.RetryPolicies;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.SharedLocalBLL.Ums;

namespace TalreRix.SharedLocalBLL.Azure
{
    public class AzureCore : IAzureCore
    {
        private readonly IErrorManager _ErrorManager;

        /// <summary>
        /// Static, so the count keeps rising across all instances for the life of the process; it
        /// numbers the tag added to TLS-related StorageExceptions.
        /// </summary>
        private static long _storageExceptionCounter;

        public AzureCore(IErrorManager errorManager)
        {
            _ErrorManager = errorManager;
        }

        /// <summary>
        /// Rebuilds each blob's virtual folder path under targetFolder, so a blob named "a/b/c.bin"
        /// lands at targetFolder\a\b\c.bin; FileMode.Create overwrites files that already exist.
        /// </summary>
        public void DownloadAllBlobs(string containerSAS, string targetFolder)
        {
            // The returned options are not kept, so the list and download calls below run with the
            // client's default timeout and retry settings.
            CreateBlobRequestOptions();
            var container = new CloudBlobContainer(new Uri(containerSAS));
            // A flat listing returns every blob, including those in nested virtual folders. The
            // cast below requires each of them to be a block blob, and any other blob type throws
            // InvalidCastException.
            IEnumerable<IListBlobItem> blobs = container.ListBlobs(null, true);
            foreach (var item in blobs)
            {
                CloudBlockBlob blob = (CloudBlockBlob)item;
                string subDirectory = Path.GetDirectoryName(blob.Name);
                string targetDirectory = Path.Combine(targetFolder, subDirectory);
                if (!Directory.Exists(targetDirectory))
                {
                    Directory.CreateDirectory(targetDirectory);
                }
                string filename = Path.GetFileName(blob.Name);
                string targetFilename = Path.Combine(targetDirectory, filename);
                blob.DownloadToFile(targetFilename, FileMode.Create);
            }
        }

        /// <summary>
        /// Appends every blob whose name contains filter, or every blob when filter is null or
        /// empty, to one target file in listing order with no separators. The result is the plain
        /// concatenation of those blobs.
        /// </summary>
        public void DownloadAllBlobsToOneFile(string containerSAS, string targetFile, string filter=null)
        {
            CreateBlobRequestOptions();
            var container = new CloudBlobContainer(new Uri(containerSAS));
            IEnumerable<IListBlobItem> blobs = container.ListBlobs(null, true);
            using (var targetFileStream = StreamCreator.GetCreatingStream(targetFile))
            {
                foreach (var item in blobs)
                {
                    CloudBlockBlob blob = (CloudBlockBlob)item;
                    if (!string.IsNullOrEmpty(filter) && !blob.Name.Contains(filter))
                    {
                        continue;
                    }
                    Console.WriteLine(blob.Name);
                    blob.DownloadToStream(targetFileStream);
                }
            }
        }

        public void UploadFromStream(Stream inputStream, long dataSize, string containerSAS, string blobName, bool retry)
        {
            try
            {
                var blobRequestOptions = CreateBlobRequestOptions();
                var container = new CloudBlobContainer(new Uri(containerSAS));
                var blob = container.GetBlockBlobReference(blobName);
                // Stays null unless a retry finds earlier blocks, and null means that every block
                // is sent.
                HashSet<string> blockIdsSended = null;
                if (retry)
                {
                    _ErrorManager.Log("There are blocks for blob {0} uploaded earlier:", blobName);
                    try
                    {
                        // Lists the blocks recorded for the blob, committed or not. If this fails,
                        // the error is only recorded and the upload goes on, sending every block.
                        IEnumerable<ListBlockItem> blocks = blob.DownloadBlockList(options: blobRequestOptions);
                        foreach (ListBlockItem blockInfo in blocks)
                        {
                            _ErrorManager.Log("Block {0} (length={1}, committed={2})", blockInfo.Name, blockInfo.Length, blockInfo.Committed);
                            if (blockIdsSended == null)
                            {
                                blockIdsSended = new HashSet<string>();
                            }
                            blockIdsSended.Add(blockInfo.Name);
                        }
                    }
                    catch (Exception ex)
                    {
                        _ErrorManager.AddError(ex);
                    }
                }
                // Blocks are 4 MiB unless dataSize is over 150 GiB. In that case the size is
                // dataSize/25000, truncated to whole MiB, and any result of 4 MiB or less, or over
                // 100 MiB, becomes 100 MiB. For example, 200 GiB (214748364800 bytes) divided by
                // 25000 and then twice by 1024 truncates to 8, which gives 8 MiB blocks.
                int blockSize = 4*1024*1024;
                if (dataSize > 0)
                {
                    var blockCountMax = dataSize/1024/1024/1024;
                    if (blockCountMax > 150)
                    {
                        try
                        {
                            blockSize = (int) (dataSize/25000/1024/1024)*1024*1024;
                        }
                        catch
                        {
                        }
                        if (blockSize <= 4*1024*1024 || blockSize > 100*1024*1024)
                            blockSize = 100*1024*1024;
                    }
                }
                // StreamWriteSizeInBytes sets the buffer length, and so the size of every block
                // but the last.
                if (blob.StreamWriteSizeInBytes != blockSize)
                {
                    _ErrorManager.Log("BufferSize will be changed from {0} to {1}",
                        blob.StreamWriteSizeInBytes, blockSize);
                    blob.StreamWriteSizeInBytes = blockSize;
                }
                var buffer = new byte[blob.StreamWriteSizeInBytes];
                int sequenceCounter = 0;
                var blockIdsCurrent = new List<string>();
                bool isEndOfStream = false;
                while (!isEndOfStream)
                {
                    int bytes = 0;
                    // Read may return fewer bytes than asked for, so this loop refills until the
                    // buffer is full or the stream ends; only the final block can be shorter.
                    while (bytes < buffer.Length)
                    {
                        int count = inputStream.Read(buffer, bytes, buffer.Length - bytes);
                        if (count == 0)
                        {
                            isEndOfStream = true;
                            break;
                        }
                        bytes += count;
                    }
                    // When the input ends exactly on a block boundary, the last pass reads
                    // nothing, and no empty block is then sent.
                    if (bytes == 0)
                    {
                        break;
                    }
                    using (var ms = new MemoryStream(buffer, 0, bytes))
                    {
                        ms.Position = 0;
                        // The id is the Base64 of the counter padded to seven digits, so block 5
                        // is the Base64 of "0000005". All ids in a blob are the same length, and a
                        // given position always gets the same id, which lets a retry match the
                        // blocks sent earlier.
                        var blockId = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(sequenceCounter.ToString("D7")));
                        // On retry, a block whose id is already listed is not sent again and its
                        // content is not compared; it is still added to the commit list.
                        if (blockIdsSended == null || !blockIdsSended.Contains(blockId))
                        {
                            blob.PutBlock(blockId, ms, null, null, blobRequestOptions);
                        }
                        blockIdsCurrent.Add(blockId);
                        sequenceCounter++;
                    }
                }
                // Commits exactly this pass's ids in order, and the blob's content becomes those
                // blocks.
                blob.PutBlockList(blockIdsCurrent, null, blobRequestOptions);
            }
            catch (StorageException ex)
            {
                // Tags a TLS-related failure with a DisableCertificateValidation data entry
                // numbered by the static counter, only once per exception object. The bare throw
                // then rethrows it with its original stack trace.
                if (ex.Message.Contains("SSL/TLS"))
                {
                    if (!ex.Data.Contains("DisableCertificateValidation"))
                    {
                        ex.Data.Add("DisableCertificateValidation", ++_storageExceptionCounter);
                    }
                }
                throw;
            }
        }

        public void DownloadToStream(string containerSAS, string blobName, Stream outputStream)
        {
            var container = new CloudBlobContainer(new Uri(containerSAS));
            var blob = container.GetBlockBlobReference(blobName);
            var blobRequestOptions = CreateBlobRequestOptions();
            blob.DownloadToStream(outputStream, options: blobRequestOptions);
        }

        /// <summary>
        /// Sets a ten-day server timeout and a linear retry every two minutes, up to 100 times;
        /// they take effect only on calls that are passed these options.
        /// </summary>
        private BlobRequestOptions CreateBlobRequestOptions()
        {
            var blobRequestOptions = new BlobRequestOptions
            {
                ServerTimeout = new TimeSpan(10, 0, 0, 0),
                RetryPolicy = new LinearRetry(TimeSpan.FromMinutes(2), 100),
            };
            return blobRequestOptions;
        }

        public void DeleteBlob(string containerSAS, string blobName)
        {
            var container = new CloudBlobContainer(new Uri(containerSAS));
            var blob = container.GetBlockBlobReference(blobName);
            // DeleteIfExists does not throw when the blob is absent.
            blob.DeleteIfExists();
        }
    }
}

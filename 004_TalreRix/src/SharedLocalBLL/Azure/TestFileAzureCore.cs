/*
 * Implements IAzureCore against the local file system, copying streams to and from files so that
 * the worker pipeline runs without the network. When Filename is set, every blob maps to that one
 * file; otherwise the blob name is resolved under Folder. Deleting does nothing.
 */
using System.IO;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Utils;

namespace TalreRix.SharedLocalBLL.Azure
{
    public class TestFileAzureCore : IAzureCore
    {
        private readonly string Filename;
        public string Folder;

        public TestFileAzureCore()
        {
        }

        public TestFileAzureCore(string filename)
        {
            Filename = filename;
        }

        public void UploadFromStream(Stream inputStream, long dataSize, string containerSAS, string blobName, bool retry)
        {
            // When Filename is empty, Folder must be set. The SAS, the data size and the retry
            // flag are ignored.
            string fullFilename = !string.IsNullOrEmpty(Filename) ? Filename : Path.Combine(Folder, blobName);
            // Any existing file is deleted first, so the copy starts with no file at that path.
            if(File.Exists(fullFilename))
            {
                IoWorker.DeleteFile(fullFilename);
            }

            var targetFolder = Path.GetDirectoryName(fullFilename);
            if (!Directory.Exists(targetFolder))
            {
                Directory.CreateDirectory(targetFolder);
            }
            var buf = new byte[65536];
            using (var fileToUpload = StreamCreator.GetBinaryWriter(fullFilename))
            {
                // Disposing the BinaryReader also disposes inputStream, so the caller's stream is
                // closed once the 64 KiB chunk copy reaches a zero-byte read.
                using (var source = new BinaryReader(inputStream))
                {
                    while (true)
                    {
                        int bytesRead = source.Read(buf, 0, buf.Length);
                        if (bytesRead == 0)
                        {
                            break;
                        }
                        fileToUpload.Write(buf, 0, bytesRead);
                    }
                }
            }
        }

        public void DownloadToStream(string containerSAS, string blobName, Stream outputStream)
        {
            var buf = new byte[65536];
            // Likewise, the BinaryWriter closes outputStream when the copy ends.
            using (var pathToBlob = new BinaryWriter(outputStream))
            {
                // When both Filename and Folder are unset, blobName is taken as a path relative to
                // the working directory.
                string fullFilename = !string.IsNullOrEmpty(Filename) ? Filename : (Folder != null ? Path.Combine(Folder, blobName) : blobName);
                using (var blobStream = StreamCreator.GetBinaryReader(fullFilename))
                {
                    while (true)
                    {
                        int bytesRead = blobStream.Read(buf, 0, buf.Length);
                        if (bytesRead == 0)
                        {
                            break;
                        }
                        pathToBlob.Write(buf, 0, bytesRead);
                    }
                }
            }
        }

        /// <summary>
        /// Left empty, so files written here stay until they are overwritten.
        /// </summary>
        public void DeleteBlob(string containerSAS, string blobName)
        {
        }
    }
}

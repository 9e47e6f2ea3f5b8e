using System.IO;

namespace TalreRix.SharedLocalBLL.Azure
{
    /// <summary>
    /// Blob operations AzureWorker and the downloaders use. AzureCore works on Azure blob
    /// storage through a container SAS; TestFileAzureCore works on local files instead.
    /// </summary>
    public interface IAzureCore
    {
        /// <summary>
        /// Uploads the stream to the blob in blocks. With retry, blocks already uploaded to the
        /// blob are not sent again.
        /// </summary>
        void UploadFromStream(Stream inputStream, long dataSize, string containerSAS, string blobName, bool retry);

        void DownloadToStream(string containerSAS, string blobName, Stream outputStream);

        void DeleteBlob(string containerSAS, string blobName);
    }
}

/*
 * Forwards listing and deletion to a FluentFTP client and disposes it, so the proxy owns the
 * client it is given.
 */
using FluentFTP;

namespace TalreRix.AgentBLL.Uploading.Ftp
{
    public class FtpClientProxy : IFtpClientProxy
    {
        private readonly FtpClient _FtpClient;

        public FtpClientProxy(FtpClient ftpClient)
        {
            _FtpClient = ftpClient;
        }

        public FtpListItem[] GetListing(string rootFolder)
        {
            return _FtpClient.GetListing(rootFolder);
        }

        public void DeleteFile(string path)
        {
            // Checking first makes deleting a missing file do nothing instead of failing on the
            // server, at the cost of an extra request.
            if (_FtpClient.FileExists(path))
            {
                _FtpClient.DeleteFile(path);
            }
        }

        public void DeleteDirectory(string path)
        {
            _FtpClient.DeleteDirectory(path);
        }

        public void Dispose()
        {
            if (_FtpClient != null)
            {
                _FtpClient.Dispose();
            }
        }
    }
}

/*
 * Implements the FTP client proxy on the local disk, mapping every FTP path onto a folder below
 * RootFolder so that cleanup code can run without a server. Forward slashes in a path become
 * backslashes before it is combined with RootFolder, e.g. backups/a.bak becomes
 * RootFolder\backups\a.bak. The extra Clear, CreateDirectory and CreateFile methods build up or
 * wipe that folder tree.
 */
using System;
using System.IO;
using FluentFTP;

namespace TalreRix.AgentBLL.Uploading.Ftp
{
    public class FtpClientProxy_LocalFileSystem : IFtpClientProxy
    {
        public readonly string RootFolder;
        
        public FtpClientProxy_LocalFileSystem(string rootFolder)
        {
            RootFolder = rootFolder;
        }
        
        public FtpListItem[] GetListing(string folder)
        {
            folder = folder.Replace("/", "\\");
            string fullName = Path.Combine(RootFolder, folder);
            if (!Directory.Exists(fullName))
            {
                // A missing folder lists as empty instead of throwing.
                return new FtpListItem[0];
            }

            DirectoryInfo dir = new DirectoryInfo(fullName);
            FileSystemInfo[] infos = dir.GetFileSystemInfos();
            FtpListItem[] result = new FtpListItem[infos.Length];
            for (int i = 0; i < infos.Length; i++)
            {
                FileSystemInfo info = infos[i];
                // Directories get Size 0, and files report their length in bytes.
                FtpListItem item = new FtpListItem()
                {
                    Created = info.CreationTime,
                    FullName = info.FullName,
                    Modified = info.LastWriteTime,
                    Name = info.Name,
                    Type = GetFileSystemType(info),
                    Size = info is FileInfo ? ((FileInfo)(info)).Length : 0
                };
                result[i] = item;
            }

            return result;
        }

        private FtpFileSystemObjectType GetFileSystemType(FileSystemInfo item)
        {
            if (item is DirectoryInfo)
            {
                return FtpFileSystemObjectType.Directory;
            }

            if (item is FileInfo)
            {
                return FtpFileSystemObjectType.File;
            }

            // Only files and directories are expected; any other FileSystemInfo type throws.
            throw new NotSupportedException(item.GetType().ToString());
        }

        public void DeleteFile(string path)
        {
            path = path.Replace("/", "\\");
            path = Path.Combine(RootFolder, path);
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }

        public void DeleteDirectory(string path)
        {
            path = path.Replace("/", "\\");
            path = Path.Combine(RootFolder, path);
            if (Directory.Exists(path))
            {
                // Non-recursive, so a folder that still has entries throws an IOException.
                Directory.Delete(path);
            }
        }

        public void Dispose()
        {
        }

        public void Clear()
        {
            if (Directory.Exists(RootFolder))
            {
                Directory.Delete(RootFolder, true);
            }
        }


        /// <summary>
        /// No slash conversion is done here, unlike the listing and delete methods, so callers pass
        /// backslash paths.
        /// </summary>
        public void CreateDirectory(string path)
        {
            path = Path.Combine(RootFolder, path);
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }

        public void CreateFile(string path)
        {
            path = Path.Combine(RootFolder, path);
            if (!File.Exists(path))
            {
                // Written only when the file is missing; its content is its own full path, so it
                // is never empty.
                File.WriteAllText(path, path);
            }
        }
    }
}

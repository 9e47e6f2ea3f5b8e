/*
 * Describes a request to download a set of files from an agent, and maps each source path to where
 * it should be written. GetCommonAncestor finds the deepest folder shared by all the given paths.
 * GetTargetPath either keeps the original path or rebuilds it under TargetFolder.
 */
using System;
using System.IO;

namespace TalreRix.SharedLocalBLL.DALSerializable
{
    [Serializable]
    public class DownloadFileSetTask
    {
        public int Id;
        public DownloadFileSetTaskStatus Status;
        public Guid AgentId;
        public string[] ItemIds;
        public DownloadFilesVersionType VersionType;
        public DateTime PointInTime;
        public string Passphrase;

        public OverwriteFilesVariant OverwriteFilesMode;

        public bool RestoreToOriginalPaths;
        public string TargetFolder;
        public string TruncatedPath; // некоторая общая часть пути ко всем файлам
        
        public int CheckedFiles;
        public int CheckedFolders;



        /// <summary>
        /// Starts from the folder of the first path and climbs one level whenever a later path is
        /// not under it. Example: C:\a\b\f1.txt and C:\a\c\f2.txt start at C:\a\b, then climb to
        /// C:\a. Once climbing passes the root, GetDirectoryName returns null and the result is
        /// empty, as happens for paths on different drives.
        /// </summary>
        public static string GetCommonAncestor(string[] paths)
        {
            if (paths == null || paths.Length == 0)
                return string.Empty;

            string res = Path.GetDirectoryName(paths[0]);

            for (int i = 1; i < paths.Length; i++ )
                while(!string.IsNullOrEmpty(res) && !IsUnderFolder(paths[i], res))
                    res = System.IO.Path.GetDirectoryName(res);

            return res ?? string.Empty;
        }

        /// <summary>
        /// Requires the prefix to end on a whole path segment and ignores case: C:\ab\x is not
        /// under C:\a, because the character after the prefix is not a separator.
        /// </summary>
        private static bool IsUnderFolder(string path, string folder)
        {
            if (!path.StartsWith(folder, StringComparison.CurrentCultureIgnoreCase))
                return false;
            if (path.Length == folder.Length || folder.EndsWith("\\") || folder.EndsWith("/"))
                return true;
            char next = path[folder.Length];
            return next == '\\' || next == '/';
        }

        /// <summary>
        /// Returns original paths unchanged when RestoreToOriginalPaths is set. Otherwise
        /// TruncatedPath is stripped when it prefixes the path; failing that, the drive colon is
        /// removed so the drive becomes a folder. Example with TargetFolder D:\restore:
        /// C:\data\x.txt gives D:\restore\C\data\x.txt, or D:\restore\x.txt when TruncatedPath is
        /// C:\data.
        /// </summary>
        public string GetTargetPath(string sourcePath)
        {
            if(!this.RestoreToOriginalPaths)
            {
                if(!string.IsNullOrEmpty(TruncatedPath) && sourcePath.StartsWith(TruncatedPath, StringComparison.InvariantCultureIgnoreCase))
                    sourcePath = sourcePath.Substring(TruncatedPath.Length).TrimStart('\\', '/');
                else
                {
                    int index = sourcePath.IndexOf('\\');
                    if (index > 0)
                    {
                        string physDriveToken = sourcePath.Substring(0, index).Replace(":", "");
                        string tail = sourcePath.Substring(index + 1);
                        sourcePath = Path.Combine(physDriveToken, tail);
                    }
                }
                sourcePath = Path.Combine(this.TargetFolder, sourcePath);
            }
            return sourcePath;
        }
    }

    public class DownloadTaskFile
    {
        public int Id;
        public DownloadTaskFileStatus Status;
        public long Size;
        public string TargetPath;
        public int StorageId;
        public string BlobId;
        public DateTime LastModified;
        public bool Decompress;
        public string PassphraseHash;
        public int Attributes;
    }
}

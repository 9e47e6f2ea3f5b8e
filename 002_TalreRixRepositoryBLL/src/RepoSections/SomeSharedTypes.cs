/*
 * Serializable descriptions of the database files in a backup and of the paths used to restore
 * them. BackupFileInfo holds a file's logical name, type and physical path, and can derive a new
 * file name for a renamed database. BackupFileInfoForRestore adds a RestoreAs path, which is
 * filled from a default data or log folder when a list of files is converted. Renaming reports its
 * result as a pair of path and error message rather than by throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace TalreRix.RepositoryBLL.RepoSections
{
    [Serializable]
    public class BackupFileInfo
    {
        public string LogicalName;
        public DatabaseFileType Type;
        public string PhysicalName;

        public BackupFileInfo(string logicalName, DatabaseFileType type, string physicalName)
        {
            LogicalName = logicalName;
            Type = type;
            PhysicalName = physicalName;
        }

        public BackupFileInfo()
        {
        }

        public override string ToString()
        {
            return string.Format("type-{0}, logicalName-{1}, physicalName-{2}", Type, LogicalName, PhysicalName);
        }

        /// <summary>
        /// Returns (path, error). When the physical file name does not start with
        /// originalDatabaseName (a case-sensitive check), the result is the unchanged PhysicalName
        /// with no error. Otherwise that prefix is replaced, and the folder of currentFileName is
        /// used when it is given, else the folder of PhysicalName. Example: "D:\Data\Sales_log.ldf"
        /// renamed from "Sales" to "Shop" gives "D:\Data\Shop_log.ldf", and with currentFileName
        /// "E:\New\x.mdf" it gives "E:\New\Shop_log.ldf".
        /// </summary>
        public Tuple<string, string> SubstituteDbInFilename(string originalDatabaseName, string databaseName, string currentFileName)
        {
            try
            {
                string originalFileName = Path.GetFileName(PhysicalName);
                if (!originalFileName.StartsWith(originalDatabaseName))
                {
                    return new Tuple<string, string>(PhysicalName, string.Empty);
                }

                string newFileName = databaseName + originalFileName.Substring(originalDatabaseName.Length);
                // Only the new file name is checked for invalid characters, not the folder.
                if (newFileName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                    return new Tuple<string, string>(string.Empty, "The specified database name contains characters that are not permitted in a file name.");

                string folder;
                if (!string.IsNullOrEmpty(currentFileName))
                {
                    folder = Path.GetDirectoryName(currentFileName);
                }
                else
                {
                    folder = Path.GetDirectoryName(PhysicalName);
                }
                return new Tuple<string, string>(Path.Combine(folder, newFileName), string.Empty);
            }
            catch (Exception exc)
            {
                // Any exception along the way yields an empty path with the exception message as
                // the error.
                return new Tuple<string, string>(string.Empty, exc.Message);
            }
        }
    }

    [Serializable]
    public class BackupFileInfoForRestore : BackupFileInfo
    {
        public string RestoreAs;

        public BackupFileInfoForRestore(string logicalName, DatabaseFileType type, string physicalName, string restoreAs) :
            base(logicalName, type, physicalName)
        {
            RestoreAs = restoreAs;
        }

        public BackupFileInfoForRestore()
        {
        }

        /// <summary>
        /// A file that is already a BackupFileInfoForRestore keeps its RestoreAs. Any other file
        /// gets defaultFolder joined with its file name, or null when there is no folder, in which
        /// case GetNewFileName falls back to PhysicalName.
        /// </summary>
        public BackupFileInfoForRestore(BackupFileInfo file, string defaultFolder) :
            base(file.LogicalName, file.Type, file.PhysicalName)
        {
            if (file is BackupFileInfoForRestore)
            {
                RestoreAs = ((BackupFileInfoForRestore) file).RestoreAs;
                return;
            }
            if (!string.IsNullOrEmpty(defaultFolder))
            {
                var fileName = Path.GetFileName(file.PhysicalName);
                RestoreAs = Path.Combine(defaultFolder, fileName);
            }
            else
                RestoreAs = null;
        }

        public string GetNewFileName()
        {
            string result = !string.IsNullOrEmpty(RestoreAs) ? RestoreAs : PhysicalName;
            return result;
        }

        public override string ToString()
        {
            return string.Format("type-{0}, logicalName-{1}, physicalName-{2}, restore as {3}", Type, LogicalName,
                                 PhysicalName, RestoreAs);
        }

        /// <summary>
        /// A null list gives an empty array. Data files use defaultDataFolder, log files use
        /// defaultLogFolder, and any other type gets an empty folder, which leaves RestoreAs null.
        /// </summary>
        public static BackupFileInfoForRestore[] ConvertOrCopyArray(IList<BackupFileInfo> originalFiles, string defaultDataFolder, string defaultLogFolder)
        {
            BackupFileInfoForRestore[] result;
            if (originalFiles == null)
                result = new BackupFileInfoForRestore[0];
            else
            {
                result = new BackupFileInfoForRestore[originalFiles.Count];
                for (int index = 0; index < result.Length; index++)
                {
                    BackupFileInfo file = originalFiles[index];
                    string defaultFolder;
                    switch (file.Type)
                    {
                        case DatabaseFileType.Data:
                            defaultFolder = defaultDataFolder;
                            break;
                        case DatabaseFileType.Log:
                            defaultFolder = defaultLogFolder;
                            break;
                        default:
                            defaultFolder = string.Empty;
                            break;
                    }
                    result[index] = new BackupFileInfoForRestore(file, defaultFolder);
                }
            }

            return result;
        }
    }
}

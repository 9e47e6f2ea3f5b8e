/*
 * Serializable record of one file-system entry of a file set task, with its type, size,
 * modification time, status and location given as Path plus Name.
 */
using System;
using System.IO;

namespace TalreRix.SharedLocalBLL.DALSerializable
{
    [Serializable]
    public class FileSetFile
    {
        public int Id;
        public FileSetFileStatus Status;
        public int TaskId;
        public FileSystemObjectType EntityType;
        public DateTime LastModified;
        public long Size;
        public string Name;
        public int ParentId;
        public string Path;

        public int ScanTimestamp;

        /// <summary>
        /// Path.Combine returns Name alone when Name is rooted, and throws when either part is
        /// null.
        /// </summary>
        public string FullName { get { return System.IO.Path.Combine(Path, Name); } }

        public override string ToString()
        {
            return Name;
        }
    }
}

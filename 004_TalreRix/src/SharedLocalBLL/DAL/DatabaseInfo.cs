/*
 * Serializable description of one database on a server instance: its ids and name, storage traits
 * and the backup choices made for it. DatabaseToScheduleInfo.ToDatabaseInfo fills only Id,
 * InstanceId and Name.
 */
using System;

namespace TalreRix.SharedLocalBLL.DAL
{
    [Serializable]
    public class DatabaseInfo
    {
        
        public int Id;
        public int InstanceId;
        public string Name;
        public bool IsUseFileStream;
        public bool IsMultipleFileDb;
        /// <summary>
        /// The GUI's choices for a schedule: back up this database, upload its backups. NotFound
        /// marks a database the service knows that the server does not list.
        /// </summary>
        public bool NeedBackup;
        public bool NeedUpload;
        public bool NotFound;

        public RevBackupTypeFlags SkipUploadRevisionType { get; set; }
    }
}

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

        public RevBackupTypeFlags SkipUploadRevisionType { get; set; }
    }
}

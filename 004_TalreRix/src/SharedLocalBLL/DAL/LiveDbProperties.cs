/*
 * Serializable snapshot of a database's current state and traits, such as the IsModelSimple,
 * IsEncrypted, IsReadOnly and IsInStandBy flags; ToString returns Name so lists can show it
 * directly.
 */
using System;

namespace TalreRix.SharedLocalBLL.DAL
{
    [Serializable]
    public class LiveDbProperties
    {
        public string Name;
        
        public bool IsUseFileStream;
        public bool IsMultipleFileDb;
        public bool IsModelSimple;
		public bool IsEncrypted;
        
        public DatabaseState State;
        public bool IsReadOnly;
        public bool IsInStandBy;

        public override string ToString()
        {
            return this.Name;
        }
    }
}

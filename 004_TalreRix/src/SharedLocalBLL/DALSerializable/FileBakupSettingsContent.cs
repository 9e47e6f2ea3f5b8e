/*
 * Serializable pair of a cloud storage description and a file set task, carried together as one
 * object.
 */
using System;
using TalreRix.SharedLocalBLL.DAL;

namespace TalreRix.SharedLocalBLL.DALSerializable
{
    [Serializable]
    public class FileBakupSettingsContent
    {
        public CloudStorageInfo Storage;
        public FileSetTask Task;
    }

    
}

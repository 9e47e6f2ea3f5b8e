using TalreRix.StorageSharedTypes;

namespace TalreRix.SharedLocalBLL.DAL
{
    /// <summary>
    /// Информация о файле для удаление в хранилище
    /// </summary>
    public class RevFileInfoForDeletion
    {
        /// <summary>
        /// Identifies a stored revision file to remove, by both id and name.
        /// </summary>
        public readonly int FileId;
        public readonly string FileName;

        public RevFileInfoForDeletion(int fileId, string filename)
        {
            FileId = fileId;
            FileName = filename;
        }
    }
}

/*
 * Pairs a folder string with an array of the file system items in it.
 */
namespace TalreRix.SharedLocalBLL.DAL
{
    public class TransFolderContent
    {
        public string Folder;
        public TransFileSystemItem[] Items;
    }
}

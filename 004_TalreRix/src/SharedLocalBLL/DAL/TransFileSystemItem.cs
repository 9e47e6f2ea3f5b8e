/*
 * Serializable file or folder entry built from UploadedFileForDownload records.
 * CreateFromUmsTypeArray maps each record through CreateFromUmsType. That method copies the id,
 * tree id, name, original size and UTC modification time, and converts the entity type with
 * ConvertType.
 */
using System;
using CloudBLL.BLL;
using TalreRix.SharedLocalBLL.DALSerializable;

namespace TalreRix.SharedLocalBLL.DAL
{
    [Serializable]
    public class TransFileSystemItem
    {
        public int Id;
        public string TreeId;
        public DateTime LastModified;
        public long Size;
        public string Name;
        public TransFileSystemItemType Type;
        public bool Hidden;

        /// <summary>
        /// Output keeps input order. A null array, or any record of an unmapped type, throws.
        /// </summary>
        public static TransFileSystemItem[] CreateFromUmsTypeArray(UploadedFileForDownload[] list)
        {
            var items = new TransFileSystemItem[list.Length];
            for (int i = 0; i < list.Length; i++)
            {
                items[i] = CreateFromUmsType(list[i]);
            }
            return items;
        }

        /// <summary>
        /// Hidden is not set here, so it stays false.
        /// </summary>
        private static TransFileSystemItem CreateFromUmsType(UploadedFileForDownload fileSystemItem)
        {
            return new TransFileSystemItem
            {
                Id = fileSystemItem.Id,
                TreeId = fileSystemItem.TreeId,
                Name = fileSystemItem.Name,
                Type = ConvertType(fileSystemItem.EntityType),
                Size = fileSystemItem.OriginalSize,
                LastModified = fileSystemItem.LastModifiedUtc
            };
        }

        private static TransFileSystemItemType ConvertType(FileSystemObjectType type)
        {
            switch(type)
            {
                case FileSystemObjectType.File: return TransFileSystemItemType.File;
                case FileSystemObjectType.Folder: return TransFileSystemItemType.Folder;
                // Only File and Folder map. Any other value throws NotSupportedException, with the
                // enum value's hash code as its message.
                default: throw new NotSupportedException(type.GetHashCode().ToString());
            }
        }
    }
}

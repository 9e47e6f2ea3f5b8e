/*
 * Builds the paths of a storage's files under one root folder. These are fixed names for the hash
 * list and storage info, a folder of saved hash lists, per-revision data files and upload folders.
 * GetAllServiceFiles yields the two service files and, on request, their copies, which keep the
 * name but carry a .copy extension.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace TalreRix.RepositoryBLL.RepoSections
{
    public class StorageFileSet
    {
        public readonly string StoragePath;

        public string HashListFile
        {
            get { return Path.Combine(StoragePath, "hash_list.dat"); }
        }

        public string CurrentHashListFile
        {
            get { return Path.Combine(StoragePath, "hash_list_current.dat"); }
        }

        public string StorageInfoFile
        {
            get { return Path.Combine(StoragePath, "storage_info.dat"); }
        }

        public string HashListForReplicFolder
        {
            get { return Path.Combine(StoragePath, "HashListForReplication"); }
        }

        public string GetDownloadFolder(Guid revisionId) 
        {
            return Path.Combine(StoragePath, string.Format("{0}_upload", revisionId));
        }

        public StorageFileSet(string storagePath)
        {
            StoragePath = storagePath;
        }

        public string GetStorageFileNameFor(int fileId)
        {
            return Path.Combine(StoragePath, string.Format("{0}.{1}", FileIdToString(fileId, "rev_"), "dat"));
        }

        /// <summary>
        /// Left-pads the id with zeros to five characters. For 42, the id is inserted at index 3 of
        /// "00000", giving "0004200", and Remove(5) cuts that to "00042", so file 42 becomes
        /// rev_00042.dat.
        /// </summary>
        private string FileIdToString(int fileId, string prefix)
        {
            const string zeroString = "00000";
            string idString = fileId.ToString();

            const int numIsWidth = 5;
            return prefix + zeroString.Insert(Math.Max(0, zeroString.Length - idString.Length), idString).Remove(numIsWidth);
        }

        public string GetSavedHashListForRevision(int fileId)
        {
            return Path.Combine(HashListForReplicFolder, string.Format("{0}.{1}", FileIdToString(fileId, "hash_list_"), "dat"));     
        }

        /// <summary>
        /// Paths are produced lazily as the caller enumerates, and nothing checks that the files
        /// exist.
        /// </summary>
        public IEnumerable<string> GetAllServiceFiles(bool includeCopies)
        {
            yield return HashListFile;
            yield return StorageInfoFile;

            if (includeCopies)
            {
                yield return Path.ChangeExtension(HashListFile, "copy");
                yield return Path.ChangeExtension(StorageInfoFile, "copy");
            }
        }

    }
}

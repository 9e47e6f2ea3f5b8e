/*
 * Works out a per-revision folder under the upload root and the paths of five temporary metadata
 * files inside it, and creates the folder on construction. The folder is named by the revision id,
 * or by the id, a hyphen and the suffix, so two suffixes give separate folders for one revision.
 * DeleteFiles removes only the five files, while DeleteDir removes the folder with its contents.
 */
using System;
using System.IO;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Utils;

namespace TalreRix.AgentBLL.Uploading
{
    public class FilesForUpload
    {
        public const string FragmentsFileName = "fragments.tmp";
        public const string ChainsFileName = "chains.tmp";

        public const string HashesFileName = "hashes.tmp";
        public const string FragmentMapFileName = "maps.tmp";

        public const string InfoFileName = "info.tmp";

        private readonly string FolderForRevisionMetadata;

        public readonly string FragmentsFile;
        public readonly string ChainsFile;

        public readonly string HashesFile;
        public readonly string FragmentMapFile;

        public readonly string InfoFile;

        public FilesForUpload(Guid revisionId)
            : this(revisionId, string.Empty)
        {
        }

        public FilesForUpload(Guid revisionId, string suffix)
        {
            string folderName;
            if (!string.IsNullOrEmpty(suffix))
            {
                folderName = string.Format("{0}-{1}", revisionId, suffix);
            }
            else
            {
                folderName = revisionId.ToString();
            }

            FolderForRevisionMetadata = Path.Combine(DirLocator.RootFilesForUpload, folderName);

            FragmentsFile = Path.Combine(FolderForRevisionMetadata, FragmentsFileName);
            ChainsFile = Path.Combine(FolderForRevisionMetadata, ChainsFileName);

            HashesFile = Path.Combine(FolderForRevisionMetadata, HashesFileName);
            FragmentMapFile = Path.Combine(FolderForRevisionMetadata, FragmentMapFileName);

            InfoFile = Path.Combine(FolderForRevisionMetadata, InfoFileName);

            // Created in the constructor, so the files can be written right after construction.
            IoWorker.CreateFolderIfNotExists(FolderForRevisionMetadata, false);
        }

        public void DeleteDir()
        {
            IoWorker.DeleteFolder(FolderForRevisionMetadata, true);
        }

        /// <summary>
        /// File.Delete does nothing for a missing file, so this can run even when some of the files
        /// were never written.
        /// </summary>
        public void DeleteFiles()
        {
            File.Delete(FragmentsFile);
            File.Delete(ChainsFile);

            File.Delete(HashesFile);
            File.Delete(FragmentMapFile);

            File.Delete(InfoFile);
        }
    }
}

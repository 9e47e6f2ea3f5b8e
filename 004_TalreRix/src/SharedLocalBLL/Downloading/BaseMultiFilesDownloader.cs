/*
 * Turns a set of downloaded storage files into a linked chain on disk. RenameFiles goes through
 * the list in order and reads each file's revision and storage headers. It renames the file from
 * its instance, database, backup type and local start time. From the second file on, it rewrites
 * the file's storage info and revision header so each one points back to the file and revision
 * before it. The renamed path of the file matching the requested revision is exposed as
 * RootFileName.
 */
using CloudBLL.BLL;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.ErrorListeners;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.RepoSections;
using TalreRix.RepositoryBLL.RepoSections.Readers;
using TalreRix.RepositoryBLL.RepoSections.Writers;
using TalreRix.RepositoryBLL.Utils;
using TalreRix.SharedLocalBLL.BackupDB;
using System;
using System.Collections.Generic;
using System.IO;

namespace TalreRix.SharedLocalBLL.Downloading
{
    public abstract class BaseMultiFilesDownloader : BaseDownloader
    {
        protected DownloadTask _Task;

        public string RootFileName { get; protected set; }

        /// <summary>
        /// True only when the task's mode is OneRevision.
        /// </summary>
        protected bool IsFile => _Task.DownloadMode == RevRetrievingMode.OneRevision;

        public BaseMultiFilesDownloader(IErrorManager errorManager, FlatSpyListener logListener, IProgressSaver progressSaver) : base(errorManager, logListener, progressSaver) { }

        /// <summary>
        /// Deletes each listed path through IoWorker and leaves the list itself unchanged.
        /// </summary>
        protected void DropFiles(List<File_and_Guid> downloadList)
        {
            foreach (var fg in downloadList)
                IoWorker.DeleteFile(fg.Filename);
        }

        /// <summary>
        /// Algorithm:
        /// 1. Read info from each root file (instanceName, dbName, backupTime, backupType, init DT from file name)
        /// 2. Rename all files with name generator algorithm XXX and source backup time.
        /// 3. Rename rootFileName depends on the current revision ID
        /// 4. Patch rev headers with new file names.
        /// </summary>
        /// <param name="revisionId"></param>
        /// <param name="folder"></param>
        /// <param name="downloadList"></param>
        protected void RenameFiles(Guid revisionId, string folder, List<File_and_Guid> downloadList)
        {
            // Used as a set of names already given out in this call. The keys use the default
            // case-sensitive comparer and the values are always null.
            var fileList = new Dictionary<string, object>();
            // Stays null for the first entry, so that file's headers are never patched.
            File_and_Guid prevFileRev = null;

            for (var i = 0; i < downloadList.Count; i++)
            {
                var fileRev = downloadList[i];
                StorageInfo storage;
                RevHeader hdr;
                // The viewer is disposed right after reading both headers, so the file is closed
                // before it is moved below.
                using (var db = new DbViewer(fileRev.Filename, _ErrorManager))
                {
                    hdr = db.GetRevisionInfo(fileRev.RevisionID);
                    storage = db.GetFileHeader();
                }

                // Algorihm for new file name: instanceName + [databaseName] + Date_Time + (Backup_type) + [storage type]


                var backupType = StorageFileNameGenerator.BackupTypeToShortString(hdr.RevBackupType, hdr.RevStorageType);
                // Converts the UTC start time to local time, so the name reflects the local clock.
                var lastModifyTime = hdr.StartBackupTime.Utc.ToLocalTime();
                var fileName = StorageFileNameGenerator.GetFileNameWithTemplate(storage.Instance, storage.Database, backupType,
                    "%db_%YYYY%MM%DD_%HH%mm_%type.talrerix", lastModifyTime, true);

                // Several backups can map to the same minute and type. The second gets the suffix
                // _1 and the third gets _2, and the counter keeps rising until a name is unused.
                if (fileList.ContainsKey(fileName))
                { // we have already such name
                    var counter = 1;
                    while (true)
                    {
                        var template = $"%db_%YYYY%MM%DD_%HH%mm_%type_{counter}.talrerix";
                        var newFileName = StorageFileNameGenerator.GetFileNameWithTemplate(storage.Instance, storage.Database, backupType,
                                template, hdr.StartBackupTime.Local, true);
                        if (!fileList.ContainsKey(newFileName))
                        {
                            fileName = newFileName;
                            break;
                        }
                        counter++;
                    }
                }
                // Records the final name so later entries in this list avoid it.
                fileList.Add(fileName, null);



                // Now change fileName
                fileName = Path.Combine(folder, fileName);
                // The comparison ignores case, so a file whose current path already matches (apart
                // from case) is not moved.
                if (string.Compare(fileName, fileRev.Filename, true) != 0)
                {
                    // Any existing file at the target path is removed first, because File.Move
                    // throws when the destination exists.
                    if (File.Exists(fileName))
                        File.Delete(fileName);
                    File.Move(fileRev.Filename, fileName);
                    // Updates the entry in place so RootFileName, the next entry's patch and the
                    // caller all see the new path.
                    fileRev.Filename = fileName;
                }

                // If no entry matches revisionId, RootFileName keeps whatever value it had before.
                if (fileRev.RevisionID == revisionId)
                    RootFileName = fileRev.Filename;

                // Update info in the revHeader for non-first storage
                if (prevFileRev != null)
                {
                    // Patch StorageInfo
                    var formatFactory = StorageFormatFactoryCreator.CreateFactory(_ErrorManager);
                    // A reader and a read/write stream are opened on the same file, so headers are
                    // read and rewritten in one pass.
                    using (var br = StreamCreator.GetBinaryReader(fileRev.Filename))
                    using (var bw = new BinaryWriter(StreamCreator.GetReadWriteStream(fileRev.Filename)))
                    {
                        var infoReader = formatFactory.CreateStorageInfoReader(br);
                        var info = infoReader.ReadInfo();
                        // Points this file at the previous file's already-renamed full path.
                        info.PreviousFileName = prevFileRev.Filename;

                        var infoWriter = formatFactory.CreateStorageInfoWriter(bw, null, _ErrorManager);
                        infoWriter.TransmitInfo(info, null);
                        infoWriter.WriteServerInfo();

                        var rhReader = formatFactory.CreateRevHeaderReader(br);
                        // Reader and writer are both given 16384 as their first argument.
                        rhReader.Initialize(16384L, 8192L);
                        var rh = rhReader.ReadMetadata();
                        // Links the revision chain to the previous file's revision. An empty
                        // RevisionId is filled with the requested revisionId.
                        rh.PrevRevisionId = prevFileRev.RevisionID;
                        if (rh.RevisionId == Guid.Empty)
                             rh.RevisionId = revisionId;

                        var rhWriter = formatFactory.CreateRevHeaderWriter(bw, null);
                        rhWriter.Initialize(16384L);
                        rhWriter.WriteHeader(rh);
                    }
                }
                prevFileRev = fileRev;
            }
        }

        /// <summary>
        /// Search history of downloaded files.
        /// </summary>
        /// <param name="dictRevisions">Structure, which contains names of file and rev_guids</param>
        /// <param name="currentRevisionId"></param>
        /// <returns>Return filanema of rev_guid, otherwise null.</returns>
        static string Find_filename_by_revisionId(List<File_and_Guid> dictRevisions, Guid currentRevisionId)
        {
            // Scans linearly and returns the filename of the first entry with a matching
            // RevisionID. It returns null when nothing matches or the list is empty.
            string prevFileName = null;
            foreach (var kvp in dictRevisions)
            {
                if (kvp.RevisionID == currentRevisionId)
                {
                    prevFileName = kvp.Filename;
                    break;
                }
            }
            return prevFileName;
        }

        /// <summary>
        /// Pairs a file path with its revision id. Filename is writable because RenameFiles
        /// replaces it after a move.
        /// </summary>
        protected class File_and_Guid
        {
            public string Filename;

            public Guid RevisionID;

            public File_and_Guid(string filename, Guid revisionId)
            {
                Filename = filename;
                RevisionID = revisionId;
            }
            public override string ToString()
            {
                // Formats as "path, guid".
                return $"{Filename}, {RevisionID}";
            }
        }
    }
}

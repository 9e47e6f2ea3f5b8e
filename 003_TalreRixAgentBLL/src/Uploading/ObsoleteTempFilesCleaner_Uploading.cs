/*
 * Deletes temporary upload folders under a root folder unless they belong to an unfinished upload.
 * Each subfolder whose name starts with a GUID is collected, and the matching revisions are
 * fetched through the revisions getter. Folders of revisions that still have a location not yet
 * uploaded or committed are kept. Every other collected folder is deleted and the outcome logged.
 * Exceptions in this work are recorded with the error manager and not rethrown.
 */
using System;
using System.IO;
using System.Collections.Generic;
using TalreRix.AgentBLL.DalFactories.SpecificWorkers;
using TalreRix.SharedLocalBLL;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.Utils;
using UploadStatus = TalreRix.SharedLocalBLL.DAL.UploadStatus;

namespace TalreRix.AgentBLL.Uploading
{
    public class ObsoleteTempFilesCleaner_Uploading
    {
        private readonly IUploadingRevisionsGetter _RevGetter;
        private readonly IErrorManager _ErrorManager;

        public ObsoleteTempFilesCleaner_Uploading(IUploadingRevisionsGetter revGetter, IErrorManager errorManager)
        {
            _ErrorManager = errorManager;
            _RevGetter = revGetter;
        }
        
        public void DropOldFilesForUpload(string rootFolder)
        {
            try
            {
                if (!Directory.Exists(rootFolder)) return;

                var dirs = new DirectoryInfo(rootFolder).GetDirectories();

                if (dirs.Length == 0) return;

                // Keyed by GUID. When several folders share one GUID prefix, only the first one
                // listed is kept here, so the others are neither checked nor deleted.
                var tempdirs = new Dictionary<Guid, string>();

                Guid guid;
                foreach (var dir in dirs)
                {
                    guid = ExtractGuid(dir.Name);
                    if (guid != Guid.Empty && !tempdirs.ContainsKey(guid)) tempdirs.Add(guid, dir.FullName);
                }

                var guids = tempdirs.Keys;

                // Folders whose GUID has no returned revision stay in tempdirs and are deleted.
                var revisions = _RevGetter.GetUploadingRevisions(guids);

                foreach (var revision in revisions)
                {
                    // Revisions without HasRev2Loc are not checked, so their folders are deleted.
                    if (revision.HasRev2Loc)
                    {
                        var needRemove = false;
                        foreach (var location in revision.UploadLocations)
                        {
                            // Uploaded and Committed count as done; any other status on any
                            // location keeps the folder.
                            if (location.UploadStatus == UploadStatus.Uploaded || location.UploadStatus == UploadStatus.Committed) { }
                            else
                            {
                                needRemove = true;
                                break;//не посмотрев все локации, выходим из цикла.
                            }
                        }
                        if (needRemove)
                        {
                            tempdirs.Remove(revision.Guid);
                            //временная папка, guid которой совпал с uploading-ревизией - никогда не удаляем.
                        }
                    }
                }

                if (tempdirs.Count > 0)
                {
                    foreach (var item in tempdirs)
                    {
                        // A failed delete is logged and does not stop the loop; the summary count
                        // still includes folders that failed to delete.
                        string error = IoWorker.DeleteFolder(item.Value, true);
                        if (!string.IsNullOrEmpty(error))
                            _ErrorManager.Log(error);
                        else
                            _ErrorManager.Log("Obsolete folder {0} was deleted.", item.Value);
                    }

                    _ErrorManager.Log("{0} obsolete folders in {1} were deleted", tempdirs.Count, rootFolder);
                }
            }
            catch (Exception ex)
            {
                // The error is recorded, then the manager is cleared; the exception is not
                // rethrown.
                _ErrorManager.AddError(ex);
                _ErrorManager.Clear();
            }
        }

        /// <summary>
        /// Checks the first 36 characters against the 8-4-4-4-12 GUID layout, with hyphens at
        /// indexes 8, 13, 18 and 23 and hex digits elsewhere, and then parses that prefix. Longer
        /// names pass, so a GUID followed by a suffix yields that GUID. Null, short or malformed
        /// names give Guid.Empty, which the caller skips.
        /// </summary>
        private Guid ExtractGuid(string folderName)
        {
            var isValid = false;
            if (!string.IsNullOrEmpty(folderName))
            {
                if (folderName.Length >= 36)
                {
                    isValid = true;
                    for (int i = 0; i < 36; i++)
                    {
                        var ch = folderName[i];
                        switch (i)
                        {
                            case 8:
                                isValid = ch == '-';
                                break;
                            case 13:
                                isValid = ch == '-';
                                break;
                            case 18:
                                isValid = ch == '-';
                                break;
                            case 23:
                                isValid = ch == '-';
                                break;
                            default:
                                isValid = Char.IsDigit(ch) ||
                                        (ch >= 'A' && ch <= 'F') ||
                                        (ch >= 'a' && ch <= 'f');

                                break;
                        }
                        if (!isValid) break;
                    }
                }
            }

            if (!isValid)
            {
                return Guid.Empty;
            }

            // Char.IsDigit also accepts non-ASCII digits, which the Guid constructor rejects; the
            // catch turns that case into Guid.Empty.
            try
            {
                return new Guid(folderName.Substring(0, 36));
            }
            catch
            {
                return Guid.Empty;
            }
            
        }

    }

}

/*
 * Deletes from an FTP server the files of backup sets beyond the number to keep, for one database
 * and location. DeleteFiles asks FtpOldBackupsetFinder for batches of up to 100 old revisions. It
 * deletes each revision's file at the path FtpUploader.GetPath builds from the upload-location
 * template, then marks the batch offline before asking again. The cleaner owns the FTP client and
 * disposes it.
 */
using System;
using System.Collections.Generic;
using TalreRix.AgentBLL.DalFactories.SpecificWorkers;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.SharedLocalBLL.Downloading;

namespace TalreRix.AgentBLL.Uploading.Ftp
{
    internal class FtpCleaner : IDisposable
    {
        private readonly IFtpClientProxy _FtpClient;
        private readonly IErrorManager _ErrorManager;
        private readonly TalreRix.AgentBLL.DAL.SettingsStorage _Settings;

        public FtpCleaner(IErrorManager errorManager, TalreRix.AgentBLL.DAL.SettingsStorage settings, IFtpClientProxy ftpClient)
        {
            _ErrorManager = errorManager;
            _Settings = settings;
            _FtpClient = ftpClient;
        }

        public void DeleteFiles(int databaseId, int locationId, string rootPath, int storedBackupsetCount)
        {
            DateTime startTime = DateTime.UtcNow;
            FtpOldBackupsetFinder oldBackupsetFinder = new FtpOldBackupsetFinder(_Settings.Engine, _Settings.Revisions, locationId);
            try
            {
                // The loop ends only when the finder returns null or an empty list. Each pass
                // marks the whole batch offline, including revisions without a location link and
                // those whose delete failed.
                while (true)
                {
                    List<LocalRevisionInfo> available = oldBackupsetFinder.GetOldBackupsetRevisions(100, 0, databaseId, storedBackupsetCount);
                    if (available == null || available.Count == 0)
                    {
                        _ErrorManager.Log("There are no expired backups.");
                        return;
                    }

                    foreach (LocalRevisionInfo item in available)
                    {
                        if (item.HasRev2Loc)
                        {
                            FtpUploadTaskInfo info = FtpUploadTaskInfo.CreateFromXml(item.UploadLocation.XmlParameters);

                            string fullName = FtpUploader.GetPath(item, rootPath, info.PathTemplate);

                            // A failed delete is only logged, so the rest of the batch still goes
                            // ahead.
                            try
                            {
                                _ErrorManager.Log("Deleting file {0}", new object[]{fullName});
                                _FtpClient.DeleteFile(fullName);
                            }
                            catch (Exception ex)
                            {
                                string errMessage = ErrorManager.PrepareErrorText(ex, string.Empty);
                                _ErrorManager.Log(errMessage);
                            }
                        }
                    }

                    _Settings.Rev2Locations.MarkRevisionsAsOffline(locationId, available);
                }
            }
            catch (Exception ex)
            {
                _ErrorManager.AddError(ex);
            }
            finally
            {
                _ErrorManager.Log("DeleteFiles, execution time= {0}", new object[]{DateTime.UtcNow - startTime});
            }
        }

        public void Dispose()
        {
            if (_FtpClient != null)
            {
                _FtpClient.Dispose();
            }
        }
    }
}

using System;
using System.IO;
using TalreRix.AgentBLL.DAL;
using TalreRix.AgentBLL.Interfaces;
using TalreRix.AgentBLL.Uploading;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.Utils;
using TalreRix.StorageSharedTypes;

namespace RepositoryCode.HashListsUtils.Client
{
    /// <summary>
    /// Keeps the local copy of the server's hash list for one database up to date. The copy is
    /// written after each successful upload (RevisionDataSender.EndProcess), so it is downloaded
    /// again only when the hash of the server's list differs from the hash of the local file.
    /// </summary>
    public class HashListDownloader : ServiceRequestExecutor
    {
        private const string HashListFolderName = "HashLists";

        private readonly string _HashListFile;

        public HashListDownloader(IErrorManager errorManager, SettingsStorage settings, string hashListFile)
            : base(errorManager, settings)
        {
            _HashListFile = hashListFile;
        }

        /// <summary>
        /// One file per instance and database, e.g. Temp\HashLists\SERVER_92_SQL.Sales.hashlist.
        /// </summary>
        public static string GetCloudHashListFileName(string sqlServerInstance, string database)
        {
            string folder = Path.Combine(DirLocator.RootFilesForUpload, HashListFolderName);
            string fileName = string.Format("{0}.{1}.hashlist", IoWorker.CorrectFileName(sqlServerInstance), IoWorker.CorrectFileName(database));
            return Path.Combine(folder, fileName);
        }

        /// <summary>
        /// For the first revision of a database the server has no hash list, so the local copy is
        /// dropped and the revision is sent whole. A server answer without data means the same.
        /// </summary>
        public OperationResult DownloadHashList(IRepositoryService repoService, Guid sessionKey, Guid revisionId, bool isFirstRevisionOnUms)
        {
            if (isFirstRevisionOnUms)
            {
                _ErrorManager.Log("First revision of the database: no hash list on the server.");
                DeleteLocalCopy();
                return RepoResultFactory.GetSuccess();
            }

            OperationResult result = RepoDoIt("GetHashHashList", () => repoService.GetHashHashList(sessionKey, revisionId));
            if (result.Type != ResultType.Success)
                return result;

            BinaryMethodResult hashResult = result as BinaryMethodResult;
            byte[] serverHash = hashResult != null ? hashResult.Data : null;
            if (ByteArray.IsEmpty(serverHash))
            {
                _ErrorManager.Log("The server has no hash list for this database.");
                DeleteLocalCopy();
                return result;
            }

            byte[] localHash = GetLocalHash();
            if (localHash != null && ByteArray.CompareBytes(localHash, serverHash) == 0)
            {
                _ErrorManager.Log("The local hash list matches the server one; download skipped.");
                return result;
            }

            string folder = Path.GetDirectoryName(_HashListFile);
            if (!Directory.Exists(folder))
                Directory.CreateDirectory(folder);

            result = RepoDoIt("DownloadHashList", delegate
                {
                    repoService.DownloadHashList(_HashListFile, revisionId);
                    return RepoResultFactory.GetSuccess();
                });
            if (result.Type != ResultType.Success)
            {
                DeleteLocalCopy();
                return result;
            }

            localHash = GetLocalHash();
            if (localHash == null || ByteArray.CompareBytes(localHash, serverHash) != 0)
            {
                _ErrorManager.AddError("The downloaded hash list '{0}' does not match the server hash: expected {1} but was {2}.",
                    _HashListFile, ByteArray.BytesToString(serverHash), localHash == null ? "(none)" : ByteArray.BytesToString(localHash));
                DeleteLocalCopy();
                return RepoResultFactory.GetFailed(FaultReaction.ReplayFromStart);
            }
            return result;
        }

        /// <summary>
        /// Hash of the whole file, computed as the server computes it; null when there is no file.
        /// </summary>
        private byte[] GetLocalHash()
        {
            if (!File.Exists(_HashListFile))
                return null;

            HashCalculator calculator = new HashCalculator();
            byte[] buffer = new byte[65536];
            using (Stream stream = StreamCreator.GetReadStream(_HashListFile))
            {
                int count;
                while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    calculator.AddData(buffer, 0, count);
                }
            }
            return calculator.GetHash();
        }

        private void DeleteLocalCopy()
        {
            if (File.Exists(_HashListFile))
                File.Delete(_HashListFile);
        }
    }
}

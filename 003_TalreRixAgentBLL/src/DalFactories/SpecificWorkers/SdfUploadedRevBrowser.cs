/*
 * Answers browse queries about revisions uploaded to one upload location, fixed at construction,
 * using the local SQL CE store. It lists servers and databases with completed online uploads,
 * lists a database's revisions with filters and a decryption flag, checks a passphrase hash, and
 * deserialises a revision's file list. The database queries each run in their own transaction
 * through Engine.ExecuteInTransaction, and results are wrapped in ServiceQueryResult.
 */
namespace TalreRix.AgentBLL.DalFactories.SpecificWorkers
{
    using TalreRix.AgentBLL.DAL;
    using TalreRix.AgentBLL.DAL.Factories;
    using TalreRix.AgentBLL.DalFactories;
    using TalreRix.RepositoryBLL.Interfaces;
    using TalreRix.RepositoryBLL.RepoSections;
    using TalreRix.SharedLocalBLL;
    using TalreRix.SharedLocalBLL.Crypting;
    using TalreRix.SharedLocalBLL.DAL;
    using TalreRix.SharedLocalBLL.Downloading;
    using TalreRix.SharedLocalBLL.Utils;
    using TalreRix.StorageSharedTypes;
    using UploadStatus = TalreRix.SharedLocalBLL.DAL.UploadStatus;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlServerCe;

    public class SdfUploadedRevBrowser : BaseUploadedRevBrowser
    {
        private readonly SettingsStorage _Settings;
        /// <summary>
        /// Applied as r2l.LocationId in every query, so only links to this location are seen.
        /// </summary>
        private readonly int LocationId;
        private readonly IErrorManager _ErrorManager;

        public SdfUploadedRevBrowser(IErrorManager errorManager, SettingsStorage settings, int locationId)
        {
            this._ErrorManager = errorManager;
            this._Settings = settings;
            this.LocationId = locationId;
        }

        /// <summary>
        /// Folds flat server/database rows into servers, each with an array of databases. A new
        /// server starts whenever SqlServerId differs from the previous row's, so grouping follows
        /// row order. For example, rows (1,a), (1,b), (2,c) give server 1 with [a,b] and server 2
        /// with [c].
        /// </summary>
        public override ServiceQueryResult<UmsSqlServerInfo[]> GetAvailableSqlServers()
        {
            List<UmsSqlServerInfo> sqlServers = null;
            this._Settings.Engine.ExecuteInTransaction(delegate (SqlCeTransaction transaction) {
                SqlQueryPart query = new SqlQueryPart("\r\nselect distinct\r\n\tss.Id as SqlServerId,\r\n\tss.DisplayName,\r\n\td.Id as DatabaseId,\r\n\td.Name as DatabaseName\r\nfrom Revisions r\r\ninner join Revision2UploadLocations r2l on r2l.RevisionId = r.Id\r\ninner join Databases d on r.DatabaseId = d.Id\r\ninner join SqlServers ss on ss.Id = d.InstanceId\r\nwhere\r\n\t\tr2l.LocationId = @LocationId\r\n\tand r2l.Online = 1\r\n\tand r2l.Status = @Status\r\n");
                query.AddParameter("LocationId", this.LocationId);
                query.AddParameter("Status", UploadStatus.Completed);
                using (IDbCommand cmd = this._Settings.Engine.CreateCommand(transaction, query.Text))
                {
                    query.ApplyParametersToCmd(cmd);
                    using (IDataReader reader = cmd.ExecuteReader())
                    {
                        // Created inside the reader block; with no rows the result is an empty
                        // array.
                        sqlServers = new List<UmsSqlServerInfo>();
                        UmsSqlServerInfo server = null;
                        List<CloudDatabaseInfo> databases = new List<CloudDatabaseInfo>();
                        while (reader.Read())
                        {
                            int serverId = Convert.ToInt32(reader["SqlServerId"]);
                            if ((server == null) || (server.Id != serverId))
                            {
                                // Closes out the previous server's databases before starting the
                                // next server.
                                if (server != null)
                                {
                                    server.Databases = databases.ToArray();
                                    databases = new List<CloudDatabaseInfo>();
                                }
                                server = new UmsSqlServerInfo {
                                    Id = serverId,
                                    DisplayName = Convert.ToString(reader["DisplayName"])
                                };
                                sqlServers.Add(server);
                            }
                            CloudDatabaseInfo item = new CloudDatabaseInfo {
                                Id = Convert.ToInt32(reader["DatabaseId"]),
                                DatabaseName = Convert.ToString(reader["DatabaseName"])
                            };
                            databases.Add(item);
                        }
                        // The last server gets its databases here, because no further change of id
                        // follows it in the loop.
                        if (server != null)
                        {
                            server.Databases = databases.ToArray();
                            databases = new List<CloudDatabaseInfo>();
                        }
                    }
                }
            });
            return new ServiceQueryResult<UmsSqlServerInfo[]> { Value = sqlServers.ToArray() };
        }

        /// <summary>
        /// The location is loaded before the transaction because its Type decides NeedDecrypt for
        /// each row. A revCount of 0 or less means no row limit. Only BackupTypeFilter.Full narrows
        /// by backup type; other values return all types.
        /// </summary>
        public override ServiceQueryResult<CloudRevisionInfo[]> GetUploadedRevisions(int databaseId, int revCount, DateTime dtStart, DateTime dtEnd, BackupTypeFilter backupTypeFilter)
        {
            BaseUploadStorage oLocation = this._Settings.UploadLocations.GetUploadLocationById(this.LocationId);
            List<CloudRevisionInfo> revisions = new List<CloudRevisionInfo>();
            this._Settings.Engine.ExecuteInTransaction(delegate (SqlCeTransaction transaction) {
                // For revCount 5 this gives " top (5)", placed directly after select.
                string text = (revCount > 0) ? string.Format(" top ({0})", revCount) : string.Empty;
                SqlQueryPart query = new SqlQueryPart(string.Format("\r\nselect{0}\r\n\tr.Guid,\r\n\tr.StartCreateTS,\r\n\tr.RevBackupType,\r\n\tr.RevisionSize,\r\n\tf.Passphrase,\r\n\tr2l.XmlParameters\r\nfrom Revisions r\r\ninner join Files f on f.Id = r.FileId\r\ninner join Revision2UploadLocations r2l on r2l.RevisionId = r.Id\r\nwhere\r\n\t\tr2l.LocationId = @LocationId\r\n\tand r2l.Online = 1\r\n\tand r2l.Status = @UploadCompleted\r\n\tand r.DatabaseId = @DatabaseId\r\n", text));
                query.AddParameter("LocationId", this.LocationId);
                query.AddParameter("UploadCompleted", UploadStatus.Completed);
                query.AddParameter("DatabaseId", databaseId);
                // Dates before 1 January 1900 (0x76c) count as not set, so DateTime.MinValue adds
                // no bound.
                if (dtStart >= new DateTime(0x76c, 1, 1))
                {
                    query.Text += " and r.StartCreateTS >= @StartDate";
                    query.AddParameter("StartDate", dtStart);
                }
                if (dtEnd >= new DateTime(0x76c, 1, 1))
                {
                    query.Text += " and r.StartCreateTS <= @EndDate";
                    query.AddParameter("EndDate", dtEnd);
                }
                if (backupTypeFilter == BackupTypeFilter.Full)
                {
                    query.Text += " and r.RevBackupType = @BackupTypeFull";
                    query.AddParameter("BackupTypeFull", RevBackupType.Full);
                }
                // Newest first, so a TOP limit keeps the latest revisions.
                query.Text += " order by r.StartCreateTS desc";
                using (IDbCommand cmd = this._Settings.Engine.CreateCommand(transaction, query.Text))
                {
                    query.ApplyParametersToCmd(cmd);
                    using (IDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Ums locations always report NeedDecrypt true. Elsewhere, a non-empty
                            // stored file passphrase means true; otherwise the flag comes from
                            // EncryptOnFly in the revision's upload-task XML.
                            bool encryptOnFly;
                            if (oLocation.Type == UploadStorageType.Ums)
                            {
                                encryptOnFly = true;
                            }
                            else
                            {
                                string passphrase = Convert.ToString(reader["Passphrase"]);
                                if (!string.IsNullOrEmpty(passphrase))
                                {
                                    encryptOnFly = true;
                                }
                                else
                                {
                                    string sXmlRevParameters = Convert.ToString(reader["XmlParameters"]);
                                    BaseUploadTaskInfo info = BaseUploadTaskInfo.CreateDataFromXml(oLocation.Type, sXmlRevParameters);
                                    encryptOnFly = info.EncryptOnFly;
                                }
                            }
                            CloudRevisionInfo revInfo = new CloudRevisionInfo {
                                RevisionId = (Guid) reader["Guid"],
                                BackupCreationStarted = Convert.ToDateTime(reader["StartCreateTS"]),
                                BackupSize = Convert.ToInt64(reader["RevisionSize"]),
                                BackupType = (RevBackupType) Convert.ToByte(reader["RevBackupType"]),
                                NeedDecrypt = encryptOnFly
                            };
                            revisions.Add(revInfo);
                        }
                    }
                }
            });
            return new ServiceQueryResult<CloudRevisionInfo[]> { Value = revisions.ToArray() };
        }

        /// <summary>
        /// Returns null when no row matches the revision Guid at this location, otherwise whether
        /// the hashes match. The passphrase comes from the upload-task XML when EncryptOnFly is set
        /// and it is non-empty; otherwise the file's stored passphrase is decrypted. An empty
        /// passphrase gives an empty hash, which matches only an empty passphraseHash.
        /// </summary>
        private bool? ValidateRevisionPassphrase_Body(Guid revisionId, string passphraseHash)
        {
            bool? bSuccess = null;
            string sSql = "\r\nselect\r\n\tf.Passphrase,\r\n\tr2l.XmlParameters,\r\n\tl.Type\r\nfrom revisions r\r\ninner join Files f on f.Id = r.FileId\r\ninner join Revision2UploadLocations r2l on r2l.RevisionId = r.Id\r\ninner join UploadLocations l on l.Id = r2l.LocationId\r\nwhere\r\n\t\tr.Guid = @Guid\r\n\tand r2l.LocationId = @LocationId\r\n";
            this._Settings.Engine.ExecuteInTransaction(delegate (SqlCeTransaction transaction) {
                using (IDbCommand selectCmd = this._Settings.Engine.CreateCommand(transaction, sSql))
                {
                    this._Settings.Engine.AddParameterWithValue(selectCmd, "Guid", revisionId);
                    this._Settings.Engine.AddParameterWithValue(selectCmd, "LocationId", this.LocationId);
                    using (IDataReader dr = selectCmd.ExecuteReader())
                    {
                        // Only the first matching row is used.
                        if (dr.Read())
                        {
                            string originalPassphrase;
                            string sXmlReplicationParameters = Convert.ToString(dr["XmlParameters"]);
                            UploadStorageType storageType = (UploadStorageType) Convert.ToByte(dr["Type"]);
                            BaseUploadTaskInfo info = BaseUploadTaskInfo.CreateDataFromXml(storageType, sXmlReplicationParameters);
                            if (info.EncryptOnFly && !string.IsNullOrEmpty(info.Passphrase))
                            {
                                originalPassphrase = info.Passphrase;
                            }
                            else
                            {
                                string passphrase = Convert.ToString(dr["Passphrase"]);
                                originalPassphrase = SettingsCrypter.StringEncrypter.DecryptValue(passphrase);
                            }
                            string computedHash = !string.IsNullOrEmpty(originalPassphrase) ? Convert.ToBase64String(StorageInfo.GetHashOfPassphrase(originalPassphrase)) : string.Empty;
                            bSuccess = new bool?(computedHash == passphraseHash);
                        }
                    }
                }
            });
            return bSuccess;
        }

        public override ServiceQueryResult<bool> ValidateRevisionPassphrase(Guid revisionId, string passphraseHash)
        {
            bool? bSuccess = this.ValidateRevisionPassphrase_Body(revisionId, passphraseHash);
            // No matching revision yields a null result object rather than a result with
            // FailReason set.
            if (bSuccess == null)
            {
                return null;
            }
            return new ServiceQueryResult<bool> { Value = bSuccess.Value };
        }

        /// <summary>
        /// The file list is stored as XML on the revision and deserialised here; any
        /// deserialisation error text becomes a SystemError failure instead of a value.
        /// </summary>
        public override ServiceQueryResult<BackupFileInfo[]> GetRevisionDataFiles(UploadStorageType locationType, Guid revisionId)
        {
            string sXmlInfo = this._Settings.Revisions.GetRevisionFileList(revisionId);
            XmlSerializationWorker serializationWorker = new XmlSerializationWorker(this._ErrorManager);
            string sError;
            BackupFileInfo[] info = serializationWorker.ObjectFromXml<BackupFileInfo[]>(sXmlInfo, out sError);
            if (!string.IsNullOrEmpty(sError))
            {
                return new ServiceQueryResult<BackupFileInfo[]> { FailReason = ServiceFailReason.SystemError, Error = sError };
            }
            return new ServiceQueryResult<BackupFileInfo[]> { Value = info };
        }
    }
}

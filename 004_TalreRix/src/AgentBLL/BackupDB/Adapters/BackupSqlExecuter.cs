/*
 * Runs a SQL Server full database backup into virtual devices and announces what is being backed
 * up. InitializeExecuter comes first. It deletes a non-empty storage file when overwriting,
 * queries server and database facts, chooses how the revision will be stored, and hands a
 * StorageInfo plus a RevHeader to the transfer object. Start then builds the BACKUP statement
 * through GetCommand and runs it asynchronously. End_body waits for it and routes any failure to
 * the error manager. Subclasses change only the backup type and the statement text, and the backup
 * type steers the storage type chosen here.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Crypting;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.RepoSections;
using TalreRix.SharedLocalBLL;
using TalreRix.SharedLocalBLL.Crypting;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.StorageSharedTypes;

namespace TalreRix.AgentBLL.BackupDB.Adapters
{
    class BackupSqlExecuter : BaseSqlExecuter
    {
        protected readonly ConfigurationBackup Config;
        protected readonly CryptoOptions CryptoOptions;
        /// <summary>
        /// Chain node data taken from the configuration at construction and copied into the
        /// StorageInfo built by GetDatabaseInfo.
        /// </summary>
        protected readonly ChainNode ChainNodes;
        /// <summary>
        /// Set as a side effect of GetDatabaseInfo from the database's recovery_model column, so it
        /// holds its default value until InitializeExecuter has run.
        /// </summary>
        protected RecoveryModelType RecoveryModel;
        protected readonly List<BackupFileInfo> DbFiles;


        public BackupSqlExecuter(SqlConnection conn, CryptoOptions cryptoOptions, ITransferDatabaseInfo transferInfo, IErrorManager errorManager, ConfigurationBackup config, List<BackupFileInfo> dbFiles)
            : base(conn, transferInfo, errorManager)
        {
            CryptoOptions = cryptoOptions;
            ChainNodes = config.ChainNodes;
            Config = config;
            DbFiles = dbFiles;
        }

        /// <summary>
        /// Full by default; the differential and log subclasses override it, and any type other
        /// than Full makes InitializeExecuter choose Stream storage.
        /// </summary>
        protected virtual RevBackupType GetBackupType()
        {
            return RevBackupType.Full;
        }

        public override void InitializeExecuter(ConfigurationBackup config)
        {
            // Runs first so that _DatabaseForBackup is set before the database query below uses
            // it.
            base.InitializeExecuter(config);

            // Only a non-empty existing file is deleted; an empty one stays in place, so for a
            // full multi-revision backup it still counts as existing and yields ChangedFragments.
            if (config.Overwrite && File.Exists(Config.StorageFile))
            {
                FileInfo fi = new FileInfo(Config.StorageFile);
                if (fi.Length > 0)
                {
                    File.Delete(Config.StorageFile);
                }
            }

            StorageInfo dbInfo = GetDatabaseInfo(_DatabaseForBackup, config.PassPhrase);
            dbInfo.PreviousFileName = config.PrevFileName;
            dbInfo.SingleRevisionInFile = config.SingleRevisionInFile;
            RevBackupType RevBackupType = GetBackupType();
            RevStorageType storageType;
            if (RevBackupType != RevBackupType.Full)
            {
                storageType = RevStorageType.Stream;
            }
            else
            {
                // Example: a full backup with SingleRevisionInFile false, Overwrite true and a
                // non-empty file present; that file was deleted above, so File.Exists is false and
                // AllFragments is chosen, whereas without Overwrite the same file gives
                // ChangedFragments.
                if (!dbInfo.SingleRevisionInFile)
                {
                    if (File.Exists(Config.StorageFile))
                        storageType = RevStorageType.ChangedFragments;
                    else
                        storageType = RevStorageType.AllFragments;
                }
                else
                {
                    // A single-revision file accepts only the two fragment types; any other wanted
                    // type is replaced by AllFragments, and the correction is written back into
                    // the caller's config object.
                    if (config.WantedStorageType != RevStorageType.AllFragments && config.WantedStorageType != RevStorageType.ChangedFragments)
                    {
                        config.WantedStorageType = RevStorageType.AllFragments;
                    }
                    storageType = config.WantedStorageType;
                }
            }

            RevHeader header = new RevHeader()
            {
                DBMSEdition = dbInfo.DBMSEdition,
                DBMSVersion = dbInfo.DBMSVersion,
                ComputerName = dbInfo.ComputerName,
                OSVersion = dbInfo.OSVersion,
                NetVersion = dbInfo.NetVersion,
                RevBackupType = RevBackupType,
                RevStorageType = storageType,
                DatabaseFiles = DbFiles,
                PrevRevisionId = config.PrevRevisionGuid,
                PrevRevisionBackupType = config.PrevRevisionBackupType,
                PrevRevisionBackupCreationStartedUtc = config.PrevRevisionDateCreatedUtc
            };

            // Hands the collected facts and the header to the transfer object, then writes the
            // same facts to the text log.
            _TransferInfo.TransmitInfo(dbInfo, header);
            TextLogWriter.Inst.Log(dbInfo.ToString(), false);
        }

        /// <summary>
        /// Reads edition, packed version, server name and recovery model for the named database in
        /// one query, adds local machine, OS and runtime facts, and returns null when sys.databases
        /// has no row of that name.
        /// </summary>
        private StorageInfo GetDatabaseInfo(string databaseName, string passPhrase)
        {
            string qExplain = @"
select 
	SERVERPROPERTY('Edition') as Edition, 
	@@microsoftversion as Version, 
	SERVERPROPERTY('ServerName') as ServerName,
	collation_name as Collation, 
	recovery_model as RecoveryModel
from sys.databases 
where name = @DbName
";
            SqlCommand cmd;
            cmd = new SqlCommand(qExplain, _Connection);
            cmd.Parameters.AddWithValue("@DbName", databaseName);

            using (SqlDataReader dr = cmd.ExecuteReader())
            {
                if (dr != null)
                {
                    while (dr.Read())
                    {
                        int ver = (int)dr["Version"];
                        // The integer is split into its top byte, next byte and low 16 bits; for
                        // example 0x0A320FA0 gives 10, 50 and 4000, shown as 10.50.4000.
                        Version dbmsVer = new Version((ver >> 24) & 0xff, (ver >> 16) & 0xff, (ver & 0xffff));
                        StorageInfo dbInfo = new StorageInfo()
                        {
                            DBMSEdition = dr["Edition"].ToString(),
                            DBMSVersion = dbmsVer.ToString(),
                            Instance = dr["ServerName"].ToString(),
                            Database = databaseName,
                            ComputerName = Environment.MachineName,
                            OSVersion = Environment.OSVersion.ToString(),
                            NetVersion = Environment.Version.ToString(4),
                            CryptoOption = CryptoOptions,
                            PassPhraseHash = StorageInfo.GetHashOfPassphrase(passPhrase),
                            ChainNodes = ChainNodes
                        };
                        // Only the first row is used, because the return inside the loop ends the
                        // method after it.
                        RecoveryModel = EnumConvertor.RecoveryModelTypeFromInt(Convert.ToInt32(dr["RecoveryModel"]));
                        return dbInfo;
                    }
                }
            }
            return null;
        }

        private string GetServerEdition()
        {
            SqlCommand cmd = new SqlCommand("select SERVERPROPERTY('Edition') as 'Edition'", _Connection);
            return cmd.ExecuteScalar().ToString();
        }

        /// <summary>
        /// Unpacks the version the same way as GetDatabaseInfo does.
        /// </summary>
        private Version GetServerVersion()
        {
            SqlCommand cmd = new SqlCommand("select @@microsoftversion", _Connection);
            int ver = (int)cmd.ExecuteScalar();
            return new Version((ver >> 24) & 0xff, (ver >> 16) & 0xff, (ver & 0xffff));
        }

        private string GetServerName()
        {
            SqlCommand cmd = new SqlCommand("select @@SERVERNAME", _Connection);
            object res = null;
            try
            {
                res = cmd.ExecuteScalar();
                return (string)res;
            }
            catch (InvalidCastException ice)
            {
                // Attaches the actual result type and value to the exception before rethrowing, so
                // the error shows what the server returned in place of a string.
                ice.Data.Add("result type", res.GetType().ToString());
                ice.Data.Add("result value", res.ToString());
                throw;
            }
        }


        private bool IsCaseSensitive()
        {
            string qExplain = "select collation_name from sys.databases where name = @DbName";

            SqlCommand cmd = new SqlCommand(qExplain, _Connection);
            cmd.Parameters.AddWithValue("@DbName", _DatabaseForBackup);

            // A collation name containing _CI is treated as case-insensitive; every other name,
            // including one with no case marker, counts as case-sensitive.
            string collationName = cmd.ExecuteScalar().ToString();
            //возможные варианты: https://msdn.microsoft.com/ru-ru/library/ms144250.aspx
            if (collationName.Contains("_CI"))
                return false;
            else
                return true;
        }

        public override void Start(List<string> deviceNames)
        {
            base.Start(deviceNames);

            // base.Start builds _Command through Prepare and GetCommand; the statement then runs
            // asynchronously, and IsCompleted reports on it through _AsyncResult.
            _AsyncResult = _Command.BeginExecuteNonQuery();
        }
        // ожидание завершения
        protected override void End_body()
        {
            try
            {
                // Failures are recorded through the error manager and not rethrown, so the base
                // End never receives them from this executer.
                _Command.EndExecuteNonQuery(_AsyncResult);
            }
            catch (Exception exception)
            {
                _ErrorManager.AddError(exception);
            }
        }

        public override string GetCommand(List<string> deviceNames)
        {
            if (Config.CopyOnly)
            {
                // COPY_ONLY makes SQL Server take the backup without affecting the normal backup
                // sequence. Device names arrive already wrapped by Prepare, e.g.
                // VIRTUAL_DEVICE='a',VIRTUAL_DEVICE='b'.
                return string.Format("BACKUP DATABASE @databasename TO {0} WITH COPY_ONLY;", string.Join(",", deviceNames.ToArray()));
            }
            else
            {
                return string.Format("BACKUP DATABASE @databasename TO {0};", string.Join(",", deviceNames.ToArray()));
            }
        }
    }
}

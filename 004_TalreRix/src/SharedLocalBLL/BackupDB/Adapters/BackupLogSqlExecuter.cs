/*
 * Transaction log backup executer. It shares the full backup's initialization and asynchronous
 * run, reports the TransactionLog type so initialization picks Stream storage, and issues BACKUP
 * LOG in place of BACKUP DATABASE.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using TalreRix.AgentBLL.BackupDB.Adapters;
using TalreRix.RepositoryBLL.Crypting;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.RepoSections;
using TalreRix.StorageSharedTypes;

namespace TalreRix.SharedLocalBLL.BackupDB.Adapters
{
    class BackupLogSqlExecuter : BackupSqlExecuter
    {
        public BackupLogSqlExecuter(SqlConnection conn, CryptoOptions cryptoOptions, ITransferDatabaseInfo transferInfo, IErrorManager errorManager, ConfigurationBackup config, List<BackupFileInfo> dbFiles)
            : base(conn, cryptoOptions, transferInfo, errorManager, config, dbFiles)
        {
        }

        protected override RevBackupType GetBackupType()
        {
            return RevBackupType.TransactionLog;
        }

        public override  string GetCommand(List<string> deviceNames)
        {
            // CopyOnly in the configuration adds COPY_ONLY, the same way as for the full backup.
            if (Config.CopyOnly)
            {
                return string.Format("BACKUP LOG @databasename TO {0} WITH COPY_ONLY;", string.Join(",", deviceNames.ToArray()));
            }
            else
            {
                return string.Format("BACKUP LOG @databasename TO {0};", string.Join(",", deviceNames.ToArray()));
            }
        }
    }
}

/*
 * Differential backup executer. It reuses the full backup's initialization and asynchronous run
 * but reports the Differential type, which makes initialization choose Stream storage, and it
 * issues BACKUP DATABASE ... WITH DIFFERENTIAL.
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
    class BackupDiffSqlExecutor : BackupSqlExecuter
    {
        public BackupDiffSqlExecutor(SqlConnection conn, CryptoOptions cryptoOptions, ITransferDatabaseInfo transferInfo, IErrorManager errorManager, ConfigurationBackup config, List<BackupFileInfo> dbFiles)
            : base(conn, cryptoOptions, transferInfo, errorManager, config, dbFiles)
        {
        }

        protected override RevBackupType GetBackupType()
        {
            return RevBackupType.Differential;
        }

        public override string GetCommand(List<string> deviceNames)
        {
            // No COPY_ONLY form is produced here, unlike the full backup; device names arrive
            // already wrapped as VIRTUAL_DEVICE clauses.
            return string.Format("BACKUP DATABASE @databasename TO {0} WITH DIFFERENTIAL;", string.Join(",", deviceNames.ToArray()));
        }
    }
}

/*
 * Restores from a differential backup by reusing RestoreSqlExecuter unchanged apart from the
 * backup type, and passes no transfer info to the base.
 */
using TalreRix.AgentBLL.BackupDB.Adapters;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.StorageSharedTypes;

namespace TalreRix.SharedLocalBLL.BackupDB.Adapters
{
    /// <summary>
    /// Выполняет восстановление с использованием дифференциального резервирования
    /// </summary>
    class RestoreDiffSqlExecuter : RestoreSqlExecuter
    {
        /// <summary>
        /// Tells the inherited restore logic that the revision being restored is differential.
        /// </summary>
        protected override RevBackupType BackupType
        {
            get { return RevBackupType.Differential; }
        }

        /// <summary>
        /// Создает объект.
        /// </summary>
        public RestoreDiffSqlExecuter(System.Data.SqlClient.SqlConnection conn, RestoringSettings settings, IErrorManager errorManager)
            : base(conn, settings, null, errorManager)
        {
        }
    }
}

/*
 * Opens a connection to the master database of a SQL Server instance and prepares the executer
 * that runs one backup or restore operation over it. Open must come first: it builds the
 * connection string, opens the connection, refuses to go on for backup types while a matching
 * BACKUP request for the same database is already running, and then loads the database's file list
 * and the names of all databases on the server. CreateExecutor then checks the configuration
 * against that name list, picks the executer class by operation type and initializes it with the
 * configuration. Failures in Open are reported to the error manager and turned into a false
 * result, while CreateExecutor lets its exceptions propagate.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Crypting;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.RepoSections;
using TalreRix.RepositoryBLL.Utils;
using TalreRix.SharedLocalBLL;
using TalreRix.SharedLocalBLL.BackupDB.Adapters;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.SharedLocalBLL.Texts;

namespace TalreRix.AgentBLL.BackupDB.Adapters
{
    /// <summary>
    /// Представляет адаптер к управляющей SQL БД.
    /// </summary>
    public class SqlAdapter : IDisposable
    {
        #region private fields

        /// <summary>
        /// Соединение БД.
        /// </summary>
        protected SqlConnection _Connection;

        #endregion

        /// <summary>
        /// Исполнитель. Производит запрос к SQL БД
        /// на совершение операции с базой.
        /// </summary>
        public BaseSqlExecuter SqlExecuter;

        #region private properties

        /// <summary>
        /// Имена всех БД на сервере.
        /// </summary>
        private Dictionary<string, string> DatabasesOnServer;
        #endregion

        /// <summary>
        /// Файлы БД.
        /// </summary>
        public List<BackupFileInfo> DatabaseFiles { get; private set; }

        /// <summary>
        /// Receives the errors from Open instead of exceptions, and is handed on to every executer
        /// that CreateExecutor builds.
        /// </summary>
        private IErrorManager _ErrorManager;
        /// <summary>
        /// Создает объект.
        /// </summary>
        public SqlAdapter(IErrorManager errorManager)
        {
            _ErrorManager = errorManager;
        }

        /// <summary>
        /// Возвращает возможность выполнения.
        /// </summary>
        public bool CanExecuteOperation
        {
            get
            {
                // Stays false until CreateExecutor has assigned an executer.
                if (SqlExecuter == null)
                    return false;
                return SqlExecuter.CanExecuteOperation;
            }
        }

        #region public methods
        /// <summary>
        /// Открывает БД.
        /// </summary>
        /// <param name="configuration">Параметры настройки.</param>
        /// <returns>true, операция прошла успешно.</returns>
        public bool Open(ConfigurationBackup configuration)
        {
            string connectionString = this.GetConnectionString(configuration);
            _Connection = new SqlConnection(connectionString);
            try
            {
                _Connection.Open();
                // The running-backup check is made only for backup configurations; restores go
                // straight to loading files and names.
                if (configuration.IsBackupOperation)
                {
                    bool res = this.CanExecBackupCommand(configuration.Database, configuration.OperationType);
                    if (!res)
                    {
                        EventId eventId = EventId.BackupFailedDatabaseBeingBackedUpByAnotherApp;
                        _ErrorManager.AddError(new EventIdException(eventId, eventId.GetEventMessage()));
                        return false;
                    }
                }
                // Both loads run only when the check passed, so after a refused backup
                // DatabaseFiles and the database name list keep their earlier values, which are
                // null on a fresh adapter.
                DatabaseFiles = GetDatabaseFiles(configuration.Database);
                GetAllDatabases();
            }
            catch (Exception ex)
            {
                // Any failure while opening or querying, such as a login failure, is recorded and
                // reported as false rather than thrown.
                _ErrorManager.AddError(ex);
                return false;
            }

            return (_Connection.State == ConnectionState.Open);
        }
        /// <summary>
        /// Return all database file.
        /// </summary>
        /// <param name="dbName">Database's name</param>
        /// <returns>Files of database</returns>
        private List<BackupFileInfo> GetDatabaseFiles(string dbName)
        {
            // Joins the instance-wide file catalog with the database list by name, so an unknown
            // name yields an empty list rather than an error.
            const string cmdText = @"
select
	f.name as fileName,
	f.type as fileType,
	f.physical_name as filePhysicalName
from master.sys.master_files f
inner join master.sys.databases d on d.database_id = f.database_id
where
	d.name = @DbName
";
            using (SqlCommand cmd = new SqlCommand(cmdText, _Connection))
            {
                cmd.Parameters.AddWithValue("@DbName", dbName);
                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    var res = new List<BackupFileInfo>();
                    while (reader.Read())
                    {
                        string fileName = Convert.ToString(reader["fileName"]);
                        // The numeric type code is cast straight to DatabaseFileType, unlike the
                        // letter mapping used for RESTORE FILELISTONLY rows, so each code becomes
                        // the enum member with the same number.
                        int fileType = Convert.ToInt32(reader["fileType"]);
                        string filePhysicalName = Convert.ToString(reader["filePhysicalName"]);

                        var fi = new BackupFileInfo(fileName,
                            (DatabaseFileType)fileType,
                            filePhysicalName);
                        res.Add(fi);
                    }
                    return res;
                }
            }
        }
        
        /// <summary>
        /// Возвращает строку соединения.
        /// </summary>
        private string GetConnectionString(ConfigurationBackup configuration)
        {
            // The executers' BeginExecuteReader needs no Asynchronous Processing keyword (ignored since
            // .NET 4.5, refused by Mono).
            string connectionString =
                string.Format("Data Source={0};Initial Catalog=master;Integrated Security=SSPI;",
                              configuration.Instance);
            // An empty or null Login means Windows authentication; otherwise SQL authentication is
            // requested with the given login.
            if (!string.IsNullOrEmpty(configuration.Login))
            {
                // The password is wrapped in double quotes with inner quotes doubled, so ab"c
                // becomes "ab""c"; a null password becomes an empty one.
                connectionString += string.Format("User ID={0};password=\"{1}\";",
                                                  configuration.Login, (configuration.Password ?? string.Empty).Replace("\"", "\"\""));
                // Trusted_Connection is a SqlClient synonym of Integrated Security, and the later
                // keyword in a connection string wins, so this overrides the SSPI setting above.
                connectionString += "Trusted_Connection=no;";
            }
            else
            {
                connectionString += "Trusted_Connection=yes;";
            }
            return connectionString;
        }

        /// <summary>
        /// BACKUP DATABASE or BACKUP LOG
        /// </summary>
        private bool CanExecBackupCommand(string dbName, OperationType operationType)
        {
            string type = string.Empty;
            // Backup and BackupDifferential both map to BACKUP DATABASE; every other operation
            // type skips the query and is allowed.
            switch(operationType)
            {
                case OperationType.Backup:
                case OperationType.BackupDifferential:
                    type = "BACKUP DATABASE";
                    break;
                case OperationType.BackupTransactionLog:
                    type = "BACKUP LOG";
                    break;
                default:
                    return true;
            }
            // READ UNCOMMITTED keeps the check from waiting on locks; the query yields a row with
            // 0 for each running request of that command on the named database.
            const string q = @"
SET TRANSACTION ISOLATION LEVEL READ UNCOMMITTED 
SELECT 0 FROM sys.dm_exec_requests AS er 
WHERE er.[command] = @Command and DB_NAME(er.[database_id]) = @DbName";
            using (var command = _Connection.CreateCommand())
            {
                command.CommandText = q;
                command.Parameters.AddWithValue("@DbName", dbName);
                command.Parameters.AddWithValue("@Command", type);
                // if 0 then error
                object status = command.ExecuteScalar();
                // ExecuteScalar gives null when no row came back, meaning no matching backup is
                // running; any row means one is, e.g. a BACKUP LOG already running on the database
                // refuses a new transaction log backup.
                if (status == null || status is DBNull)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Restore configurations pass fresh StorageInfo and RevHeader objects through
        /// transferInfo, log the storage info and hash the passphrase's ASCII bytes when one is
        /// set; Backup configurations must name a database in the list Open loaded, matched
        /// case-insensitively, so Open must have run first. Other types pass unchecked.
        /// </summary>
        private void ValidateDatabase(ConfigurationBackup config, ITransferDatabaseInfo transferInfo)
        {
            switch (config.OperationType)
            {
                case OperationType.Restore:
                    var storInfo = new StorageInfo();
                    var revHeader = new RevHeader();
                    transferInfo.TransmitInfo(storInfo, revHeader);
                    TextLogWriter.Inst.Log(storInfo.ToString(), false);
                    var hashCalculator = new HashCalculator();
                    if (config.PassPhrase != null)
                    {
                        hashCalculator.ComputeHash(System.Text.Encoding.ASCII.GetBytes(config.PassPhrase));
                    }
                    break;
                case OperationType.Backup:
                    if (!DatabasesOnServer.ContainsKey(config.Database))
                        throw new EventIdException(EventId.BackupFailedDbDoesNotExist, AgentTexts.DatabaseNotExist_Format(config.Database));
                    break;
            }
        }

        /// <summary>
        /// Valid only for restore operation types: a configuration that is not a
        /// ConfigurationRestore makes the cast throw InvalidCastException.
        /// </summary>
        private RestoringSettings GetRestoreSettings(ConfigurationBackup config)
        {
            return ((ConfigurationRestore)(config)).RestoreSettings;
        }

        /// <summary>
        /// Создает объект SqlExecuter.
        /// </summary>
        public void CreateExecutor(ConfigurationBackup config, CryptoOptions cryptoOptions, ITransferDatabaseInfo transferInfo, List<BackupFileInfo> dbFiles)
        {
            // Validation comes first, so a Backup of a missing database throws before any executer
            // is created.
            ValidateDatabase(config, transferInfo);
            switch (config.OperationType)
            {
                case OperationType.Backup:
                    SqlExecuter = new BackupSqlExecuter(_Connection, cryptoOptions, transferInfo, _ErrorManager, config, dbFiles);
                    break;
                case OperationType.BackupTransactionLog:
                    SqlExecuter = new BackupLogSqlExecuter(_Connection, cryptoOptions, transferInfo, _ErrorManager, config, dbFiles);
                    break;
                case OperationType.BackupDifferential:
                    SqlExecuter = new BackupDiffSqlExecutor(_Connection,cryptoOptions, transferInfo, _ErrorManager, config, dbFiles);
                    break;
                case OperationType.Restore:
                    // Among the restores, only the full restore and the file list executers
                    // receive transferInfo; the differential and log restores are built without
                    // it.
                    SqlExecuter = new RestoreSqlExecuter(_Connection, GetRestoreSettings(config), transferInfo, _ErrorManager);
                    break;
                case OperationType.RestoreDifferential:
                    SqlExecuter = new RestoreDiffSqlExecuter(_Connection, GetRestoreSettings(config), _ErrorManager);
                    break;
                case OperationType.RestoreTransactionLog:
                    SqlExecuter = new RestoreLogSqlExecuter(_Connection, GetRestoreSettings(config), _ErrorManager);
                    break;
                case OperationType.RestoreFileListOnly:
                    SqlExecuter = new RestoreFileListExecuter(_Connection, transferInfo, _ErrorManager);
                    break;
                // Any other operation type is rejected with its name as the message.
                default:
                    throw new NotSupportedException(config.OperationType.ToString());
            }
            try
            {
                // Executers are initialized with the configuration only after construction, so a
                // failure here leaves SqlExecuter set to the uninitialized object.
                SqlExecuter.InitializeExecuter(config);
            }
            catch
            {
                throw;
            }
        }


        /// <summary>
        /// Закрывает соединение с БД.
        /// </summary>
        #region IDisposable Members

        /// <summary>
        /// Выполняет определяемые приложением задачи, связанные с удалением, высвобождением или сбросом неуправляемых ресурсов.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Освобождает неуправляемые и, по выбору, управляемые ресурсы.
        /// </summary>
        /// <param name="disposing"></param>
        private void Dispose(bool disposing)
        {
            // Only the connection is released here; SqlExecuter, which uses that connection, is
            // not disposed by the adapter.
            MemoryWorker.Dispose(ref _Connection);
        }
        #endregion

        /// <summary>
        /// Содержит ли база указанную БД как файл.
        /// </summary>
        private bool IsNewDB(string database)
        {
            // Relies on the name list that Open loaded; the comparison ignores case.
            if (DatabasesOnServer.ContainsKey(database))
                return false;
            return true;
        }
        /// <summary>
        /// Сохраняет имена всех DB на экземпляре сервера.
        /// </summary>
        private void GetAllDatabases()
        {
            SqlCommand cmd = new SqlCommand("select name from sys.databases", _Connection);
            using (SqlDataReader reader = cmd.ExecuteReader())
            {
                if (reader != null)
                {
                    // Names are keyed case-insensitively with the invariant culture, so Sales and
                    // SALES count as the same database.
                    DatabasesOnServer = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
                    while (reader.Read())
                    {
                        string dbName = Convert.ToString(reader["name"]);
                        DatabasesOnServer.Add(dbName, dbName);
                    }
                }
            }
        }
        #endregion
    }
}

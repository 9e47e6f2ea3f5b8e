/*
 * Shared base for backup and restore executers that each issue one SQL statement against virtual
 * devices. InitializeExecuter stores the database name and passphrase. Start prepares the command
 * text through the subclass's GetCommand, and the subclass begins it asynchronously. IsCompleted
 * polls it, and End waits while turning exceptions into error-manager entries. Dispose releases
 * the command and then the connection.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.Utils;
using TalreRix.SharedLocalBLL;

namespace TalreRix.AgentBLL.BackupDB.Adapters
{
    public abstract class BaseSqlExecuter : System.IDisposable, IBackupExecutor
    {
        protected SqlConnection _Connection;
        protected SqlCommand _Command;
        protected System.IAsyncResult _AsyncResult;
        protected string _Instance;
        protected string _DatabaseForBackup;
        protected ITransferDatabaseInfo _TransferInfo;
        protected string _PassPhrase;
        protected IErrorManager _ErrorManager;

        public abstract string GetCommand(List<string> deviceNames);

        public virtual bool CanExecuteOperation { get { return true; } }

        protected abstract void End_body();

        public BaseSqlExecuter(SqlConnection connection, ITransferDatabaseInfo transferInfo, IErrorManager errorManager)
        {
            _Connection = connection;
            _TransferInfo = transferInfo;
            _ErrorManager = errorManager;
        }


        public virtual void Start(List<string> deviceNames)
        {
            Prepare(deviceNames);
        }

        private void Prepare(List<string> deviceNames)
        {
            _Command = new SqlCommand();
            _Command.Connection = _Connection;
            // Zero removes the command timeout, so a long backup or restore is not cut off.
            _Command.CommandTimeout = 0;
            _Command.CommandType = System.Data.CommandType.Text;

            // The database name is bound as a parameter, so InitializeExecuter must have set
            // _DatabaseForBackup before Start; the statement texts refer to it as @databasename.
            var prm = new SqlParameter("@databasename", System.Data.SqlDbType.NVarChar, 255);
            prm.Value = _DatabaseForBackup;
            _Command.Parameters.Add(prm);

            // Each raw device name becomes VIRTUAL_DEVICE='name' before GetCommand joins them;
            // ConvertAll returns a new list, so the caller's list keeps its raw names.
            deviceNames = deviceNames.ConvertAll<string>(
                delegate(string deviceName)
                {
                    return string.Format("VIRTUAL_DEVICE='{0}'", deviceName);
                }
                );
            _Command.CommandText = GetCommand(deviceNames);

            _ErrorManager.Log("Command: {0}", _Command.CommandText);
        }
        // ожидание завершения
        public void End()
        {
            try
            {
                End_body();
            }
            catch (System.Exception exception)
            {
                _ErrorManager.AddError(exception);
            }
        }

        public virtual void InitializeExecuter(ConfigurationBackup config)
        {
            _DatabaseForBackup = config.Database;
            _PassPhrase = config.PassPhrase;
        }

        public void Dispose()
        {
            MemoryWorker.Dispose<SqlCommand>(ref _Command);
            MemoryWorker.Dispose<SqlConnection>(ref _Connection);
        }

        public bool IsCompleted
        {
            get
            {
                // False until Start has begun the asynchronous call.
                return _AsyncResult != null && _AsyncResult.IsCompleted;
            }
        }

    }
}

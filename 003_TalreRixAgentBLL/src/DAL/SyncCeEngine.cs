/*
 * Runs SQL Server Compact work for one shared connection: ExecuteInTransaction opens the
 * connection if needed, starts a transaction, passes it to the caller's delegate and commits, or
 * rolls back on any exception. Commands for that delegate come from CreateCommand, which ties them
 * to the given transaction and wraps them for logging. When the database grows past its configured
 * size limit, the connection is reopened through SettingsStorageHelper.TryOpenConnection and the
 * whole delegate runs again. Both methods share one lock object, the nesting counter and the last
 * command text. The remaining helpers fill parameters and add the command text and parameter
 * values to exceptions before rethrowing them.
 */
using System;
using System.Data;
using System.Data.SqlServerCe;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.Utils;
using System.Xml.Serialization;


namespace TalreRix.AgentBLL.DAL
{
    public class SyncCeEngine
    {
        /// <summary>
        /// Lock shared by ExecuteInTransaction and CreateCommand. A C# lock is re-entrant on the
        /// same thread, so a delegate that calls ExecuteInTransaction again gets past the lock and
        /// is stopped only by the TransactionCount check.
        /// </summary>
        private readonly object _SyncRoot;

        /// <summary>
        /// Подключение к текущей БД.
        /// </summary>
        public SqlCeConnection CoreConnection { get; private set; }


        /// <summary>
        /// The connection does not have to be open yet, because ExecuteInTransaction opens it on
        /// first use.
        /// </summary>
        public SyncCeEngine(SqlCeConnection coreConnection)
        {
            _SyncRoot = new object();
            CoreConnection = coreConnection;
        }

        /// <summary>
        /// Optional sink for reopen failures. When it is null those failures are not reported, but
        /// the original exception is still rethrown.
        /// </summary>
        public IErrorManager ErrorManager { get; set; }


        public void ExecuteInTransaction(MethodWithTransaction method)
        {
            lock (_SyncRoot)
            {
                // Nested transactions are refused. The message includes the counter and the text
                // of the last command created, so it shows which statement was running when the
                // second call came in.
                if (TransactionCount > 0)
                {
                    string errMessage = String.Format("Transaction count: {0}\r\nLast command: {1}", TransactionCount, LastCommandText);
                    throw new ArgumentException(errMessage);
                }
                bool bRepeatInvoke = true;
                while (bRepeatInvoke)
                {
                    bRepeatInvoke = false;
                    // The connection can be closed here, either on first use or after a reopen
                    // attempt on an earlier pass.
                    if (CoreConnection.State != ConnectionState.Open)
                    {
                        CoreConnection.Open();

                    }
                    // The counter goes up before BeginTransaction, and the finally block below
                    // lowers it again on every exit, including continue and throw.
                    TransactionCount++;
                    SqlCeTransaction transaction = CoreConnection.BeginTransaction();
                    try
                    {
                        method.Invoke(transaction);
                        transaction.Commit();
                    }
                    catch (Exception e)
                    {
                        transaction.Rollback();

                        if (e is SqlCeException)
                        {
                            SqlCeException sqlCeException = (SqlCeException)e;
                            // A too-big failure is recognised either by the error code or by the
                            // English message prefix. Any other SqlCeException, or any other
                            // exception, goes straight to the rethrow.
                            if (sqlCeException.ErrorCode == SettingsStorageHelper.SSCE_M_DATABASETOOBIG ||
                                sqlCeException.Message.StartsWith("The database file is larger than the configured maximum database size.", StringComparison.InvariantCultureIgnoreCase))
                            {
                                try
                                {
                                    string error;
                                    //close(current) Connection
                                    if (CoreConnection!=null && CoreConnection.State == ConnectionState.Open)
                                        CoreConnection.Close();
                                    // TryOpenConnection works out a new size limit from the file
                                    // length and doubles it on further too-big errors, so the
                                    // reopened connection allows the file to grow.
                                    CoreConnection = SettingsStorageHelper.TryOpenConnection(CoreConnection.Database, out error);
                                    // The delegate is re-run only when the reopen produced no
                                    // message. A non-empty message (for example one reporting a
                                    // repair) is passed to ErrorManager, and the original
                                    // exception is then rethrown.
                                    if (String.IsNullOrEmpty(error))
                                    {
                                        bRepeatInvoke = true;
                                        continue;
                                    }
                                    else
                                    {
                                        if (ErrorManager != null)
                                            ErrorManager.AddError(error);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    if (ErrorManager != null)
                                        ErrorManager.AddError(ex);
                                }
                            }
                        }

                        // Rethrows the original exception with its stack trace, after the rollback
                        // and any reopen attempt.
                        throw;

                    }
                    finally
                    {
                        TransactionCount--;
                        if (transaction != null)
                        {
                            transaction.Dispose();
                        }
                    }
                }
            }
        }

        public IDbCommand CreateCommand(IDbTransaction transaction, string commandText)
        {
            lock (_SyncRoot)
            {
                // The text is recorded before the null check, so even a rejected command shows up
                // in a later nesting error.
                LastCommandText = commandText;
                if (transaction == null)
                {
                    throw new NullReferenceException(commandText);
                }
                var cmd = CoreConnection.CreateCommand();
                cmd.Transaction = (SqlCeTransaction)transaction;
                cmd.CommandText = commandText;
                // Every command returned is a DbCommandWithLogging, so its execution time is
                // logged whenever those static loggers are set.
                return new TalreRix.AgentBLL.DalServiceObjects.DbCommandWithLogging(cmd);

            }
        }


        private int TransactionCount = 0;
        private string LastCommandText = "";

        public void AddParameterWithValue(IDbCommand cmd, string parameterName, object parameterValue)
        {
            IDbDataParameter parameter = cmd.CreateParameter();
            parameter.ParameterName = parameterName;
            // Both DateTime.MinValue and null are stored as DBNull. For example, passing
            // default(DateTime) writes NULL to the column.
            if (parameterValue is DateTime && (DateTime)parameterValue == DateTime.MinValue)
            {
                parameterValue = DBNull.Value;
            }
            else if (null == parameterValue)
            {
                parameterValue = DBNull.Value;
            }
            parameter.Value = parameterValue;
            cmd.Parameters.Add(parameter);
        }

        /// <summary>
        /// Because commands from CreateCommand return a logging reader, this catch covers only
        /// failures while the reader is being created, not failures during Read.
        /// </summary>
        public IDataReader TryExecuteReader(IDbCommand command)
        {
            try
            {
                return command.ExecuteReader();
            }
            catch (Exception ex)
            {
                ex.Data.Add("CommandText", command.CommandText);
                foreach (IDataParameter p in command.Parameters)
                {
                    ex.Data.Add(p.ParameterName + "Param", p.Value);
                }
                throw;
            }
        }

        public int TryExecuteNonQuery(IDbCommand command)
        {
            try
            {
                return command.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                ex.Data.Add("CommandText", command.CommandText);
                foreach (SqlCeParameter p in command.Parameters)
                {
                    ex.Data.Add(p.ParameterName + "Param", p.Value);
                }
                throw;
            }
        }


    }
}

// Stand-in for Microsoft SQL Server Compact (System.Data.SqlServerCe): a command. Its text is
// translated from the SQL CE dialect by SqlCeDialect and run on the connection's SQLite database;
// parameters are bound by name.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeCommand : DbCommand
    {
        private SqlCeConnection connection;
        private SqlCeTransaction transaction;
        private string commandText = String.Empty;
        private int commandTimeout;
        private CommandType commandType = CommandType.Text;
        private readonly SqlCeParameterCollection parameters = new SqlCeParameterCollection();
        private UpdateRowSource updatedRowSource = UpdateRowSource.Both;
        private bool designTimeVisible = true;

        /// <summary>
        /// Commands come only from SqlCeConnection.CreateCommand, as this constructor is internal;
        /// the real SqlCeCommand also has public constructors, including one taking no arguments.
        /// </summary>
        internal SqlCeCommand(SqlCeConnection connection)
        {
            this.connection = connection;
        }

        public override string CommandText
        {
            get { return commandText; }
            set { commandText = value ?? String.Empty; }
        }

        public override int CommandTimeout
        {
            get { return commandTimeout; }
            set { commandTimeout = value; }
        }

        public override CommandType CommandType
        {
            get { return commandType; }
            set { commandType = value; }
        }

        protected override DbConnection DbConnection
        {
            get { return connection; }
            set { connection = (SqlCeConnection)value; }
        }

        public new SqlCeParameterCollection Parameters
        {
            get { return parameters; }
        }

        protected override DbParameterCollection DbParameterCollection
        {
            get { return parameters; }
        }

        protected override DbTransaction DbTransaction
        {
            get { return transaction; }
            set { transaction = (SqlCeTransaction)value; }
        }

        public override bool DesignTimeVisible
        {
            get { return designTimeVisible; }
            set { designTimeVisible = value; }
        }

        public override UpdateRowSource UpdatedRowSource
        {
            get { return updatedRowSource; }
            set { updatedRowSource = value; }
        }

        public override void Cancel()
        {
        }

        public override void Prepare()
        {
        }

        protected override DbParameter CreateDbParameter()
        {
            return new SqlCeParameter();
        }

        public new SqlCeDataReader ExecuteReader()
        {
            return Run(CommandBehavior.Default, true);
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            return Run(behavior, true);
        }

        public override int ExecuteNonQuery()
        {
            using (SqlCeDataReader reader = Run(CommandBehavior.Default, false))
            {
                return reader.RecordsAffected;
            }
        }

        /// <summary>First column of the first row, or null when there is no row.</summary>
        public override object ExecuteScalar()
        {
            using (SqlCeDataReader reader = Run(CommandBehavior.Default, true))
            {
                if (reader.FieldCount > 0 && reader.Read())
                    return reader.GetValue(0);
                return null;
            }
        }

        private SqlCeDataReader Run(CommandBehavior behavior, bool wantRows)
        {
            if (connection == null)
                throw new InvalidOperationException("The Connection property has not been initialized.");
            connection.CheckOpen();
            if (transaction != null)
                connection.CheckTransaction(transaction);
            // Only Text runs in this stub; SQL Server Compact also accepts
            // CommandType.TableDirect, which opens a whole table by name.
            if (commandType != CommandType.Text)
                throw new NotSupportedException(String.Format("CommandType {0} is not supported.", commandType));
            bool closeConnection = (behavior & CommandBehavior.CloseConnection) != 0;
            lock (connection.SyncRoot)
            {
                connection.StartPendingTransaction();
                connection.CheckSchemaVersion();
                List<SqlCeStatement> statements = SqlCeDialect.Translate(commandText, connection, parameters);
                int affected = -1;
                for (int i = 0; i < statements.Count; i++)
                {
                    SqlCeStatement statement = statements[i];
                    if (statement.Action != null)
                    {
                        statement.Action(connection);
                        continue;
                    }
                    if (statement.Sql == null)
                        continue;
                    SqliteCommand command = connection.CreateInnerCommand(statement.Sql, Bind(statement));
                    try
                    {
                        if (wantRows && i == statements.Count - 1)
                        {
                            SqliteDataReader reader = command.ExecuteReader(behavior & ~CommandBehavior.CloseConnection);
                            return new SqlCeDataReader(connection, command, reader, statement.Hints, -1, closeConnection);
                        }
                        int count = command.ExecuteNonQuery();
                        if (count >= 0)
                            affected = (affected < 0 ? 0 : affected) + count;
                        command.Dispose();
                    }
                    catch (SqliteException ex)
                    {
                        command.Dispose();
                        throw SqlCeException.FromSqlite(ex);
                    }
                    catch
                    {
                        command.Dispose();
                        throw;
                    }
                }
                return new SqlCeDataReader(connection, null, null, null, affected, closeConnection);
            }
        }

        private List<KeyValuePair<string, object>> Bind(SqlCeStatement statement)
        {
            var values = new List<KeyValuePair<string, object>>();
            for (int i = 0; i < statement.Parameters.Count; i++)
            {
                SqlCeParameter parameter = parameters.Find(statement.Parameters[i]);
                if (parameter == null)
                    throw new SqlCeException(String.Format("A parameter is missing. [ Parameter name = @{0} ]", statement.Parameters[i]), SqlCeException.SSCE_M_QP_PARSEERROR);
                values.Add(new KeyValuePair<string, object>("@p" + i.ToString(CultureInfo.InvariantCulture), SqlCeTypes.ToSqliteValue(parameter.Value)));
            }
            return values;
        }
    }
}

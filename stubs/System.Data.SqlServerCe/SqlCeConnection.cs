// Stand-in for Microsoft SQL Server Compact (System.Data.SqlServerCe): a connection to a .sdf file,
// which under this stand-in is an SQLite database opened through Mono.Data.Sqlite. From the
// connection string only Data Source and Max Database Size are used (the size limit becomes
// SQLite's max_page_count, so an oversized database fails as SQL CE's does); LCID, Password and
// the rest are accepted and ignored. Transactions nest as SQLite savepoints.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Text;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeConnection : DbConnection
    {
        /// <summary>SQL CE's limit when the connection string names none.</summary>
        private const int DefaultMaxDatabaseSize = 256;

        private const int BusyTimeoutSeconds = 30;

        private static readonly byte[] SqliteHeader = Encoding.ASCII.GetBytes("SQLite format 3\0");

        private string connectionString = String.Empty;
        private string dataSource = String.Empty;
        private int maxDatabaseSize = DefaultMaxDatabaseSize;
        private SqliteConnection inner;
        private ConnectionState state = ConnectionState.Closed;
        private readonly List<SqlCeTransaction> transactions = new List<SqlCeTransaction>();
        private readonly Dictionary<string, SqlCeTableColumns> columnCache = new Dictionary<string, SqlCeTableColumns>(StringComparer.OrdinalIgnoreCase);
        private long schemaVersion = -1;
        private int savepointCounter;
        private bool transactionStarted;

        /// <summary>Held while a command runs on the SQLite connection.</summary>
        internal readonly object SyncRoot = new object();

        /// <summary>
        /// This parameterless constructor is the only one in the stub, so the connection string
        /// must be set through ConnectionString; the real SqlCeConnection also has a constructor
        /// taking the connection string.
        /// </summary>
        public SqlCeConnection()
        {
        }

        public override string ConnectionString
        {
            get { return connectionString; }
            set
            {
                if (state != ConnectionState.Closed)
                    throw new InvalidOperationException("The connection string cannot be changed while the connection is open.");
                string source;
                int size;
                ParseConnectionString(value ?? String.Empty, out source, out size);
                connectionString = value ?? String.Empty;
                dataSource = source;
                maxDatabaseSize = size;
            }
        }

        /// <summary>The database file, as SQL CE reports it.</summary>
        public override string Database
        {
            get { return dataSource; }
        }

        public override string DataSource
        {
            get { return dataSource; }
        }

        public override string ServerVersion
        {
            // Reports the version of the SQLite library in use, not a SQL Server Compact engine
            // version as the real class does.
            get { return SqliteConnection.SQLiteVersion; }
        }

        public override ConnectionState State
        {
            get { return state; }
        }

        internal static void ParseConnectionString(string text, out string source, out int maxSize)
        {
            var builder = new DbConnectionStringBuilder();
            builder.ConnectionString = text;
            source = String.Empty;
            maxSize = DefaultMaxDatabaseSize;
            object value;
            if (builder.TryGetValue("Data Source", out value) || builder.TryGetValue("DataSource", out value))
                source = Convert.ToString(value, CultureInfo.InvariantCulture).Trim();
            if (builder.TryGetValue("Max Database Size", out value))
                maxSize = Int32.Parse(Convert.ToString(value, CultureInfo.InvariantCulture).Trim(), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Throws the SQL CE error for a database file that is missing, unreadable or not an
        /// SQLite database.
        /// </summary>
        internal static void CheckDatabaseFile(string path)
        {
            if (String.IsNullOrEmpty(path))
                throw new InvalidOperationException("The ConnectionString property has not been initialized.");
            if (!File.Exists(path))
                throw new SqlCeException(String.Format("The database file cannot be found. Check the path to the database. [ Data Source = {0} ]", path), SqlCeException.SSCE_M_FILENOTFOUND);
            var header = new byte[SqliteHeader.Length];
            int read;
            try
            {
                using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                {
                    read = stream.Read(header, 0, header.Length);
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                throw new SqlCeException(String.Format("Access to the database file is not allowed. [ File name = {0} ]", path), SqlCeException.SSCE_M_FILEACCESSDENIED, ex);
            }
            catch (IOException ex)
            {
                throw new SqlCeException(String.Format("Access to the database file is not allowed. [ File name = {0} ]", path), SqlCeException.SSCE_M_FILEACCESSDENIED, ex);
            }
            if (read == 0)
                return;
            bool sqlite = read == header.Length;
            for (int i = 0; sqlite && i < header.Length; i++)
                sqlite = header[i] == SqliteHeader[i];
            if (!sqlite)
                throw new SqlCeInvalidDatabaseFormatException(String.Format("The database file is not in the format of this SQL Server Compact stand-in (an SQLite 3 database). [ File name = {0} ]", path));
        }

        internal static SqliteConnection OpenSqlite(string path)
        {
            var connection = new SqliteConnection(String.Format("Data Source={0};FailIfMissing=True", path));
            try
            {
                connection.Open();
            }
            catch (SqliteException ex)
            {
                connection.Dispose();
                throw SqlCeException.FromSqlite(ex);
            }
            return connection;
        }

        public override void Open()
        {
            if (state == ConnectionState.Open)
                throw new InvalidOperationException("The connection is already open.");
            CheckDatabaseFile(dataSource);
            inner = OpenSqlite(dataSource);
            try
            {
                long pageSize = Convert.ToInt64(ScalarRaw("PRAGMA page_size"), CultureInfo.InvariantCulture);
                long pageCount = Convert.ToInt64(ScalarRaw("PRAGMA page_count"), CultureInfo.InvariantCulture);
                long maxPages = maxDatabaseSize * 1048576L / pageSize;
                if (pageCount > maxPages)
                    throw new SqlCeException(SqlCeException.TooBigMessage(pageCount * pageSize / 1048576L + 1), SqlCeException.SSCE_M_DATABASETOOBIG);
                ExecuteRaw("PRAGMA max_page_count = " + maxPages.ToString(CultureInfo.InvariantCulture));
                // Lock waits last up to BusyTimeoutSeconds whatever the connection string says;
                // SQL Server Compact takes its lock wait from the Default Lock Timeout setting,
                // which this stub does not read.
                ExecuteRaw("PRAGMA busy_timeout = " + (BusyTimeoutSeconds * 1000).ToString(CultureInfo.InvariantCulture));
                // With foreign key enforcement off, SQLite stores rows that break a FOREIGN KEY
                // constraint; SQL Server Compact enforces its foreign key constraints and rejects
                // such rows.
                ExecuteRaw("PRAGMA foreign_keys = OFF");
            }
            catch
            {
                inner.Dispose();
                inner = null;
                throw;
            }
            columnCache.Clear();
            schemaVersion = -1;
            state = ConnectionState.Open;
            OnStateChange(new StateChangeEventArgs(ConnectionState.Closed, ConnectionState.Open));
        }

        public override void Close()
        {
            if (state == ConnectionState.Closed)
                return;
            lock (SyncRoot)
            {
                foreach (SqlCeTransaction transaction in transactions)
                    transaction.Completed = true;
                transactions.Clear();
                transactionStarted = false;
                // Closing the SQLite connection rolls back what is left open.
                inner.Dispose();
                inner = null;
                state = ConnectionState.Closed;
            }
            OnStateChange(new StateChangeEventArgs(ConnectionState.Open, ConnectionState.Closed));
        }

        public override void ChangeDatabase(string databaseName)
        {
            throw new NotSupportedException("SQL Server Compact does not support ChangeDatabase.");
        }

        public new SqlCeTransaction BeginTransaction()
        {
            return (SqlCeTransaction)BeginDbTransaction(IsolationLevel.ReadCommitted);
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            CheckOpen();
            lock (SyncRoot)
            {
                savepointCounter++;
                var transaction = new SqlCeTransaction(this, isolationLevel, "ce_tx" + savepointCounter.ToString(CultureInfo.InvariantCulture));
                if (transactions.Count == 0)
                {
                    // SQLite's transaction starts with the first statement run in it (see
                    // StartPendingTransaction), so Begin itself never waits for a lock.
                    transactionStarted = false;
                }
                else
                {
                    StartPendingTransaction();
                    ExecuteRaw("SAVEPOINT " + transaction.SavepointName);
                }
                transactions.Add(transaction);
                return transaction;
            }
        }

        /// <summary>
        /// Starts the SQLite transaction of a begun SqlCeTransaction before its first statement.
        /// It takes the write lock at once, so two connections to one file wait for each other
        /// (up to the busy timeout) instead of failing when a read lock would be upgraded.
        /// </summary>
        internal void StartPendingTransaction()
        {
            if (transactions.Count == 0 || transactionStarted)
                return;
            ExecuteRaw("BEGIN IMMEDIATE");
            transactionStarted = true;
        }

        internal void CommitTransaction(SqlCeTransaction transaction)
        {
            lock (SyncRoot)
            {
                int index = IndexOfActive(transaction);
                if (index > 0)
                    ExecuteRaw("RELEASE " + transaction.SavepointName);
                else if (transactionStarted)
                    ExecuteRaw("COMMIT");
                EndTransactions(index);
            }
        }

        internal void RollbackTransaction(SqlCeTransaction transaction)
        {
            lock (SyncRoot)
            {
                int index = IndexOfActive(transaction);
                try
                {
                    if (index == 0)
                    {
                        if (transactionStarted)
                            ExecuteRaw("ROLLBACK");
                    }
                    else
                    {
                        ExecuteRaw("ROLLBACK TO " + transaction.SavepointName);
                        ExecuteRaw("RELEASE " + transaction.SavepointName);
                    }
                }
                catch (SqlCeException ex)
                {
                    // SQLite may already have rolled the whole transaction back after an error
                    // such as a full database; then there is nothing left to undo.
                    if (ex.Message.IndexOf("no transaction is active", StringComparison.OrdinalIgnoreCase) < 0 &&
                        ex.Message.IndexOf("no such savepoint", StringComparison.OrdinalIgnoreCase) < 0)
                        throw;
                }
                EndTransactions(index);
            }
        }

        internal void CheckTransaction(SqlCeTransaction transaction)
        {
            if (transaction.Owner != this)
                throw new InvalidOperationException("The transaction belongs to another connection.");
            if (transaction.Completed)
                throw new InvalidOperationException("This SqlCeTransaction has completed; it is no longer usable.");
        }

        private int IndexOfActive(SqlCeTransaction transaction)
        {
            int index = transactions.IndexOf(transaction);
            if (index < 0 || state != ConnectionState.Open)
                throw new InvalidOperationException("This SqlCeTransaction has completed; it is no longer usable.");
            return index;
        }

        /// <summary>Ends the transaction at index and the ones nested in it.</summary>
        private void EndTransactions(int index)
        {
            for (int i = index; i < transactions.Count; i++)
                transactions[i].Completed = true;
            transactions.RemoveRange(index, transactions.Count - index);
            if (index == 0)
                transactionStarted = false;
        }

        public new SqlCeCommand CreateCommand()
        {
            return new SqlCeCommand(this);
        }

        protected override DbCommand CreateDbCommand()
        {
            return CreateCommand();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Close();
            base.Dispose(disposing);
        }

        internal void CheckOpen()
        {
            if (state != ConnectionState.Open)
                throw new InvalidOperationException(String.Format("The command requires an open and available connection. The connection's current state is {0}.", state));
        }

        #region Running SQL on SQLite

        internal SqliteCommand CreateInnerCommand(string sql, IList<KeyValuePair<string, object>> values)
        {
            SqliteCommand command = inner.CreateCommand();
            command.CommandText = sql;
            command.CommandTimeout = BusyTimeoutSeconds;
            if (values != null)
            {
                foreach (KeyValuePair<string, object> value in values)
                    command.Parameters.Add(new SqliteParameter(value.Key, value.Value));
            }
            return command;
        }

        private static List<KeyValuePair<string, object>> Arguments(object[] args)
        {
            var values = new List<KeyValuePair<string, object>>();
            for (int i = 0; i < args.Length; i++)
                values.Add(new KeyValuePair<string, object>("@a" + i.ToString(CultureInfo.InvariantCulture), SqlCeTypes.ToSqliteValue(args[i])));
            return values;
        }

        /// <summary>Runs SQLite text with arguments bound as @a0, @a1, ...</summary>
        internal int ExecuteRaw(string sql, params object[] args)
        {
            using (SqliteCommand command = CreateInnerCommand(sql, Arguments(args)))
            {
                try
                {
                    return command.ExecuteNonQuery();
                }
                catch (SqliteException ex)
                {
                    throw SqlCeException.FromSqlite(ex);
                }
            }
        }

        internal object ScalarRaw(string sql, params object[] args)
        {
            using (SqliteCommand command = CreateInnerCommand(sql, Arguments(args)))
            {
                try
                {
                    return command.ExecuteScalar();
                }
                catch (SqliteException ex)
                {
                    throw SqlCeException.FromSqlite(ex);
                }
            }
        }

        internal List<object[]> QueryRaw(string sql, params object[] args)
        {
            var rows = new List<object[]>();
            using (SqliteCommand command = CreateInnerCommand(sql, Arguments(args)))
            {
                try
                {
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var row = new object[reader.FieldCount];
                            reader.GetValues(row);
                            rows.Add(row);
                        }
                    }
                }
                catch (SqliteException ex)
                {
                    throw SqlCeException.FromSqlite(ex);
                }
            }
            return rows;
        }

        /// <summary>Forgets cached table columns when the schema has changed since.</summary>
        internal void CheckSchemaVersion()
        {
            long version = Convert.ToInt64(ScalarRaw("PRAGMA schema_version"), CultureInfo.InvariantCulture);
            if (version != schemaVersion)
            {
                columnCache.Clear();
                schemaVersion = version;
            }
        }

        /// <summary>Columns of a table with their SQL CE types, or null if there is no such table.</summary>
        internal SqlCeTableColumns GetColumns(string table)
        {
            SqlCeTableColumns columns;
            if (columnCache.TryGetValue(table, out columns))
                return columns;
            List<object[]> rows = QueryRaw("SELECT name, type, pk FROM pragma_table_info(@a0) ORDER BY cid", table);
            if (rows.Count > 0)
            {
                columns = new SqlCeTableColumns();
                int keyColumns = 0;
                string integerKey = null;
                foreach (object[] row in rows)
                {
                    string name = (string)row[0];
                    string type = Convert.ToString(row[1], CultureInfo.InvariantCulture);
                    columns.Names.Add(name);
                    columns.Types[name] = SqlCeTypes.BaseName(type);
                    if (Convert.ToInt64(row[2], CultureInfo.InvariantCulture) > 0)
                    {
                        keyColumns++;
                        if (String.Equals(type, "INTEGER", StringComparison.OrdinalIgnoreCase))
                            integerKey = name;
                    }
                }
                // An INTEGER PRIMARY KEY on its own is the row number, which is how identity
                // columns are kept.
                if (keyColumns == 1)
                    columns.Identity = integerKey;
            }
            columnCache[table] = columns;
            return columns;
        }

        #endregion
    }
}

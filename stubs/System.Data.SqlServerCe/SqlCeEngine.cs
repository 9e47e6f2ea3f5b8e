// Stand-in for Microsoft SQL Server Compact (System.Data.SqlServerCe): database file maintenance.
// CreateDatabase makes an empty SQLite database, Shrink and Compact run VACUUM, Repair copies what
// can still be read into a new file, and Upgrade accepts files already in this stand-in's format.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeEngine : IDisposable
    {
        /// <summary>SQLite application_id written into new files: "SDF4" in ASCII.</summary>
        private const int ApplicationId = 0x53444634;

        private string localConnectionString;

        public SqlCeEngine()
        {
        }

        public SqlCeEngine(string connectionString)
        {
            localConnectionString = connectionString;
        }

        public string LocalConnectionString
        {
            get { return localConnectionString; }
            set { localConnectionString = value; }
        }

        private static string DataSourceOf(string connectionString)
        {
            string source;
            int size;
            SqlCeConnection.ParseConnectionString(connectionString ?? String.Empty, out source, out size);
            if (String.IsNullOrEmpty(source))
                throw new InvalidOperationException("The LocalConnectionString property has not been initialized.");
            return source;
        }

        public void CreateDatabase()
        {
            // Only the data source is read from the connection string; SQL Server Compact would
            // also apply settings such as a password, encryption or locale to the new file, which
            // this stub leaves out.
            string path = DataSourceOf(localConnectionString);
            if (File.Exists(path))
                throw new SqlCeException(String.Format("File already exists. Try using a different database name. [ File name = {0} ]", path), SqlCeException.SSCE_M_FILEALREADYEXISTS);
            var connection = new SqliteConnection(String.Format("Data Source={0}", path));
            try
            {
                connection.Open();
                using (SqliteCommand command = connection.CreateCommand())
                {
                    // Writes the file header, so the new file is a complete, empty database.
                    command.CommandText = "PRAGMA application_id = " + ApplicationId.ToString(CultureInfo.InvariantCulture);
                    command.ExecuteNonQuery();
                }
            }
            catch (SqliteException ex)
            {
                throw SqlCeException.FromSqlite(ex);
            }
            finally
            {
                connection.Dispose();
            }
        }

        public void Shrink()
        {
            Vacuum(DataSourceOf(localConnectionString), null);
        }

        /// <summary>
        /// Compacts the database; with a connection string naming another file, into that file.
        /// </summary>
        public void Compact(string connectionString)
        {
            // Only the data source is read from either connection string, so settings that SQL
            // Server Compact would apply to the compacted file, such as a password or locale, are
            // ignored here.
            string source = DataSourceOf(localConnectionString);
            string target = String.IsNullOrEmpty(connectionString) ? source : DataSourceOf(connectionString);
            if (String.Equals(Path.GetFullPath(source), Path.GetFullPath(target), StringComparison.Ordinal))
                target = null;
            else if (File.Exists(target))
                throw new SqlCeException(String.Format("File already exists. Try using a different database name. [ File name = {0} ]", target), SqlCeException.SSCE_M_FILEALREADYEXISTS);
            Vacuum(source, target);
        }

        private static void Vacuum(string path, string target)
        {
            SqlCeConnection.CheckDatabaseFile(path);
            using (SqliteConnection connection = SqlCeConnection.OpenSqlite(path))
            using (SqliteCommand command = connection.CreateCommand())
            {
                command.CommandText = target == null ? "VACUUM" : "VACUUM INTO @target";
                if (target != null)
                    command.Parameters.Add(new SqliteParameter("@target", target));
                try
                {
                    command.ExecuteNonQuery();
                }
                catch (SqliteException ex)
                {
                    throw SqlCeException.FromSqlite(ex);
                }
            }
        }

        /// <summary>
        /// Files written by this stand-in are already in its current format; any other file
        /// cannot be converted.
        /// </summary>
        public void Upgrade()
        {
            string path = DataSourceOf(localConnectionString);
            try
            {
                SqlCeConnection.CheckDatabaseFile(path);
            }
            catch (SqlCeInvalidDatabaseFormatException ex)
            {
                throw new SqlCeException(String.Format("The database file cannot be upgraded: it is not an SQLite database, the only format this SQL Server Compact stand-in reads. [ File name = {0} ]", path), SqlCeException.SSCE_M_INVALIDDBFORMAT, ex);
            }
        }

        /// <summary>
        /// Checks the database and, if SQLite finds it damaged, rebuilds it from every table and
        /// row that can still be read.
        /// </summary>
        public void Repair(string connectionString, RepairOption options)
        {
            // options is never read here, unlike SQL Server Compact, where the RepairOption
            // chooses how damaged rows are handled.
            string path = DataSourceOf(String.IsNullOrEmpty(connectionString) ? localConnectionString : connectionString);
            try
            {
                SqlCeConnection.CheckDatabaseFile(path);
            }
            catch (SqlCeInvalidDatabaseFormatException ex)
            {
                throw new SqlCeException(String.Format("The database file cannot be repaired: it is not an SQLite database. [ File name = {0} ]", path), SqlCeException.SSCE_M_DATABASECORRUPTED, ex);
            }
            using (SqliteConnection connection = SqlCeConnection.OpenSqlite(path))
            {
                if (IsIntact(connection))
                    return;
            }
            string rebuilt = path + ".repair";
            if (File.Exists(rebuilt))
                File.Delete(rebuilt);
            try
            {
                using (SqliteConnection target = new SqliteConnection(String.Format("Data Source={0}", rebuilt)))
                {
                    target.Open();
                    CopyReadableRows(target, path);
                }
            }
            catch (SqliteException ex)
            {
                File.Delete(rebuilt);
                throw SqlCeException.FromSqlite(ex);
            }
            File.Copy(rebuilt, path, true);
            File.Delete(rebuilt);
        }

        private static bool IsIntact(SqliteConnection connection)
        {
            try
            {
                using (SqliteCommand command = connection.CreateCommand())
                {
                    command.CommandText = "PRAGMA integrity_check";
                    return String.Equals(Convert.ToString(command.ExecuteScalar(), CultureInfo.InvariantCulture), "ok", StringComparison.OrdinalIgnoreCase);
                }
            }
            catch (SqliteException)
            {
                return false;
            }
        }

        private static void Run(SqliteConnection connection, string sql, params SqliteParameter[] parameters)
        {
            using (SqliteCommand command = connection.CreateCommand())
            {
                command.CommandText = sql;
                foreach (SqliteParameter parameter in parameters)
                    command.Parameters.Add(parameter);
                command.ExecuteNonQuery();
            }
        }

        private static List<object[]> Query(SqliteConnection connection, string sql)
        {
            var rows = new List<object[]>();
            using (SqliteCommand command = connection.CreateCommand())
            {
                command.CommandText = sql;
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var row = new object[reader.FieldCount];
                        for (int i = 0; i < row.Length; i++)
                            row[i] = reader.IsDBNull(i) ? null : reader.GetString(i);
                        rows.Add(row);
                    }
                }
            }
            return rows;
        }

        /// <summary>
        /// Recreates every table of the damaged file in target and copies its rows: all at once
        /// where that works, otherwise row by row, leaving out the rows that cannot be read.
        /// </summary>
        private static void CopyReadableRows(SqliteConnection target, string damagedPath)
        {
            Run(target, "ATTACH DATABASE @path AS damaged", new SqliteParameter("@path", damagedPath));
            List<object[]> objects = Query(target, "SELECT type, name, sql FROM damaged.sqlite_master WHERE sql IS NOT NULL AND name NOT LIKE 'sqlite!_%' ESCAPE '!' ORDER BY CASE type WHEN 'table' THEN 0 ELSE 1 END, rowid");
            foreach (object[] item in objects)
            {
                if ((string)item[0] == "table")
                    Run(target, (string)item[2]);
            }
            foreach (object[] item in objects)
            {
                if ((string)item[0] != "table")
                    continue;
                string table = SqlText.Quote((string)item[1]);
                try
                {
                    Run(target, String.Format("INSERT INTO main.{0} SELECT * FROM damaged.{0}", table));
                    continue;
                }
                catch (SqliteException)
                {
                    Run(target, String.Format("DELETE FROM main.{0}", table));
                }
                List<object[]> rowIds;
                try
                {
                    rowIds = Query(target, String.Format("SELECT rowid FROM damaged.{0} ORDER BY rowid", table));
                }
                catch (SqliteException)
                {
                    continue;
                }
                foreach (object[] rowId in rowIds)
                {
                    try
                    {
                        Run(target, String.Format("INSERT INTO main.{0} SELECT * FROM damaged.{0} WHERE rowid = @id", table),
                            new SqliteParameter("@id", Int64.Parse((string)rowId[0], CultureInfo.InvariantCulture)));
                    }
                    catch (SqliteException)
                    {
                        // An unreadable row is left out.
                    }
                }
            }
            foreach (object[] item in objects)
            {
                if ((string)item[0] == "table")
                    continue;
                try
                {
                    Run(target, (string)item[2]);
                }
                catch (SqliteException)
                {
                    // An index that no longer fits the recovered rows (say, a duplicate key) is
                    // left out rather than failing the repair.
                }
            }
            try
            {
                Run(target, "INSERT INTO main.sqlite_sequence SELECT * FROM damaged.sqlite_sequence");
            }
            catch (SqliteException)
            {
                // No identity columns, or the counters are unreadable; SQLite then numbers on
                // from the largest key.
            }
            Run(target, "DETACH DATABASE damaged");
        }

        public void Dispose()
        {
        }
    }
}

// Stand-in for Microsoft SQL Server Compact (System.Data.SqlServerCe): the exception SQL CE throws,
// with SQL CE's native error numbers for the conditions the callers tell apart (database too
// big, file access denied, database corrupted), mapped from the SQLite error underneath.
using System;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public class SqlCeException : DbException
    {
        internal const int SSCE_M_KEYDUPLICATE = 25016;
        internal const int SSCE_M_DATABASECORRUPTED = 25017;
        internal const int SSCE_M_FOREIGNKEYVIOLATION = 25025;
        internal const int SSCE_M_NULLINVALID = 25005;
        internal const int SSCE_M_FILEACCESSDENIED = 25039;
        internal const int SSCE_M_FILENOTFOUND = 25046;
        internal const int SSCE_M_LOCKTIMEOUT = 25090;
        internal const int SSCE_M_DATABASETOOBIG = 25104;
        internal const int SSCE_M_FILEALREADYEXISTS = 25114;
        internal const int SSCE_M_INVALIDDBFORMAT = 25138;
        internal const int SSCE_M_QP_PARSEERROR = 25501;
        /// <summary>Schema errors whose SQL CE number the callers never read.</summary>
        internal const int SSCE_M_SCHEMA = 0;

        private readonly int nativeError;

        internal SqlCeException(string message, int nativeError)
            : this(message, nativeError, null)
        {
        }

        internal SqlCeException(string message, int nativeError, Exception innerException)
            : base(message, innerException)
        {
            this.nativeError = nativeError;
        }

        /// <summary>
        /// Only a single native error is kept; the SQL Server Compact exception also carries an
        /// Errors collection holding each error and its parameters, which this stub does not have.
        /// </summary>
        public int NativeError
        {
            get { return nativeError; }
        }

        internal static string TooBigMessage(long requiredMegabytes)
        {
            return String.Format("The database file is larger than the configured maximum database size. This setting takes effect on the first concurrent database connection only. [ Required Max Database Size (in MB; 0 if unknown) = {0} ]", requiredMegabytes);
        }

        internal static SqlCeException FromSqlite(SqliteException exception)
        {
            string detail = exception.Message;
            int newLine = detail.IndexOf('\n');
            if (newLine >= 0)
                detail = detail.Substring(newLine + 1).Trim();
            switch (exception.ErrorCode)
            {
                case SQLiteErrorCode.Full:
                    return new SqlCeException(TooBigMessage(0), SSCE_M_DATABASETOOBIG, exception);
                case SQLiteErrorCode.Corrupt:
                case SQLiteErrorCode.NotADatabase:
                    return new SqlCeException(String.Format("The database file may be corrupted. Run the repair utility to check the database file. [ {0} ]", detail), SSCE_M_DATABASECORRUPTED, exception);
                case SQLiteErrorCode.CantOpen:
                case SQLiteErrorCode.Perm:
                case SQLiteErrorCode.ReadOnly:
                case SQLiteErrorCode.Auth:
                    return new SqlCeException(String.Format("Access to the database file is not allowed. [ {0} ]", detail), SSCE_M_FILEACCESSDENIED, exception);
                case SQLiteErrorCode.Busy:
                case SQLiteErrorCode.Locked:
                    return new SqlCeException(String.Format("SQL Server Compact timed out waiting for a lock. [ {0} ]", detail), SSCE_M_LOCKTIMEOUT, exception);
                case SQLiteErrorCode.Constraint:
                    if (detail.IndexOf("NOT NULL", StringComparison.OrdinalIgnoreCase) >= 0)
                        return new SqlCeException(String.Format("The column cannot contain null values. [ {0} ]", detail), SSCE_M_NULLINVALID, exception);
                    if (detail.IndexOf("FOREIGN KEY", StringComparison.OrdinalIgnoreCase) >= 0)
                        return new SqlCeException(String.Format("A foreign key value cannot be inserted because a corresponding primary key value does not exist. [ {0} ]", detail), SSCE_M_FOREIGNKEYVIOLATION, exception);
                    return new SqlCeException(String.Format("A duplicate value cannot be inserted into a unique index. [ {0} ]", detail), SSCE_M_KEYDUPLICATE, exception);
            }
            // Missing tables and columns get NativeError 0 here, where SQL Server Compact reports
            // a nonzero error number of its own for each.
            if (detail.StartsWith("no such table", StringComparison.OrdinalIgnoreCase))
                return new SqlCeException(String.Format("The specified table does not exist. [ {0} ]", detail), SSCE_M_SCHEMA, exception);
            if (detail.StartsWith("no such column", StringComparison.OrdinalIgnoreCase))
                return new SqlCeException(String.Format("The column name is not valid. [ {0} ]", detail), SSCE_M_SCHEMA, exception);
            return new SqlCeException(String.Format("There was an error parsing the query. [ {0} ]", detail), SSCE_M_QP_PARSEERROR, exception);
        }
    }

    /// <summary>
    /// Thrown when opening a file that is not a database of this stand-in (an SQLite file), such
    /// as a .sdf written by the real SQL Server Compact.
    /// </summary>
    public class SqlCeInvalidDatabaseFormatException : SqlCeException
    {
        internal SqlCeInvalidDatabaseFormatException(string message)
            : base(message, SSCE_M_INVALIDDBFORMAT)
        {
        }
    }
}

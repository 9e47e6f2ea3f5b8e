// Stand-in for Microsoft SQL Server Compact (System.Data.SqlServerCe): reads the rows of a query
// from SQLite and returns each value in the .NET type SQL CE gives its column: by the column's
// declared SQL CE type where SQLite knows it, otherwise by the type SqlCeDialect worked out for
// the expression (COUNT(*) as int, SUM over bigint as long, MAX over datetime as DateTime ...).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlTypes;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeDataReader : DbDataReader
    {
        private readonly SqlCeConnection connection;
        private readonly SqliteCommand innerCommand;
        private readonly SqliteDataReader inner;
        private readonly List<SqlCeColumnHint> hints;
        private readonly int recordsAffected;
        private readonly bool closeConnection;
        private bool closed;
        private string[] ceTypes;

        internal SqlCeDataReader(SqlCeConnection connection, SqliteCommand innerCommand, SqliteDataReader inner,
            List<SqlCeColumnHint> hints, int recordsAffected, bool closeConnection)
        {
            this.connection = connection;
            this.innerCommand = innerCommand;
            this.inner = inner;
            this.hints = hints;
            this.recordsAffected = recordsAffected;
            this.closeConnection = closeConnection;
        }

        public override int Depth
        {
            get { return 0; }
        }

        public override int FieldCount
        {
            get { return inner == null ? 0 : inner.FieldCount; }
        }

        public override bool HasRows
        {
            get { return inner != null && inner.HasRows; }
        }

        public override bool IsClosed
        {
            get { return closed; }
        }

        public override int RecordsAffected
        {
            get { return inner == null ? recordsAffected : inner.RecordsAffected; }
        }

        public override object this[int ordinal]
        {
            get { return GetValue(ordinal); }
        }

        public override object this[string name]
        {
            get { return GetValue(GetOrdinal(name)); }
        }

        public override bool Read()
        {
            if (closed)
                throw new InvalidOperationException("Invalid attempt to read when the reader is closed.");
            if (inner == null)
                return false;
            try
            {
                return inner.Read();
            }
            catch (SqliteException ex)
            {
                throw SqlCeException.FromSqlite(ex);
            }
        }

        public override bool NextResult()
        {
            return false;
        }

        public override void Close()
        {
            if (closed)
                return;
            closed = true;
            if (inner != null)
                inner.Close();
            if (innerCommand != null)
                innerCommand.Dispose();
            if (closeConnection)
                connection.Close();
        }

        public override string GetName(int ordinal)
        {
            CheckInner();
            return inner.GetName(ordinal);
        }

        public override int GetOrdinal(string name)
        {
            CheckInner();
            for (int i = 0; i < inner.FieldCount; i++)
            {
                if (inner.GetName(i) == name)
                    return i;
            }
            for (int i = 0; i < inner.FieldCount; i++)
            {
                if (String.Equals(inner.GetName(i), name, StringComparison.OrdinalIgnoreCase))
                    return i;
            }
            throw new IndexOutOfRangeException(name);
        }

        /// <summary>SQL CE base type of a column, or null when it cannot be told.</summary>
        private string CeType(int ordinal)
        {
            CheckInner();
            if (ceTypes == null)
                ceTypes = new string[inner.FieldCount];
            if (ceTypes[ordinal] != null)
                return ceTypes[ordinal].Length == 0 ? null : ceTypes[ordinal];
            string type = SqlCeTypes.BaseName(inner.GetDataTypeName(ordinal));
            if (SqlCeTypes.ClrType(type) == null)
                type = HintType(ordinal);
            ceTypes[ordinal] = type ?? String.Empty;
            return type;
        }

        private string HintType(int ordinal)
        {
            if (hints == null)
                return null;
            if (!hints.Exists(h => h.IsStar))
                return ordinal < hints.Count ? hints[ordinal].Type : null;
            // With * in the list the positions shift; the computed columns are found by name.
            string name = inner.GetName(ordinal);
            SqlCeColumnHint hint = hints.Find(h => !h.IsStar && String.Equals(h.Name, name, StringComparison.OrdinalIgnoreCase));
            return hint == null ? null : hint.Type;
        }

        private object RawValue(int ordinal)
        {
            CheckInner();
            if (inner.IsDBNull(ordinal))
                return DBNull.Value;
            try
            {
                return inner.GetValue(ordinal);
            }
            catch (FormatException)
            {
                return inner.GetString(ordinal);
            }
            catch (InvalidCastException)
            {
                return inner.GetString(ordinal);
            }
            catch (OverflowException)
            {
                return inner.GetString(ordinal);
            }
        }

        public override object GetValue(int ordinal)
        {
            return SqlCeTypes.FromSqliteValue(RawValue(ordinal), SqlCeTypes.ClrType(CeType(ordinal)));
        }

        public override int GetValues(object[] values)
        {
            int count = Math.Min(values.Length, FieldCount);
            for (int i = 0; i < count; i++)
                values[i] = GetValue(i);
            return count;
        }

        public override bool IsDBNull(int ordinal)
        {
            CheckInner();
            return inner.IsDBNull(ordinal);
        }

        public override Type GetFieldType(int ordinal)
        {
            Type type = SqlCeTypes.ClrType(CeType(ordinal));
            if (type != null)
                return type;
            return inner.GetFieldType(ordinal);
        }

        public override string GetDataTypeName(int ordinal)
        {
            return CeType(ordinal) ?? String.Empty;
        }

        private T Get<T>(int ordinal)
        {
            object value = RawValue(ordinal);
            if (value is DBNull)
                throw new SqlNullValueException();
            return (T)SqlCeTypes.FromSqliteValue(value, typeof(T));
        }

        public override bool GetBoolean(int ordinal)
        {
            return Get<bool>(ordinal);
        }

        public override byte GetByte(int ordinal)
        {
            return Get<byte>(ordinal);
        }

        public override char GetChar(int ordinal)
        {
            string text = Get<string>(ordinal);
            return text.Length > 0 ? text[0] : '\0';
        }

        public override DateTime GetDateTime(int ordinal)
        {
            return Get<DateTime>(ordinal);
        }

        public override decimal GetDecimal(int ordinal)
        {
            return Get<decimal>(ordinal);
        }

        public override double GetDouble(int ordinal)
        {
            return Get<double>(ordinal);
        }

        public override float GetFloat(int ordinal)
        {
            return Get<float>(ordinal);
        }

        public override Guid GetGuid(int ordinal)
        {
            return Get<Guid>(ordinal);
        }

        public override short GetInt16(int ordinal)
        {
            return Get<short>(ordinal);
        }

        public override int GetInt32(int ordinal)
        {
            return Get<int>(ordinal);
        }

        public override long GetInt64(int ordinal)
        {
            return Get<long>(ordinal);
        }

        public override string GetString(int ordinal)
        {
            return Get<string>(ordinal);
        }

        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length)
        {
            byte[] data = Get<byte[]>(ordinal);
            if (buffer == null)
                return data.Length;
            long count = Math.Max(0, Math.Min(length, data.Length - dataOffset));
            Array.Copy(data, dataOffset, buffer, bufferOffset, count);
            return count;
        }

        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length)
        {
            string data = Get<string>(ordinal);
            if (buffer == null)
                return data.Length;
            int count = (int)Math.Max(0, Math.Min(length, data.Length - dataOffset));
            data.CopyTo((int)dataOffset, buffer, bufferOffset, count);
            return count;
        }

        public override IEnumerator GetEnumerator()
        {
            return new DbEnumerator(this, closeConnection);
        }

        /// <summary>
        /// The columns by name, position and the .NET type this reader gives their values: what
        /// DataTable.Load needs, with which LINQ to SQL buffers a reader before a per-row subquery.
        /// </summary>
        public override DataTable GetSchemaTable()
        {
            CheckInner();
            // Unlike SQL Server Compact, whose schema table also carries columns such as
            // ColumnSize, NumericPrecision, IsKey and BaseTableName, this stub's table has only
            // these four columns: name, ordinal, the .NET type from GetFieldType, and AllowDBNull.
            var table = new DataTable("SchemaTable");
            table.Columns.Add(SchemaTableColumn.ColumnName, typeof(string));
            table.Columns.Add(SchemaTableColumn.ColumnOrdinal, typeof(int));
            table.Columns.Add(SchemaTableColumn.DataType, typeof(Type));
            table.Columns.Add(SchemaTableColumn.AllowDBNull, typeof(bool));
            // AllowDBNull is true for every column here whatever the column's declaration says,
            // where SQL Server Compact reports each column's real nullability.
            for (int i = 0; i < FieldCount; i++)
                table.Rows.Add(GetName(i), i, GetFieldType(i), true);
            return table;
        }

        private void CheckInner()
        {
            if (closed)
                throw new InvalidOperationException("Invalid attempt to read when the reader is closed.");
            if (inner == null)
                throw new IndexOutOfRangeException("The statement returned no columns.");
        }
    }
}

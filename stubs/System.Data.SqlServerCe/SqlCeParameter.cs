// Stand-in for Microsoft SQL Server Compact (System.Data.SqlServerCe): a named command parameter.
// Its value is bound to SQLite by SqlCeTypes.ToSqliteValue when the command runs.
using System;
using System.Data;
using System.Data.Common;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeParameter : DbParameter
    {
        private string parameterName = String.Empty;
        private object value;
        private DbType dbType = DbType.String;
        private bool dbTypeSet;
        private ParameterDirection direction = ParameterDirection.Input;
        private bool isNullable;
        private int size;
        private string sourceColumn = String.Empty;
        private bool sourceColumnNullMapping;
        private DataRowVersion sourceVersion = DataRowVersion.Current;

        /// <summary>
        /// Both constructors are internal here, so callers can get parameters only through the
        /// collection's AddWithValue or Add; the SQL Server Compact class has public constructors.
        /// </summary>
        internal SqlCeParameter()
        {
        }

        internal SqlCeParameter(string parameterName, object value)
        {
            ParameterName = parameterName;
            Value = value;
        }

        public override DbType DbType
        {
            get
            {
                if (dbTypeSet || value == null || value is DBNull)
                    return dbType;
                Type type = value is Enum ? Enum.GetUnderlyingType(value.GetType()) : value.GetType();
                switch (Type.GetTypeCode(type))
                {
                    case TypeCode.Boolean:
                        return DbType.Boolean;
                    case TypeCode.Byte:
                        return DbType.Byte;
                    case TypeCode.Int16:
                        return DbType.Int16;
                    case TypeCode.Int32:
                        return DbType.Int32;
                    case TypeCode.Int64:
                        return DbType.Int64;
                    case TypeCode.Single:
                        return DbType.Single;
                    case TypeCode.Double:
                        return DbType.Double;
                    case TypeCode.Decimal:
                        return DbType.Decimal;
                    case TypeCode.DateTime:
                        return DbType.DateTime;
                }
                if (type == typeof(Guid))
                    return DbType.Guid;
                if (type == typeof(byte[]))
                    return DbType.Binary;
                return DbType.String;
            }
            set
            {
                dbType = value;
                dbTypeSet = true;
            }
        }

        public override void ResetDbType()
        {
            dbType = DbType.String;
            dbTypeSet = false;
        }

        public override ParameterDirection Direction
        {
            get { return direction; }
            set { direction = value; }
        }

        public override bool IsNullable
        {
            get { return isNullable; }
            set { isNullable = value; }
        }

        public override string ParameterName
        {
            get { return parameterName; }
            set { parameterName = value ?? String.Empty; }
        }

        public override int Size
        {
            get { return size; }
            set { size = value; }
        }

        public override string SourceColumn
        {
            get { return sourceColumn; }
            set { sourceColumn = value ?? String.Empty; }
        }

        public override bool SourceColumnNullMapping
        {
            get { return sourceColumnNullMapping; }
            set { sourceColumnNullMapping = value; }
        }

        public override DataRowVersion SourceVersion
        {
            get { return sourceVersion; }
            set { sourceVersion = value; }
        }

        public override object Value
        {
            get { return value; }
            set { this.value = value; }
        }

        /// <summary>Name as SQL text refers to it: lower case, without the leading '@'.</summary>
        internal string CanonicalName
        {
            get { return parameterName.TrimStart('@').ToLowerInvariant(); }
        }
    }
}

// Stand-in for Microsoft SQL Server Compact (System.Data.SqlServerCe): the SQL CE column types,
// the .NET types they read back as, and how values are written to and read from SQLite.
// Tables keep their SQL CE type names in the SQLite schema, so every column's declared type is
// at hand when a row is read.
using System;
using System.Globalization;
using System.Text;

namespace System.Data.SqlServerCe
{
    internal static class SqlCeTypes
    {
        /// <summary>
        /// Stored text form of datetime values: fixed width, so text order is time order and
        /// equal times compare equal.
        /// </summary>
        public const string DateTimeFormat = "yyyy-MM-dd HH:mm:ss.fffffff";

        /// <summary>SQLite expression giving the current time in DateTimeFormat.</summary>
        public const string NowLocalSql = "strftime('%Y-%m-%d %H:%M:%f0000', 'now', 'localtime')";

        public const string NowUtcSql = "strftime('%Y-%m-%d %H:%M:%f0000', 'now')";

        /// <summary>SQLite expression giving a new uniqueidentifier in its stored text form.</summary>
        public const string NewGuidSql = "lower(hex(randomblob(4)) || '-' || hex(randomblob(2)) || '-' || hex(randomblob(2)) || '-' || hex(randomblob(2)) || '-' || hex(randomblob(6)))";

        private static readonly string[] DateTimeFormats =
        {
            "yyyy-MM-dd HH:mm:ss.FFFFFFF",
            "yyyy-MM-ddTHH:mm:ss.FFFFFFF",
            "yyyy-MM-dd HH:mm",
            "yyyy-MM-ddTHH:mm",
            "yyyy-MM-dd",
            "yyyyMMddHHmmss",
            "yyyyMMdd"
        };

        /// <summary>
        /// Base SQL CE type name of a declared type: lower case, without length, for example
        /// "nvarchar(256)" gives "nvarchar". The INTEGER of an identity key reads as "int".
        /// </summary>
        public static string BaseName(string declaredType)
        {
            if (String.IsNullOrEmpty(declaredType))
                return null;
            string name = declaredType;
            int paren = name.IndexOf('(');
            if (paren >= 0)
                name = name.Substring(0, paren);
            name = name.Trim().Trim('[', ']', '"').Trim().ToLowerInvariant();
            switch (name)
            {
                case "integer":
                    return "int";
                case "national character varying":
                case "national char varying":
                    return "nvarchar";
                case "national character":
                case "national char":
                    return "nchar";
                case "double precision":
                    return "float";
                case "dec":
                    return "decimal";
            }
            return name.Length == 0 ? null : name;
        }

        public static Type ClrType(string baseName)
        {
            switch (baseName)
            {
                case "int":
                    return typeof(int);
                case "bigint":
                    return typeof(long);
                case "smallint":
                    return typeof(short);
                case "tinyint":
                    return typeof(byte);
                case "bit":
                    return typeof(bool);
                case "nvarchar":
                case "nchar":
                case "ntext":
                case "varchar":
                case "char":
                case "text":
                    return typeof(string);
                case "datetime":
                case "smalldatetime":
                case "date":
                    return typeof(DateTime);
                case "uniqueidentifier":
                    return typeof(Guid);
                case "money":
                case "smallmoney":
                case "decimal":
                case "numeric":
                    return typeof(decimal);
                case "float":
                    return typeof(double);
                case "real":
                    return typeof(float);
                case "image":
                case "varbinary":
                case "binary":
                case "rowversion":
                case "timestamp":
                    return typeof(byte[]);
            }
            return null;
        }

        public static bool IsCharacter(string baseName)
        {
            return ClrType(baseName) == typeof(string);
        }

        /// <summary>
        /// Columns compared case-insensitively, as under SQL CE's default collation.
        /// </summary>
        public static bool IsCaseInsensitive(string baseName)
        {
            return IsCharacter(baseName) || baseName == "uniqueidentifier";
        }

        /// <summary>SQL CE type of a parameter value, for typing expressions that use it.</summary>
        public static string TypeOfValue(object value)
        {
            if (value == null || value is DBNull)
                return null;
            if (value is string || value is char)
                return "nvarchar";
            if (value is Enum)
                value = Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType()), CultureInfo.InvariantCulture);
            if (value is int || value is ushort || value is uint)
                return "int";
            if (value is long || value is ulong)
                return "bigint";
            if (value is short || value is sbyte)
                return "smallint";
            if (value is byte)
                return "tinyint";
            if (value is bool)
                return "bit";
            if (value is DateTime)
                return "datetime";
            if (value is Guid)
                return "uniqueidentifier";
            if (value is decimal)
                return "numeric";
            if (value is double)
                return "float";
            if (value is float)
                return "real";
            if (value is byte[])
                return "varbinary";
            return null;
        }

        /// <summary>
        /// Rank in SQL Server's data type precedence; a mixed expression takes the type with the
        /// higher rank.
        /// </summary>
        private static int Precedence(string baseName)
        {
            switch (baseName)
            {
                case "datetime":
                case "smalldatetime":
                case "date":
                    return 100;
                case "float":
                    return 90;
                case "real":
                    return 85;
                case "decimal":
                case "numeric":
                    return 80;
                case "money":
                    return 75;
                case "smallmoney":
                    return 74;
                case "bigint":
                    return 70;
                case "int":
                    return 60;
                case "smallint":
                    return 55;
                case "tinyint":
                    return 50;
                case "bit":
                    return 45;
                case "ntext":
                    return 30;
                case "text":
                    return 29;
                case "nvarchar":
                    return 25;
                case "nchar":
                    return 24;
                case "varchar":
                    return 23;
                case "char":
                    return 22;
                case "uniqueidentifier":
                    return 15;
                default:
                    return 10;
            }
        }

        public static string Wider(string a, string b)
        {
            if (a == null)
                return b;
            if (b == null)
                return a;
            return Precedence(b) > Precedence(a) ? b : a;
        }

        /// <summary>Type of SUM or AVG over a column of the given type.</summary>
        public static string SumType(string baseName)
        {
            switch (baseName)
            {
                case "tinyint":
                case "smallint":
                case "bit":
                    return "int";
                case "real":
                    return "float";
                case "decimal":
                    return "numeric";
                default:
                    return baseName;
            }
        }

        /// <summary>SQLite type for CAST to the given SQL CE type.</summary>
        public static string SqliteCastType(string baseName)
        {
            Type type = ClrType(baseName);
            if (type == typeof(string) || type == typeof(Guid) || type == typeof(DateTime))
                return "TEXT";
            if (type == typeof(double) || type == typeof(float))
                return "REAL";
            if (type == typeof(decimal))
                return "NUMERIC";
            if (type == typeof(byte[]))
                return "BLOB";
            return "INTEGER";
        }

        /// <summary>
        /// Every DateTime is written with all seven fractional digits and no range check, unlike
        /// SQL Server Compact's datetime, which holds only dates from 1753 through 9999 and rounds
        /// times to a three-hundredth of a second; so a value read back here can differ from what
        /// SQL CE would return, and dates SQL CE rejects are stored.
        /// </summary>
        public static string FormatDateTime(DateTime value)
        {
            return value.ToString(DateTimeFormat, CultureInfo.InvariantCulture);
        }

        public static DateTime ParseDateTime(string text)
        {
            DateTime result;
            if (DateTime.TryParseExact(text.Trim(), DateTimeFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
                return result;
            return DateTime.Parse(text, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Value to bind for a parameter: Guids and dates as their stored text, booleans and
        /// enums as integers.
        /// </summary>
        public static object ToSqliteValue(object value)
        {
            if (value == null || value is DBNull)
                return DBNull.Value;
            if (value is Enum)
                return Convert.ToInt64(value, CultureInfo.InvariantCulture);
            if (value is string || value is byte[] || value is long || value is double)
                return value;
            if (value is Guid)
                return ((Guid)value).ToString("D");
            if (value is DateTime)
                return FormatDateTime((DateTime)value);
            if (value is bool)
                return (bool)value ? 1L : 0L;
            if (value is char)
                return value.ToString();
            if (value is int || value is short || value is byte || value is sbyte || value is ushort || value is uint)
                return Convert.ToInt64(value, CultureInfo.InvariantCulture);
            if (value is ulong)
                return unchecked((long)(ulong)value);
            // Decimal parameters are bound as SQLite doubles in this stub, so only about 15 to 17
            // significant digits survive, unlike SQL Server Compact's numeric, which keeps up to
            // 38 exact digits.
            if (value is decimal || value is float)
                return Convert.ToDouble(value, CultureInfo.InvariantCulture);
            if (value is TimeSpan)
                return ((TimeSpan)value).Ticks;
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Converts what SQLite gave back to the .NET type of the column. With no known type an
        /// integer that fits reads as int, as SQL CE's integer expressions do.
        /// </summary>
        public static object FromSqliteValue(object value, Type target)
        {
            if (value == null || value is DBNull)
                return DBNull.Value;
            if (target == null)
            {
                if (value is long && (long)value >= Int32.MinValue && (long)value <= Int32.MaxValue)
                    return (int)(long)value;
                return value;
            }
            if (target.IsInstanceOfType(value))
                return value;
            if (target == typeof(string))
            {
                if (value is DateTime)
                    return FormatDateTime((DateTime)value);
                if (value is byte[])
                    return Encoding.UTF8.GetString((byte[])value);
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            if (target == typeof(Guid))
            {
                byte[] bytes = value as byte[];
                if (bytes != null && bytes.Length == 16)
                    return new Guid(bytes);
                return new Guid(Convert.ToString(value, CultureInfo.InvariantCulture));
            }
            if (target == typeof(DateTime))
            {
                string text = value as string;
                if (text != null)
                    return ParseDateTime(text);
                return Convert.ToDateTime(value, CultureInfo.InvariantCulture);
            }
            if (target == typeof(bool))
            {
                string text = value as string;
                if (text != null)
                {
                    long number;
                    if (Int64.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
                        return number != 0;
                    return Boolean.Parse(text);
                }
                return Convert.ToDouble(value, CultureInfo.InvariantCulture) != 0;
            }
            if (target == typeof(byte[]))
            {
                string text = Convert.ToString(value, CultureInfo.InvariantCulture);
                return Encoding.UTF8.GetBytes(text);
            }
            if (value is bool)
                value = (bool)value ? 1L : 0L;
            if ((value is double || value is float || value is decimal) &&
                (target == typeof(int) || target == typeof(long) || target == typeof(short) || target == typeof(byte)))
            {
                // SQL Server's integer arithmetic truncates, where Convert would round.
                value = Math.Truncate(Convert.ToDecimal(value, CultureInfo.InvariantCulture));
            }
            return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }
    }
}

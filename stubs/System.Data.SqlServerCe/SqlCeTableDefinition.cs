// Stand-in for Microsoft SQL Server Compact (System.Data.SqlServerCe): the columns and constraints
// of one table, read from a SQL CE CREATE TABLE (or from the SQLite CREATE TABLE this stand-in
// wrote earlier) and written out as a SQLite CREATE TABLE. ALTER TABLE forms that SQLite lacks
// change this model and rebuild the table from it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace System.Data.SqlServerCe
{
    internal sealed class SqlCeColumnDefinition
    {
        public string Name;
        /// <summary>SQL CE base type, lower case, for example "nvarchar".</summary>
        public string TypeName;
        /// <summary>Length or precision as written, for example "256", or null.</summary>
        public string TypeArgs;
        public bool NotNull;
        public bool Identity;
        /// <summary>
        /// Seed and Increment are read from IDENTITY (seed, increment), but ToSqlite never writes
        /// them out. The SQLite table always numbers rows by one, unlike SQL CE, which honours the
        /// declared increment.
        /// </summary>
        public long Seed = 1;
        public long Increment = 1;
        /// <summary>SQLite text of the default expression, or null.</summary>
        public string DefaultSql;
        public string DefaultName;

        public SqlCeColumnDefinition Clone()
        {
            return (SqlCeColumnDefinition)MemberwiseClone();
        }
    }

    internal sealed class SqlCeConstraintDefinition
    {
        public const string PrimaryKey = "PRIMARY KEY";
        public const string Unique = "UNIQUE";
        public const string ForeignKey = "FOREIGN KEY";
        public const string Check = "CHECK";

        public string Name;
        public string Kind;
        public List<string> Columns = new List<string>();
        public string RefTable;
        public List<string> RefColumns = new List<string>();
        /// <summary>ON DELETE / ON UPDATE actions of a foreign key, as written.</summary>
        public string Actions;
        public string CheckSql;

        public SqlCeConstraintDefinition Clone()
        {
            var copy = (SqlCeConstraintDefinition)MemberwiseClone();
            copy.Columns = new List<string>(Columns);
            copy.RefColumns = new List<string>(RefColumns);
            return copy;
        }

        public bool Uses(string column)
        {
            return Columns.Exists(c => String.Equals(c, column, StringComparison.OrdinalIgnoreCase));
        }
    }

    internal sealed class SqlCeTableDefinition
    {
        public string Name;
        public List<SqlCeColumnDefinition> Columns = new List<SqlCeColumnDefinition>();
        public List<SqlCeConstraintDefinition> Constraints = new List<SqlCeConstraintDefinition>();

        private static readonly string[] ColumnClauseWords =
        {
            "CONSTRAINT", "NOT", "NULL", "DEFAULT", "IDENTITY", "PRIMARY", "UNIQUE", "REFERENCES",
            "FOREIGN", "COLLATE", "ROWGUIDCOL", "CHECK", "AUTOINCREMENT"
        };

        private static readonly string[] ActionWords =
        {
            "ON", "DELETE", "UPDATE", "NO", "ACTION", "CASCADE", "SET", "NULL", "DEFAULT", "RESTRICT"
        };

        public SqlCeTableDefinition Clone()
        {
            var copy = new SqlCeTableDefinition();
            copy.Name = Name;
            copy.Columns = Columns.ConvertAll(c => c.Clone());
            copy.Constraints = Constraints.ConvertAll(c => c.Clone());
            return copy;
        }

        public SqlCeColumnDefinition FindColumn(string name)
        {
            return Columns.Find(c => String.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        public SqlCeColumnDefinition IdentityColumn
        {
            get { return Columns.Find(c => c.Identity); }
        }

        public SqlCeConstraintDefinition PrimaryKeyConstraint
        {
            get { return Constraints.Find(c => c.Kind == SqlCeConstraintDefinition.PrimaryKey); }
        }

        /// <summary>
        /// Reads "name ( elements )" from nodes, starting at the table name; nodes before it
        /// (CREATE TABLE) are skipped by the caller.
        /// </summary>
        public static SqlCeTableDefinition Parse(List<SqlNode> nodes, int start)
        {
            var table = new SqlCeTableDefinition();
            int i = start;
            table.Name = ReadObjectName(nodes, ref i);
            if (i >= nodes.Count || !nodes[i].IsParens)
                throw SqlText.ParseError("Token in error = " + (i < nodes.Count ? SqlText.Emit(nodes.GetRange(i, 1)) : "end of statement"));
            foreach (List<SqlNode> element in SqlText.Split(nodes[i].Children, ","))
            {
                if (element.Count == 0)
                    continue;
                if (IsConstraintStart(element[0]))
                    table.Constraints.Add(ParseConstraint(element, 0));
                else
                    table.ParseColumn(element);
            }
            return table;
        }

        /// <summary>Reads a possibly qualified object name and returns its last part.</summary>
        public static string ReadObjectName(List<SqlNode> nodes, ref int i)
        {
            string name = SqlText.NameOf(i < nodes.Count ? nodes[i] : null);
            i++;
            while (i + 1 < nodes.Count && nodes[i].IsSymbol(".") && nodes[i + 1].IsName)
            {
                name = nodes[i + 1].Token.Value;
                i += 2;
            }
            return name;
        }

        public static bool IsConstraintStart(SqlNode node)
        {
            return node.IsWord("CONSTRAINT") || node.IsWord("PRIMARY") || node.IsWord("UNIQUE") ||
                   node.IsWord("FOREIGN") || node.IsWord("CHECK");
        }

        private static bool IsClauseWord(SqlNode node)
        {
            foreach (string word in ColumnClauseWords)
            {
                if (node.IsWord(word))
                    return true;
            }
            return false;
        }

        /// <summary>Reads a column definition and the constraints written inline with it.</summary>
        public SqlCeColumnDefinition ParseColumn(List<SqlNode> element)
        {
            var column = new SqlCeColumnDefinition();
            column.Name = SqlText.NameOf(element[0]);
            int i = 1;
            var typeName = new StringBuilder();
            while (i < element.Count && element[i].IsName && !IsClauseWord(element[i]))
            {
                if (typeName.Length > 0)
                    typeName.Append(' ');
                typeName.Append(element[i].Token.Value);
                i++;
            }
            if (typeName.Length == 0)
                throw SqlText.ParseError("Data type expected for column " + column.Name);
            column.TypeName = SqlCeTypes.BaseName(typeName.ToString());
            if (i < element.Count && element[i].IsParens)
            {
                column.TypeArgs = SqlText.Emit(element[i].Children);
                i++;
            }
            string pendingName = null;
            while (i < element.Count)
            {
                SqlNode node = element[i];
                if (node.IsWord("CONSTRAINT"))
                {
                    pendingName = SqlText.NameOf(i + 1 < element.Count ? element[i + 1] : null);
                    i += 2;
                    continue;
                }
                if (node.IsWord("NOT") && i + 1 < element.Count && element[i + 1].IsWord("NULL"))
                {
                    column.NotNull = true;
                    i += 2;
                }
                else if (node.IsWord("NULL") || node.IsWord("ROWGUIDCOL"))
                {
                    i++;
                }
                else if (node.IsWord("IDENTITY"))
                {
                    column.Identity = true;
                    i++;
                    if (i < element.Count && element[i].IsParens)
                    {
                        ReadIdentityArgs(element[i].Children, column);
                        i++;
                    }
                }
                else if (node.IsWord("AUTOINCREMENT"))
                {
                    column.Identity = true;
                    i++;
                }
                else if (node.IsWord("DEFAULT"))
                {
                    i++;
                    var expression = new List<SqlNode>();
                    if (i < element.Count && (element[i].IsSymbol("-") || element[i].IsSymbol("+")))
                        expression.Add(element[i++]);
                    if (i < element.Count)
                        expression.Add(element[i++]);
                    if (i < element.Count && element[i].IsParens && expression[expression.Count - 1].IsName)
                        expression.Add(element[i++]);
                    column.DefaultSql = SqlCeDialect.RewriteConstantExpression(expression);
                    column.DefaultName = pendingName;
                }
                else if (node.IsWord("PRIMARY"))
                {
                    i += 2;
                    var key = new SqlCeConstraintDefinition();
                    key.Name = pendingName;
                    key.Kind = SqlCeConstraintDefinition.PrimaryKey;
                    key.Columns.Add(column.Name);
                    Constraints.Add(key);
                    while (i < element.Count && (element[i].IsWord("CLUSTERED") || element[i].IsWord("NONCLUSTERED") || element[i].IsWord("ASC") || element[i].IsWord("DESC")))
                        i++;
                }
                else if (node.IsWord("UNIQUE"))
                {
                    i++;
                    var unique = new SqlCeConstraintDefinition();
                    unique.Name = pendingName;
                    unique.Kind = SqlCeConstraintDefinition.Unique;
                    unique.Columns.Add(column.Name);
                    Constraints.Add(unique);
                    while (i < element.Count && (element[i].IsWord("CLUSTERED") || element[i].IsWord("NONCLUSTERED")))
                        i++;
                }
                else if (node.IsWord("FOREIGN"))
                {
                    i += 2;
                }
                else if (node.IsWord("REFERENCES"))
                {
                    var foreignKey = new SqlCeConstraintDefinition();
                    foreignKey.Name = pendingName;
                    foreignKey.Kind = SqlCeConstraintDefinition.ForeignKey;
                    foreignKey.Columns.Add(column.Name);
                    i = ReadReferences(element, i, foreignKey);
                    Constraints.Add(foreignKey);
                }
                else if (node.IsWord("COLLATE"))
                {
                    i += 2;
                }
                else if (node.IsWord("CHECK") && i + 1 < element.Count && element[i + 1].IsParens)
                {
                    var check = new SqlCeConstraintDefinition();
                    check.Name = pendingName;
                    check.Kind = SqlCeConstraintDefinition.Check;
                    check.CheckSql = SqlCeDialect.RewriteConstantExpression(element[i + 1].Children);
                    Constraints.Add(check);
                    i += 2;
                }
                else
                {
                    throw SqlText.ParseError("Token in error = " + SqlText.Emit(element.GetRange(i, 1)));
                }
                pendingName = null;
            }
            Columns.Add(column);
            return column;
        }

        private static void ReadIdentityArgs(List<SqlNode> args, SqlCeColumnDefinition column)
        {
            List<List<SqlNode>> parts = SqlText.Split(args, ",");
            column.Seed = ReadInteger(parts[0]);
            column.Increment = parts.Count > 1 ? ReadInteger(parts[1]) : 1;
        }

        private static long ReadInteger(List<SqlNode> nodes)
        {
            long value;
            if (!Int64.TryParse(SqlText.Emit(nodes).Replace(" ", ""), NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
                throw SqlText.ParseError("Integer expected: " + SqlText.Emit(nodes));
            return value;
        }

        public static long ReadIdentitySeed(List<SqlNode> args)
        {
            var column = new SqlCeColumnDefinition();
            ReadIdentityArgs(args, column);
            return column.Seed;
        }

        /// <summary>Reads a table constraint; start points at CONSTRAINT or at the kind word.</summary>
        public static SqlCeConstraintDefinition ParseConstraint(List<SqlNode> element, int start)
        {
            var constraint = new SqlCeConstraintDefinition();
            int i = start;
            if (element[i].IsWord("CONSTRAINT"))
            {
                constraint.Name = SqlText.NameOf(i + 1 < element.Count ? element[i + 1] : null);
                i += 2;
            }
            if (i >= element.Count)
                throw SqlText.ParseError("Constraint kind expected");
            if (element[i].IsWord("PRIMARY") || element[i].IsWord("UNIQUE"))
            {
                constraint.Kind = element[i].IsWord("PRIMARY") ? SqlCeConstraintDefinition.PrimaryKey : SqlCeConstraintDefinition.Unique;
                i++;
                while (i < element.Count && !element[i].IsParens)
                    i++;
                if (i >= element.Count)
                    throw SqlText.ParseError("Column list expected");
                constraint.Columns = ReadNameList(element[i].Children);
            }
            else if (element[i].IsWord("FOREIGN"))
            {
                constraint.Kind = SqlCeConstraintDefinition.ForeignKey;
                i += 2;
                if (i >= element.Count || !element[i].IsParens)
                    throw SqlText.ParseError("Column list expected");
                constraint.Columns = ReadNameList(element[i].Children);
                i++;
                if (i >= element.Count || !element[i].IsWord("REFERENCES"))
                    throw SqlText.ParseError("REFERENCES expected");
                i = ReadReferences(element, i, constraint);
            }
            else if (element[i].IsWord("CHECK") && i + 1 < element.Count && element[i + 1].IsParens)
            {
                constraint.Kind = SqlCeConstraintDefinition.Check;
                constraint.CheckSql = SqlCeDialect.RewriteConstantExpression(element[i + 1].Children);
            }
            else
            {
                throw SqlText.ParseError("Token in error = " + SqlText.Emit(element.GetRange(i, 1)));
            }
            return constraint;
        }

        private static int ReadReferences(List<SqlNode> element, int i, SqlCeConstraintDefinition foreignKey)
        {
            i++;
            foreignKey.RefTable = ReadObjectName(element, ref i);
            if (i < element.Count && element[i].IsParens)
            {
                foreignKey.RefColumns = ReadNameList(element[i].Children);
                i++;
            }
            var actions = new List<SqlNode>();
            while (i < element.Count && Array.Exists(ActionWords, w => element[i].IsWord(w)))
                actions.Add(element[i++]);
            if (actions.Count > 0)
                foreignKey.Actions = SqlText.Emit(actions).ToUpperInvariant();
            return i;
        }

        private static List<string> ReadNameList(List<SqlNode> nodes)
        {
            var names = new List<string>();
            foreach (List<SqlNode> part in SqlText.Split(nodes, ","))
            {
                if (part.Count > 0)
                    names.Add(SqlText.NameOf(part[0]));
            }
            return names;
        }

        private static string NameList(List<string> names)
        {
            return String.Join(", ", names.ConvertAll(SqlText.Quote).ToArray());
        }

        /// <summary>
        /// SQLite CREATE TABLE for this table. The identity column becomes the table's
        /// INTEGER PRIMARY KEY AUTOINCREMENT, the only form in which SQLite numbers rows itself;
        /// a primary key on other columns of such a table is kept as a UNIQUE constraint.
        /// </summary>
        public string ToSqlite(string tableName)
        {
            SqlCeColumnDefinition identity = IdentityColumn;
            SqlCeConstraintDefinition identityKey = null;
            if (identity != null)
            {
                identityKey = Constraints.Find(c => c.Kind == SqlCeConstraintDefinition.PrimaryKey &&
                                                   c.Columns.Count == 1 && c.Uses(identity.Name));
            }
            var parts = new List<string>();
            foreach (SqlCeColumnDefinition column in Columns)
            {
                var text = new StringBuilder();
                text.Append(SqlText.Quote(column.Name));
                if (column == identity)
                {
                    // The identity column's own TypeName and TypeArgs are not written. Whether it
                    // was int or bigint in SQL CE terms is therefore not kept in the SQLite text.
                    text.Append(" INTEGER");
                    if (identityKey != null && identityKey.Name != null)
                        text.AppendFormat(" CONSTRAINT {0}", SqlText.Quote(identityKey.Name));
                    text.Append(" PRIMARY KEY AUTOINCREMENT NOT NULL");
                    parts.Add(text.ToString());
                    continue;
                }
                text.Append(' ');
                text.Append(column.TypeName);
                if (column.TypeArgs != null)
                    text.AppendFormat("({0})", column.TypeArgs);
                bool inKey = Constraints.Exists(c => c.Kind == SqlCeConstraintDefinition.PrimaryKey && c.Uses(column.Name));
                if (column.NotNull || inKey)
                    text.Append(" NOT NULL");
                if (column.DefaultSql != null)
                {
                    if (column.DefaultName != null)
                        text.AppendFormat(" CONSTRAINT {0}", SqlText.Quote(column.DefaultName));
                    text.AppendFormat(" DEFAULT ({0})", column.DefaultSql);
                }
                if (SqlCeTypes.IsCaseInsensitive(column.TypeName))
                    text.Append(" COLLATE NOCASE");
                parts.Add(text.ToString());
            }
            foreach (SqlCeConstraintDefinition constraint in Constraints)
            {
                if (constraint == identityKey)
                    continue;
                var text = new StringBuilder();
                if (constraint.Name != null)
                    text.AppendFormat("CONSTRAINT {0} ", SqlText.Quote(constraint.Name));
                switch (constraint.Kind)
                {
                    case SqlCeConstraintDefinition.PrimaryKey:
                        text.AppendFormat("{0} ({1})", identity != null ? "UNIQUE" : "PRIMARY KEY", NameList(constraint.Columns));
                        break;
                    case SqlCeConstraintDefinition.Unique:
                        text.AppendFormat("UNIQUE ({0})", NameList(constraint.Columns));
                        break;
                    case SqlCeConstraintDefinition.ForeignKey:
                        text.AppendFormat("FOREIGN KEY ({0}) REFERENCES {1}", NameList(constraint.Columns), SqlText.Quote(constraint.RefTable));
                        if (constraint.RefColumns.Count > 0)
                            text.AppendFormat(" ({0})", NameList(constraint.RefColumns));
                        if (constraint.Actions != null)
                            text.AppendFormat(" {0}", constraint.Actions);
                        break;
                    default:
                        text.AppendFormat("CHECK ({0})", constraint.CheckSql);
                        break;
                }
                parts.Add(text.ToString());
            }
            return String.Format("CREATE TABLE {0} (\n  {1}\n)", SqlText.Quote(tableName), String.Join(",\n  ", parts.ToArray()));
        }
    }
}

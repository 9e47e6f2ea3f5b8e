// Stand-in for Microsoft SQL Server Compact (System.Data.SqlServerCe): translates the SQL CE
// dialect to SQLite by rule: [names], TOP -> LIMIT, OUTER APPLY -> scalar subqueries,
// @@IDENTITY, GETDATE(), NEWID(), CONVERT/CAST, ISNULL, LEN, CHARINDEX, SUBSTRING, '+' between
// strings -> '||', INSERT/DELETE without INTO/FROM,
// INFORMATION_SCHEMA.TABLES/COLUMNS, sp_rename, SET IDENTITY_INSERT and the CREATE/ALTER TABLE
// forms (those SQLite lacks are carried out by SqlCeSchemaEditor). It also works out the SQL CE
// type of computed result columns (COUNT(*) is int, SUM over bigint is bigint ...), so the reader
// can return them as SQL CE would.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace System.Data.SqlServerCe
{
    /// <summary>Name and SQL CE type of one result column of a query.</summary>
    internal sealed class SqlCeColumnHint
    {
        public string Name;
        public string Type;
        public bool IsStar;
    }

    /// <summary>One statement to run on SQLite, or a schema change carried out in code.</summary>
    internal sealed class SqlCeStatement
    {
        public string Sql;
        /// <summary>Parameter names (lower case, without '@') bound as @p0, @p1, ...</summary>
        public List<string> Parameters = new List<string>();
        public Action<SqlCeConnection> Action;
        public List<SqlCeColumnHint> Hints;
    }

    /// <summary>Columns of one table as SQLite reports them, with their SQL CE base types.</summary>
    internal sealed class SqlCeTableColumns
    {
        public List<string> Names = new List<string>();
        public Dictionary<string, string> Types = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public string Identity;
    }

    internal sealed class SqlCeDialect
    {
        private sealed class Source
        {
            public string Alias;
            public string Table;
            public bool InformationSchema;
            public List<SqlCeColumnHint> Derived;

            public bool Matches(string qualifier)
            {
                if (Alias != null)
                    return String.Equals(Alias, qualifier, StringComparison.OrdinalIgnoreCase);
                return String.Equals(Table, qualifier, StringComparison.OrdinalIgnoreCase);
            }
        }

        private sealed class Scope
        {
            public Scope Parent;
            public List<Source> Sources = new List<Source>();
        }

        private static readonly HashSet<string> Keywords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "SELECT", "FROM", "WHERE", "GROUP", "BY", "HAVING", "ORDER", "ASC", "DESC", "UNION", "ALL",
            "EXCEPT", "INTERSECT", "DISTINCT", "TOP", "AS", "ON", "JOIN", "INNER", "LEFT", "RIGHT", "FULL",
            "OUTER", "CROSS", "AND", "OR", "NOT", "IN", "IS", "NULL", "LIKE", "BETWEEN", "EXISTS", "WHEN",
            "THEN", "ELSE", "INSERT", "INTO", "VALUES", "UPDATE", "SET", "DELETE", "LIMIT", "ESCAPE",
            "COLLATE", "WITH", "OPTION", "FOR", "PERCENT", "TIES", "CASE", "END"
        };

        private static readonly string[] SelectListEnd =
        {
            "FROM", "INTO", "WHERE", "GROUP", "HAVING", "ORDER", "UNION", "EXCEPT", "INTERSECT", "LIMIT", "OPTION", "FOR"
        };

        private static readonly string[] FromClauseEnd =
        {
            "WHERE", "GROUP", "HAVING", "ORDER", "UNION", "EXCEPT", "INTERSECT", "LIMIT", "OPTION", "FOR"
        };

        private static readonly string[] JoinWords = { "INNER", "LEFT", "RIGHT", "FULL", "OUTER", "CROSS", "JOIN" };

        private const string InformationSchemaTables =
            "SELECT NULL AS TABLE_CATALOG, NULL AS TABLE_SCHEMA, name COLLATE NOCASE AS TABLE_NAME, 'TABLE' AS TABLE_TYPE " +
            "FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite!_%' ESCAPE '!' AND name NOT LIKE 'ce!_tmp!_%' ESCAPE '!'";

        /// <summary>
        /// This view has fewer columns than the INFORMATION_SCHEMA.COLUMNS of SQL CE, which also
        /// reports numeric precision, identity seed and other details. DATA_TYPE is read from the
        /// column type SQLite has declared.
        /// </summary>
        private const string InformationSchemaColumns =
            "SELECT NULL AS TABLE_CATALOG, NULL AS TABLE_SCHEMA, m.name COLLATE NOCASE AS TABLE_NAME, p.name COLLATE NOCASE AS COLUMN_NAME, " +
            "p.cid + 1 AS ORDINAL_POSITION, p.dflt_value AS COLUMN_DEFAULT, CASE WHEN p.\"notnull\" <> 0 OR p.pk <> 0 THEN 'NO' ELSE 'YES' END AS IS_NULLABLE, " +
            "CASE WHEN upper(p.type) = 'INTEGER' THEN 'int' WHEN instr(p.type, '(') > 0 THEN lower(trim(substr(p.type, 1, instr(p.type, '(') - 1))) ELSE lower(trim(p.type)) END AS DATA_TYPE, " +
            "CASE WHEN instr(p.type, '(') > 0 AND lower(p.type) LIKE '%char%' THEN CAST(substr(p.type, instr(p.type, '(') + 1) AS INTEGER) END AS CHARACTER_MAXIMUM_LENGTH " +
            "FROM sqlite_master AS m JOIN pragma_table_info(m.name) AS p " +
            "WHERE m.type = 'table' AND m.name NOT LIKE 'sqlite!_%' ESCAPE '!' AND m.name NOT LIKE 'ce!_tmp!_%' ESCAPE '!'";

        private readonly SqlCeConnection connection;
        private readonly SqlCeParameterCollection parameters;

        private SqlCeDialect(SqlCeConnection connection, SqlCeParameterCollection parameters)
        {
            this.connection = connection;
            this.parameters = parameters;
        }

        public static List<SqlCeStatement> Translate(string text, SqlCeConnection connection, SqlCeParameterCollection parameters)
        {
            var dialect = new SqlCeDialect(connection, parameters);
            var statements = new List<SqlCeStatement>();
            List<SqlNode> tree = SqlText.BuildTree(SqlText.Tokenize(text ?? String.Empty));
            // The text is split at ';' and each part becomes its own statement. SQL CE runs a
            // single statement per command.
            foreach (List<SqlNode> nodes in SqlText.Split(tree, ";"))
            {
                if (nodes.Count > 0)
                    statements.AddRange(dialect.TranslateStatement(nodes));
            }
            return statements;
        }

        /// <summary>
        /// SQLite text of an expression that needs no tables or parameters, such as a column
        /// default: GETDATE(), NEWID() and the like are rewritten.
        /// </summary>
        public static string RewriteConstantExpression(List<SqlNode> nodes)
        {
            var dialect = new SqlCeDialect(null, null);
            var copy = new List<SqlNode>(nodes);
            dialect.Rewrite(copy);
            return SqlText.Emit(copy);
        }

        private static string Canonical(string parameterName)
        {
            return parameterName.TrimStart('@').ToLowerInvariant();
        }

        private object ParameterValue(string variable)
        {
            if (parameters == null)
                return null;
            SqlCeParameter parameter = parameters.Find(Canonical(variable));
            return parameter == null ? null : parameter.Value;
        }

        private SqlCeTableColumns Columns(string table)
        {
            return connection == null ? null : connection.GetColumns(table);
        }

        private List<SqlCeStatement> TranslateStatement(List<SqlNode> nodes)
        {
            var result = new List<SqlCeStatement>();
            SqlNode first = nodes[0];
            if (first.IsWord("CREATE") && nodes.Count > 1 && nodes[1].IsWord("TABLE"))
            {
                result.AddRange(CreateTable(nodes));
                return result;
            }
            if (first.IsWord("CREATE"))
            {
                nodes.RemoveAll(n => n.IsWord("CLUSTERED") || n.IsWord("NONCLUSTERED"));
                result.Add(Finish(nodes, null));
                return result;
            }
            if (first.IsWord("ALTER") && nodes.Count > 1 && nodes[1].IsWord("TABLE"))
            {
                result.Add(AlterTable(nodes));
                return result;
            }
            if (first.IsWord("DROP") && nodes.Count > 2 && nodes[1].IsWord("INDEX"))
            {
                int i = 2;
                string index = SqlTableName(nodes, ref i);
                if (i + 1 < nodes.Count && nodes[i].IsWord("ON"))
                    index = SqlText.NameOf(nodes[2]);
                var drop = new SqlCeStatement();
                drop.Sql = "DROP INDEX " + SqlText.Quote(index);
                result.Add(drop);
                return result;
            }
            if (first.IsWord("SP_RENAME") || ((first.IsWord("EXEC") || first.IsWord("EXECUTE")) && nodes.Count > 1 && nodes[1].IsWord("SP_RENAME")))
            {
                result.Add(Rename(nodes, first.IsWord("SP_RENAME") ? 1 : 2));
                return result;
            }
            if (first.IsWord("SET"))
            {
                // SET IDENTITY_INSERT and the other session options: SQLite takes explicit
                // identity values at any time, so there is nothing to switch.
                result.Add(new SqlCeStatement());
                return result;
            }

            if (first.IsWord("INSERT"))
                FixInsert(nodes);
            else if (first.IsWord("DELETE") && nodes.Count > 1 && !nodes[1].IsWord("FROM"))
                nodes.Insert(1, SqlNode.Word("FROM"));

            List<SqlCeColumnHint> hints = null;
            Scope scope = Analyze(nodes, null);
            if (first.IsWord("SELECT"))
                hints = SelectItems(nodes, scope);
            RewriteApply(nodes);
            Rewrite(nodes);
            result.Add(Finish(nodes, hints));
            return result;
        }

        private static string SqlTableName(List<SqlNode> nodes, ref int i)
        {
            return SqlCeTableDefinition.ReadObjectName(nodes, ref i);
        }

        /// <summary>Renames parameters to @p0, @p1, ... and writes the SQLite text.</summary>
        private SqlCeStatement Finish(List<SqlNode> nodes, List<SqlCeColumnHint> hints)
        {
            var statement = new SqlCeStatement();
            statement.Hints = hints;
            NameParameters(nodes, statement.Parameters);
            statement.Sql = SqlText.Emit(nodes);
            return statement;
        }

        private static void NameParameters(List<SqlNode> nodes, List<string> names)
        {
            for (int i = 0; i < nodes.Count; i++)
            {
                SqlNode node = nodes[i];
                if (node.Kind != SqlNodeKind.Token)
                {
                    NameParameters(node.Children, names);
                    continue;
                }
                if (node.Token.Kind != SqlTokenKind.Variable || node.Token.Value.StartsWith("@@", StringComparison.Ordinal))
                    continue;
                string name = Canonical(node.Token.Value);
                int index = names.IndexOf(name);
                if (index < 0)
                {
                    index = names.Count;
                    names.Add(name);
                }
                nodes[i] = SqlNode.Raw("@p" + index.ToString(CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// INSERT t ... gets its INTO; an INSERT without a column list into a table with an
        /// identity column gets the list of the other columns, since SQL CE leaves the identity
        /// out of such a VALUES list.
        /// </summary>
        private void FixInsert(List<SqlNode> nodes)
        {
            int i = 1;
            if (i < nodes.Count && !nodes[i].IsWord("INTO"))
                nodes.Insert(i, SqlNode.Word("INTO"));
            i++;
            if (i >= nodes.Count)
                return;
            string table = SqlTableName(nodes, ref i);
            if (i >= nodes.Count)
                return;
            bool noColumnList = nodes[i].IsWord("VALUES") || nodes[i].IsWord("SELECT") ||
                                (nodes[i].IsParens && nodes[i].Children.Count > 0 && nodes[i].Children[0].IsWord("SELECT"));
            if (!noColumnList)
                return;
            SqlCeTableColumns columns = Columns(table);
            if (columns == null || columns.Identity == null)
                return;
            var list = new List<SqlNode>();
            foreach (string name in columns.Names)
            {
                if (String.Equals(name, columns.Identity, StringComparison.OrdinalIgnoreCase))
                    continue;
                if (list.Count > 0)
                    list.Add(SqlNode.Symbol(","));
                list.Add(SqlNode.Name(name));
            }
            nodes.Insert(i, new SqlNode(SqlNodeKind.Parens, list));
        }

        #region Schema statements

        private List<SqlCeStatement> CreateTable(List<SqlNode> nodes)
        {
            var result = new List<SqlCeStatement>();
            SqlCeTableDefinition table = SqlCeTableDefinition.Parse(nodes, 2);
            var create = new SqlCeStatement();
            create.Sql = table.ToSqlite(table.Name);
            result.Add(create);
            SqlCeColumnDefinition identity = table.IdentityColumn;
            if (identity != null && identity.Seed != 1)
            {
                var seed = new SqlCeStatement();
                long value = identity.Seed;
                string name = table.Name;
                seed.Action = c => SqlCeSchemaEditor.SetSequence(c, name, value - 1);
                result.Add(seed);
            }
            return result;
        }

        private SqlCeStatement AlterTable(List<SqlNode> nodes)
        {
            int i = 2;
            string table = SqlTableName(nodes, ref i);
            var statement = new SqlCeStatement();
            if (i >= nodes.Count)
                throw SqlText.ParseError("ALTER TABLE " + table);
            if (nodes[i].IsWord("ADD"))
            {
                i++;
                if (i < nodes.Count && nodes[i].IsWord("COLUMN"))
                    i++;
                var added = new SqlCeTableDefinition();
                foreach (List<SqlNode> part in SqlText.Split(nodes.GetRange(i, nodes.Count - i), ","))
                {
                    if (part.Count == 0)
                        continue;
                    if (SqlCeTableDefinition.IsConstraintStart(part[0]))
                        added.Constraints.Add(SqlCeTableDefinition.ParseConstraint(part, 0));
                    else
                        added.ParseColumn(part);
                }
                statement.Action = c => SqlCeSchemaEditor.Add(c, table, added);
            }
            else if (nodes[i].IsWord("DROP"))
            {
                i++;
                if (i < nodes.Count && nodes[i].IsWord("CONSTRAINT"))
                {
                    string name = SqlText.NameOf(i + 1 < nodes.Count ? nodes[i + 1] : null);
                    statement.Action = c => SqlCeSchemaEditor.DropConstraint(c, table, name);
                }
                else
                {
                    if (i < nodes.Count && nodes[i].IsWord("COLUMN"))
                        i++;
                    var names = new List<string>();
                    foreach (List<SqlNode> part in SqlText.Split(nodes.GetRange(i, nodes.Count - i), ","))
                    {
                        if (part.Count > 0)
                            names.Add(SqlText.NameOf(part[0]));
                    }
                    statement.Action = c => SqlCeSchemaEditor.DropColumns(c, table, names);
                }
            }
            else if (nodes[i].IsWord("ALTER") && i + 2 < nodes.Count && nodes[i + 1].IsWord("COLUMN"))
            {
                string column = SqlText.NameOf(nodes[i + 2]);
                i += 3;
                if (i < nodes.Count && nodes[i].IsWord("DROP") && i + 1 < nodes.Count && nodes[i + 1].IsWord("DEFAULT"))
                {
                    statement.Action = c => SqlCeSchemaEditor.SetDefault(c, table, column, null);
                }
                else if (i < nodes.Count && nodes[i].IsWord("SET") && i + 1 < nodes.Count && nodes[i + 1].IsWord("DEFAULT"))
                {
                    string defaultSql = RewriteConstantExpression(nodes.GetRange(i + 2, nodes.Count - i - 2));
                    statement.Action = c => SqlCeSchemaEditor.SetDefault(c, table, column, defaultSql);
                }
                else if (i < nodes.Count && nodes[i].IsWord("IDENTITY"))
                {
                    long seed = i + 1 < nodes.Count && nodes[i + 1].IsParens ? SqlCeTableDefinition.ReadIdentitySeed(nodes[i + 1].Children) : 1;
                    statement.Action = c => SqlCeSchemaEditor.SetIdentity(c, table, column, seed);
                }
                else
                {
                    var changed = new SqlCeTableDefinition();
                    var part = new List<SqlNode>();
                    part.Add(SqlNode.Name(column));
                    part.AddRange(nodes.GetRange(i, nodes.Count - i));
                    SqlCeColumnDefinition definition = changed.ParseColumn(part);
                    statement.Action = c => SqlCeSchemaEditor.ChangeType(c, table, definition);
                }
            }
            else
            {
                throw SqlText.ParseError("Token in error = " + SqlText.Emit(nodes.GetRange(i, 1)));
            }
            return statement;
        }

        private static SqlCeStatement Rename(List<SqlNode> nodes, int start)
        {
            var values = new List<string>();
            foreach (List<SqlNode> part in SqlText.Split(nodes.GetRange(start, nodes.Count - start), ","))
            {
                if (part.Count != 1 || !(part[0].IsKind(SqlTokenKind.Text) || part[0].IsName))
                    throw SqlText.ParseError("sp_rename expects names");
                values.Add(part[0].Token.Value);
            }
            if (values.Count < 2)
                throw SqlText.ParseError("sp_rename expects two names");
            var statement = new SqlCeStatement();
            string kind = values.Count > 2 ? values[2] : "OBJECT";
            int dot = values[0].LastIndexOf('.');
            if (String.Equals(kind, "COLUMN", StringComparison.OrdinalIgnoreCase) && dot > 0)
            {
                statement.Sql = String.Format("ALTER TABLE {0} RENAME COLUMN {1} TO {2}",
                    SqlText.Quote(values[0].Substring(0, dot)), SqlText.Quote(values[0].Substring(dot + 1)), SqlText.Quote(values[1]));
            }
            else
            {
                statement.Sql = String.Format("ALTER TABLE {0} RENAME TO {1}", SqlText.Quote(values[0]), SqlText.Quote(values[1]));
            }
            return statement;
        }

        #endregion

        #region Analysis: scopes, types of expressions, string concatenation

        private static bool IsKeyword(SqlNode node)
        {
            return node.IsKind(SqlTokenKind.Word) && Keywords.Contains(node.Token.Value);
        }

        /// <summary>True when the node can end an operand, so a following + or - is binary.</summary>
        private static bool IsOperandEnd(SqlNode node)
        {
            if (node.Kind != SqlNodeKind.Token)
                return true;
            switch (node.Token.Kind)
            {
                case SqlTokenKind.Symbol:
                    return false;
                case SqlTokenKind.Word:
                    return !IsKeyword(node) || node.IsWord("NULL");
                default:
                    return true;
            }
        }

        /// <summary>Nodes that end an additive chain: commas, comparisons and keywords.</summary>
        private static bool IsChainBoundary(SqlNode node)
        {
            if (node.Kind != SqlNodeKind.Token)
                return false;
            if (node.Token.Kind == SqlTokenKind.Symbol)
            {
                string s = node.Token.Value;
                return s != "+" && s != "-" && s != "*" && s != "/" && s != "%" && s != "||" && s != ".";
            }
            return IsKeyword(node) && !node.IsWord("NULL");
        }

        private static bool HasOwnScope(List<SqlNode> level)
        {
            if (level.Count == 0)
                return false;
            if (level[0].IsWord("UPDATE") || level[0].IsWord("DELETE") || level[0].IsWord("INSERT"))
                return true;
            return SqlText.IndexOfWord(level, 0, "SELECT") >= 0;
        }

        /// <summary>
        /// Marks '+' between strings as concatenation in this level and the levels below it, and
        /// returns the scope of this level.
        /// </summary>
        private Scope Analyze(List<SqlNode> level, Scope parent)
        {
            Scope scope = HasOwnScope(level) ? BuildScope(level, parent) : parent;
            int chainStart = 0;
            for (int i = 0; i <= level.Count; i++)
            {
                if (i == level.Count || IsChainBoundary(level[i]))
                {
                    MarkConcatenation(level, chainStart, i, scope);
                    chainStart = i + 1;
                }
            }
            foreach (SqlNode node in level)
            {
                if (node.Kind != SqlNodeKind.Token)
                    Analyze(node.Children, scope);
            }
            return scope;
        }

        private void MarkConcatenation(List<SqlNode> level, int start, int end, Scope scope)
        {
            var operators = new List<SqlNode>();
            var terms = new List<List<SqlNode>>();
            var term = new List<SqlNode>();
            for (int i = start; i < end; i++)
            {
                SqlNode node = level[i];
                if ((node.IsSymbol("+") || node.IsSymbol("-")) && term.Count > 0 && IsOperandEnd(term[term.Count - 1]))
                {
                    operators.Add(node);
                    terms.Add(term);
                    term = new List<SqlNode>();
                    continue;
                }
                term.Add(node);
            }
            terms.Add(term);
            if (operators.Count == 0 || operators.Exists(o => o.IsSymbol("-")))
                return;
            if (!terms.Exists(t => SqlCeTypes.IsCharacter(InferType(t, scope))))
                return;
            foreach (SqlNode node in operators)
                node.Token = new SqlToken(SqlTokenKind.Symbol, "||");
        }

        private Scope BuildScope(List<SqlNode> level, Scope parent)
        {
            var scope = new Scope();
            scope.Parent = parent;
            int select = SqlText.IndexOfWord(level, 0, "SELECT");
            if (select < 0)
            {
                int i = 1;
                if (i < level.Count && (level[i].IsWord("FROM") || level[i].IsWord("INTO")))
                    i++;
                if (i < level.Count && level[i].IsName)
                {
                    var source = new Source();
                    source.Table = SqlTableName(level, ref i);
                    scope.Sources.Add(source);
                }
                return scope;
            }
            int from = SqlText.IndexOfWord(level, select + 1, "FROM");
            if (from < 0)
                return scope;
            int end = SqlText.IndexOfWord(level, from + 1, FromClauseEnd);
            if (end < 0)
                end = level.Count;
            int k = from + 1;
            while (k < end)
            {
                while (k < end && (level[k].IsSymbol(",") || Array.Exists(JoinWords, w => level[k].IsWord(w))))
                    k++;
                if (k >= end)
                    break;
                var source = new Source();
                if (level[k].IsParens)
                {
                    List<SqlNode> inner = level[k].Children;
                    if (inner.Count > 0 && inner[0].IsWord("SELECT"))
                        source.Derived = SelectItems(inner, BuildScope(inner, parent));
                    k++;
                }
                else if (level[k].IsName)
                {
                    string firstPart = level[k].Token.Value;
                    source.Table = SqlTableName(level, ref k);
                    source.InformationSchema = String.Equals(firstPart, "INFORMATION_SCHEMA", StringComparison.OrdinalIgnoreCase);
                }
                else
                {
                    k++;
                    continue;
                }
                if (k < end && level[k].IsWord("AS") && k + 1 < end)
                {
                    source.Alias = SqlText.NameOf(level[k + 1]);
                    k += 2;
                }
                else if (k < end && level[k].IsName && !IsKeyword(level[k]))
                {
                    source.Alias = level[k].Token.Value;
                    k++;
                }
                scope.Sources.Add(source);
                while (k < end && !level[k].IsSymbol(",") && !Array.Exists(JoinWords, w => level[k].IsWord(w)))
                    k++;
            }
            return scope;
        }

        /// <summary>Names and types of the select list of the SELECT in this level.</summary>
        private List<SqlCeColumnHint> SelectItems(List<SqlNode> level, Scope scope)
        {
            var hints = new List<SqlCeColumnHint>();
            int select = SqlText.IndexOfWord(level, 0, "SELECT");
            if (select < 0)
                return hints;
            int start = select + 1;
            if (start < level.Count && (level[start].IsWord("DISTINCT") || level[start].IsWord("ALL")))
                start++;
            if (start < level.Count && level[start].IsWord("TOP"))
            {
                start += 2;
                if (start < level.Count && level[start].IsWord("PERCENT"))
                    start++;
            }
            int end = SqlText.IndexOfWord(level, start, SelectListEnd);
            if (end < 0)
                end = level.Count;
            if (end < start)
                return hints;
            foreach (List<SqlNode> item in SqlText.Split(level.GetRange(start, end - start), ","))
            {
                var hint = new SqlCeColumnHint();
                int n = item.Count;
                if (n == 0)
                    continue;
                if (item[n - 1].IsSymbol("*"))
                {
                    hint.IsStar = true;
                    hints.Add(hint);
                    continue;
                }
                List<SqlNode> expression = item;
                if (n >= 3 && item[n - 2].IsWord("AS") && (item[n - 1].IsName || item[n - 1].IsKind(SqlTokenKind.Text)))
                {
                    hint.Name = item[n - 1].Token.Value;
                    expression = item.GetRange(0, n - 2);
                }
                else if (n >= 2 && item[n - 1].IsName && !IsKeyword(item[n - 1]) && IsOperandEnd(item[n - 2]))
                {
                    hint.Name = item[n - 1].Token.Value;
                    expression = item.GetRange(0, n - 1);
                }
                else if (n == 1 && item[0].IsName)
                {
                    hint.Name = item[0].Token.Value;
                }
                else if (n == 3 && item[0].IsName && item[1].IsSymbol(".") && item[2].IsName)
                {
                    hint.Name = item[2].Token.Value;
                }
                hint.Type = InferType(expression, scope);
                hints.Add(hint);
            }
            return hints;
        }

        private string ResolveColumn(Scope scope, string qualifier, string column)
        {
            for (Scope s = scope; s != null; s = s.Parent)
            {
                foreach (Source source in s.Sources)
                {
                    if (qualifier != null && !source.Matches(qualifier))
                        continue;
                    string type = TypeIn(source, column);
                    if (type != null)
                        return type;
                }
            }
            return null;
        }

        private string TypeIn(Source source, string column)
        {
            if (source.InformationSchema)
            {
                if (String.Equals(column, "ORDINAL_POSITION", StringComparison.OrdinalIgnoreCase) ||
                    String.Equals(column, "CHARACTER_MAXIMUM_LENGTH", StringComparison.OrdinalIgnoreCase))
                    return "int";
                return "nvarchar";
            }
            if (source.Derived != null)
            {
                SqlCeColumnHint hint = source.Derived.Find(h => String.Equals(h.Name, column, StringComparison.OrdinalIgnoreCase));
                return hint == null ? null : hint.Type;
            }
            SqlCeTableColumns columns = Columns(source.Table);
            string type;
            if (columns != null && columns.Types.TryGetValue(column, out type))
                return type;
            return null;
        }

        /// <summary>SQL CE type of an expression, or null when it cannot be told.</summary>
        private string InferType(List<SqlNode> expression, Scope scope)
        {
            if (expression.Count == 0)
                return null;
            var operands = new List<List<SqlNode>>();
            var operators = new List<string>();
            var current = new List<SqlNode>();
            foreach (SqlNode node in expression)
            {
                bool binary = node.Kind == SqlNodeKind.Token && node.Token.Kind == SqlTokenKind.Symbol &&
                              (node.Token.Value == "+" || node.Token.Value == "-" || node.Token.Value == "*" ||
                               node.Token.Value == "/" || node.Token.Value == "%" || node.Token.Value == "||") &&
                              current.Count > 0 && IsOperandEnd(current[current.Count - 1]);
                if (binary)
                {
                    operands.Add(current);
                    operators.Add(node.Token.Value);
                    current = new List<SqlNode>();
                    continue;
                }
                current.Add(node);
            }
            operands.Add(current);
            if (operands.Count == 1)
                return InferOperand(expression, scope);
            List<string> types = operands.ConvertAll(o => InferOperand(o, scope));
            if (operators.Contains("||"))
                return "nvarchar";
            if (operators.TrueForAll(o => o == "+") && types.Exists(SqlCeTypes.IsCharacter))
                return "nvarchar";
            string result = null;
            foreach (string type in types)
                result = SqlCeTypes.Wider(result, type);
            return result;
        }

        private string InferOperand(List<SqlNode> operand, Scope scope)
        {
            int n = operand.Count;
            if (n == 0)
                return null;
            if (n >= 2 && (operand[0].IsSymbol("-") || operand[0].IsSymbol("+") || operand[0].IsSymbol("~") ||
                           operand[0].IsWord("DISTINCT") || operand[0].IsWord("ALL")))
                return InferType(operand.GetRange(1, n - 1), scope);
            if (n == 1)
            {
                SqlNode node = operand[0];
                if (node.Kind == SqlNodeKind.Parens)
                {
                    List<SqlNode> inner = node.Children;
                    if (inner.Count > 0 && inner[0].IsWord("SELECT"))
                    {
                        List<SqlCeColumnHint> items = SelectItems(inner, BuildScope(inner, scope));
                        return items.Count > 0 ? items[0].Type : null;
                    }
                    return InferType(inner, scope);
                }
                if (node.Kind == SqlNodeKind.Case)
                    return CaseType(node.Children, scope);
                switch (node.Token.Kind)
                {
                    case SqlTokenKind.Number:
                        return NumberType(node.Token.Value);
                    case SqlTokenKind.Text:
                        return "nvarchar";
                    case SqlTokenKind.Binary:
                        return "varbinary";
                    case SqlTokenKind.Variable:
                        if (String.Equals(node.Token.Value, "@@IDENTITY", StringComparison.OrdinalIgnoreCase))
                            return "numeric";
                        if (node.Token.Value.StartsWith("@@", StringComparison.Ordinal))
                            return "int";
                        return SqlCeTypes.TypeOfValue(ParameterValue(node.Token.Value));
                    case SqlTokenKind.Word:
                    case SqlTokenKind.QuotedName:
                        if (node.IsWord("NULL"))
                            return null;
                        return ResolveColumn(scope, null, node.Token.Value);
                }
                return null;
            }
            if (n == 3 && operand[0].IsName && operand[1].IsSymbol(".") && operand[2].IsName)
                return ResolveColumn(scope, operand[0].Token.Value, operand[2].Token.Value);
            if (n == 2 && operand[0].IsKind(SqlTokenKind.Word) && operand[1].IsParens)
                return FunctionType(operand[0].Token.Value, operand[1].Children, scope);
            return null;
        }

        private static string NumberType(string text)
        {
            if (text.IndexOfAny(new[] { '.', 'e', 'E' }) >= 0)
                return "numeric";
            long value;
            if (!Int64.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
                return "numeric";
            return value <= Int32.MaxValue ? "int" : "bigint";
        }

        private string CaseType(List<SqlNode> children, Scope scope)
        {
            string result = null;
            for (int i = 0; i < children.Count; i++)
            {
                if (!children[i].IsWord("THEN") && !children[i].IsWord("ELSE"))
                    continue;
                int end = SqlText.IndexOfWord(children, i + 1, "WHEN", "ELSE");
                if (end < 0)
                    end = children.Count;
                result = SqlCeTypes.Wider(result, InferType(children.GetRange(i + 1, end - i - 1), scope));
            }
            return result;
        }

        private string FunctionType(string name, List<SqlNode> args, Scope scope)
        {
            List<List<SqlNode>> parts = SqlText.Split(args, ",");
            switch (name.ToLowerInvariant())
            {
                case "count":
                    return "int";
                case "count_big":
                    return "bigint";
                case "sum":
                case "avg":
                    return SqlCeTypes.SumType(InferType(parts[0], scope));
                case "min":
                case "max":
                case "abs":
                case "round":
                case "floor":
                case "ceiling":
                case "sign":
                    return InferType(parts[0], scope);
                case "coalesce":
                case "isnull":
                case "nullif":
                    string result = null;
                    foreach (List<SqlNode> part in parts)
                        result = SqlCeTypes.Wider(result, InferType(part, scope));
                    return result;
                case "convert":
                    return SqlCeTypes.BaseName(SqlText.Emit(parts[0]));
                case "cast":
                    int asIndex = SqlText.IndexOfWord(args, 0, "AS");
                    return asIndex < 0 ? null : SqlCeTypes.BaseName(SqlText.Emit(args.GetRange(asIndex + 1, args.Count - asIndex - 1)));
                case "getdate":
                case "getutcdate":
                case "dateadd":
                    return "datetime";
                case "newid":
                    return "uniqueidentifier";
                case "len":
                case "datalength":
                case "charindex":
                case "datediff":
                case "datepart":
                    return "int";
                case "substring":
                case "upper":
                case "lower":
                case "ltrim":
                case "rtrim":
                case "replace":
                case "left":
                case "right":
                case "str":
                case "nchar":
                case "char":
                case "replicate":
                case "space":
                    return "nvarchar";
            }
            return null;
        }

        #endregion

        #region Rewriting to SQLite

        /// <summary>Rewrites a level and the levels below it, in place.</summary>
        private void Rewrite(List<SqlNode> level)
        {
            foreach (SqlNode node in level)
            {
                if (node.Kind != SqlNodeKind.Token)
                    Rewrite(node.Children);
            }
            for (int i = 0; i < level.Count; i++)
            {
                SqlNode node = level[i];
                if (node.IsWord("INFORMATION_SCHEMA") && i + 2 < level.Count && level[i + 1].IsSymbol("."))
                {
                    string view = level[i + 2].IsName ? level[i + 2].Token.Value : null;
                    string sql = String.Equals(view, "TABLES", StringComparison.OrdinalIgnoreCase) ? InformationSchemaTables :
                                 String.Equals(view, "COLUMNS", StringComparison.OrdinalIgnoreCase) ? InformationSchemaColumns : null;
                    // Only TABLES and COLUMNS are known here, and any other view raises "table
                    // does not exist". SQL CE also offers views such as INDEXES and
                    // KEY_COLUMN_USAGE.
                    if (sql == null)
                        throw new SqlCeException(String.Format("The specified table does not exist. [ INFORMATION_SCHEMA.{0} ]", view), SqlCeException.SSCE_M_SCHEMA);
                    level.RemoveRange(i, 3);
                    var query = new List<SqlNode>();
                    query.Add(SqlNode.Raw(sql));
                    level.Insert(i, new SqlNode(SqlNodeKind.Parens, query));
                    continue;
                }
                if (node.IsKind(SqlTokenKind.Variable))
                {
                    if (String.Equals(node.Token.Value, "@@IDENTITY", StringComparison.OrdinalIgnoreCase))
                        level[i] = SqlNode.Raw("last_insert_rowid()");
                    else if (String.Equals(node.Token.Value, "@@ROWCOUNT", StringComparison.OrdinalIgnoreCase))
                        level[i] = SqlNode.Raw("changes()");
                    continue;
                }
                if (node.IsKind(SqlTokenKind.Word) && i + 1 < level.Count && level[i + 1].IsParens)
                    RewriteFunction(level, i);
            }
            RewriteTop(level);
        }

        private static void RewriteFunction(List<SqlNode> level, int i)
        {
            List<SqlNode> args = level[i + 1].Children;
            List<List<SqlNode>> parts = SqlText.Split(args, ",");
            // DATEADD, DATEDIFF and DATEPART get a type in FunctionType but have no case here.
            // They therefore reach SQLite unchanged, and SQLite has no such functions, whereas SQL
            // CE evaluates them.
            switch (level[i].Token.Value.ToLowerInvariant())
            {
                case "getdate":
                    ReplaceCall(level, i, SqlNode.Raw(SqlCeTypes.NowLocalSql));
                    break;
                case "getutcdate":
                    ReplaceCall(level, i, SqlNode.Raw(SqlCeTypes.NowUtcSql));
                    break;
                case "newid":
                    ReplaceCall(level, i, SqlNode.Raw(SqlCeTypes.NewGuidSql));
                    break;
                case "isnull":
                    level[i] = SqlNode.Word("ifnull");
                    break;
                case "substring":
                    level[i] = SqlNode.Word("substr");
                    break;
                case "len":
                    // LEN leaves out trailing blanks.
                    var trimmed = new List<SqlNode>();
                    trimmed.Add(SqlNode.Word("rtrim"));
                    trimmed.Add(level[i + 1]);
                    level[i] = SqlNode.Word("length");
                    level[i + 1] = new SqlNode(SqlNodeKind.Parens, trimmed);
                    break;
                case "charindex":
                    // CHARINDEX with a third argument, the start position, is passed on unchanged,
                    // and SQLite has no function of that name. SQL CE accepts the start position.
                    if (parts.Count == 2)
                    {
                        var swapped = new List<SqlNode>(parts[1]);
                        swapped.Add(SqlNode.Symbol(","));
                        swapped.AddRange(parts[0]);
                        level[i] = SqlNode.Word("instr");
                        level[i + 1] = new SqlNode(SqlNodeKind.Parens, swapped);
                    }
                    break;
                case "convert":
                    // A third CONVERT argument, the style, is dropped here. The value is cast
                    // without the formatting that SQL CE applies for a given style.
                    if (parts.Count >= 2)
                    {
                        var cast = new List<SqlNode>(parts[1]);
                        cast.Add(SqlNode.Word("AS"));
                        cast.Add(SqlNode.Raw(SqlCeTypes.SqliteCastType(SqlCeTypes.BaseName(SqlText.Emit(parts[0])))));
                        level[i] = SqlNode.Word("CAST");
                        level[i + 1] = new SqlNode(SqlNodeKind.Parens, cast);
                    }
                    break;
                case "cast":
                    int asIndex = SqlText.IndexOfWord(args, 0, "AS");
                    if (asIndex >= 0)
                    {
                        string type = SqlCeTypes.BaseName(SqlText.Emit(args.GetRange(asIndex + 1, args.Count - asIndex - 1)));
                        args.RemoveRange(asIndex + 1, args.Count - asIndex - 1);
                        args.Add(SqlNode.Raw(SqlCeTypes.SqliteCastType(type)));
                    }
                    break;
            }
        }

        private static void ReplaceCall(List<SqlNode> level, int i, SqlNode replacement)
        {
            level.RemoveAt(i + 1);
            level[i] = replacement;
        }

        /// <summary>
        /// OUTER APPLY (SELECT [TOP (1)] items FROM ...) AS [tN], which SQLite lacks (LINQ to SQL
        /// writes it for a FirstOrDefault inside a query), becomes one correlated scalar subquery
        /// per use of an item: [tN].[item] turns into (SELECT item FROM ... LIMIT 1), which is
        /// NULL where the APPLY found no row, and the APPLY itself is dropped. LINQ to SQL names
        /// its aliases [t0], [t1] ... once a statement, so the uses are found by name. Inner
        /// APPLYs go first.
        /// </summary>
        private static void RewriteApply(List<SqlNode> statement)
        {
            List<SqlNode> level;
            int i;
            while (FindApply(statement, out level, out i))
            {
                List<SqlNode> body = level[i + 2].Children;
                int end = i + 3;
                if (end < level.Count && level[end].IsWord("AS"))
                    end++;
                string alias = SqlText.NameOf(end < level.Count ? level[end] : null);
                level.RemoveRange(i, end + 1 - i);

                int start = 1;
                if (start < body.Count && body[start].IsWord("TOP"))
                    start += 2;
                int from = SqlText.IndexOfWord(body, start, "FROM");
                if (!body[0].IsWord("SELECT") || from < 0)
                    throw SqlText.ParseError("OUTER APPLY without SELECT ... FROM");
                var items = new Dictionary<string, List<SqlNode>>(StringComparer.OrdinalIgnoreCase);
                foreach (List<SqlNode> item in SqlText.Split(body.GetRange(start, from - start), ","))
                {
                    int n = item.Count;
                    bool named = n > 2 && item[n - 2].IsWord("AS");
                    items[SqlText.NameOf(item[n - 1])] = named ? item.GetRange(0, n - 2) : item;
                }
                ReplaceApplied(statement, alias, items, body.GetRange(from, body.Count - from));
            }
        }

        /// <summary>Finds an OUTER APPLY whose subquery holds no other.</summary>
        private static bool FindApply(List<SqlNode> nodes, out List<SqlNode> level, out int index)
        {
            for (int i = 0; i < nodes.Count; i++)
            {
                if (nodes[i].Kind != SqlNodeKind.Token && FindApply(nodes[i].Children, out level, out index))
                    return true;
                if (nodes[i].IsWord("OUTER") && i + 2 < nodes.Count && nodes[i + 1].IsWord("APPLY") && nodes[i + 2].IsParens)
                {
                    level = nodes;
                    index = i;
                    return true;
                }
            }
            level = null;
            index = -1;
            return false;
        }

        private static void ReplaceApplied(List<SqlNode> nodes, string alias, Dictionary<string, List<SqlNode>> items, List<SqlNode> rest)
        {
            for (int i = 0; i < nodes.Count; i++)
            {
                if (nodes[i].Kind != SqlNodeKind.Token)
                {
                    ReplaceApplied(nodes[i].Children, alias, items, rest);
                    continue;
                }
                if (!nodes[i].IsName || !String.Equals(nodes[i].Token.Value, alias, StringComparison.OrdinalIgnoreCase) ||
                    i + 2 >= nodes.Count || !nodes[i + 1].IsSymbol(".") || !nodes[i + 2].IsName)
                    continue;
                List<SqlNode> item;
                if (!items.TryGetValue(nodes[i + 2].Token.Value, out item))
                    throw SqlText.ParseError("The column name is not valid. [ Name = " + nodes[i + 2].Token.Value + " ]");
                var query = new List<SqlNode> { SqlNode.Word("SELECT") };
                query.AddRange(Copy(item));
                query.AddRange(Copy(rest));
                query.Add(SqlNode.Word("LIMIT"));
                query.Add(SqlNode.Raw("1"));
                nodes.RemoveRange(i, 3);
                nodes.Insert(i, new SqlNode(SqlNodeKind.Parens, query));
            }
        }

        private static List<SqlNode> Copy(List<SqlNode> nodes)
        {
            return nodes.ConvertAll(n => n.Kind == SqlNodeKind.Token ? new SqlNode(n.Token) : new SqlNode(n.Kind, Copy(n.Children)));
        }

        /// <summary>SELECT [DISTINCT] TOP n / TOP (n) ... becomes SELECT ... LIMIT n.</summary>
        private static void RewriteTop(List<SqlNode> level)
        {
            for (int i = 0; i < level.Count; i++)
            {
                if (!level[i].IsWord("SELECT"))
                    continue;
                int j = i + 1;
                if (j < level.Count && (level[j].IsWord("DISTINCT") || level[j].IsWord("ALL")))
                    j++;
                if (j + 1 >= level.Count || !level[j].IsWord("TOP"))
                    continue;
                SqlNode count = level[j + 1];
                level.RemoveRange(j, 2);
                if (j < level.Count && level[j].IsWord("PERCENT"))
                    throw new SqlCeException("TOP ... PERCENT is not supported.", SqlCeException.SSCE_M_QP_PARSEERROR);
                int end = SqlText.IndexOfWord(level, j, "UNION", "EXCEPT", "INTERSECT");
                if (end < 0)
                    end = level.Count;
                level.Insert(end, count);
                level.Insert(end, SqlNode.Word("LIMIT"));
            }
        }

        #endregion
    }
}

// Stand-in for Microsoft SQL Server Compact (System.Data.SqlServerCe): splits SQL CE statement
// text into tokens, and the tokens into a tree of parenthesised groups and CASE ... END blocks,
// which the dialect translator rewrites before the text goes to SQLite.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace System.Data.SqlServerCe
{
    internal enum SqlTokenKind
    {
        /// <summary>Keyword or plain name.</summary>
        Word,
        /// <summary>[name] or "name"; Value holds the name without quotes.</summary>
        QuotedName,
        /// <summary>@name or @@name.</summary>
        Variable,
        Number,
        /// <summary>String literal; Value holds the text without quotes.</summary>
        Text,
        /// <summary>0x... literal; Value holds the hex digits.</summary>
        Binary,
        /// <summary>Operator or punctuation.</summary>
        Symbol,
        /// <summary>SQLite text put in by the translator, written out as it is.</summary>
        Raw
    }

    internal sealed class SqlToken
    {
        public SqlTokenKind Kind;
        public string Value;

        public SqlToken(SqlTokenKind kind, string value)
        {
            Kind = kind;
            Value = value;
        }

        public bool IsWord(string word)
        {
            return Kind == SqlTokenKind.Word && String.Equals(Value, word, StringComparison.OrdinalIgnoreCase);
        }

        public bool IsSymbol(string symbol)
        {
            return Kind == SqlTokenKind.Symbol && Value == symbol;
        }

        public bool IsName
        {
            get { return Kind == SqlTokenKind.Word || Kind == SqlTokenKind.QuotedName; }
        }

        public string ToSqlite()
        {
            switch (Kind)
            {
                case SqlTokenKind.QuotedName:
                    return SqlText.Quote(Value);
                case SqlTokenKind.Text:
                    return "'" + Value.Replace("'", "''") + "'";
                case SqlTokenKind.Binary:
                    return "X'" + Value + "'";
                default:
                    return Value;
            }
        }
    }

    internal enum SqlNodeKind
    {
        Token,
        Parens,
        Case
    }

    /// <summary>
    /// One token, a parenthesised group (Children holds what is between the parentheses) or a
    /// CASE ... END block (Children holds what is between CASE and END).
    /// </summary>
    internal sealed class SqlNode
    {
        public SqlNodeKind Kind;
        public SqlToken Token;
        public List<SqlNode> Children;

        public SqlNode(SqlToken token)
        {
            Kind = SqlNodeKind.Token;
            Token = token;
        }

        public SqlNode(SqlNodeKind kind, List<SqlNode> children)
        {
            Kind = kind;
            Children = children;
        }

        public static SqlNode Raw(string text)
        {
            return new SqlNode(new SqlToken(SqlTokenKind.Raw, text));
        }

        public static SqlNode Word(string text)
        {
            return new SqlNode(new SqlToken(SqlTokenKind.Word, text));
        }

        public static SqlNode Name(string name)
        {
            return new SqlNode(new SqlToken(SqlTokenKind.QuotedName, name));
        }

        public static SqlNode Symbol(string text)
        {
            return new SqlNode(new SqlToken(SqlTokenKind.Symbol, text));
        }

        public bool IsWord(string word)
        {
            return Kind == SqlNodeKind.Token && Token.IsWord(word);
        }

        public bool IsSymbol(string symbol)
        {
            return Kind == SqlNodeKind.Token && Token.IsSymbol(symbol);
        }

        public bool IsName
        {
            get { return Kind == SqlNodeKind.Token && Token.IsName; }
        }

        public bool IsParens
        {
            get { return Kind == SqlNodeKind.Parens; }
        }

        public bool IsKind(SqlTokenKind kind)
        {
            return Kind == SqlNodeKind.Token && Token.Kind == kind;
        }
    }

    internal static class SqlText
    {
        public static string Quote(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }

        public static SqlCeException ParseError(string detail)
        {
            return new SqlCeException(String.Format("There was an error parsing the query. [ {0} ]", detail), SqlCeException.SSCE_M_QP_PARSEERROR);
        }

        public static List<SqlToken> Tokenize(string sql)
        {
            var tokens = new List<SqlToken>();
            int i = 0;
            int n = sql.Length;
            while (i < n)
            {
                char c = sql[i];
                if (Char.IsWhiteSpace(c))
                {
                    i++;
                    continue;
                }
                if (c == '-' && i + 1 < n && sql[i + 1] == '-')
                {
                    while (i < n && sql[i] != '\n')
                        i++;
                    continue;
                }
                if (c == '/' && i + 1 < n && sql[i + 1] == '*')
                {
                    int end = sql.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    i = end < 0 ? n : end + 2;
                    continue;
                }
                if ((c == 'N' || c == 'n') && i + 1 < n && sql[i + 1] == '\'')
                {
                    i++;
                    c = '\'';
                }
                if (c == '\'')
                {
                    tokens.Add(new SqlToken(SqlTokenKind.Text, ReadQuoted(sql, ref i, '\'', '\'')));
                    continue;
                }
                if (c == '[')
                {
                    tokens.Add(new SqlToken(SqlTokenKind.QuotedName, ReadQuoted(sql, ref i, '[', ']')));
                    continue;
                }
                // Backticks open a quoted name here just as double quotes do. SQL Server Compact
                // quotes names only with square brackets or double quotes, so a backtick is not a
                // name delimiter there.
                if (c == '"' || c == '`')
                {
                    tokens.Add(new SqlToken(SqlTokenKind.QuotedName, ReadQuoted(sql, ref i, c, c)));
                    continue;
                }
                if (c == '@')
                {
                    int start = i;
                    i++;
                    if (i < n && sql[i] == '@')
                        i++;
                    while (i < n && IsNameChar(sql[i]))
                        i++;
                    tokens.Add(new SqlToken(SqlTokenKind.Variable, sql.Substring(start, i - start)));
                    continue;
                }
                if (c == '0' && i + 1 < n && (sql[i + 1] == 'x' || sql[i + 1] == 'X'))
                {
                    int start = i + 2;
                    i = start;
                    while (i < n && Uri.IsHexDigit(sql[i]))
                        i++;
                    string hex = sql.Substring(start, i - start);
                    if (hex.Length % 2 == 1)
                        hex = "0" + hex;
                    tokens.Add(new SqlToken(SqlTokenKind.Binary, hex));
                    continue;
                }
                if (Char.IsDigit(c) || (c == '.' && i + 1 < n && Char.IsDigit(sql[i + 1])))
                {
                    int start = i;
                    while (i < n && (Char.IsDigit(sql[i]) || sql[i] == '.'))
                        i++;
                    if (i < n && (sql[i] == 'e' || sql[i] == 'E'))
                    {
                        int save = i;
                        i++;
                        if (i < n && (sql[i] == '+' || sql[i] == '-'))
                            i++;
                        if (i < n && Char.IsDigit(sql[i]))
                        {
                            while (i < n && Char.IsDigit(sql[i]))
                                i++;
                        }
                        else
                        {
                            i = save;
                        }
                    }
                    tokens.Add(new SqlToken(SqlTokenKind.Number, sql.Substring(start, i - start)));
                    continue;
                }
                if (Char.IsLetter(c) || c == '_' || c == '#')
                {
                    int start = i;
                    while (i < n && IsNameChar(sql[i]))
                        i++;
                    tokens.Add(new SqlToken(SqlTokenKind.Word, sql.Substring(start, i - start)));
                    continue;
                }
                if (i + 1 < n)
                {
                    string two = sql.Substring(i, 2);
                    if (two == "<>" || two == "!=" || two == "<=" || two == ">=" || two == "!<" || two == "!>" || two == "||")
                    {
                        tokens.Add(new SqlToken(SqlTokenKind.Symbol, two));
                        i += 2;
                        continue;
                    }
                }
                if ("(),.;+-*/%=<>&|^~".IndexOf(c) >= 0)
                {
                    tokens.Add(new SqlToken(SqlTokenKind.Symbol, c.ToString()));
                    i++;
                    continue;
                }
                // The offset in this message counts characters from the start of the whole
                // statement, and no line number is given. SQL Server Compact's parse error also
                // reports "Token line number" and counts the offset within that line.
                throw ParseError(String.Format("Token line offset = {0}, Token in error = {1}", i + 1, c));
            }
            return tokens;
        }

        private static bool IsNameChar(char c)
        {
            return Char.IsLetterOrDigit(c) || c == '_' || c == '#' || c == '$' || c == '@';
        }

        private static string ReadQuoted(string sql, ref int i, char open, char close)
        {
            var value = new StringBuilder();
            int start = i;
            i++;
            while (i < sql.Length)
            {
                char c = sql[i];
                if (c == close)
                {
                    if (i + 1 < sql.Length && sql[i + 1] == close)
                    {
                        value.Append(close);
                        i += 2;
                        continue;
                    }
                    i++;
                    return value.ToString();
                }
                value.Append(c);
                i++;
            }
            throw ParseError(String.Format("Token line offset = {0}, Token in error = {1}", start + 1, open));
        }

        public static List<SqlNode> BuildTree(List<SqlToken> tokens)
        {
            int i = 0;
            return Build(tokens, ref i, null);
        }

        private static List<SqlNode> Build(List<SqlToken> tokens, ref int i, string until)
        {
            var list = new List<SqlNode>();
            while (i < tokens.Count)
            {
                SqlToken token = tokens[i];
                if (until == ")" && token.IsSymbol(")"))
                {
                    i++;
                    return list;
                }
                if (until == "END" && token.IsWord("END"))
                {
                    i++;
                    return list;
                }
                i++;
                if (token.IsSymbol("("))
                {
                    list.Add(new SqlNode(SqlNodeKind.Parens, Build(tokens, ref i, ")")));
                }
                else if (token.IsWord("CASE"))
                {
                    list.Add(new SqlNode(SqlNodeKind.Case, Build(tokens, ref i, "END")));
                }
                else if (token.IsSymbol(")") || token.IsWord("END"))
                {
                    throw ParseError("Token in error = " + token.Value);
                }
                else
                {
                    list.Add(new SqlNode(token));
                }
            }
            if (until != null)
                throw ParseError(String.Format("Missing {0}", until));
            return list;
        }

        /// <summary>
        /// Splits a node list at each top-level occurrence of the symbol; empty pieces are kept.
        /// </summary>
        public static List<List<SqlNode>> Split(List<SqlNode> nodes, string symbol)
        {
            var result = new List<List<SqlNode>>();
            var current = new List<SqlNode>();
            foreach (SqlNode node in nodes)
            {
                if (node.IsSymbol(symbol))
                {
                    result.Add(current);
                    current = new List<SqlNode>();
                }
                else
                {
                    current.Add(node);
                }
            }
            result.Add(current);
            return result;
        }

        public static string NameOf(SqlNode node)
        {
            if (node == null || !node.IsName)
                throw ParseError("A name was expected");
            return node.Token.Value;
        }

        public static int IndexOfWord(List<SqlNode> nodes, int start, params string[] words)
        {
            for (int i = start; i < nodes.Count; i++)
            {
                foreach (string word in words)
                {
                    if (nodes[i].IsWord(word))
                        return i;
                }
            }
            return -1;
        }

        public static string Emit(List<SqlNode> nodes)
        {
            var builder = new StringBuilder();
            Emit(nodes, builder);
            return builder.ToString();
        }

        private static void Emit(List<SqlNode> nodes, StringBuilder builder)
        {
            foreach (SqlNode node in nodes)
            {
                switch (node.Kind)
                {
                    case SqlNodeKind.Parens:
                        Append(builder, "(");
                        Emit(node.Children, builder);
                        Append(builder, ")");
                        break;
                    case SqlNodeKind.Case:
                        Append(builder, "CASE");
                        Emit(node.Children, builder);
                        Append(builder, "END");
                        break;
                    default:
                        Append(builder, node.Token.ToSqlite());
                        break;
                }
            }
        }

        private static void Append(StringBuilder builder, string text)
        {
            if (builder.Length > 0)
            {
                char last = builder[builder.Length - 1];
                bool glue = last == '(' || last == '.' || text == ")" || text == "," || text == ".";
                if (!glue)
                    builder.Append(' ');
            }
            builder.Append(text);
        }

        public static string FormatNumber(long value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }
    }
}

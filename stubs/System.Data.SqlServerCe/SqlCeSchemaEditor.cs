// Stand-in for Microsoft SQL Server Compact (System.Data.SqlServerCe): carries out the ALTER TABLE
// forms that SQLite lacks (ADD/DROP CONSTRAINT, ALTER COLUMN type / DEFAULT / IDENTITY seed, and
// ADD/DROP COLUMN with SQL CE's rules) by rebuilding the table from its changed definition,
// inside a savepoint so a failure leaves the table as it was.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace System.Data.SqlServerCe
{
    internal static class SqlCeSchemaEditor
    {
        private const string TempPrefix = "ce_tmp_";

        public static SqlCeTableDefinition Load(SqlCeConnection connection, string table)
        {
            List<object[]> rows = connection.QueryRaw(
                "SELECT name, sql FROM sqlite_master WHERE type = 'table' AND name = @a0 COLLATE NOCASE", table);
            if (rows.Count == 0)
                throw new SqlCeException(String.Format("The specified table does not exist. [ {0} ]", table), SqlCeException.SSCE_M_SCHEMA);
            List<SqlNode> nodes = SqlText.BuildTree(SqlText.Tokenize((string)rows[0][1]));
            SqlCeTableDefinition definition = SqlCeTableDefinition.Parse(nodes, 2);
            definition.Name = (string)rows[0][0];
            return definition;
        }

        public static void Add(SqlCeConnection connection, string table, SqlCeTableDefinition added)
        {
            SqlCeTableDefinition current = Load(connection, table);
            SqlCeTableDefinition changed = current.Clone();
            foreach (SqlCeColumnDefinition column in added.Columns)
            {
                if (changed.FindColumn(column.Name) != null)
                    throw new SqlCeException(String.Format("The column name is not valid. [ Node name (if any) = ,Column name = {0} ]", column.Name), SqlCeException.SSCE_M_SCHEMA);
                if (column.Identity && changed.IdentityColumn != null)
                    throw new SqlCeException(String.Format("A table can have only one identity column. [ Table name = {0} ]", current.Name), SqlCeException.SSCE_M_SCHEMA);
                changed.Columns.Add(column);
            }
            foreach (SqlCeConstraintDefinition constraint in added.Constraints)
                AddConstraint(changed, constraint);
            Rebuild(connection, current, changed);
        }

        private static void AddConstraint(SqlCeTableDefinition table, SqlCeConstraintDefinition constraint)
        {
            foreach (string column in constraint.Columns)
            {
                if (table.FindColumn(column) == null)
                    throw new SqlCeException(String.Format("The column name is not valid. [ Node name (if any) = ,Column name = {0} ]", column), SqlCeException.SSCE_M_SCHEMA);
            }
            if (constraint.Name != null && table.Constraints.Exists(c => String.Equals(c.Name, constraint.Name, StringComparison.OrdinalIgnoreCase)))
                throw new SqlCeException(String.Format("The constraint already exists. [ Constraint name = {0} ]", constraint.Name), SqlCeException.SSCE_M_SCHEMA);
            if (constraint.Kind == SqlCeConstraintDefinition.PrimaryKey)
            {
                SqlCeConstraintDefinition key = table.PrimaryKeyConstraint;
                SqlCeColumnDefinition identity = table.IdentityColumn;
                // The unnamed key of an identity column is the one SQLite needs for its row
                // numbering; a key added by name takes its place.
                bool implicitKey = key != null && key.Name == null && identity != null && key.Columns.Count == 1 && key.Uses(identity.Name);
                if (key != null && !implicitKey)
                    throw new SqlCeException(String.Format("The table already has a primary key. [ Table name = {0} ]", table.Name), SqlCeException.SSCE_M_SCHEMA);
                if (key != null)
                    table.Constraints.Remove(key);
            }
            table.Constraints.Add(constraint);
        }

        public static void DropConstraint(SqlCeConnection connection, string table, string name)
        {
            SqlCeTableDefinition current = Load(connection, table);
            SqlCeTableDefinition changed = current.Clone();
            SqlCeConstraintDefinition constraint = changed.Constraints.Find(c => String.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
            if (constraint != null)
            {
                changed.Constraints.Remove(constraint);
            }
            else
            {
                SqlCeColumnDefinition column = changed.Columns.Find(c => String.Equals(c.DefaultName, name, StringComparison.OrdinalIgnoreCase));
                if (column == null)
                    throw new SqlCeException(String.Format("The constraint specified does not exist. [ Constraint name = {0} ]", name), SqlCeException.SSCE_M_SCHEMA);
                column.DefaultSql = null;
                column.DefaultName = null;
            }
            Rebuild(connection, current, changed);
        }

        public static void DropColumns(SqlCeConnection connection, string table, List<string> names)
        {
            SqlCeTableDefinition current = Load(connection, table);
            SqlCeTableDefinition changed = current.Clone();
            foreach (string name in names)
            {
                SqlCeColumnDefinition column = changed.FindColumn(name);
                if (column == null)
                    throw new SqlCeException(String.Format("The column name is not valid. [ Node name (if any) = ,Column name = {0} ]", name), SqlCeException.SSCE_M_SCHEMA);
                foreach (SqlCeConstraintDefinition constraint in changed.Constraints.ToArray())
                {
                    if (!constraint.Uses(name))
                        continue;
                    if (constraint.Name == null && column.Identity)
                    {
                        changed.Constraints.Remove(constraint);
                        continue;
                    }
                    throw new SqlCeException(String.Format("The column cannot be deleted because a constraint depends on it. [ Column name = {0}, Constraint name = {1} ]", name, constraint.Name), SqlCeException.SSCE_M_SCHEMA);
                }
                changed.Columns.Remove(column);
            }
            Rebuild(connection, current, changed);
        }

        /// <summary>Sets the default of a column; null drops it.</summary>
        public static void SetDefault(SqlCeConnection connection, string table, string columnName, string defaultSql)
        {
            SqlCeTableDefinition current = Load(connection, table);
            SqlCeTableDefinition changed = current.Clone();
            SqlCeColumnDefinition column = FindColumn(changed, columnName);
            column.DefaultSql = defaultSql;
            if (defaultSql == null)
                column.DefaultName = null;
            Rebuild(connection, current, changed);
        }

        public static void ChangeType(SqlCeConnection connection, string table, SqlCeColumnDefinition definition)
        {
            SqlCeTableDefinition current = Load(connection, table);
            SqlCeTableDefinition changed = current.Clone();
            SqlCeColumnDefinition column = FindColumn(changed, definition.Name);
            column.TypeName = definition.TypeName;
            column.TypeArgs = definition.TypeArgs;
            column.NotNull = definition.NotNull;
            if (definition.DefaultSql != null)
            {
                column.DefaultSql = definition.DefaultSql;
                column.DefaultName = definition.DefaultName;
            }
            Rebuild(connection, current, changed);
        }

        /// <summary>
        /// ALTER COLUMN ... IDENTITY (seed, increment): the next identity value becomes seed (or
        /// one above the largest key, if that is higher, as SQLite never reuses a key).
        /// </summary>
        public static void SetIdentity(SqlCeConnection connection, string table, string columnName, long seed)
        {
            // Only the seed reaches the table. The increment of the ALTER COLUMN ... IDENTITY
            // (seed, increment) form is not taken here, and SQLite's AUTOINCREMENT always steps by
            // one, whereas SQL CE numbers new rows by the declared increment.
            SqlCeTableDefinition current = Load(connection, table);
            SqlCeColumnDefinition column = FindColumn(current, columnName);
            if (!column.Identity)
            {
                if (current.IdentityColumn != null)
                    throw new SqlCeException(String.Format("A table can have only one identity column. [ Table name = {0} ]", current.Name), SqlCeException.SSCE_M_SCHEMA);
                SqlCeTableDefinition changed = current.Clone();
                FindColumn(changed, columnName).Identity = true;
                Rebuild(connection, current, changed);
            }
            SetSequence(connection, current.Name, seed - 1);
        }

        public static void SetSequence(SqlCeConnection connection, string table, long value)
        {
            connection.ExecuteRaw("DELETE FROM sqlite_sequence WHERE name = @a0 COLLATE NOCASE", table);
            connection.ExecuteRaw("INSERT INTO sqlite_sequence (name, seq) VALUES (@a0, @a1)", table, value);
        }

        private static bool HasSequenceTable(SqlCeConnection connection)
        {
            object count = connection.ScalarRaw("SELECT count(*) FROM sqlite_master WHERE type = 'table' AND name = 'sqlite_sequence'");
            return Convert.ToInt64(count, CultureInfo.InvariantCulture) > 0;
        }

        private static SqlCeColumnDefinition FindColumn(SqlCeTableDefinition table, string name)
        {
            SqlCeColumnDefinition column = table.FindColumn(name);
            if (column == null)
                throw new SqlCeException(String.Format("The column name is not valid. [ Node name (if any) = ,Column name = {0} ]", name), SqlCeException.SSCE_M_SCHEMA);
            return column;
        }

        /// <summary>
        /// Recreates the table from its changed definition and copies the rows of the columns
        /// both definitions have; indexes and the identity counter are carried over.
        /// </summary>
        public static void Rebuild(SqlCeConnection connection, SqlCeTableDefinition current, SqlCeTableDefinition changed)
        {
            string table = current.Name;
            string temp = TempPrefix + table;
            List<object[]> indexes = connection.QueryRaw(
                "SELECT name, sql FROM sqlite_master WHERE type = 'index' AND tbl_name = @a0 COLLATE NOCASE AND sql IS NOT NULL", table);
            foreach (SqlCeColumnDefinition column in current.Columns)
            {
                if (changed.FindColumn(column.Name) != null)
                    continue;
                foreach (object[] index in indexes)
                {
                    if (IndexUses((string)index[1], column.Name))
                        throw new SqlCeException(String.Format("The column cannot be deleted because an index depends on it. [ Column name = {0}, Index name = {1} ]", column.Name, index[0]), SqlCeException.SSCE_M_SCHEMA);
                }
            }
            object sequence = null;
            if (HasSequenceTable(connection))
                sequence = connection.ScalarRaw("SELECT seq FROM sqlite_sequence WHERE name = @a0 COLLATE NOCASE", table);
            var target = new List<string>();
            var source = new List<string>();
            foreach (SqlCeColumnDefinition column in changed.Columns)
            {
                SqlCeColumnDefinition old = current.FindColumn(column.Name);
                if (old == null)
                    continue;
                target.Add(SqlText.Quote(column.Name));
                source.Add(SqlText.Quote(old.Name));
            }
            connection.ExecuteRaw("SAVEPOINT ce_rebuild");
            try
            {
                connection.ExecuteRaw(changed.ToSqlite(temp));
                if (target.Count > 0)
                {
                    connection.ExecuteRaw(String.Format("INSERT INTO {0} ({1}) SELECT {2} FROM {3}",
                        SqlText.Quote(temp), String.Join(", ", target.ToArray()), String.Join(", ", source.ToArray()), SqlText.Quote(table)));
                }
                connection.ExecuteRaw("DROP TABLE " + SqlText.Quote(table));
                connection.ExecuteRaw(String.Format("ALTER TABLE {0} RENAME TO {1}", SqlText.Quote(temp), SqlText.Quote(changed.Name)));
                foreach (object[] index in indexes)
                    connection.ExecuteRaw((string)index[1]);
                // The counter is set only from the largest key and the earlier counter; the
                // column's Seed and Increment are not used. So an identity column added through
                // Add, or one kept by a rebuild, continues above the existing keys, starting at 1
                // on an empty table with no earlier counter, instead of at its declared seed as in
                // SQL CE.
                SqlCeColumnDefinition identity = changed.IdentityColumn;
                if (identity != null)
                {
                    object max = connection.ScalarRaw(String.Format("SELECT max({0}) FROM {1}", SqlText.Quote(identity.Name), SqlText.Quote(changed.Name)));
                    long next = max is DBNull || max == null ? 0 : Convert.ToInt64(max, CultureInfo.InvariantCulture);
                    if (sequence != null && !(sequence is DBNull))
                        next = Math.Max(next, Convert.ToInt64(sequence, CultureInfo.InvariantCulture));
                    SetSequence(connection, changed.Name, next);
                }
                connection.ExecuteRaw("RELEASE ce_rebuild");
            }
            catch
            {
                connection.ExecuteRaw("ROLLBACK TO ce_rebuild");
                connection.ExecuteRaw("RELEASE ce_rebuild");
                throw;
            }
        }

        private static bool IndexUses(string indexSql, string column)
        {
            List<SqlNode> nodes = SqlText.BuildTree(SqlText.Tokenize(indexSql));
            int on = SqlText.IndexOfWord(nodes, 0, "ON");
            for (int i = on + 1; on >= 0 && i < nodes.Count; i++)
            {
                if (!nodes[i].IsParens)
                    continue;
                foreach (List<SqlNode> part in SqlText.Split(nodes[i].Children, ","))
                {
                    if (part.Count > 0 && part[0].IsName && String.Equals(part[0].Token.Value, column, StringComparison.OrdinalIgnoreCase))
                        return true;
                }
                break;
            }
            return false;
        }
    }
}

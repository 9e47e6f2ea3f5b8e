/*
 * Shared base for the agent's table factories. It wraps a SyncCeEngine to build and run SQL Server
 * Compact commands, converts values between .NET and database form, and composes INSERT, UPDATE,
 * DELETE and SELECT statements for the table a subclass names through TableName. Public
 * convenience overloads open their own transaction through ExecuteInTransaction and pass it to a
 * protected overload that does the work, so a caller that already holds a transaction can chain
 * several steps on it. Rows become objects through the virtual FillInfo, which each subclass
 * overrides for its own type. Insert returns the new identity, read back with SELECT @@IDENTITY on
 * the same transaction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;
using System.Text;
using TalreRix.AgentBLL.DalFactories;
using TalreRix.RepositoryBLL.Utils;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.SharedLocalBLL.DALSerializable;

namespace TalreRix.AgentBLL.DAL.Factories
{
    public abstract class BaseDbFactory
    {
        /// <summary>
        /// Every command and transaction this factory uses is created or run through this engine.
        /// </summary>
        protected SyncCeEngine Engine;

        /// <summary>
        /// Every generic helper (Insert, Update, Delete, SelectFor) targets this table; the name is
        /// put into the SQL text directly, not passed as a parameter.
        /// </summary>
        protected abstract string TableName { get; }

        public BaseDbFactory(SyncCeEngine engine)
        {
            Engine = engine;
        }

        /// <summary>
        /// Null and DateTime.MinValue both become DBNull. DateTime.MinValue is also what
        /// ReadNullableDateTime returns for a NULL column, so a date that is read and written back
        /// stays NULL.
        /// </summary>
        protected object TryGetValueForSql(object value)
        {
            if (value == null)
                return DBNull.Value;

            if (value is DateTime && (DateTime)value == DateTime.MinValue)
                return DBNull.Value;

            return value;
        }

        protected bool GetBool(object value, bool defaultValue)
        {
            if (value is DBNull)
                return false;

            return Convert.ToBoolean(value);
        }

        /// <summary>
        /// A controller flagged IsNull, or one whose UTC value is at or below DateTime.MinValue,
        /// becomes DBNull; otherwise the UTC value is stored.
        /// </summary>
        protected object TryGetValueForSql(DateTimeController controller)
        {
            if (controller.IsNull)
                return DBNull.Value;

            if (controller.Utc <= DateTime.MinValue)
                return DBNull.Value;

            return controller.Utc;
        }

        protected IDbCommand CreateCommand(IDbTransaction transaction, string commandText)
        {
            return Engine.CreateCommand(transaction, commandText);
        }

        protected void ExecuteInTransaction(MethodWithTransaction method)
        {
            Engine.ExecuteInTransaction(method);
        }

        /// <summary>
        /// Creates a command on the given transaction, runs it through the engine and disposes it,
        /// returning the row count the engine reports.
        /// </summary>
        protected int TryExecuteNonQuery(IDbTransaction transaction, string commandText)
        {
            using (var cmd = CreateCommand(transaction, commandText))
            {
                return TryExecuteNonQuery(cmd);
            }
        }

        /// <summary>
        /// Splits on every ';' and runs each piece as its own command on the same transaction, so
        /// the script must not contain semicolons inside literals or object bodies. Empty pieces,
        /// such as the one after a trailing ';', are dropped.
        /// </summary>
        protected void TryExecuteScriptSetNonQuery(IDbTransaction transaction, string sqlScripts)
        {
            string[] scriptRows = sqlScripts.Split(new[] {';'}, StringSplitOptions.RemoveEmptyEntries);
            foreach (string s in scriptRows)
            {
                TryExecuteNonQuery(transaction, s);
            }
        }

        public IDataReader TryExecuteReader(IDbCommand command)
        {
            return Engine.TryExecuteReader(command);
        }

        /// <summary>
        /// The query's text becomes the command text, and its parameters are copied onto the
        /// command before it runs.
        /// </summary>
        protected int TryExecuteNonQuery(SqlCeTransaction transaction, SqlQueryPart query)
        {
            using (var cmd = CreateCommand(transaction, query.Text))
            {
                query.ApplyParametersToCmd(cmd);
                return TryExecuteNonQuery(cmd);
            }
        }

        protected int TryExecuteNonQuery(IDbCommand command)
        {
            return Engine.TryExecuteNonQuery(command);
        }

        /// <summary>
        /// On failure, the command text is added to the exception's Data under "CommandText", and
        /// each parameter value under its name plus "Param". The bare throw then rethrows with the
        /// original stack trace. Each parameter is cast to SqlCeParameter.
        /// </summary>
        protected object TryExecuteScalar(IDbCommand command)
        {
            try
            {
                return command.ExecuteScalar();
            }
            catch (Exception ex)
            {
                ex.Data.Add("CommandText", command.CommandText);
                foreach (SqlCeParameter p in command.Parameters)
                {
                    ex.Data.Add(p.ParameterName + "Param", p.Value);
                }

                throw;
            }
        }

        /// <summary>
        /// Renders an enum as numeric text for embedding in SQL, using GetHashCode, which for an
        /// int-based enum is its underlying value.
        /// </summary>
        public static string EnumToSqlString(Enum value)
        {
            return String.Format("{0}", value.GetHashCode());
        }

        /// <summary>
        /// Returns null for DBNull; any other value is converted with Convert.ToInt32.
        /// </summary>
        public static int? ReadNullableInt32(object value)
        {
            if (value is DBNull)
                return null;

            return Convert.ToInt32(value);
        }

        public static long? ReadNullableInt64(object value)
        {
            if (value is DBNull)
                return null;

            return Convert.ToInt64(value);
        }

        /// <summary>
        /// A missing value comes back as DateTime.MinValue rather than null, and TryGetValueForSql
        /// turns that back into DBNull on write.
        /// </summary>
        public static DateTime ReadNullableDateTime(object value)
        {
            if (value is DBNull || value == null)
                return DateTime.MinValue;

            return Convert.ToDateTime(value);
        }

        public static string ReadNullableString(object value)
        {
            if (value is DBNull)
                return null;

            return (string)value;
        }

        /// <summary>
        /// Builds a WHERE fragment on fieldName for a history range. The three rolling ranges
        /// compare with a single parameter set to the current UTC time minus 1, 7 or 30 days.
        /// CustomDay uses two parameters, named with the suffixes "1" and "2".
        /// </summary>
        protected SqlQueryPart GetConditionForRange(HistoryRange range, string fieldName)
        {
            string paramName = SqlQueryPart.GetParameterName(fieldName);
            SqlQueryPart query = new SqlQueryPart();

            switch (range.Type)
            {
                case HistoryRangeType.Last24Hours:
                    query.Text = string.Format("{0} >= @{1}", fieldName, paramName);
                    query.AddParameter(paramName, DateTime.UtcNow.AddDays(-1));
                    break;
                case HistoryRangeType.LastWeek:
                    query.Text = string.Format("{0} >= @{1}", fieldName, paramName);
                    query.AddParameter(paramName, DateTime.UtcNow.AddDays(-7));
                    break;
                case HistoryRangeType.LastMonth:
                    query.Text = string.Format("{0} >= @{1}", fieldName, paramName);
                    query.AddParameter(paramName, DateTime.UtcNow.AddDays(-30));
                    break;
                // Builds a half-open interval from local midnight of LocalDate to local midnight
                // of the next day, both converted to UTC. For example, field F with paramName p
                // gives "F >= @p1 AND F < @p2". The span is 24 hours except across a
                // daylight-saving change.
                case HistoryRangeType.CustomDay:
                    string paramNameFrom = paramName + "1";
                    string paramNameTo = paramName + "2";
                    query.Text = string.Format("{0} >= @{1} AND {0} < @{2}", fieldName, paramNameFrom, paramNameTo);
                    query.AddParameter(paramNameFrom, range.LocalDate.Date.ToUniversalTime());
                    query.AddParameter(paramNameTo, range.LocalDate.Date.AddDays(1).ToUniversalTime());
                    break;
                default:
                    // Any other range type throws, with its numeric code as the message.
                    throw new NotImplementedException(((int)range.Type).ToString());
            }
            return query;
        }

        protected int Update(
            string tableName,
            SqlQueryPart where,
            Dictionary<string, object> properties,
            IDbTransaction transaction)
        {
            int result;

            using (var cmd = CreateCommand(transaction, string.Empty))
            {
                SqlQueryPart whereCopy = where;
                string whereText = where.Text;
                var update = new StringBuilder();

                update.AppendFormat("UPDATE [{0}] SET\r\n", tableName);

                foreach (var kvp in properties)
                {
                    string paramName = SqlQueryPart.GetParameterName(kvp.Key);

                    whereCopy.AddParameter(paramName, kvp.Value);

                    update.AppendFormat("[{0}] = @{1},\r\n",
                        kvp.Key,
                        paramName);
                }

                // Drops the ",\r\n" after the last assignment; this assumes properties holds at
                // least one entry.
                update.Remove(update.Length - 3, 3);

                update.AppendFormat("\r\nWHERE {0}", whereText);

                cmd.CommandText = update.ToString();

                whereCopy.ApplyParametersToCmd(cmd);

                result = TryExecuteNonQuery(cmd);
            }

            return result;
        }

        public int Update(SqlQueryPart where,
            Dictionary<string, object> properties,
            IDbTransaction transaction)
        {
            return Update(TableName, where, properties, transaction);
        }

        /// <summary>
        /// A null or empty where omits the WHERE clause and deletes every row; otherwise the raw
        /// text is appended as it is, without parameters.
        /// </summary>
        public int Delete(string where, IDbTransaction transaction)
        {
            string condition = string.IsNullOrEmpty(where)
                ? string.Empty
                : string.Format("WHERE {0}", where);

            string text = string.Format("DELETE FROM [{0}] {1}",
                TableName,
                condition);

            using (var cmd = CreateCommand(transaction, text))
            {
                return TryExecuteNonQuery(cmd);
            }
        }

        /// <summary>
        /// Runs Delete on a transaction it opens itself; the count leaves the delegate through a
        /// captured local.
        /// </summary>
        public int Delete(string where)
        {
            int iDeletedCount = 0;
            ExecuteInTransaction(delegate(SqlCeTransaction transaction)
                                     {
                                         iDeletedCount = Delete(@where, transaction);
                                     });
            return iDeletedCount;
        }

        public int Delete(SqlQueryPart where)
        {
            int iDeletedCount = 0;
            ExecuteInTransaction(delegate(SqlCeTransaction transaction)
            {
                iDeletedCount = Delete(where, transaction);
            });
            return iDeletedCount;
        }

        /// <summary>
        /// Deletes with a parameterised condition. The where's parameters are applied only when it
        /// has text, and with no text every row in the table is deleted.
        /// </summary>
        protected int Delete(SqlQueryPart where, IDbTransaction transaction)
        {
            string text = string.Format("DELETE FROM [{0}]", TableName);
            if (where != null && !String.IsNullOrEmpty(where.Text))
            {
                text += "WHERE " + where.Text;
            }

            using (var cmd = CreateCommand(transaction, text))
            {
                if (where != null && !String.IsNullOrEmpty(where.Text))
                {
                    where.ApplyParametersToCmd(cmd);
                }
                return TryExecuteNonQuery(cmd);
            }
        }

        /// <summary>
        /// Joins revision ids with ", " for use in an IN list; an empty list gives an empty string.
        /// </summary>
        public static string GetRevisionIds(List<LocalRevisionInfo> revisions)
        {
            var ids = new string[revisions.Count];
            for (int i = 0; i < revisions.Count; i++)
            {
                ids[i] = revisions[i].Id.ToString();
            }
            return String.Join(", ", ids);
        }

        /// <summary>
        /// For example, {3, 5, 8} becomes "3, 5, 8". The trailing ", " is removed only when
        /// something was appended, so no ids give "".
        /// </summary>
        public static string IdsToString(IEnumerable<int> ids)
        {
            var builder = new StringBuilder();

            foreach (int iId in ids)
            {
                builder.Append(iId);
                builder.Append(", ");
            }

            if (builder.Length > 0)
            {
                builder.Remove(builder.Length - 2, 2);
            }

            return builder.ToString();
        }

        /// <summary>
        /// Works like IdsToString, but each Guid is wrapped in single quotes so the list can be
        /// compared against SQL string literals.
        /// </summary>
        public static string GuidsToString(IEnumerable<Guid> guids)
        {
            var builder = new StringBuilder();

            foreach (Guid guid in guids)
            {
                builder.AppendFormat("'{0}'", guid);
                builder.Append(", ");
            }

            if (builder.Length > 0)
            {
                builder.Remove(builder.Length - 2, 2);
            }

            return builder.ToString();
        }

        public void AddParameterWithValue(IDbCommand cmd, string parameterName, object parameterValue)
        {
            Engine.AddParameterWithValue(cmd, parameterName, parameterValue);
        }

        /// <summary>
        /// Runs the query on the transaction and returns each row's colName value converted to int,
        /// in reader order. It reads with the command's ExecuteReader rather than through the
        /// engine.
        /// </summary>
        protected List<int> GetIds(SqlCeTransaction transaction, SqlQueryPart query, string colName)
        {
            var ids = new List<int>();
            using (var cmd = CreateCommand(transaction, query.Text))
            {
                query.ApplyParametersToCmd(cmd);

                using (IDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        int id = Convert.ToInt32(reader[colName]);
                        ids.Add(id);
                    }
                }
            }
            return ids;
        }

        protected int Insert(IDbTransaction transaction, Dictionary<string, object> properties)
        {
            var builder = new StringBuilder();
            
            builder.AppendFormat("INSERT [{0}]\r\n(\r\n", TableName);

            foreach (KeyValuePair<string, object> pair in properties)
            {
                builder.AppendFormat("\t[{0}],\r\n", pair.Key);
            }

            // Removes the ",\r\n" after the last column; the VALUES list gets the same trim, so at
            // least one property is needed.
            builder.Remove(builder.Length - 3, 3);

            builder.Append("\r\n)\r\nVALUES\r\n(\r\n");

            foreach (KeyValuePair<string, object> pair in properties)
            {
                builder.AppendFormat("\t@{0},\r\n", pair.Key);
            }

            builder.Remove(builder.Length - 3, 3);

            builder.Append("\r\n)");
            using (IDbCommand cmd = CreateCommand(transaction, builder.ToString()))
            {
                foreach (KeyValuePair<string, object> pair in properties)
                {
                    AddParameterWithValue(cmd, "@" + pair.Key, pair.Value);
                }
                TryExecuteNonQuery(cmd);
            }

            // @@IDENTITY gives the last identity generated on this connection, so it has to run
            // right after the INSERT on the same transaction.
            using (IDbCommand cmd = CreateCommand(transaction, "SELECT @@IDENTITY"))
            {
                return Convert.ToInt32(TryExecuteScalar(cmd));
            }
        }

        /// <summary>
        /// Sets Status on the row with this Id. Ids of zero or below, which mark entries not yet
        /// inserted, are ignored without error.
        /// </summary>
        protected void MarkAs(int id, int status, IDbTransaction transaction)
        {
            if (id <= 0)
            {
                return;
            }

            var where = SqlQueryPart.CreateWhere("Id", id);

            var props = new Dictionary<string, object>();
            props.Add("Status", status.GetHashCode());

            Update(where, props, transaction);
        }

        /// <summary>
        /// Selects every column from TableName, adding TOP n when top is positive and a WHERE when
        /// where is non-null, and maps each row through FillInfo. The cast to T relies on the
        /// subclass's FillInfo returning that type.
        /// </summary>
        protected List<T> SelectFor<T>(int top, SqlQueryPart where, IDbTransaction transaction)
        {
            string topText = top > 0 ? " TOP " + top : String.Empty;
            string selectCmdText = String.Format("select{0} * from {1}",
                topText,
                TableName);
            if (where != null)
            {
                selectCmdText += String.Format(" WHERE {0}", where.Text);
            }

            List<T> list = new List<T>();
            using (IDbCommand cmd = CreateCommand(transaction, selectCmdText))
            {
                if (where != null)
                {
                    where.ApplyParametersToCmd(cmd);
                }
                using (IDataReader reader = TryExecuteReader(cmd))
                {
                    while (reader.Read())
                    {
                        T obj = (T)FillInfo(reader);
                        list.Add(obj);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Returns the first row of a TOP 1 select, or default(T) when nothing matches.
        /// </summary>
        protected T SelectOne<T>(SqlQueryPart where, IDbTransaction transaction)
        {
            List<T> list = SelectFor<T>(1, where, transaction);
            if (list != null && list.Count > 0)
            {
                return list[0];
            }

            return default(T);
        }

        /// <summary>
        /// Does the same lookup on a transaction it opens itself; the result leaves the delegate
        /// through a captured local.
        /// </summary>
        protected T SelectOne<T>(SqlQueryPart where)
        {
            T result = default(T);
            ExecuteInTransaction(delegate(SqlCeTransaction transaction)
            {
                result = SelectOne<T>(where, transaction);
            });
            return result;
        }

        /// <summary>
        /// Subclasses override this to build one entity from the current reader row. The base
        /// returns null, so without an override SelectFor yields null entries for reference types.
        /// </summary>
        protected virtual object FillInfo(IDataReader dataReader)
        {
            return null;
        }
    }
}

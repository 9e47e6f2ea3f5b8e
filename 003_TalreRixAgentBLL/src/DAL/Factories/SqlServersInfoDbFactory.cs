/*
 * Keeps SQL Server instance records in the SqlServers table of a SQL Server Compact database.
 * Login, password and the logins info are encrypted before they are written and decrypted when
 * rows are read back. Each public entry point opens a transaction through ExecuteInTransaction and
 * passes it to private helpers, so a lookup and the insert or update that follows run in the same
 * transaction. Adding a server normalizes its name and cuts any part after the last comma. It then
 * inserts a new row, rewrites and reactivates an inactive row, or reports that an active one
 * already exists. No method here deletes rows: deregistration sets Status to 0, and reads can
 * filter on Status = 1.
 */
namespace TalreRix.AgentBLL.DAL.Factories
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlServerCe;
    using Newtonsoft.Json;
    using TalreRix.SharedLocalBLL;
    using TalreRix.SharedLocalBLL.DAL;
    using static TalreRix.SharedLocalBLL.Crypting.SettingsCrypter;

    /// <summary>
    /// The sql servers info db factory.
    /// </summary>
    public class SqlServersInfoDbFactory : BaseDbFactory
    {
        /// <summary>
        /// The connection engine goes to the base class, which provides ExecuteInTransaction,
        /// CreateCommand and the generic Update used throughout this class.
        /// </summary>
        public SqlServersInfoDbFactory(SyncCeEngine connection): base(connection)
        {
        }

        #region Methods: Public

        /// <summary>
        /// The add sql servers info.
        /// </summary>
        /// <param name="sqlServer">The sql server info.</param>
        public string AddSqlServer(SqlServerInfo sqlServer)
        {
            // Stays empty unless the private AddSqlServer reports an active duplicate; the
            // reactivation branch below also leaves it empty.
            var sResult = string.Empty;
            this.ExecuteInTransaction(
                transaction =>
                {
                    // The name is rewritten on the caller's object, so after the call the caller
                    // holds the normalized name that was stored.
                    sqlServer.Name = InstanceNameWorker.GetProccessedLongInstanceName(sqlServer.Name);

                    // Everything from the last comma on is dropped, e.g. "HOST\SQL,1433" becomes
                    // "HOST\SQL"; a comma at index 0 is kept because ind must be positive.
                    var ind = sqlServer.Name.LastIndexOf(",");
                    if (ind > 0)
                    {
                        sqlServer.Name = sqlServer.Name.Substring(0, ind);
                    }

                    // check sql server existance
                    var prevSqlServer = this.GetSqlServerByName(sqlServer.Name, false, transaction);

                    // The lookup above used onlyActive false, so an inactive match comes to the
                    // else branch instead of being inserted a second time.
                    if(prevSqlServer == null)
                    {
                        sResult = this.AddSqlServer(sqlServer, transaction);
                    }
                    else
                    {
                        // An inactive match only has its Status switched back by Id, and its other
                        // columns keep their stored values; an active match is left alone and the
                        // result stays empty.
                        if (prevSqlServer.Status == CommonStatus.NotActive)
                        {
                            var param = new Dictionary<string, object>();
                            // GetHashCode on an int-based enum returns its underlying value, so
                            // the numeric code of Active is stored.
                            param.Add("Status", CommonStatus.Active.GetHashCode());
                            var where = new SqlQueryPart("Id = @Id");
                            where.AddParameter("Id", prevSqlServer.Id);
                            this.Update(where, param, transaction);
                        }
                    }
                });

            return sResult;
        }

        /// <summary>
        /// Change status of sql server
        /// </summary>
        /// <param name="id">The sql servers info.</param>
        /// <param name="status">The status to set.</param>
        /// <param name="transaction"> Current transaction</param>
        private int ChangeStatus(int id, CommonStatus status, SqlCeTransaction transaction)
        {
            var param = new Dictionary<string, object>();
            param.Add("Status", status.GetHashCode());
            var where = new SqlQueryPart("Id = @Id");
            where.AddParameter("Id", id);
            // Builds the same Id-keyed status change as the reactivation branch in the public
            // AddSqlServer and returns the int that the base Update yields.
            return this.Update(where, param, transaction);
        }

        /// <summary>
        /// The add sql servers info.
        /// </summary>
        /// <param name="server">The server info.</param>
        private string AddSqlServer(SqlServerInfo server, SqlCeTransaction transaction)
        {
            // find this instance in DB, -1 if it is not found
            var sqlQueryGetExistingSqlServer = @"SELECT Id, Status from SqlServers WHERE [Name] = @Name";

            // Stays -1 when no row has this Name, which sends the flow to Insert below.
            var id = -1;
            var status = CommonStatus.NotActive;

            using (IDbCommand command = this.CreateCommand(transaction, sqlQueryGetExistingSqlServer))
            {
                this.AddParameterWithValue(command, "@Name", server.Name);

                using (IDataReader reader = this.TryExecuteReader(command))
                {
                    // Only the first matching row is read; any further rows with the same Name are
                    // ignored.
                    if (reader.Read())
                    {
                        status = (CommonStatus)Convert.ToInt32(reader["Status"]);
                        id = Convert.ToInt32(reader["Id"]);
                    }
                }
            }

            // There are three outcomes: an active row returns a message, an inactive row is
            // overwritten with the new values and set active, and no row leads to a fresh insert.
            if (id > 0)
            {
                if (status == CommonStatus.Active)
                {
                    return string.Format("SQL server with name {0} already exists.", server.Name);
                }

                // The found Id is copied onto the caller's object, so RecreateSqlServer targets
                // that row and the caller gets the Id back.
                server.Id = id;
                this.RecreateSqlServer(server, transaction);
            }
            else
            {
                this.Insert(server, transaction);
            }

            // An empty string means success to the public AddSqlServer and to RegisterInstance.
            return string.Empty;
        }

        /// <summary>
        /// The insert.
        /// </summary>
        /// <param name="sqlServer">
        /// The sql server info.
        /// </param>
        private void Insert(SqlServerInfo sqlServer, SqlCeTransaction transaction)
        {
            // Status is written as the literal 1, the same value that the active-only filters in
            // this class test for.
            var sqlQuery = @"
insert into SqlServers
	([Status], [DateCreated], [Name], [DisplayName], [WinAuth], [Login], [Password], [InstanceName], [ServerLoginsInfo]) 
values
	(1, @DateCreated, @Name, @DisplayName, @WinAuth, @Login, @Password, @InstanceName, @ServerLoginsInfo)
";

            using (IDbCommand command = this.CreateCommand(transaction, sqlQuery))
            {
                this.AddParameterWithValue(command, "@DateCreated", DateTime.UtcNow);
                this.AddParameterWithValue(command, "@Name", sqlServer.Name);
                this.AddParameterWithValue(command, "@DisplayName", sqlServer.DisplayName);
                this.AddParameterWithValue(command, "@WinAuth", sqlServer.WinAuth);
                // Login and password are stored encrypted, and Select decrypts them again when it
                // reads the row.
                this.AddParameterWithValue(
                    command, 
                    "@Login",
                    this.TryGetValueForSql(StringEncrypter.EncryptValue(sqlServer.Login)));
                this.AddParameterWithValue(
                    command, 
                    "@Password", 
                    this.TryGetValueForSql(StringEncrypter.EncryptValue(sqlServer.Password)));
                // A null logins object is stored as DBNull. Otherwise its encrypted string is
                // stored, which Select decrypts and then deserializes from JSON.
                this.AddParameterWithValue(
                    command,
                    "@ServerLoginsInfo",
                    sqlServer.ServerLoginsInfo == null ? DBNull.Value
                                : this.TryGetValueForSql(sqlServer.ServerLoginsInfo.GetLoginsEncryptedString()));
              
                this.AddParameterWithValue(command, "@InstanceName", this.TryGetValueForSql(sqlServer.InstanceName));

                this.TryExecuteNonQuery(command);

                // The same command, still on the open transaction, is reused to read the identity
                // just generated, and that value is written back to sqlServer.Id.
                command.CommandText = "SELECT @@IDENTITY";
                sqlServer.Id = Convert.ToInt32(this.TryExecuteScalar(command));
            }
        }

        /// <summary>
        /// The Recreate Sql server.
        /// </summary>
        /// <param name="server">
        /// The server info.
        /// </param>
        private void RecreateSqlServer(SqlServerInfo server, SqlCeTransaction transaction)
        {
            // Sets Status back to 1 and overwrites the name, display, auth and credential columns;
            // ServerLoginsInfo is not in the statement, so its stored value stays as it was.
            var sqlQuery = @"
UPDATE [SqlServers]
SET
	[Status] = 1,
	[Name] = @Name,
	[DisplayName] = @DisplayName,
	[WinAuth] = @WinAuth,
	[Login] = @Login,
	[Password] = @Password,
	[InstanceName] = @InstanceName
WHERE
	Id = @Id
";

            using (IDbCommand command = this.CreateCommand(transaction, sqlQuery))
            {
                this.AddParameterWithValue(command, "@DateCreated", DateTime.UtcNow);
                this.AddParameterWithValue(command, "@Name", server.Name);
                this.AddParameterWithValue(command, "@DisplayName", server.DisplayName);
                this.AddParameterWithValue(command, "@WinAuth", server.WinAuth);
                this.AddParameterWithValue(
                    command, 
                    "@Login",
                    this.TryGetValueForSql(StringEncrypter.EncryptValue(server.Login)));
                this.AddParameterWithValue(
                    command,
                    "@Password",
                    this.TryGetValueForSql(StringEncrypter.EncryptValue(server.Password)));
                this.AddParameterWithValue(command, "@InstanceName", this.TryGetValueForSql(server.InstanceName));
                this.AddParameterWithValue(command, "@Id", server.Id);

                this.TryExecuteNonQuery(command);
            }
        }

        /// <summary>
        /// The update.
        /// </summary>
        /// <param name="server">
        /// The server.
        /// </param>
        public void Update(SqlServerInfo server)
        {
            this.ExecuteInTransaction(transaction =>
            {
                // Only the editable fields change here: Name, InstanceName and Status are left as
                // stored, so renames go through UpdateMachineName and status changes through the
                // other methods.
                var sqlQuery = @"UPDATE SqlServers SET [WinAuth] = @WinAuth, [DisplayName] = @DisplayName"
                              + ", [Login] = @Login, [ServerLoginsInfo] = @ServerLoginsInfo, [Password] = @Password WHERE Id = @Id";

                using (IDbCommand command = this.CreateCommand(transaction, sqlQuery))
                {
                    this.AddParameterWithValue(command, "@WinAuth", server.WinAuth);
                    this.AddParameterWithValue(command, "@DisplayName", server.DisplayName);
                    this.AddParameterWithValue(
                        command,
                        "@Login",
                        this.TryGetValueForSql(StringEncrypter.EncryptValue(server.Login)));

                    this.AddParameterWithValue(
                        command,
                        "@Password",
                        this.TryGetValueForSql(StringEncrypter.EncryptValue(server.Password)));

                    // Null logins info becomes DBNull in the same way as in Insert, so Select
                    // reads it back as null.
                    this.AddParameterWithValue(
                        command,
                        "@ServerLoginsInfo",
                        server.ServerLoginsInfo == null ? DBNull.Value
                            : this.TryGetValueForSql(server.ServerLoginsInfo.GetLoginsEncryptedString()));

                    this.AddParameterWithValue(command, "@Id", server.Id);

                    this.TryExecuteNonQuery(command);
                }
            });
        }

        /// <summary>
        /// The select.
        /// </summary>
        /// <param name="where">
        /// The where.
        /// </param>
        /// <param name="orderBy">
        /// The order by.
        /// </param>
        /// <returns>
        /// The System.Collections.Generic.List`1[T -> TalreRix.SharedLocalBLL.DAL.SqlServerInfo].
        /// </returns>
        private List<SqlServerInfo> Select(SqlCeTransaction transaction, string where, string orderBy)
        {
            // Empty arguments fall back to ordering by Id and to a condition that is always true,
            // so a call with both empty returns every row.
            var sOrderBy = string.IsNullOrEmpty(orderBy) ? "[Id]" : orderBy;
            var sWhere = string.IsNullOrEmpty(where) ? "1 = 1" : where;

            // where and orderBy are pasted into the SQL text as given, so callers must pass
            // finished, escaped fragments, as GetSqlServerByName does by doubling single quotes.
            var sqlQuery = string.Format(
                @"
SELECT
	[Id], [Status], [Name], [DisplayName], [WinAuth], [Login], [Password], [ServerLoginsInfo]
FROM [SqlServers]
WHERE
	{0}
ORDER BY
	{1}
",
                sWhere,
                sOrderBy);

            var lResult = new List<SqlServerInfo>();
            using (IDbCommand command = this.CreateCommand(transaction, sqlQuery))
            {
                using (IDataReader reader = this.TryExecuteReader(command))
                {
                    while (reader.Read())
                    {
                        // Status and WinAuth are converted back from their stored values, and
                        // encrypted columns are decrypted only when they are not DBNull, so
                        // missing credentials come back as null. InstanceName is not among the
                        // selected columns.
                        var sqlServerInfo = new SqlServerInfo
                        {
                            Id = Convert.ToInt32(reader["Id"]), 
                            Status = (CommonStatus)Convert.ToInt32(reader["Status"]), 
                            Name = Convert.ToString(reader["Name"]), 
                            DisplayName = Convert.ToString(reader["DisplayName"]), 
                            WinAuth = Convert.ToBoolean(reader["WinAuth"]), 
                            Login = reader["Login"] is DBNull ? null : StringEncrypter.DecryptValue((string)reader["Login"]), 
                            Password = reader["Password"] is DBNull ? null : StringEncrypter.DecryptValue((string)reader["Password"]),
                            ServerLoginsInfo = reader["ServerLoginsInfo"] is DBNull ? null : JsonConvert.DeserializeObject<ServerLoginInfo>(StringEncrypter.DecryptValue((string)reader["ServerLoginsInfo"]))
                        };

                        lResult.Add(sqlServerInfo);
                    }
                }
            }

            return lResult;
        }

        /// <summary>
        /// Overwrites only the Name column of the row with sqlServer.Id; the passed object itself
        /// keeps its old Name.
        /// </summary>
        internal void UpdateMachineName(SqlServerInfo sqlServer, string newSqlServerFullName)
        {
            this.ExecuteInTransaction(transaction =>
            {
                var sqlQuery = @"UPDATE SqlServers SET [Name] = @Name WHERE Id = @Id";

                using (IDbCommand command = this.CreateCommand(transaction, sqlQuery))
                {
                    this.AddParameterWithValue(command, "@Name", newSqlServerFullName);

                    this.AddParameterWithValue(command, "@Id", sqlServer.Id);

                    this.TryExecuteNonQuery(command);
                }
            });
        }

        /// <summary>
        /// The select servers.
        /// </summary>
        /// <param name="onlyActive">
        /// The only active.
        /// </param>
        /// <returns>
        /// The System.Collections.Generic.List`1[T -> TalreRix.SharedLocalBLL.DAL.SqlServerInfo].
        /// </returns>
        public List<SqlServerInfo> SelectAllSqlServers(bool onlyActive)
        {
            // Status 1 is the active code that Insert writes. An empty filter makes Select use its
            // always-true condition, and results are sorted by Name.
            var sWhere = onlyActive ? "[Status] = 1" : string.Empty;

            List<SqlServerInfo> items = null;
            this.ExecuteInTransaction(transaction =>
            {
                // items is set inside the callback, and the method returns whatever it holds once
                // ExecuteInTransaction returns.
                items = this.Select(transaction, sWhere, "[Name]");
            });

            return items;
        }

        /// <summary>
        /// The get sql servers info.
        /// </summary>
        /// <param name="id">
        /// The id.
        /// </param>
        /// <returns>
        /// The TalreRix.SharedLocalBLL.DAL.SqlServerInfo.
        /// </returns>
        public SqlServerInfo GetSqlServerWithId(int id)
        {
            // This overload returns active rows only.
            return this.GetSqlServerWithId(id, true);
        }

        /// <summary>
        /// The get sql servers info.
        /// </summary>
        /// <param name="id">
        /// The id.
        /// </param>
        /// <param name="onlyActive">
        /// The only Active.
        /// </param>
        /// <returns>
        /// The TalreRix.SharedLocalBLL.DAL.SqlServerInfo.
        /// </returns>
        public SqlServerInfo GetSqlServerWithId(int id, bool onlyActive)
        {
            // The int id is formatted straight into the filter, e.g. id 5 with onlyActive gives
            // "[Id] = 5 AND [Status] = 1".
            var sWhere = string.Format("[Id] = {0}", id);
            if (onlyActive)
            {
                sWhere += " AND [Status] = 1";
            }

            SqlServerInfo oSqlServer = null;
            this.ExecuteInTransaction(transaction =>
            {
                // SelectOne gives null when the row is missing or, with onlyActive, not active.
                oSqlServer = this.SelectOne(transaction, sWhere);
            });

            return oSqlServer;
        }

        public SqlServerInfo GetSqlServerByName(string fullname, bool onlyActive, SqlCeTransaction transaction)
        {
            // Applies the same last-comma cut as the public AddSqlServer, so names with and
            // without that suffix reach the same lookup.
            var ind = fullname.LastIndexOf(",");
            if (ind > 0)
            {
                fullname = fullname.Substring(0, ind);
            }

            // The lookup matches the InstanceName column against the instance part taken from the
            // full name, not the Name column. Quotes are doubled because the value sits inside a
            // SQL string literal, e.g. a'b becomes a''b; a null instance formats as an empty
            // literal.
            var instance = InstanceNameWorker.GetIstanceFromFullName(fullname);
            var safeInstance = instance == null ? null : instance.Replace("'", "''");

            string where;
            if(onlyActive)
            {
                where = string.Format("[InstanceName] = '{0}' AND [Status] = 1", safeInstance);
            }
            else
            {
                where = string.Format("[InstanceName] = '{0}'", safeInstance);
            }

            return this.SelectOne(transaction, where);
        }

        private SqlServerInfo SelectOne(SqlCeTransaction transaction, string where)
        {
            // Uses Select's default Id ordering, so with several matches the row with the lowest
            // Id is returned, and null when none match.
            var items = this.Select(transaction, where, string.Empty);

            if (items == null || items.Count == 0)
            {
                return null;
            }

            return items[0];
        }

        public SqlServerInfo RegisterInstance(LocalRevisionInfo revision, SqlCeTransaction transaction)
        {
            // Runs on the caller's transaction, and only an active row counts as already
            // registered.
            var sqlServer = this.GetSqlServerByName(revision.Instance, true, transaction);

            if (sqlServer == null)
            {
                // The new object has WinAuth set and empty credentials. The private AddSqlServer
                // inserts it or reactivates an inactive row with the same Name, and in both cases
                // writes the row Id onto it.
                sqlServer = new SqlServerInfo()
                {
                    Name = revision.Instance,
                    DisplayName = revision.Instance,
                    WinAuth = true,
                    Login = string.Empty,
                    Password = string.Empty
                };

                this.AddSqlServer(sqlServer, transaction);
            }

            return sqlServer;
        }

        public void DeleteRegistration(int sqlServerId)
        {
            // Deregistration is a soft delete: the row stays with Status 0, so active-only lookups
            // stop finding it while AddSqlServer can reactivate it later.
            var sSql = string.Format("update SqlServers set Status = 0 where Id = {0}", sqlServerId, CommonStatus.NotActive.GetHashCode());

            this.ExecuteInTransaction(
                (transaction) =>
                {
                    this.TryExecuteScriptSetNonQuery(transaction, sSql);
                });
        }

        #endregion

        #region Properties: Protected

        /// <summary>
        /// Gives the table name to the base class; the generic Update calls above pass no table of
        /// their own.
        /// </summary>
        protected override string TableName
        {
            get
            {
                return "SqlServers";
            }
        }

        #endregion
    }
}

/*
 * Stores and reads records of databases in a SQL Server Compact store, each tied to a server
 * instance by InstanceId and optionally linked to schedules through the DatabaseToSchedule table.
 * Public methods without a transaction parameter run their private worker inside
 * ExecuteInTransaction and pass the result out through a captured local. The overloads that take a
 * transaction let a caller combine several steps in one transaction. Every read goes through
 * SelectForServer or SelectForSchedule, which append a WHERE or ORDER BY fragment built by the
 * caller to a fixed query and map each row with ReadDbInfo. Writes go through Insert, which fills
 * in the generated Id, or through the base Update.
 */
using System;
using System.Collections.Generic;
using System.Data;
using TalreRix.SharedLocalBLL.DAL;
using System.Data.SqlServerCe;

namespace TalreRix.AgentBLL.DAL.Factories
{
    /// <summary>
    /// Фабрика создания объектов базы данных и работе с ними
    /// </summary>
    public class DatabaseDbFactory : BaseDbFactory
    {
        /// <summary>
        /// Конструктор фабрики базы данных
        /// </summary>
        public DatabaseDbFactory(SyncCeEngine connection) : base(connection) { }

        //Insert
        private void Insert(DatabaseInfo db, SqlCeTransaction transaction)
        {
            string sql = "insert into [Databases]([InstanceId], [Name], SkipUploadRevisionType) values (@InstanceId, @Name, @SkipUploadRevisionType)";
            using (IDbCommand cmd = CreateCommand(transaction, sql))
            {
                AddParameterWithValue(cmd, "@InstanceId", db.InstanceId);
                AddParameterWithValue(cmd, "@Name", db.Name);
                AddParameterWithValue(cmd, "@SkipUploadRevisionType",db.SkipUploadRevisionType);
                TryExecuteNonQuery(cmd);
                // The same command is reused on the same transaction, so @@IDENTITY returns the
                // identity generated by the insert just executed; that value overwrites db.Id, so
                // the caller's object carries its new key after the call.
                cmd.CommandText = "SELECT @@IDENTITY";
                db.Id = Convert.ToInt32(TryExecuteScalar(cmd));
            }
        }

        /// <summary>
        /// Добавить базу данных
        /// </summary>
        public void Insert(DatabaseInfo db)
        {
            ExecuteInTransaction(transaction =>
            {
                this.Insert(db, transaction);
            });
        }

        /// <summary>
        /// The column order and names here must match what ReadDbInfo reads by name, and the Id
        /// column is not qualified with a table alias.
        /// </summary>
        private string GetColumnList()
        {
            return "[Id], [InstanceId], [Name], SkipUploadRevisionType";
        }

        private List<DatabaseInfo> SelectForServer(string where, IDbTransaction transaction)
        {
            // The left join keeps databases with no schedule link, and DISTINCT returns a database
            // linked to several schedules only once.
            string sql = string.Format(@"
SELECT DISTINCT {0} FROM [Databases] [D]
left join [DatabaseToSchedule] [D2S] ON [D].Id = [D2S].DatabaseId
", GetColumnList());

            // The caller's fragment is appended as raw SQL after the join, so it must start with
            // WHERE or ORDER BY and must already escape any text it embeds.
            if (!string.IsNullOrEmpty(where))
                sql += " " + where;

            List<DatabaseInfo> lDbs = new List<DatabaseInfo>();
            using (IDbCommand cmd = CreateCommand(transaction, sql))
            {
                using (IDataReader reader = TryExecuteReader(cmd))
                {
                    while (reader.Read())
                    {
                        lDbs.Add(ReadDbInfo(reader));
                    }
                }
            }

            return lDbs;
        }

        private List<DatabaseInfo> SelectForSchedule(string where, SqlCeTransaction transaction)
        {
            // There is no DISTINCT here, so a database linked to a schedule through several link
            // rows appears once for each row.
            string sql = string.Format(@"
SELECT {0}
FROM [DatabaseToSchedule] d2s
left join [Databases] d on d.Id = d2s.DatabaseId", 
                GetColumnList());

            if (!string.IsNullOrEmpty(where))
                sql += " " + where;

            List<DatabaseInfo> dbs = new List<DatabaseInfo>();
            using (IDbCommand cmd = CreateCommand(transaction, sql))
            {
                using (IDataReader reader = TryExecuteReader(cmd))
                {
                    while (reader.Read())
                    {
                        dbs.Add(ReadDbInfo(reader));
                    }
                }
            }

            return dbs;
        }

        private DatabaseInfo ReadDbInfo(IDataReader reader)
        {
            // Each column is cast directly, so every selected column must hold a non-null value of
            // the expected type. SkipUploadRevisionType is read as a byte and then cast to the
            // flags enum.
            var oDBInfo = new DatabaseInfo()
            {
                Id = (int)reader["Id"],
                InstanceId = (int)reader["InstanceId"],
                Name = (string)reader["Name"],
                SkipUploadRevisionType = (RevBackupTypeFlags)Convert.ToByte(reader["SkipUploadRevisionType"])
            };

             return oDBInfo;
        }

        #region select все
        /// <summary>
        /// Получить список всех зарегистрированных баз данных
        /// </summary>
        public List<DatabaseInfo> SelectAll()
        {
            // The list is assigned inside the delegate and returned through this captured local.
            List<DatabaseInfo> dbs = null;
            ExecuteInTransaction(transaction =>
            {
                dbs = this.SelectForServer(string.Empty, transaction);
            });
            return dbs;
        }
        #endregion

        #region SelectForScheduleByGroupId
        /// <summary>
        /// Получить список зарегистрированных баз данных для группы
        /// </summary>
        public List<DatabaseInfo> SelectForScheduleByGroupId(int groupId, bool onlyNeedBackup)
        {
            List<DatabaseInfo> dbs = null;
            ExecuteInTransaction(transaction =>
            {
                dbs = this.SelectForScheduleByGroupId(groupId, onlyNeedBackup, transaction);
            });
            return dbs;
        }

        /// <summary>
        /// Получить список баз данных для группы
        /// </summary>
        public List<DatabaseInfo> SelectForScheduleByGroupId(int groupId, bool onlyNeedBackup, SqlCeTransaction transaction)
        {
            // For example, groupId 5 with onlyNeedBackup set to true gives " WHERE [GroupId] = 5
            // AND NeedBackup = 1 ORDER BY [Name] ASC". The ORDER BY must be appended last, after
            // every condition.
            string sqlScheduleId = string.Format(" WHERE [GroupId] = {0}", groupId);
            if (onlyNeedBackup)
            {
                sqlScheduleId += " AND NeedBackup = 1";
            }

            string orderby = " ORDER BY [Name] ASC";

            sqlScheduleId += orderby;
            List<DatabaseInfo> dbs = this.SelectForSchedule(sqlScheduleId, transaction);
            return dbs;
        }
        #endregion

        #region SelectByInstanceIdDbName
        private DatabaseInfo GetDatabaseBy(int instanceId, string dbName, SqlCeTransaction transaction)
        {
            // Single quotes are doubled so that the name stays inside the literal: O'Brien becomes
            // 'O''Brien'. A null name is matched as an empty string.
            string where = string.Format(" WHERE [InstanceId] = {0} AND [Name] = '{1}'", instanceId, (dbName ?? string.Empty).Replace("'", "''"));
            List<DatabaseInfo> dbs = this.SelectForServer(@where, transaction);
            if (dbs == null || dbs.Count == 0)
                return null;
            // If several rows match, the first one returned by the reader is used, and the query
            // gives no ORDER BY.
            return dbs[0];
        }
        #endregion

        #region SelectById
        /// <summary>
        /// Получить данные по базе данных
        /// </summary>
        public DatabaseInfo GetDatabaseBy(int id, IDbTransaction transaction)
        {
            string where = string.Format(" WHERE [Id] = {0}", id);
            List<DatabaseInfo> dbs = this.SelectForServer(where, transaction);
            if (dbs == null || dbs.Count == 0)
                return null;
            // Returns null when no row has this Id.
            return dbs[0];
        }
        /// <summary>
        /// Получить данные по базе данных
        /// </summary>
        public DatabaseInfo GetDatabaseBy(int id)
        {
            DatabaseInfo oDb = null;
            ExecuteInTransaction(transaction =>
            {
                oDb = GetDatabaseBy(id, transaction);
            });

            return oDb;
        }
        #endregion


        /// <summary>
        /// Регистрирует базу данных
        /// </summary>
        public DatabaseInfo RegisterDatabase(SqlServerInfo instance, string databaseName, SqlCeTransaction transaction)
        {
            // The lookup and the insert run on the same transaction, so an existing record for
            // this instance and name is reused instead of being added again.
            DatabaseInfo oDbInfo = GetDatabaseBy(instance.Id, databaseName, transaction);
            if (oDbInfo == null)
            {
                // Only InstanceId and Name are set, so SkipUploadRevisionType keeps the default
                // value of its enum type.
                oDbInfo = new DatabaseInfo()
                {
                    InstanceId = instance.Id,
                    Name = databaseName
                };
                this.Insert(oDbInfo, transaction);
            }

            return oDbInfo;
        }

        /// <summary>
        /// Создает запись с базой данных в расписании, если ее не существует
        /// или используется существующая
        /// </summary>
        public int CreateForSchedule(SqlCeTransaction transaction, int databaseId, int sqlServerId, string dbName)
        {
            // Looks up the record by its key only. instanceId and name are used just when no row
            // exists.
            List<DatabaseInfo> dbs = this.SelectForServer(@"WHERE Id = " + databaseId, transaction);
            if (dbs == null || dbs.Count == 0)
            {
                // The Id set here is not in the insert's column list. Insert replaces it with the
                // identity value that the store generates, and that value is what gets returned.
                var oDbInfo = new DatabaseInfo() { Id = databaseId, InstanceId = sqlServerId, Name = dbName };
                this.Insert(oDbInfo, transaction);
                return oDbInfo.Id;
            }

            return dbs[0].Id;
        }

        /// <summary>
        /// Overrides the base class's table name with the Databases table, which this factory reads
        /// and writes.
        /// </summary>
        protected override string TableName
        {
            get { return "Databases"; }
        }

        public void Update_SkipUploadRevisionType(int databaseId, RevBackupTypeFlags skipInFuture,SqlCeTransaction transaction)
        {
            // Restricts the update to the single row whose Id matches the given database.
            SqlQueryPart oPart = new SqlQueryPart("Id = @DatabaseId");
            oPart.AddParameter("DatabaseId", databaseId);

            var fields = new Dictionary<string, object>();
            // The field name is the column that is set. The enum value is passed as it stands, and
            // the base Update is left to convert it.
            fields.Add("SkipUploadRevisionType", skipInFuture);

            this.Update(oPart, fields, transaction);
        }
    }
}

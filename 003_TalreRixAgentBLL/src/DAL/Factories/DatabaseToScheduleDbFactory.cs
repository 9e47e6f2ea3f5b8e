/*
 * Keeps the DatabaseToSchedule link table in step with a schedule group's database list. Each row
 * in that table ties a database to a schedule group and carries a NextRevMustBeFull flag.
 * SetLinksToDbs is the entry point. For each database of the new group it decides whether the next
 * revision must be full. SetLinkSchedule2Db then looks the link up through SelectDb2Schedules and
 * either updates or inserts it. Finally, links of the group to databases no longer listed are
 * deleted. Every statement runs on the caller's SqlCe transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;
using TalreRix.SharedLocalBLL.DAL;

namespace TalreRix.AgentBLL.DAL.Factories
{
    public class DatabaseToScheduleDbFactory : BaseDbFactory
    {
        public DatabaseToScheduleDbFactory(SyncCeEngine connection)
            : base(connection)
        {
        }

        /// <summary>
        /// Inserts a new link. The flag is written as the literal 1, so a newly linked database
        /// always starts with NextRevMustBeFull set, whatever value db carries.
        /// </summary>
        private void Insert(DatabaseToScheduleInfo db, SqlCeTransaction transaction)
        {
            const string query = "INSERT INTO [DatabaseToSchedule]([DatabaseId], [GroupId], [NextRevMustBeFull]) Values (@DatabaseId, @GroupId, 1)";
            using (IDbCommand cmd = CreateCommand(transaction, query))
            {
                AddParameterWithValue(cmd, "@DatabaseId", db.DatabaseId);
                AddParameterWithValue(cmd, "@GroupId", db.ScheduleGroupId);

                TryExecuteNonQuery(cmd);
            }
        }

        /// <summary>
        /// Rewrites only the flag of the row matched by database and group id. The values are
        /// formatted into the text as integers, with the bool becoming 1 or 0.
        /// </summary>
        private void Update(DatabaseToScheduleInfo db2Schedule, SqlCeTransaction transaction)
        {
            string query =
                string.Format(@"
UPDATE [DatabaseToSchedule]
SET
	[NextRevMustBeFull] = {0}
WHERE
	DatabaseId = {1} AND GroupId = {2}
",
(db2Schedule.NextRevMustBeFull ? 1 : 0), db2Schedule.DatabaseId, db2Schedule.ScheduleGroupId);

            TryExecuteNonQuery(transaction, query);
        }

        /// <summary>
        /// Builds the select over the link table joined to Databases, which supplies the Name and
        /// the InstanceId aliased as SqlServerId that FillInfo reads. A null where or an empty
        /// orderby leaves that clause out. The where's parameters are copied onto the query so the
        /// second overload can bind them.
        /// </summary>
        private List<DatabaseToScheduleInfo> SelectDb2Schedules(SqlQueryPart where, string orderby, SqlCeTransaction transaction)
        {
            var query = new SqlQueryPart
            {
                Text = @"
SELECT
	d2sch.DatabaseId, d2sch.GroupId, d2sch.NextRevMustBeFull,
	d.Name, d.InstanceId as SqlServerId
FROM [DatabaseToSchedule] d2sch
inner join Databases d on d.Id = d2sch.DatabaseId
"
            };
            if (where != null)
            {
                query.Text += " WHERE " + where.Text;
                where.CopyParametersTo(query);
            }
            if (!string.IsNullOrEmpty(orderby))
            {
                query.Text += " ORDER BY " + orderby;
            }

            return SelectDb2Schedules(query, transaction);
        }

        /// <summary>
        /// Runs the assembled query with its parameters and maps each row through FillInfo. No
        /// match gives an empty list.
        /// </summary>
        private List<DatabaseToScheduleInfo> SelectDb2Schedules(SqlQueryPart query, SqlCeTransaction transaction)
        {
            var list = new List<DatabaseToScheduleInfo>();

            using (IDbCommand cmd = CreateCommand(transaction, query.Text))
            {
                query.ApplyParametersToCmd(cmd);

                using (IDataReader dr = TryExecuteReader(cmd))
                {
                    while (dr.Read())
                    {
                        var info = (DatabaseToScheduleInfo)FillInfo(dr);
                        list.Add(info);
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Column names here must match the aliases in the select above, where SqlServerId and Name
        /// come from the joined Databases row.
        /// </summary>
        protected override object FillInfo(IDataReader dataReader)
        {
            var info = new DatabaseToScheduleInfo
            {
                SqlServerId = Convert.ToInt32(dataReader["SqlServerId"]),
                DatabaseId = Convert.ToInt32(dataReader["DatabaseId"]),
                ScheduleGroupId = Convert.ToInt32(dataReader["GroupId"]),
                NextRevMustBeFull = Convert.ToBoolean(dataReader["NextRevMustBeFull"]),
                DatabaseName = Convert.ToString(dataReader["Name"])
            };

            return info;
        }

        /// <summary>
        /// Updates the link if it exists and inserts it otherwise. The flag can only be raised
        /// here: when the row exists and nextRevMustBeFull is false, the stored value is written
        /// back unchanged. Example: stored 1 with argument false stays 1, and stored 0 with
        /// argument true becomes 1.
        /// </summary>
        private void SetLinkSchedule2Db(int groupId, DatabaseToScheduleInfo db, bool nextRevMustBeFull, SqlCeTransaction transaction)
        {
            SqlQueryPart where = SqlQueryPart.CreateWhere(new Dictionary<string, object> { { "GroupId", groupId }, { "DatabaseId", db.DatabaseId } });
            List<DatabaseToScheduleInfo> db2SchedulesList = SelectDb2Schedules(where, string.Empty, transaction);
            if (db2SchedulesList != null && db2SchedulesList.Count > 0)
            {
                DatabaseToScheduleInfo existingDb = db2SchedulesList[0];
                if (nextRevMustBeFull)
                {
                    existingDb.NextRevMustBeFull = nextRevMustBeFull;
                }
                Update(existingDb, transaction);
            }
            else
            {
                // The group id is set on the caller's object before the insert, so this call
                // changes db.
                db.ScheduleGroupId = groupId;
                Insert(db, transaction);
            }
        }

        /// <summary>
        /// Deletes the single link of one database in one group.
        /// </summary>
        private void Remove(int groupId, int databaseId, SqlCeTransaction transaction)
        {
            string query =
                string.Format(@"DELETE FROM DatabaseToSchedule WHERE GroupId = {0} AND DatabaseId = {1}"
                    , groupId, databaseId);

            TryExecuteNonQuery(transaction, query);
        }

        /// <summary>
        /// Syncs the group's links with newScheduleGroup.Databases. Existing databases are matched
        /// against existingScheduleGroup by name, not by id. The full-revision flag is forced for
        /// every database when the group's NeedToRecreateFile says so. Otherwise it is forced only
        /// for databases not found in the existing group.
        /// </summary>
        public void SetLinksToDbs(ScheduleGroup existingScheduleGroup, ScheduleGroup newScheduleGroup, SqlCeTransaction transaction)
        {
            int groupId = newScheduleGroup.Id;
            DatabaseToScheduleInfo[] databases = newScheduleGroup.Databases;
            
            bool isNewScheduleGroup = (newScheduleGroup == null || newScheduleGroup.NeedToRecreateFile(existingScheduleGroup));
            var strDbIds = new string[databases.Length];

            for (int i = 0; i < databases.Length; i++)
            {
                DatabaseToScheduleInfo newDb = databases[i];
                DatabaseToScheduleInfo existingsDb = existingScheduleGroup == null ? null : existingScheduleGroup.GetDbByName(newDb.DatabaseName);

                // Example: a database absent from the existing group gets a null existingsDb, so
                // NeedToRecreateFile returns true and the link gets the flag.
                bool nextRevMustBeFull = isNewScheduleGroup || NeedToRecreateFile(existingsDb, newDb);
                SetLinkSchedule2Db(groupId, newDb, nextRevMustBeFull, transaction);

                strDbIds[i] = databases[i].DatabaseId.ToString();
            }

            // The id list is built from integers only. Example: ids 3 and 7 give "NOT IN (3, 7)".
            // An empty database list removes every link of the group.
            string query = strDbIds.Length == 0
                ? @"DELETE FROM [DatabaseToSchedule] WHERE GroupId = @GroupId"
                : string.Format(@"DELETE FROM [DatabaseToSchedule] WHERE DatabaseId NOT IN ({0}) AND GroupId = @GroupId", string.Join(", ", strDbIds));
            using (IDbCommand cmd = CreateCommand(transaction, query))
            {
                AddParameterWithValue(cmd, "@GroupId", groupId);
                TryExecuteNonQuery(cmd);
            }
        }

        /// <summary>
        /// Returns true exactly when either side is null, that is, when the database has no
        /// counterpart in the existing group.
        /// </summary>
        private bool NeedToRecreateFile(DatabaseToScheduleInfo existingsDb, DatabaseToScheduleInfo newDb)
        {
            if (existingsDb == null || newDb == null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Drops every link of the group. The integer id is formatted straight into the statement.
        /// </summary>
        public void Remove(int groupId, SqlCeTransaction transaction)
        {
            string query = string.Format(@"DELETE FROM DatabaseToSchedule WHERE GroupId = {0}", groupId);
            TryExecuteNonQuery(transaction, query);
        }

        protected override string TableName
        {
            get { return "DatabaseToSchedule"; }
        }
    }
}

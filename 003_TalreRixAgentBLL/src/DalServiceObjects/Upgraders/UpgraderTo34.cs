/*
 * Runs an upgrade step that turns DatabaseToSchedule from a database-to-schedule link table into
 * one row per database carrying a GroupId, all inside one transaction. First a GroupId column is
 * added, then each link row is given the GroupId of its schedule. Next, links to schedules whose
 * RevBackupType is not 1 are deleted. Finally ScheduleId is dropped and DatabaseId alone becomes
 * the primary key. This order is required: GroupId is matched through ScheduleId, so it must be
 * filled before that column is dropped.
 */
using System;
using System.Data.SqlServerCe;

namespace TalreRix.AgentBLL.DalServiceObjects.Upgraders
{
    class UpgraderTo34: BaseUpdater, IOneStepUpgrader
    {
        public UpgraderTo34(SqlCeConnection conn, int version)
            : base(conn, version)
        {
        }

        /// <summary>
        /// Returns an empty string on success. On any exception it rolls back every step and
        /// returns the message and stack trace.
        /// </summary>
        public string Execute()
        {
            using (var t = Connection.BeginTransaction())
            {
                try
                {
                    AddGroupId(t);

                    UpdateGroupId(t);

                    RemoveDublicates(t);

                    DropScheduleId(t);

                    UpdateVersion(t);

                    t.Commit();
                    return string.Empty;
                }
                catch (Exception ex)
                {
                    t.Rollback();
                    return ex.Message + "\r\n" + ex.StackTrace;
                }
            }
        }

        /// <summary>
        /// Existing rows get GroupId 0 from the temporary default. The default is then dropped, so
        /// later inserts must supply GroupId explicitly.
        /// </summary>
        private void AddGroupId(SqlCeTransaction transaction)
        {
            string script = @"
alter table [DatabaseToSchedule] add column [GroupId] int not null default (0);
alter table [DatabaseToSchedule] alter column [GroupId] drop default;
";
            var scripts = script.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            string s;
            foreach (var scr in scripts)
            {
                s = scr.Trim();
                if (String.IsNullOrEmpty(s)) continue;
                ExecuteScript(s, transaction);
            }
        }

        /// <summary>
        /// Each row of Schedules drives one UPDATE, which copies that schedule's GroupId onto all
        /// of its DatabaseToSchedule rows. Rows whose ScheduleId matches no schedule stay at 0.
        /// </summary>
        private void UpdateGroupId(SqlCeTransaction transaction)
        {
            using (SqlCeCommand cmd = Connection.CreateCommand())
            {
                cmd.CommandText = @"select [Id], [GroupId] from [Schedules]";
                using (SqlCeDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        int ssId = (int)reader["Id"];
                        int groupId = (int)reader["GroupId"];

                        using (SqlCeCommand cmdUpd = Connection.CreateCommand())
                        {
                            cmdUpd.CommandText = "UPDATE [DatabaseToSchedule] SET [GroupId] = @GroupId WHERE [ScheduleId] = @ScheduleId";
                            cmdUpd.Parameters.AddWithValue("@GroupId", groupId);
                            cmdUpd.Parameters.AddWithValue("@ScheduleId", ssId);
                            cmdUpd.Transaction = transaction;
                            cmdUpd.ExecuteNonQuery();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The new primary key on DatabaseId alone needs each database to appear only once. If
        /// duplicates are left after RemoveDublicates, the ADD CONSTRAINT fails and Execute rolls
        /// back the whole upgrade.
        /// </summary>
        private void DropScheduleId(SqlCeTransaction transaction)
        {
            string script = @"
ALTER TABLE [DatabaseToSchedule] DROP CONSTRAINT  [FK_DatabaseToSchedule_Schedules];
ALTER TABLE [DatabaseToSchedule] DROP CONSTRAINT [PK_DatabaseToSchedule];
alter table [DatabaseToSchedule] drop column [ScheduleId];
ALTER TABLE [DatabaseToSchedule] ADD CONSTRAINT [PK_DatabaseToSchedule] PRIMARY KEY ([DatabaseId]);
";
            var scripts = script.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            string s;
            foreach (var scr in scripts)
            {
                s = scr.Trim();
                if (String.IsNullOrEmpty(s)) continue;
                ExecuteScript(s, transaction);
            }
        }

        /// <summary>
        /// Deletes every link to a schedule whose RevBackupType is not 1. For example, if database
        /// 5 is linked to schedule 2 (type 1) and schedule 3 (type 2), only the row for schedule 2
        /// remains.
        /// </summary>
        private void RemoveDublicates(SqlCeTransaction transaction)
        {
            using (SqlCeCommand cmd = Connection.CreateCommand())
            {
                cmd.CommandText = "select [Id] from [Schedules] where [RevBackupType] != @BackupType";
                cmd.Parameters.AddWithValue("@BackupType", 1);
                using (SqlCeDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        int ssId = (int)reader["Id"];

                        using (SqlCeCommand cmdDel = Connection.CreateCommand())
                        {
                            cmdDel.CommandText = "delete from [DatabaseToSchedule] where [ScheduleId] = @Id";
                            cmdDel.Parameters.AddWithValue("@Id", ssId);
                            cmdDel.Transaction = transaction;
                            cmdDel.ExecuteNonQuery();
                        }
                    }
                }
            }
        }
    }
}

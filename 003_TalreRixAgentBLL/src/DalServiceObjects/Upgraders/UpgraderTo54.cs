/*
 * Upgrade step to version 54. It adds a BackupsetId column to Revisions and fills it by grouping
 * each database's active, online revisions into numbered sets. The ids of revisions stored as
 * AllFragments are used as the dividing points. All work, including the version update, runs in
 * one transaction. The step returns an empty string on success, or error text after a rollback. It
 * always asks for the database to be shrunk afterwards.
 */
using System.Collections.Generic;
using System.Data.SqlServerCe;
using TalreRix.AgentBLL.DAL.Factories;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.SharedLocalBLL;
using TalreRix.SharedLocalBLL.Crypting;
using TalreRix.StorageSharedTypes;
using System;

namespace TalreRix.AgentBLL.DalServiceObjects.Upgraders
{
    public class UpgraderTo54 : BaseUpdater, IOneStepUpgrader
    {
        private readonly SettingsCrypter _SettingsCrypter = new SettingsCrypter();

        public UpgraderTo54(SqlCeConnection conn, int newVersion)
            : base(conn, newVersion)
        {
        }

        /// <summary>
        /// Always true for this step, unlike the base default of false.
        /// </summary>
        public override bool NeedShrink
        {
            get { return true; }
        }

        public string Execute()
        {
            string errorInfo = string.Empty;
            using (SqlCeTransaction transaction = Connection.BeginTransaction())
            {
                try
                {
                    // The temporary default fills existing rows with 0 and is then dropped. After
                    // that, inserts have to give BackupsetId explicitly, and revisions outside the
                    // grouping below keep 0.
                    ExecuteScriptSet(@"
ALTER TABLE [Revisions] ADD COLUMN [BackupsetId] int NOT NULL DEFAULT (0);
ALTER TABLE [Revisions] ALTER COLUMN [BackupsetId] DROP DEFAULT;
", transaction);

                    // Собираем список баз данных
                    var dbaIdToDbaNameMap = new Dictionary<int, string>();
                    // This is read inside the same transaction, so it runs after the ALTER TABLE
                    // statements above.
                    using (SqlCeCommand cmd = this.Connection.CreateCommand())
                    {
                        cmd.Transaction = transaction;
                        cmd.CommandText = "SELECT Id, Name FROM Databases";
                        using (SqlCeDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {                                
                                var dbaId = Convert.ToInt32(reader["Id"]); 
                                var dbaName = Convert.ToString(reader["Name"]);  
                                dbaIdToDbaNameMap.Add(dbaId, dbaName);
                            }
                        }
                    }
                    

                    // A single counter runs across all databases, so set numbers are unique within
                    // the table. For example, database A's sets 1 to 3 are followed by database B
                    // starting at 4.
                    int backupsetId = 1;

                    foreach (var dbaId in dbaIdToDbaNameMap.Keys)
                    {
                        // Ascending ids of active, online AllFragments revisions for this
                        // database. Each one opens a new set.
                        var corectedRevIdsWithBackupSet = new List<int>();

                        // Нам нужно разбить ревизии на по максимально засабираемым наборам ревизий и пометить их BackupsetId-шниками
                        using (var cmd = this.Connection.CreateCommand())
                        {
                            cmd.Transaction = transaction;
                            cmd.CommandText = @"
SELECT Id
FROM Revisions
where
		BackupStatus = @BackupStatusActive
	and Online = 1
	and DatabaseId = @DatabaseId
and RevStorageType = @AllFragments
ORDER BY Id
";
                            cmd.Parameters.AddWithValue("@BackupStatusActive", ((int)BackupStatus.Active));
                            cmd.Parameters.AddWithValue("@DatabaseId", dbaId);
                            cmd.Parameters.AddWithValue("@AllFragments", (int) RevStorageType.AllFragments);

                            using (SqlCeDataReader reader = cmd.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    var revId = Convert.ToInt32(reader["Id"]);
                                    corectedRevIdsWithBackupSet.Add(revId);
                                }
                            }

                        }


                        // The ids of full revisions act as boundaries, and the loop runs Count+1
                        // times. Pack 0 holds the ids below the first boundary, pack k holds ids
                        // from boundary k-1 up to boundary k, and the last pack is open-ended. For
                        // example, boundaries 5 and 9 give the ranges <5, [5,9) and >=9. This
                        // relies on the ids coming back in ascending order, which the query
                        // requests.
                        for (int currRevIdsPackIndex = 0; currRevIdsPackIndex <= corectedRevIdsWithBackupSet.Count; currRevIdsPackIndex++)
                        {
                            var sqlQueryPart = new SqlQueryPart(@"
		BackupStatus = @BackupStatusActive
	and Online = 1
	and DatabaseId = @DatabaseId
							");

                            // With an empty list the loop runs once with neither bound, so all
                            // active, online revisions of the database form one set.
                            if (currRevIdsPackIndex >0)
                            {
                                sqlQueryPart.Text += " and Id >= @Id1";
                                sqlQueryPart.AddParameter("@Id1", corectedRevIdsWithBackupSet[currRevIdsPackIndex - 1]);
                            }

                            if (currRevIdsPackIndex < corectedRevIdsWithBackupSet.Count)
                            {
                                sqlQueryPart.Text += " and Id < @Id2";
                                sqlQueryPart.AddParameter("@Id2", corectedRevIdsWithBackupSet[currRevIdsPackIndex]);    
                            }
                            // These two values fill the status and database conditions that start
                            // the WHERE text. Unlike the bounds, they are added without the @
                            // prefix.
                            sqlQueryPart.AddParameter("BackupStatusActive", ((int)BackupStatus.Active));
                            sqlQueryPart.AddParameter("DatabaseId", dbaId);

                            // Ставим backupsetId для тех ревизий которые что-то забэкаппили
                            using (var cmd = this.Connection.CreateCommand())
                            {
                                cmd.Transaction = transaction;
                                cmd.CommandText = string.Format("UPDATE Revisions SET BackupsetId = {0} WHERE {1}", backupsetId, sqlQueryPart.Text);
                                sqlQueryPart.ApplyParametersToCmd(cmd);
                                int rowsAffected = cmd.ExecuteNonQuery();
                                // The number moves on only when a range actually held rows. If no
                                // revisions lie below the first boundary, the range starting at
                                // that boundary gets the current number instead.
                                if(rowsAffected > 0)
                                    backupsetId++;
                            }
                        }

                    }
                    



                    UpdateVersion(transaction);
                    transaction.Commit();
                }
                catch (System.Exception exc)
                {
                    // Any failure, including in the ALTER TABLE statements, is turned into error
                    // text and the transaction is rolled back, so the version is left unchanged.
                    errorInfo = ErrorManager.PrepareErrorText(exc, string.Empty);
                    transaction.Rollback();
                }
            }
            return errorInfo;
        }


    }
}

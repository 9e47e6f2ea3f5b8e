/*
 * Upgrades the SqlServers table to version 2.5 in one transaction. First it removes the rows for
 * one fixed server name, deleting the local Agents.xml file when such rows exist. Then it adds an
 * InstanceName column if the column is missing and fills it from the text after the last backslash
 * in each server Name. All commands share a single SqlCeCommand bound to the transaction. On
 * failure it rolls back and returns the message and stack trace.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.IO;

namespace TalreRix.AgentBLL.DalServiceObjects.Upgraders
{
    #region version 2.5
    internal class UpgraderTo25_instance_names : BaseUpdater, IOneStepUpgrader
    {
        public UpgraderTo25_instance_names(SqlCeConnection conn, int version)
            : base(conn, version)
        {
        }

        public string Execute()
        {
            SqlCeTransaction transaction = Connection.BeginTransaction();
            try
            {
                using (SqlCeCommand command = Connection.CreateCommand())
                {
                    command.Transaction = transaction;
                    command.CommandText = "select count(*) from SqlServers where Name = 'tfs02.ralvito.com'";
                    object obj = command.ExecuteScalar();
                    int cnt = (obj is Int32) ? Convert.ToInt32(obj) : 0;
                    // Agents.xml is deleted only when matching rows exist. Deleting the file
                    // happens outside the database, so a later rollback leaves it deleted.
                    if (cnt > 0)
                    {
                        string filePath = Path.Combine(RepositoryBLL.AppInfo.AppDataLocal, "Agents.xml");
                        if (File.Exists(filePath))
                            File.Delete(filePath);

                        command.CommandText = "delete from SqlServers where Name = 'tfs02.ralvito.com'";
                        command.ExecuteNonQuery();
                    }

                    command.CommandText = "select 1 from Information_Schema.Columns where TABLE_NAME = 'SqlServers' AND COLUMN_NAME = 'InstanceName'";
                    object oResult = command.ExecuteScalar();

                    // A null result means the column metadata row is absent, which makes the add
                    // idempotent on a database that already has InstanceName.
                    if (oResult == null)
                    {
                        // The default of '' fills existing rows so NOT NULL can hold. Dropping it
                        // afterwards means later inserts must supply InstanceName themselves.
                        command.CommandText = @"alter table [SqlServers] Add column [InstanceName] nvarchar(128) NOT NULL Default('')";
                        command.ExecuteNonQuery();
                        command.CommandText = @"alter table [SqlServers] alter column [InstanceName] drop default";
                        command.ExecuteNonQuery();
                    }

                    // Ids and names are collected first because the reader must be closed before
                    // the same command can run the updates.
                    var map = new Dictionary<int, string>();
                    command.CommandText = "SELECT Id, Name from SqlServers";
                    using (SqlCeDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            int id = reader.GetInt32(0);
                            string sqlName = reader.GetString(1);
                            map.Add(id, sqlName);
                        }
                    }

                    foreach (KeyValuePair<int, string> item in map)
                    {
                        string sqlName = item.Value;
                        int index = sqlName.LastIndexOf('\\');
                        // For example, "HOST\SQLEXPRESS" gives "SQLEXPRESS". A name with no
                        // backslash keeps the empty default.
                        if (index >= 0)
                        {
                            string instanceName = sqlName.Substring(index + 1);
                            command.CommandText = "UPDATE SqlServers Set InstanceName = @instanceName where id = @id";
                            // The command is reused on every loop pass, so earlier parameters are
                            // cleared before new ones are added.
                            command.Parameters.Clear();
                            command.Parameters.AddWithValue("@instanceName", instanceName);
                            command.Parameters.AddWithValue("@id", item.Key);
                            command.ExecuteNonQuery();
                        }
                    }

                    UpdateVersion(transaction);
                }
                transaction.Commit();
                return string.Empty;
            }
            catch (Exception exception)
            {
                transaction.Rollback();
                return exception.Message + "\r\n" + exception.StackTrace;
            }
        }
    }
    #endregion
}

/*
 * Stores the single current download task in the DownloadTasks table. Save clears the table and
 * inserts the task in one transaction, so at most one row remains, and GetTask reads the first row
 * back, or null if there is none. The passphrase is encrypted with StringEncrypter on write and
 * decrypted on read.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;
using TalreRix.AgentBLL.DAL;
using TalreRix.AgentBLL.DAL.Factories;
using static TalreRix.SharedLocalBLL.Crypting.SettingsCrypter;
using TalreRix.SharedLocalBLL.DALSerializable;

namespace TalreRix.AgentBLL.DalFactories
{
    public class DownloadTasksDbFactory : BaseDbFactory
    {
        public DownloadTasksDbFactory(SyncCeEngine connection) : base(connection)
        {
        }

        protected override string TableName
        {
            get
            {
                return "DownloadTasks";
            }
        }

        public void Save(DownloadFileSetTask task)
        {
            ExecuteInTransaction(delegate(SqlCeTransaction transaction)
            {
                // Removes every existing task before the insert, with both steps on the same
                // transaction.
                Delete("1 = 1", transaction);

                var props = new Dictionary<string, object>();

                props.Add("DateCreated", DateTime.UtcNow);
                props.Add("Status", task.Status.GetHashCode());
                props.Add("OverwriteMode", task.OverwriteFilesMode.GetHashCode());
                props.Add("SourceAgentId", task.AgentId);
                props.Add("Passphrase", StringEncrypter.EncryptValue(task.Passphrase));

                // The new row's identity becomes task.Id.
                task.Id = Insert(transaction, props);
            });
        }

        /// <summary>
        /// Enum columns are cast from their stored ints, and SourceAgentId is unboxed directly as a
        /// Guid.
        /// </summary>
        protected override object FillInfo(IDataReader dataReader)
        {
            return new DownloadFileSetTask
                       {
                           Id = Convert.ToInt32(dataReader["Id"]),
                           Status = (DownloadFileSetTaskStatus)Convert.ToInt32(dataReader["Status"]),
                           Passphrase = StringEncrypter.DecryptValue(Convert.ToString(dataReader["Passphrase"])),
                           OverwriteFilesMode = (OverwriteFilesVariant)Convert.ToInt32(dataReader["OverwriteMode"]),
                           AgentId = (Guid)dataReader["SourceAgentId"]
                       };
        }

        public DownloadFileSetTask GetTask()
        {
            DownloadFileSetTask oTask = null;
            ExecuteInTransaction(delegate(SqlCeTransaction transaction)
            {
                // Because Save keeps at most one row, TOP 1 without ORDER BY returns that row.
                string query = string.Format("SELECT TOP 1 * from {0}", TableName);

                using (var cmd = CreateCommand(transaction, query))
                using (IDataReader reader = TryExecuteReader(cmd))
                    if (reader.Read())
                    {
                        oTask = (DownloadFileSetTask)FillInfo(reader);
                    }
            });
            return oTask;
        }
    }
}

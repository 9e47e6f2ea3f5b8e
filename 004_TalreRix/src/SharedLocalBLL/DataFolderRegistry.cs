/*
 * Caches each SQL Server instance's default data, log and backup folders, so the server is asked
 * only once per instance. Each getter looks up its dictionary by ConnectionSettings.Instance. On a
 * miss, it opens a short-lived SqlAdapter on the master database, reads the value, stores it and
 * returns it. The two caches fill independently, so asking for data folders does not fill the
 * backup cache.
 */
using System.Collections.Generic;
using TalreRix.SharedLocalBLL.DAL;

namespace TalreRix.SharedLocalBLL
{
    public class SqlServerDataFolders
    {
        public string Data;
        public string Log;

        public SqlServerDataFolders Clone()
        {
            return new SqlServerDataFolders()
            {
                Data = this.Data,
                Log = this.Log
            };
        }
    }

    public class DataFolderRegistry
    {
        /// <summary>
        /// Keyed by instance name, and entries are never removed or refreshed, so a folder changed
        /// on the server after the first lookup is not seen here.
        /// </summary>
        private readonly Dictionary<string, SqlServerDataFolders> server_2_dataFolders;
        private readonly Dictionary<string, string> server_2_backupFolder;

        public DataFolderRegistry()
        {
            this.server_2_dataFolders = new Dictionary<string, SqlServerDataFolders>();
            this.server_2_backupFolder = new Dictionary<string, string>();
        }

        public SqlServerDataFolders GetDataFolders(ConnectionSettings connectionSettings)
        {
            SqlServerDataFolders result;
            // The cached object itself is returned, not a Clone, so a caller that changes Data or
            // Log changes what later callers get.
            if (this.server_2_dataFolders.TryGetValue(connectionSettings.Instance, out result))
            {
                return result;
            }

            var connectionString = connectionSettings.GetSqlConnectionString("master");
            using (var adapter = new SqlAdapter(connectionString))
            {
                adapter.Open();

                result = adapter.GetDefaultSqlServerFolders();
            }

            this.server_2_dataFolders.Add(connectionSettings.Instance, result);

            return result;
        }

        public string GetBackupFolder(ConnectionSettings connectionSettings)
        {
            string result;
            if (this.server_2_backupFolder.TryGetValue(connectionSettings.Instance, out result))
            {
                return result;
            }

            var connectionString = connectionSettings.GetSqlConnectionString("master");
            using (var adapter = new SqlAdapter(connectionString))
            {
                adapter.Open();

                result = adapter.GetDefaultBackupFolder();
            }

            this.server_2_backupFolder.Add(connectionSettings.Instance, result);

            return result;
        }
    }
}

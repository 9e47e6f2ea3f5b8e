/*
 * Scheduled-restore settings store, kept by default in settingsSR.sdf under AppInfo.AppDataLocal.
 * It names the embedded DbSchemaSR script for the base class to build the tables. On a fresh file
 * it records schema version 5 through ConfigurationFactory. GetContext wraps the shared connection
 * in a LINQ to SQL context.
 */
using System.Data.SqlServerCe;
using System.IO;
using LinqToSql;
using TalreRix.AgentBLL.DAL;
using TalreRix.AgentBLL.DAL.Factories;
using TalreRix.RepositoryBLL;

namespace TalreRix.AgentBLL.DalServiceObjects.ScheduledRestore
{
    public class SettingsStorageSR : BaseSettingsStorage
    {
        public const int CURRENT_SCHEMA_VERSION = 5;

        public SettingsStorageSR(string filename) : base(filename)
        {
        }
        public static string GetDefaultFileName()
        {
            return Path.Combine(AppInfo.AppDataLocal, "settingsSR.sdf");
        }
        protected override string GetDbSchemaFile()
        {
            return "TalreRix.AgentBLL.DalServiceObjects.ScheduledRestore.DbSchemaSR.sql";
        }
        protected override void InitData(SqlCeTransaction transaction)
        {
            var configurationFactory = new ConfigurationFactory(Engine);
            configurationFactory.SetCurrentVersion(transaction, CURRENT_SCHEMA_VERSION);
        }
        public SettingsStorageObjects GetContext()
        {
            // Each call creates a new context on the storage's own connection.
            return new SettingsStorageObjects(Connection);
        }
    }
}

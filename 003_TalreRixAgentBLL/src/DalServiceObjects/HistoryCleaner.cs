/*
 * Trims old history from the settings and restore SDF databases and later compacts both files.
 * DeleteOldHistoryIfNeed runs at most once a month. It switches the service access mode to
 * OnMaintenance, records the cleaning date, and deletes history older than the configured number
 * of months from both stores. It sets NeedCompactDatabases only if both deletions succeed.
 * CompactDatabases acts only on that flag and clears it afterwards.
 */
using System;
using System.Data.SqlServerCe;
using System.IO;
using TalreRix.AgentBLL.ContinuousRestore;
using TalreRix.AgentBLL.DAL;
using TalreRix.AgentBLL.DalServiceObjects.ScheduledRestore;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Interfaces;

namespace TalreRix.AgentBLL.DalServiceObjects
{
    public class HistoryCleaner
    {
        public const int DF_STORED_HISTORY_LENGTH = 6;
        /// <summary>
        /// After this amount of days we clear history.
        /// </summary>
        public const int WHEN_START_TO_FORCE_CLEARNING = 1;


        /// <summary>
        /// If db for files gets bigger then this sqlce can be abruptly terminated.
        /// </summary>
        public const int DB_SIZE_THAT_CONSIDERED_AS_EXCESSIVE = 200 * 1024 * 1024; //200 Mb 

        private readonly IErrorManager _ErrorManager;

        public HistoryCleaner(IErrorManager errorManager)
        {
            _ErrorManager = errorManager;
        }

        public void DeleteOldHistoryIfNeed(SettingsStorage settings, IScheduledRestoreSdfAdapter restoreAdapter)
        {
            var monthsToInclude = settings.Configuration.StoredHistoryLengthInMonths.GetValue();
            // A month count of zero or less turns cleaning off.
            if (monthsToInclude <= 0) return;

            var lastTimeCleaned = settings.Configuration.LastHistoryCleaningDate.GetValue();
            // A last cleaning 20 days ago falls within the past month, so nothing happens; one 40
            // days ago lets the cleaning proceed.
            if (lastTimeCleaned >= DateTime.UtcNow.AddMonths(-1))
                return;

            // The agent has absolute priority to write any tables, so we can insert data even when
            // service is not available.
            var access = ServiceManager.AccessMode;
            try
            {
                ServiceManager.AccessMode = ServiceAccessMode.OnMaintenance;
                // The date is saved before deleting, so a failed run is not retried until a month
                // later.
                settings.Configuration.LastHistoryCleaningDate.SetValue(DateTime.UtcNow);

                // With 6 months configured, rows older than six months before now are deleted.
                var dateFrom = DateTime.UtcNow.AddMonths(-monthsToInclude);
                var success = true;

                try
                {
                    _ErrorManager.Log("settings.sdf: Old history deletion has been started.");
                    settings.DeleteOldHistory(dateFrom);
                    _ErrorManager.Log("Old history deletion was successfully completed.");
                }
                catch (Exception ex)
                {
                    _ErrorManager.AddError(ex);
                    success = false;
                }

                // Runs even when the first store failed; each failure is logged and only blocks
                // the compaction flag.
                try
                {
                    _ErrorManager.Log("settingsSR.sdf: Old history deletion has been started.");
                    restoreAdapter.DeleteOldHistory(dateFrom);
                    _ErrorManager.Log("Old history deletion was successfully completed.");
                }
                catch (Exception ex)
                {
                    _ErrorManager.AddError(ex);
                    success = false;
                }

                if (success)
                {
                    settings.Configuration.NeedCompactDatabases.SetValue(true);
                }
            }
            finally
            {
                // The previous access mode is restored even when an exception escapes.
                ServiceManager.AccessMode = access;
            }
        }

        public void CompactDatabases()
        {
            bool needCompactDatabases;
            // The settings storage is disposed before compacting, so its connection to the file is
            // closed while the engine works on it.
            using (var settings = new SettingsStorage(SettingsStorage.GetDefaultFileName()))
            {
                needCompactDatabases = settings.Configuration.NeedCompactDatabases.GetValue();
                if (!needCompactDatabases) return;
            }
            try
            {
                foreach (var dbPath in new[]
                {
                     SettingsStorage.GetDefaultFileName(),
                     SettingsStorageSR.GetDefaultFileName()
                })
                {
                    _ErrorManager.Log("The database {0} is now compressing.", Path.GetFileName(dbPath));
                    using (SqlCeEngine engine = new SqlCeEngine())
                    {
                        engine.LocalConnectionString = SettingsStorageHelper.GetConnectionString(dbPath);
                        // Passing the same connection string as the destination compacts the
                        // database in place.
                        engine.Compact(engine.LocalConnectionString);
                    }
                    _ErrorManager.Log("The database {0} was successfully compressed.", Path.GetFileName(dbPath));
                }
            }
            finally
            {
                // The flag is cleared even when compaction throws, so a failed compaction is not
                // retried automatically; the exception still reaches the caller.
                using (var settings = new SettingsStorage(SettingsStorage.GetDefaultFileName()))
                {
                    settings.Configuration.NeedCompactDatabases.SetValue(false);
                }
            }
        }

    }
}

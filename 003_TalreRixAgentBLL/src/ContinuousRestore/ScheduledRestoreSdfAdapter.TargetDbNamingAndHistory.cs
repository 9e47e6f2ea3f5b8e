/*
 * Chooses and records names for restored target databases, purges old revision history, and marks
 * interrupted restore work as failed. CreateDbWithNewName collects the names already on the target
 * server and the names of healthy tracked databases, asks GetFreeDbName for an unused name, then
 * CreateTargetDb builds the record and hands it to SaveTargetDb. DeleteOldHistory removes
 * revisions and their target-database links older than a bound, in 24-hour batches that each run
 * in their own transaction. OnRestore moves revisions and links stuck in in-progress states to
 * FinishedWithError and commits them with one SubmitChanges.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.SharedLocalBLL;
using TalreRix.AgentBLL.DalServiceObjects.ScheduledRestore;
using TalreRix.AgentBLL.DAL;
using System.Text.RegularExpressions;
using System.Threading;
using TalreRix.RepositoryBLL;
using TalreRix.SharedLocalBLL.DAL;

namespace TalreRix.AgentBLL.ContinuousRestore
{
    public partial class ScheduledRestoreSdfAdapter : IScheduledRestoreSdfAdapter
    {
        private LinqToSql.SchRestore_TargetDatabase CreateDbWithNewName(ScheduledRestoreTask task, string sourceSqlServer, string sourceDatabase, string targetDbName)
        {
            var dbs = GetTargetDatabases(task.SqlServerId, false);
            // Names of tracked databases with status Ok are later subtracted from the server's
            // names, so such a name does not count as taken and can be reused.
            var webLocationDatabases = dbs.Where(x => x.Status == CommonStatus.Ok).Select(x => x.DatabaseName).ToList();
            var existingDatabases = _DbAdapter.GetExistingDbNames(task.TargetConnectionSettings);
            targetDbName = GetFreeDbName(targetDbName, existingDatabases, webLocationDatabases);

            var returnDb = CreateTargetDb(task, sourceSqlServer, sourceDatabase, targetDbName, true);
            return returnDb;
        }

        /// <summary>
        /// The activate flag is only passed on to SaveTargetDb; CreateDbWithNewName always passes
        /// true.
        /// </summary>
        private LinqToSql.SchRestore_TargetDatabase CreateTargetDb(ScheduledRestoreTask task, string sourceSqlServer, string sourceDatabase, string targetDbName, bool activate)
        {
            var newDb = new LinqToSql.SchRestore_TargetDatabase()
            {
                TaskId = task.Id,
                SqlServerId = task.SqlServerId,
                SourceSqlServerName = sourceSqlServer,
                SourceDatabaseName = sourceDatabase,
                DatabaseName = targetDbName
            };

            SaveTargetDb(newDb, activate);

            return newDb;
        }

        private string GetFreeDbName(string wantedName, List<string> existingDatabases, List<string> restoredEarlyDatabases)
        {
            // Both sets are lower-cased, so the clash check ignores case.
            var existing = new HashSet<string>(existingDatabases.Select(x => x.ToLower()));
            existing.ExceptWith(restoredEarlyDatabases.Select(x => x.ToLower()));

            var parsed = ParseName(wantedName);
            var baseName = parsed.Value1;
            var truePartIndex = parsed.Value2;
            // Example: wanted "Sales_2" with "sales_2" and "sales_3" taken parses to ("Sales", 2)
            // and returns "Sales_4". A name without a suffix starts at -1, so the bare name is
            // tried, then tried again at 0, then "Sales_1".
            while (true)
            {
                if (truePartIndex <= 0)
                {
                    wantedName = baseName;
                }
                else
                {
                    wantedName = baseName + "_" + truePartIndex;
                }
                if (!existing.Contains(wantedName.ToLower()))
                    break; // while
                ++truePartIndex;
            }
            return wantedName;
        }

        private Pair<string,int> ParseName(string name)
        {
            // The greedy first group splits only the last "_digits" suffix: "a_1_2" gives base
            // "a_1" and index 2. Singleline lets the base contain newlines.
            Regex rx = new Regex(@"^(.*)_(\d+)$", RegexOptions.Singleline);
            Match regMatch = rx.Match(name);
            if (regMatch == null || !regMatch.Success || regMatch.Groups.Count < 3)
                return new Pair<string, int>(name, -1);
            else
            {
                int index;
                // On overflow TryParse leaves 0, so "db_99999999999" is treated as base "db" with
                // the bare name tried first; "db_0" behaves the same.
                int.TryParse(regMatch.Groups[2].Value, out index);
                return new Pair<string, int>(regMatch.Groups[1].Value, index);
            }
        }

        public void DeleteOldHistory(DateTime boundDate)
        {
            var engine = _SettingsSR.Engine;
            var oldestRev = Context.SchRestore_Revisions.OrderBy(x => x.DateCreated).FirstOrDefault();
            const int hours = 24;
            // Starts one day after the oldest revision when that is before the bound. Example:
            // oldest at day 1 00:00 and bound at day 3 12:00 give passes at day 2 00:00, day 3
            // 00:00 and day 3 12:00. With no revisions there is a single pass at boundDate.
            var deleteBoundDate = (oldestRev != null && oldestRev.DateCreated.AddHours(hours) < boundDate) ? oldestRev.DateCreated.AddHours(hours) : boundDate;
            // to avoid log overload on the 1st execution of the service we split it into parts
            MethodWithTransaction method = null;
            while (deleteBoundDate <= boundDate)
            {
                var tempE = engine;
                // The lambda is built once but captures the deleteBoundDate variable, so each pass
                // reads the current cutoff.
                if (method == null)
                    method = (transaction) =>
                              {
                                  // Link rows go first, matched both by their own date and by the
                                  // date of their revision, so none is left pointing at a deleted
                                  // revision.
                                  var commandTexts = new[]
                                                     {
                                                         @"DELETE FROM SchRestore_Rev2TargetDbs where DateCreated < @Date OR RevisionId IN (SELECT Id FROM SchRestore_Revisions WHERE DateCreated < @Date)", // first remove target dbs
                                                         @"DELETE FROM SchRestore_Revisions where DateCreated < @Date", // next revisions
                                                     };

                                  // One command serves both statements; the @Date parameter is
                                  // added once and only CommandText changes.
                                  var command = engine.CreateCommand(transaction, string.Empty);
                                  engine.AddParameterWithValue(command, "@Date", deleteBoundDate);
                                  foreach (var commandText in commandTexts)
                                  {
                                      command.CommandText = commandText;
                                      engine.TryExecuteNonQuery(command);
                                  }
                              };
                tempE.ExecuteInTransaction(method);
                // The pass at exactly boundDate is the last one; the clamp below ensures the loop
                // reaches it.
                if (deleteBoundDate == boundDate)
                    break;
                deleteBoundDate = deleteBoundDate.AddHours(hours);
                if (deleteBoundDate > boundDate)
                    deleteBoundDate = boundDate;
                // Short pause between batches.
                Thread.Sleep(100);
            }
        }

        private void OnRestore()
        {
            var updatableStatuses = new List<RestoredRevisionDownloadStatus>()
                                    {
                                        RestoredRevisionDownloadStatus.StartedDecompressing,
                                        RestoredRevisionDownloadStatus.StartedDownloading,
                                        RestoredRevisionDownloadStatus.DownloadReady
                                    };
            // Revisions left downloading, decompressing or ready are treated as failed.
            var query = Context.SchRestore_Revisions.Where(x => updatableStatuses.Contains(x.DownloadStatus));
            foreach (var revision in query)
            {
                revision.DownloadStatus = RestoredRevisionDownloadStatus.FinishedWithError;
            }

            var updateableStatuses2 = new List<RestoredRevisionStatus>()
                                     {
                                         RestoredRevisionStatus.StartedDownloading,
                                         RestoredRevisionStatus.StartedRestoringLog,
                                         RestoredRevisionStatus.ReadingFileList
                                     };
            var query2 = Context.SchRestore_Rev2TargetDbs.Where(x => updateableStatuses2.Contains(x.RestoreStatus));
            foreach (var r2targetDb in query2)
            {
                r2targetDb.RestoreStatus = RestoredRevisionStatus.FinishedWithError;
            }

            // Both sets of status changes are written together here; without this call they stay
            // only in the context.
            Context.SubmitChanges();
        }

        /// <summary>
        /// Static, so all instances share one lock object.
        /// </summary>
        private static object _SyncRoot = new object();
    }
}

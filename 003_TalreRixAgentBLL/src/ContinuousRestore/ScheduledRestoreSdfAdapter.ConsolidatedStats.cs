/*
 * Builds a per-server, per-database summary of scheduled restore runs started within a date
 * window. Restore revision rows are filtered by start date and joined to their target databases.
 * They are then grouped by server id and database name to count all runs and successful runs and
 * to take the latest start time. Finally they are regrouped under server names looked up from the
 * settings and stored in the summary.
 */
using System;
using System.Linq;
using TalreRix.SharedLocalBLL;
using TalreRix.SharedLocalBLL.DAL;
using LinqToSql;

namespace TalreRix.AgentBLL.ContinuousRestore
{
    public partial class ScheduledRestoreSdfAdapter : IScheduledRestoreSdfAdapter
    {

        /// <summary>
        /// Replaces oSummary.SqlServer2Stats with a new dictionary, and both date bounds are
        /// inclusive.
        /// </summary>
        public void GetConsolidatedStats(ScheduledRestoreSummary oSummary, DateTime fromDate, DateTime toDate)
        {

            // A run counts as successful only when its status is Revised, while AllCount includes
            // every status; three runs with one Revised give AllCount 3 and SuccessfulCount 1.
            var allrows = Context.SchRestore_Rev2TargetDbs
                                 .Where(r2d => r2d.DateStarted >= fromDate && 
                                               r2d.DateStarted <= toDate)
                                 .Join(Context.SchRestore_TargetDatabases,
                                       r2d => r2d.TargetDatabaseId, d => d.Id,
                                       (r2d, d) => new { d.SqlServerId, d.DatabaseName,
                                                         r2d.RestoreStatus, r2d.DateStarted } )
                                 .GroupBy(x => new { x.SqlServerId, x.DatabaseName })
                                 .Select(x => new
                                 {
                                     x.Key.SqlServerId, x.Key.DatabaseName,
                                     SuccessfulCount = x.Count(a=>a.RestoreStatus == RestoredRevisionStatus.Revised),
                                     LastRestore = x.Max(a => a.DateStarted),
                                     AllCount = x.Count()
                                 }).ToList();

            // Maps each server id to its display name; ToDictionary throws if two servers share an
            // id.
            var sqlServers = _Settings.SqlServers.SelectAllSqlServers(false)
                                                 .ToDictionary(x => x.Id,
                                                               x => x.DisplayName);

            // Groups by the name GetSqlServerNameById returns, so different server ids that
            // resolve to the same name share one list of database items.
            oSummary.SqlServer2Stats = allrows.GroupBy(x => GetSqlServerNameById(x.SqlServerId, sqlServers))
                                              .ToDictionary(x => x.Key,
                                                            x => x.Select(x1 => new ScheduledRestoreSummaryItem()
                                                                                    {  AllCount = x1.AllCount, 
                                                                                       SuccessfulCount = x1.SuccessfulCount, 
                                                                                       LastRestore = x1.LastRestore,
                                                                                       DatabaseName = x1.DatabaseName}).ToList());
        }
    }
}

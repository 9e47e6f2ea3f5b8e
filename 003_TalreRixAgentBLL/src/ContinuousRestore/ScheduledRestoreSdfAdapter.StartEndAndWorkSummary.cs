/*
 * Keeps the scheduled-restore bookkeeping in the local database. It resets revision download and
 * restore statuses when a restore task starts or ends, and marks one revision as downloading with
 * a parameterised UPDATE inside a transaction. It also builds dictionaries of target server
 * connection strings, taken either from past restore rows or from the implicit and active targets,
 * and groups revisions of source cloud databases into a work summary for a date window. Entity
 * edits made through Context are kept in memory until SubmitChanges, so each reset method submits
 * once at its end.
 */
using System;
using System.Data;
using System.Linq;
using LinqToSql;
using TalreRix.SharedLocalBLL.CBConfigXsd;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.SharedLocalBLL.SdfBLL;
using TalreRix.SharedLocalBLL.Utils;
using System.Data.SqlServerCe;
using System.Collections.Generic;
using TalreRix.StorageSharedTypes;
using TalreRix.AgentBLL.DAL;
using TalreRix.AgentBLL.SessionStorage.RepositoryBLLHelper;

namespace TalreRix.AgentBLL.ContinuousRestore
{
    public class ScheduledRestoreSdfAdapter : IScheduledRestoreSdfAdapter
    {
        /// <summary>
        /// Download status and per-target restore status are reset in two passes, and both are
        /// saved together by the single submit at the end.
        /// </summary>
        public void OnScheduledRestoreStart(int taskId)
        {
            var updatableStatuses = new List<RestoredRevisionDownloadStatus>()
                {
                    RestoredRevisionDownloadStatus.Timeout,
                    RestoredRevisionDownloadStatus.Failed,
                    RestoredRevisionDownloadStatus.Downloading,
                };

            // Timeout, Failed and Downloading downloads are reset here.
            var rows = Context.SchRestore_Revisions.Where(x => updatableStatuses.Contains(x.DownloadStatus) && x.TaskId == taskId);
            foreach (var row in rows)
            {
                // Only the tracked entity changes here; nothing reaches the database until
                // SubmitChanges below.
                row.DownloadStatus = RestoredRevisionDownloadStatus.New;
            }

            // Restore status is stored per revision-to-target row, so one revision joined to two
            // target databases yields two rows, and each is reset on its own.
            var updatableStatuses2 = new List<RestoredRevisionStatus>()
            {
                RestoredRevisionStatus.Downloading,
                RestoredRevisionStatus.Failed,
            };

            var selectRows = from r in Context.SchRestore_Revisions
                             join r2db in Context.SchRestore_Rev2TargetDbs
                             on r.Id equals r2db.RevisionId
                             where r.TaskId == taskId &&
                                   updatableStatuses2.Contains(r2db.RestoreStatus)
                             select r2db;

            foreach (var row in selectRows)
            {
                row.RestoreStatus = RestoredRevisionStatus.New;
            }

            Context.SubmitChanges();
        }

        /// <summary>
        /// Sets DownloadStatus to Downloading for the revision whose Guid column equals
        /// revisionGuid within the given task; if no row matches, the statement just updates
        /// nothing.
        /// </summary>
        public void ResetDownloadingBackupStatus(int taskId, Guid revisionGuid)
        {
            _SettingsSR.Engine.ExecuteInTransaction(transaction =>
            {
                // Only identifiers are formatted into the text: the table is the entity type name
                // with an s appended, and the columns come from the property names. The values are
                // bound as parameters below.
                string sqlstr = string.Format(
@"
UPDATE {0}s
SET
	{1} = @Status
WHERE
	{2} = @RevisionId AND
	{3} = @TaskId
",
                                              Nameof<SchRestore_Revision>.TypeName,
                                              Nameof<SchRestore_Revision>.Property(x=>x.DownloadStatus),
                                              Nameof<SchRestore_Revision>.Property(x=>x.Guid),
                                              Nameof<SchRestore_Revision>.Property(x=>x.TaskId));

                IDbCommand command = _SettingsSR.Engine.CreateCommand(transaction, sqlstr);
                // The enum is passed as its integer value, matching how the status is compared as
                // an int in the summary query.
                _SettingsSR.Engine.AddParameterWithValue(command, "@Status", ((int)RestoredRevisionDownloadStatus.Downloading));
                _SettingsSR.Engine.AddParameterWithValue(command, "@RevisionId", revisionGuid);
                _SettingsSR.Engine.AddParameterWithValue(command, "@TaskId", taskId);
                command.ExecuteNonQuery();
            });
        }

        //get all restore targets that were online the last time we restored
        public Dictionary<string, string> GetRestoreHistoryTargetServers()
        {
            var toReturn = new Dictionary<string, string>();

            // The rows are materialised before Distinct, so the custom comparer runs in memory.
            // Rows match when SqlId is equal and either the first Database is null or both names
            // are equal ignoring case, e.g. (1, "Sales") and (1, "SALES") collapse to one.
            var findServers = (from schtarget in Context.SchRestore_Rev2TargetDbs
                where schtarget.SrcTaskId == _ProgramSettings.TaskId select schtarget).ToList().Distinct(new EqualityComparerHelper<SchRestore_Rev2TargetDb>
                (
                    (e1, e2) => 
                        e1.SqlId == e2.SqlId &&
                        (e1.Database == null
                        ? true
                        : e1.Database != null && e2.Database != null && e1.Database.ToLower() == e2.Database.ToLower())
                )
            ).ToList();


            foreach (var item in findServers)
            {
                // A single row without a server name aborts the whole call with error 40551,
                // discarding entries already collected.
                if (!string.IsNullOrEmpty(item.Server))
                {
                    var sqlinfo = new SqlServerInfo(id: item.SqlId, serverName: item.Server, 
                        databaseName: item.Database, 
                        username: item.SqlUsername ?? string.Empty, 
                        passwordS: new Obfsk8.ObfuscatedString(obfuscated: item.SqlPassword ?? string.Empty));

                    // Dictionary.Add throws if two remaining rows produce the same public
                    // connection string; the values are always empty strings.
                    toReturn.Add(Context.GetPublicConnectionString(sqlinfo), string.Empty);
                }
                else
                {
                    throw new RTException(40551).Add(Context.T.ContinuousRestore, new { ExceptionMessage = "can't start restore as none of the stored target databases appear to be connected to a SQL Server" });
                }
            }

            return toReturn;
        }

        /// <summary>
        /// oSummary is used only as a switch. When it is non-null, rows with a DbName are kept,
        /// meaning cloud databases that had revisions in the window. When it is null, only rows
        /// without one are kept.
        /// </summary>
        public ScheduledRestoreSummary GetWorkSummary(DateTime fromDate, DateTime toDate, ScheduledRestoreSummary oSummary)
        {
            #region context.assert

            // The window is exclusive of fromDate and inclusive of toDate, as the revision filter
            // below shows.
            Context.Assert(toDate != DateTime.MinValue &&
                fromDate != DateTime.MinValue,
                "To/From dates must be valid dates");

            #endregion

            // Only cloud databases configured as a source take part; each becomes the outer side
            // of the left join below.
            var cloudDatabases =
                from cloud in Context.CloudDatabases
                join conf in Context.CBConfigCloudDatabases
                on cloud.Id equals conf.CloudDatabaseId
                where conf.IsSource ==
                      true
                select new
                {
                    CloudDatabaseId = cloud.Id,
                    CloudDatabaseName =
                        cloud.UniqueName,
                };

            // One row per revision and target pair, so a revision restored to two targets is
            // counted twice. DbName reads like "srv1::Sales".
            var relations =
                from revision in
                    Context.SchRestore_Revisions
                join rel in Context.SchRestore_Rev2TargetDbs
                on revision.Id equals rel.RevisionId
                join sqldb in Context.SqlServers
                on rel.SqlId equals sqldb.Id
                where revision.CreationDateTimeUtc > fromDate
                      && revision.CreationDateTimeUtc <= toDate
                      && ! revision.IsFilterRow // do not count Filter Rows
                      && revision.TaskId == _ProgramSettings.TaskId
                select new
                {
                    DbName = sqldb.Server + "::" + sqldb.Database,
                    revision
                };

            // GroupJoin followed by SelectMany with DefaultIfEmpty forms a left outer join: a
            // source cloud database with no matching revision still yields one row whose revision
            // fields and DbName are null.
            var grouped = cloudDatabases.
                GroupJoin(
                    inner: relations,
                    outerKeySelector: cloud => cloud.CloudDatabaseId,
                    innerKeySelector: relation => relation.revision.CloudDatabaseId,
                    resultSelector: (cloud, items) => new { cloud, items }
                    ).SelectMany
                        (
                            parent => parent.items.DefaultIfEmpty(),
                            (parent, item) => new
                        {
                            CloudDatabaseId =
                                parent.cloud.CloudDatabaseId,
                            CloudDatabaseName =
                                parent.cloud.CloudDatabaseName,
                            RevisionId =
                                item == null ? (int?)null :
                                    item.revision == null ? (int?)null : item.revision.CloudDatabaseRevisionId,
                            RevisionCreationDateTimeUtc = item == null ? (System.DateTime?)null :
                                    item.revision == null ? (System.DateTime?)null : item.revision.CreationDateTimeUtc,
                            Status =
                                item == null ? (int?)null :
                                    item.revision == null ? (int?)null : (int)item.revision.DownloadStatus,
                            CloudDatabaseStatus =
                                item == null ? (int?)null :
                                    item.revision == null ? (int?)null :
                                        (int)HelperHighestDownloadStatus.HighestStatus(Context, item.revision).WithPrivate(),
                            DbName =
                                item == null ? null : item.DbName,
                        }
                        );

            var res = from item in grouped
                      where (oSummary != null) == (item.DbName != null)
                      select item;

            // Grouping runs in memory after ToList, keyed by UniqueName, so two cloud databases
            // sharing a name merge. Null fallbacks become revision id 0, status value 0 and
            // CloudDatabaseStatus New.
            var final =
                res.ToList().GroupBy(e => e.CloudDatabaseName)
                .ToDictionary(e => e.Key, e => e.Select(e2 => new ScheduledRestoreSummaryItem(Name: e2.DbName, RevisionId: e2.RevisionId ?? 0, RevisionStatus: ((TalreRix.SharedLocalBLL.DAL.RestoredRevisionDownloadStatus)(e2.Status ?? 0)), RevisionCreationDateTimeUTC: e2.RevisionCreationDateTimeUtc, CloudDatabaseStatus: (TalreRix.SharedLocalBLL.DAL.RestoredRevisionDownloadStatus)(e2.CloudDatabaseStatus ?? (int)TalreRix.SharedLocalBLL.DAL.RestoredRevisionDownloadStatus.New))).ToList());

            return new ScheduledRestoreSummary(final);
        }

        /// <summary>
        /// Resets only the per-target restore status; unlike the start routine, download statuses
        /// are left as they are.
        /// </summary>
        public void OnScheduledRestoreEnd(int taskId)
        {
            var updatableStatuses = new List<RestoredRevisionStatus>()
            {
                RestoredRevisionStatus.Downloading,
                RestoredRevisionStatus.Failed,
            };

            var rows = from r in Context.SchRestore_Revisions
                       join r2db in Context.SchRestore_Rev2TargetDbs
                           on r.Id equals r2db.RevisionId
                       where r.TaskId == taskId &&
                             updatableStatuses.Contains(r2db.RestoreStatus)
                       select r2db;

            foreach (var row in rows)
            {
                row.RestoreStatus = RestoredRevisionStatus.New;
            }

            Context.SubmitChanges();
        }

        /// <summary>
        /// An implicit target takes priority and yields at most one entry with an empty value.
        /// Otherwise every active target contributes its version text, and having no targets at all
        /// raises error 29008. The local SDF and the optional SqlInfo connection are appended last
        /// unless they are already present.
        /// </summary>
        public Dictionary<string, string> GetTargetServers()
        {
            var toReturn = new Dictionary<string, string>();
            var activeTargets = Context.CBConfigActiveTargets;

            var implicitTarget = Context.GetImplicitTarget();

            if (implicitTarget != null)
            {
                LinqToSql.SqlServer server = Context.SqlServers.Where(e => e.Id == implicitTarget.SqlId).FirstOrDefault();
                // If the implicit target's SQL server row is missing, nothing is added here, and
                // the result may hold only the local entries.
                if (server != null)
                {
                    SqlServerInfo targetSqlInfo = Context.GetSqlInfo(server);

                    toReturn.Add(targetSqlInfo.ConnectStringNoPassword, string.Empty);
                }
            }
            else
            {
                if (activeTargets.Any())
                {
                    foreach (var item in from active in activeTargets select active)
                    {
                        // Rows present but flagged inactive are skipped rather than rejected.
                        if (item.IsActiveTarget == false) continue;

                        // Returns the first row in the target set with the same SqlId as the
                        // current item.
                        var q = (activeTargets.Where(t => t.SqlId == item.SqlId).FirstOrDefault());

                        if (q == null)
                        {
                            throw new RTException(29007).Add(Context.T.AutoProg ,"no default sql server found, maybe \"manage sql instances\" has not been called yet, or has some errors.");
                        }

                        LinqToSql.SqlServer server = (from ser in Context.SqlServers where ser.Id == q.SqlId select ser).FirstOrDefault();
                        
                        SqlServerInfo targetSqlInfo = Context.GetSqlInfo(server);

                        DateTime outDate;

                        // Keys are connection strings without the password; two active targets
                        // resolving to the same string make Add throw. justAssumeOk is passed
                        // through to the version lookup.
                        toReturn.Add(targetSqlInfo.ConnectStringNoPassword,
                            AppState.GetSqlServerVersions(Context, targetSqlInfo, out outDate, justAssumeOk: true));
                    }
                }
                else
                {
                    throw new RTException(29008);
                }
            }

            // Ensures the local SDF connection is always in the result, with an empty value.
            if ( toReturn.ContainsKey(_ProgramSettings.SqlInfoSdf.ConnectStringNoPassword) == false )
            {
                toReturn.Add(_ProgramSettings.SqlInfoSdf.ConnectStringNoPassword, string.Empty);
            }

            // SqlInfo may be null, in which case no entry is added for it.
            if (_ProgramSettings.SqlInfo != null &&
                toReturn.ContainsKey(_ProgramSettings.SqlInfo.ConnectStringNoPassword) == false)
            {
                toReturn.Add(_ProgramSettings.SqlInfo.ConnectStringNoPassword, string.Empty);
            }

            return toReturn;
        }
    }
}

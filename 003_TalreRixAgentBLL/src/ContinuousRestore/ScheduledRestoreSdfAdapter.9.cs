using System;
using System.Data;
using System.Data.SqlServerCe;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Cryptography;
using Ionic.Utils.Zip;
using LinqToSql;
using LinqToSql.Misc;
using Newtonsoft.Json;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Table;
using TalreRix.ManagedUtils;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.SharedLocalBLL.Misc;
using TalreRix.SharedLocalBLL.Models.ControllerRequests;
using TalreRix.SharedLocalBLL.Models.ControllerResponses;
using TalreRix.SharedLocalBLL.Service_Clients.ExceptionsLogService;

namespace TalreRix.AgentBLL.ContinuousRestore
{
    public partial class ScheduledRestoreSdfAdapter : IScheduledRestoreSdfAdapter
    {
        private sealed partial class fs
        {
            public void Execute()
            {
                // Only rows whose target database matches are kept, one entry per revision link. A
                // link counts as completed only when both its restore status and its revision's
                // download status have left InProgress.
                result = (from x in amq.Context.SchRestore_Revisions
                          join r2d in amq.Context.SchRestore_Rev2TargetDbs on x.Id equals r2d.RevisionId
                          where x.Guid == revisionId
                          select new { r = x, r2d }).Where(x => x.r2d.TargetDatabaseId == targetDatabaseId).Select(
                              x => new RestoringLogInfo
                              {
                                  TaskId = x.r.TaskId,
                                  Completed = x.r2d.RestoreStatus != RestoredRevisionStatus.InProgress
                                              &&
                                              x.r.DownloadStatus != RestoredRevisionStatus.InProgress
                              }).ToArray();
            }
        }

        private sealed class RestoreStatusUpdater
        {
            public ScheduledRestoreSdfAdapter adapter;
            public int taskId;
            public Guid revisionId;
            public RestoredRevisionStatus status;

            public void Execute()
            {
                // Both the revision Guid and the task id must match. A Guid shared by another task
                // leaves that task's links untouched.
                var rev2Dbs = (from r2d in adapter.Context.SchRestore_Rev2TargetDbs
                               join r in adapter.Context.SchRestore_Revisions on r2d.RevisionId equals r.Id
                               where r.Guid == revisionId && r.TaskId == taskId
                               select r2d).ToList();

                // Every target database linked to the revision gets the same status and the same
                // UTC end time.
                foreach (var rev2Db in rev2Dbs)
                {
                    rev2Db.RestoreStatus = status;
                    rev2Db.DateEnded = DateTime.UtcNow;
                }
                // One SubmitChanges call writes all status changes together. Nothing is saved when
                // the revision has no linked targets.
                adapter.Context.SubmitChanges();
            }
        }

        private sealed class RestoringDatabaseLookup
        {
            public SchRestore_TargetDatabase oDb;
            public ScheduledRestoreSdfAdapter adapter;
            public int sqlServerId;
            public string targetDatabaseName;

            public void Execute()
            {
                // SingleOrDefault yields null when no New row matches and throws if two New rows
                // share the server and name. The name match ignores case.
                oDb = (from d in adapter.Context.SchRestore_TargetDatabases where d.Status == RestoredRevisionStatus.New &&
                                                                                  d.SqlServerId == sqlServerId &&
                                                                                  String.Compare(d.DatabaseName, targetDatabaseName, true) == 0
                       select d).SingleOrDefault();
            }
        }

        private sealed class PreviousRestoreInterrupter
        {
            public SchRestore_TargetDatabase oTargetDb;
            public ScheduledRestoreSdfAdapter adapter;

            public void Execute()
            {
                // Links in either Executing or InProgress state are both treated as unfinished, so
                // neither is left running for this target database.
                var rev2Dbs = from r2d in adapter.Context.SchRestore_Rev2TargetDbs
                              where r2d.TargetDatabaseId == oTargetDb.Id &&
                                    (r2d.RestoreStatus == RestoredRevisionStatus.Executing ||
                                     r2d.RestoreStatus == RestoredRevisionStatus.InProgress)
                              join r in adapter.Context.SchRestore_Revisions on r2d.RevisionId equals r.Id
                              select r2d;

                var changed = false;
                foreach (var rev2Db in rev2Dbs)
                {
                    rev2Db.RestoreStatus = RestoredRevisionStatus.Interrupted;
                    changed = true;
                }

                // SubmitChanges runs only when at least one link was marked Interrupted, so an
                // empty match writes nothing.
                if (changed)
                    adapter.Context.SubmitChanges();
            }
        }

        private struct ConfigureDbResult
        {
            public string ErrorMsg;
            public SchRestore_TargetDatabase Database;
        }
    }
}

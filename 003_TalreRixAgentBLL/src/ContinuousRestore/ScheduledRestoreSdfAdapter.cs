/*
 * Stores and queries scheduled-restore state through one LINQ to SQL context that shares the
 * connection of the SR settings storage. That state covers tasks, the target databases they
 * restore into, source databases, downloaded revisions, and the links that record each revision's
 * restore into a target database. Nearly all database steps run inside ExecuteWithLogging, which
 * runs them under a lock and logs the command name, timing and generated SQL. A restore starts
 * through BeforeRevisionDownload or BeforeRevisionRestore, which pick or create the target
 * database and write the revision and its link; AfterRevDownload and AfterRestoreCompleted then
 * record the outcome. An in-memory set of restored revision and target pairs lets
 * RevisionWasRestored skip the database for successes it has already seen.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using CloudBLL.BLL;
using LinqToSql;
using TalreRix.AgentBLL.DalServiceObjects.ScheduledRestore;
using TalreRix.AgentBLL.DAL;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Domain;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.RepoSections;
using TalreRix.SharedLocalBLL;
using TalreRix.SharedLocalBLL.BackupDB;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.SharedLocalBLL.Ums.UmsLight;
using TalreRix.StorageSharedTypes;
using RevBackupType = TalreRix.StorageSharedTypes.RevBackupType;
using RevStorageType = TalreRix.StorageSharedTypes.RevStorageType;

namespace TalreRix.AgentBLL.ContinuousRestore
{
    public partial class ScheduledRestoreSdfAdapter : IScheduledRestoreSdfAdapter
    {
        /// <summary>
        /// Size at which AfterRestoreCompleted empties RestoredRevisionIds. The cache is cleared as
        /// a whole, not trimmed, so lookups fall back to the database until it fills again.
        /// </summary>
        private const int                              RestoredRevisionGuidsMaxSize = 2000;
        private readonly SettingsStorageSR              _SettingsSR;
        private readonly SettingsStorage               _Settings;
        // нельзя использовать LINQ на другом соединении,
        // так как шаред SQLCE такое не поддерживает,
        // поэтому соединение общее - из SR
        private readonly SettingsStorageObjects Context;
        /// <summary>
        /// Static, so one writer is shared by all instances. While it is null, ExecuteWithLogging
        /// still runs each action but logs nothing.
        /// </summary>
        public static WinServiceLogWriter Logger;
        /// <summary>
        /// Receives the SQL text that Context writes to its Log. ExecuteWithLogging empties it
        /// before each command, so each log entry holds only that command's statements.
        /// </summary>
        private readonly StringBuilder sbLogger;
        /// <summary>
        /// Pairs of revision Guid and target database id known to have restored successfully.
        /// AfterRestoreCompleted and RevisionWasRestored fill it, and only RevisionWasRestored
        /// reads it. It lives only in memory, so a new instance starts empty and relies on the
        /// database.
        /// </summary>
        private HashSet<Pair<Guid,int>> RestoredRevisionIds;
        /// <summary>
        /// Lists the database names on a target server for ConfigureDatabase. A caller may pass its
        /// own extractor; otherwise the constructor creates a default one.
        /// </summary>
        private DbNameExtractor _DbAdapter;

        public ScheduledRestoreSdfAdapter(SettingsStorage settings, SettingsStorageSR settingsSR, DbNameExtractor dbAdapter = null)
        {   
            if (null != dbAdapter)
            {
                _DbAdapter = dbAdapter;
            }
            else
            {
                _DbAdapter = new DbNameExtractor();
            }
            RestoredRevisionIds = new HashSet<Pair<Guid, int>>();
            _Settings = settings;
            _SettingsSR = settingsSR;
            // Context wraps the connection object held by _SettingsSR instead of opening a
            // connection of its own.
            Context = new SettingsStorageObjects(_SettingsSR.Connection);
            sbLogger = new StringBuilder();
            // Pointing Log at a StringWriter over sbLogger makes LINQ to SQL append every
            // statement it sends into sbLogger, which ExecuteWithLogging then logs.
            Context.Log = new System.IO.StringWriter(sbLogger);
        }

        /// <summary>
        /// Runs one database action under the _SyncRoot lock, so actions of concurrent callers on
        /// the shared Context do not interleave. The timing covers only the action. If the action
        /// throws, the exception reaches the caller, the lock is released and nothing is logged for
        /// that command.
        /// </summary>
        protected void ExecuteWithLogging(string commandName, Action action)
        {
            lock (_SyncRoot)
            {
                var start = DateTime.UtcNow;
                sbLogger.Length = 0;
                action();
                if (Logger != null)
                {
                    // Logs the command name, its UTC start and its duration as a TimeSpan, then
                    // the captured SQL as a separate entry.
                    Logger.LogFormat("name:{0};start:{1};len:{2};",
                            commandName, start, DateTime.UtcNow - start);
                    Logger.Log(sbLogger.ToString());
                }
            }
        }

        /// <summary>
        /// Create ScheduledRestoreTask from database entry
        /// </summary>
        /// <param name="task">entry from SchRestore_Task</param>
        public ScheduledRestoreTask FromProxy(SchRestore_Task task, IErrorManager errorManager)
        {
            // Status is stored as an int and cast back to CommonStatus. The other task settings
            // come only from the Parameters XML, which the task parses itself, with errorManager
            // passed through.
            ScheduledRestoreTask t = new ScheduledRestoreTask
            {
                Id = task.Id,
                SqlServerId = task.SqlServerId,
                Status = (CommonStatus)task.Status,
            };
            t.LoadFromXml(task.Parameters, errorManager);
            return t;
        }

        /// <summary>
        /// Builds a detached row from a task. Status goes through GetHashCode, which for an
        /// int-backed enum returns its numeric value, the same number FromProxy casts back.
        /// TargetDbNameTemplate gets its own column, which SelectTasksForSqlServer reads directly.
        /// </summary>
        public SchRestore_Task ToProxy(ScheduledRestoreTask task)
        {
            SchRestore_Task t = new SchRestore_Task
            {
                Id = task.Id,
                SqlServerId = task.SqlServerId,
                Status = task.Status.GetHashCode(),
                Parameters = task.ToXml(),
                TargetDbNameTemplate = task.TargetDbNameTemplate
            };
            return t;
        }

        #region ScheduledRestoreTask

        /// <summary>
        /// Passed straight through from the main settings storage, not from the SR storage that
        /// Context uses.
        /// </summary>
        public UmsConnectionSettings GetUmsConnectionSettings()
        {
            return _Settings.GetUmsConnectionSettings();
        }
        
         public Guid GetAgentId()
        {
            return _Settings.AgentID;
        }

        /// <summary>
        /// Inserts when task.Id is 0, then writes the id the database assigned back into the task,
        /// so saving the same object twice updates the row instead of inserting a second one. A
        /// non-zero id with no matching row is ignored without an error.
        /// </summary>
        public void SaveTask(ScheduledRestoreTask task)
        {
            ExecuteWithLogging("query01",
            () =>
            {
                if (task.Id == 0)
                {
                    SchRestore_Task r = ToProxy(task);
                    Context.SchRestore_Tasks.InsertOnSubmit(r);
                    Context.SubmitChanges();
                    task.Id = r.Id;
                }
                else
                {
                    var r = (from rs in Context.SchRestore_Tasks
                             where rs.Id == task.Id
                             select rs).FirstOrDefault();
                    if (r != null)
                    {
                        r.SqlServerId = task.SqlServerId;
                        r.Status = task.Status.GetHashCode();
                        // Parameters is serialised again from the task on each save, so the stored
                        // XML follows the task's current settings.
                        r.Parameters = task.ToXml();
                        r.TargetDbNameTemplate = task.TargetDbNameTemplate;
                        Context.SubmitChanges();
                    }
                }                
            });
            
        }

        /// <summary>
        /// FromProxy runs on each row as it is read, because LINQ to SQL executes the final
        /// projection of the query on the client.
        /// </summary>
        public List<ScheduledRestoreTask> SelectAllTasks(IErrorManager errorManager)
        {
            List<ScheduledRestoreTask> tasks = null;
            ExecuteWithLogging("query02",
            () =>
            {
                tasks = (from task in Context.SchRestore_Tasks
                         select FromProxy(task, errorManager)).ToList();
            });

            return tasks;
        }

        /// <summary>
        /// Returns every task of the server together with a count of its target databases; a server
        /// with no tasks gives an empty array.
        /// </summary>
        public ScheduledRestoreTaskWithDetails[] SelectTasksForSqlServer(int sqlServerId, IErrorManager errorManager)
        {
            ScheduledRestoreTaskWithDetails[] resultTasks = null;
            ExecuteWithLogging("query03_1",
                               () =>
                               {
                                   // The count adds active targets to all targets whose Parameters
                                   // contain the name template. An active target that also matches
                                   // the template is counted twice. A null template becomes an
                                   // empty string, which every Parameters value contains. The
                                   // template test runs on the rows once read (LINQ to SQL can't
                                   // translate Contains over a column), where a null Parameters
                                   // matches nothing, as in SQL.
                                   var taskAndDbCountQuery =
                                       from task in Context.SchRestore_Tasks
                                       where task.SqlServerId == sqlServerId
                                       let acceptableDbs = (from rv in Context.SchRestore_TargetDatabases where rv.IsActive > 0 && rv.TaskId == task.Id select rv)
                                       .Count()
                                       select
                                             new { task, acceptableDbs }
                                   ;
                                   // Worked example: a task with 2 active targets, 3 targets in
                                   // all and 1 target whose Parameters contain the template gives
                                   // dbCount 2 + 1 = 3.
                                   var tasks = taskAndDbCountQuery.ToArray().Select(x => new { x.task, dbCount = x.acceptableDbs + Context.SchRestore_TargetDatabases.Where(tg => tg.TaskId == x.task.Id).ToArray()
                                       .Count(tg => tg.Parameters != null && tg.Parameters.Contains(x.task.TargetDbNameTemplate ?? "")) }).ToArray();
                                   // The index i pairs each converted task with tasks[i]. This
                                   // works because both sequences come from the same array in the
                                   // same order.
                                   resultTasks= tasks.Select(x=>FromProxy(x.task, errorManager)).Select((x, i) => new ScheduledRestoreTaskWithDetails{
                                       SqlServerId=x.SqlServerId,
                                       Status=x.Status,
                                       Id=x.Id,
                                       Parameters=x.Parameters, 
                                       TargetDatabaseCount=tasks[i].dbCount}).ToArray();
                               }
                    );
            return resultTasks;
        }

        /// <summary>
        /// For each target database of the task, finds the successful link with the latest
        /// DateEnded, then returns the BackupCreationStarted of the newest of those revisions.
        /// Example: target A last succeeded with a backup started at 10:00 and target B with one
        /// started at 09:00, so 10:00 is returned. With no task, no revisions or no successful
        /// link, DateTime.MinValue is returned.
        /// </summary>
        public DateTime GetLastRestoredRevDateCreated(int taskId)
        {
            var dt = DateTime.MinValue;
            ExecuteWithLogging("query04",
                () =>
                {

                    // The whole query is one expression run on the server. The outer
                    // FirstOrDefault yields null when no task has this id.
                    SchRestore_Revision lastRestoredRev =
                        (from task in Context.SchRestore_Tasks
                         where task.Id == taskId
                         let revs = from rev in Context.SchRestore_Revisions
                                    where rev.TaskId == taskId
                                    select rev
                         let lastRestoredRevIds = from rev2Db in Context.SchRestore_Rev2TargetDbs
                                                  where rev2Db.RestoreStatus == RestoredRevisionStatus.Success &&
                                                  revs.Any(rev => rev.Id == rev2Db.RevisionId)
                                                  group rev2Db by rev2Db.TargetDatabaseId into g
                                                  let mrev = g.OrderByDescending(x => x.DateEnded).FirstOrDefault()
                                                  where mrev != null
                                                  select mrev.RevisionId
                         let lastRestoredRevs = from rev in Context.SchRestore_Revisions
                                               where lastRestoredRevIds.Contains(rev.Id)
                                               orderby rev.BackupCreationStarted descending
                                               select rev
                         select lastRestoredRevs.FirstOrDefault()).FirstOrDefault();
                    if (null != lastRestoredRev)
                    {
                        dt = lastRestoredRev.BackupCreationStarted;
                    }
                }
            );
            return dt;
        }

        /// <summary>
        /// Persists a revision and its link to a target database in one locked step, then sets the
        /// GUI state for restore history. For a revision with no id, the source database is looked
        /// up by server name, database name and task, and it is inserted with cloudDbId when
        /// missing. An existing revision keeps its source database and only gets downloadStatus.
        /// </summary>
        private void SaveRevisionEntity(SchRestore_Revision revision,
            SchRestore_Rev2TargetDb r2targetDb,
            int targetDbId,
            string sourceSqlServerName,
            string sourceDbName,
            RestoredRevisionDownloadStatus downloadStatus,
            RestoredRevisionStatus restoreStatus,
            int? cloudDbId)
        {
            ExecuteWithLogging("query04",
            () =>
            {
                revision.DownloadStatus = downloadStatus;
                // A new revision gets its source database (found or added) and an id before the
                // link row takes it.
                if (revision.Id == 0)
                {
                    var db = (from d in Context.SchRestore_SourceDatabases
                              where d.SqlServerName == sourceSqlServerName && d.DatabaseName == sourceDbName && d.TaskId == revision.TaskId
                              select d).FirstOrDefault();
                    if (db == null)
                    {
                        db = new SchRestore_SourceDatabase
                        {
                            DateCreated = DateTime.UtcNow,
                            TaskId = revision.TaskId,
                            DatabaseName = sourceDbName,
                            SqlServerName = sourceSqlServerName,
                            CloudDatabaseId = cloudDbId
                        };
                        Context.SchRestore_SourceDatabases.InsertOnSubmit(db);
                        Context.SubmitChanges();
                    }
                    // A creation date already set on the revision is kept; only an unset one,
                    // MinValue, is stamped with the current time.
                    if (revision.DateCreated == DateTime.MinValue)
                        revision.DateCreated = DateTime.UtcNow;
                    revision.SourceDatabaseId = db.Id;
                    Context.SchRestore_Revisions.InsertOnSubmit(revision);
                    Context.SubmitChanges();
                    r2targetDb.RevisionId = revision.Id;
                }
                // The link is reset for a fresh attempt: the given target and status, a start time
                // of now and no end time. GetSummary counts it as in progress until
                // AfterRestoreCompleted sets DateEnded.
                r2targetDb.TargetDatabaseId = targetDbId;
                r2targetDb.RestoreStatus = restoreStatus;
                r2targetDb.DateStarted = DateTime.UtcNow;
                r2targetDb.DateEnded = null;
                // An existing link was read through Context, so its changed fields are written by
                // SubmitChanges without a new insert.
                if (r2targetDb.Id == 0)
                    Context.SchRestore_Rev2TargetDbs.InsertOnSubmit(r2targetDb);
                Context.SubmitChanges();
            });
            // The GUI state is set after the lock has been released.
            ServiceManager.InstGuiStateSaver.SetGuiState(EGuiState.RestoredHistoryOrPending);
        }
       

        /// <summary>
        /// r2targetDb must be an entity tracked by Context, such as the Rev2Db returned in a
        /// StartRestoreInfoSet; otherwise SubmitChanges has nothing to write. Setting DateEnded
        /// takes the link out of the unfinished part of GetSummary's in-progress count.
        /// </summary>
        public void AfterRestoreCompleted(SchRestore_Rev2TargetDb r2targetDb, RestoredRevisionStatus status)
        {
            // Once the cache holds 2000 or more pairs it is emptied whole before the new pair, if
            // any, is added.
            if (RestoredRevisionIds.Count >= RestoredRevisionGuidsMaxSize)
                RestoredRevisionIds.Clear();
            // The pair is cached before the status is saved, and only when the restore succeeded,
            // because RevisionWasRestored checks this cache first.
            if (status == RestoredRevisionStatus.Success)
                RestoredRevisionIds.Add(new Pair<Guid, int>(r2targetDb.SchRestore_Revision.Guid, r2targetDb.TargetDatabaseId));
            ExecuteWithLogging("query05",
            () =>
            {
                r2targetDb.RestoreStatus = status;
                r2targetDb.DateEnded = DateTime.UtcNow;
                Context.SubmitChanges();
            });
            ServiceManager.InstGuiStateSaver.SetGuiState(EGuiState.RevisionHistoryStatus);
        }

        /// <summary>
        /// Joins links to revisions by id. When nothing matches, the default pair with null Key and
        /// Value is returned, which RevisionWasRestored tests for. When several links share the
        /// target and Guid, the first one the database returns is used.
        /// </summary>
        public KeyValuePair<SchRestore_Rev2TargetDb, SchRestore_Revision> GetRestoredRevision(int targetDatabaseId, Guid revisionGuid)
        {
            KeyValuePair<SchRestore_Rev2TargetDb, SchRestore_Revision> oEntry = new KeyValuePair<SchRestore_Rev2TargetDb, SchRestore_Revision>();
            ExecuteWithLogging("query06",
            () =>
            {
                oEntry = (from m in Context.SchRestore_Rev2TargetDbs
                          join n in Context.SchRestore_Revisions on m.RevisionId equals n.Id
                          where m.TargetDatabaseId == targetDatabaseId && n.Guid == revisionGuid
                          select new KeyValuePair<SchRestore_Rev2TargetDb, SchRestore_Revision>(m, n)).FirstOrDefault();
            });
            return oEntry;
        }

        /// <summary>
        /// Returns null when no task has this id.
        /// </summary>
        public ScheduledRestoreTask SelectTaskById(int taskId, IErrorManager errorManager)
        {
            ScheduledRestoreTask oResultTask = null;
            ExecuteWithLogging("query07",
            () =>
            {
                SchRestore_Task task = (from tk in Context.SchRestore_Tasks
                                        where tk.Id == taskId
                                        select tk).FirstOrDefault();

                if (task != null)
                    oResultTask = FromProxy(task, errorManager);
            });

            return oResultTask;
        }

        /// <summary>
        /// The onlyActive flag is evaluated inside the SQL condition, so one query serves both
        /// cases. With false, inactive targets are included.
        /// </summary>
        public List<SchRestore_TargetDatabase> GetTargetDatabases(int sqlServerId, bool onlyActive)
        {
            List<SchRestore_TargetDatabase> databases = null;
            ExecuteWithLogging("query09",
            () =>
            {
                databases = (from task in Context.SchRestore_Tasks
                             join db in Context.SchRestore_TargetDatabases on task.Id equals db.TaskId
                             where task.SqlServerId == sqlServerId && (!onlyActive || db.IsActive > 0)
                             select db).ToList();
            });

            return databases;
        }

        /// <summary>
        /// activate only sets IsActive to 1, and false leaves the current value, so this method
        /// does not deactivate a database. A target with Id 0 is inserted and gets its id from
        /// SubmitChanges.
        /// </summary>
        internal void SaveTargetDb(SchRestore_TargetDatabase db, bool activate)
        {
            ExecuteWithLogging("query10",
                () =>
                {
                    if (activate)
                        db.IsActive = 1;
                    if (db.Id == 0)
                        Context.SchRestore_TargetDatabases.InsertOnSubmit(db);
                    Context.SubmitChanges();
                });
        }
        
        /// <summary>
        /// Matches on both Guid and task, so the same Guid stored under another task is not
        /// returned.
        /// </summary>
        public SchRestore_Revision GetRevision(int taskId, Guid revisionId)
        {
            SchRestore_Revision oRevision = null;
            ExecuteWithLogging("query11",
            () =>
            {
                oRevision = (from bkp in Context.SchRestore_Revisions
                             where bkp.Guid == revisionId && bkp.TaskId == taskId
                             select bkp).FirstOrDefault();
            });

            return oRevision;
        }
        
        /// <summary>
        /// Returns at most one entry: the newest successfully restored revision of the task by
        /// BackupCreationStarted. Its key is the source database's CloudDatabaseId, or -1 when that
        /// is null. Example: successes with backups started at 08:00 (cloud id 5) and 12:00 (cloud
        /// id 7) give {7: 12:00}. With no successful restore the dictionary is empty.
        /// </summary>
        public Dictionary<int, DateTime> GetLastRestoredCloudBackupTimestamps(int taskId)
        {
            Dictionary<int, DateTime> dictionary = null;
            ExecuteWithLogging("query12",
            () =>
            {
                // Grouping every row under the constant nn puts all matching revisions in one
                // group. First over that group's ordered revisions then picks a single newest
                // revision for the whole task.
                dictionary = (
                                            from rev2db in Context.SchRestore_Rev2TargetDbs
                                            where (rev2db.RestoreStatus == RestoredRevisionStatus.Success)
                                            join rev in Context.SchRestore_Revisions on rev2db.RevisionId equals rev.Id
                                            where (rev.TaskId == taskId)
                                            let dbEx = from d in Context.SchRestore_TargetDatabases where d.Id==rev2db.TargetDatabaseId select d
                                            let dbIds = from d in dbEx
                                                        where dbEx.Select(x => x.Id).Any(_=>_>rev2db.TargetDatabaseId)==false 
                                                        select d.Id
                                            where dbIds.Contains(rev2db.TargetDatabaseId)
                                            let nn=1
                                            group rev by nn into s
                                            select new { rev = from s2 in s orderby s2.BackupCreationStarted descending select s2 }
                                            ).Select(x => x.rev.First()).Select(x => new
                                            {
                                                Cloudid = x.Database.CloudDatabaseId!=null? (int)x.Database.CloudDatabaseId : -1,
                                                Ts = x.BackupCreationStarted
                                            })
                                            .ToDictionary(x => x.Cloudid, x => x.Ts);
            });
            return dictionary;
        }
        
        /// <summary>
        /// Records the start of a download that is not tied to a target database yet. It returns
        /// the revision entity that Context tracks for this Guid and task. The blob's types are
        /// converted to the local enums and stored as short values.
        /// </summary>
        public SchRestore_Revision BeforePureDownload(int taskId, int cloudDbId, string filename, Rev2Blob blobInfo)
        {
            RevBackupType backupType = EnumConvertor.ConvertBackupType(blobInfo.BackupType);
            RevStorageType storageType = EnumConvertor.ConvertStorageType(blobInfo.StorageType);

            SchRestore_Revision rev = new SchRestore_Revision
            {
                DownloadStatus = RestoredRevisionDownloadStatus.Downloading,
                TaskId = taskId,
                Guid = blobInfo.RevisionId,
                FileName = filename,
                BackupCreationStarted = blobInfo.BackupCreationStarted,
                RevStorageType = Convert.ToInt16(storageType),
                RevBackupType = Convert.ToInt16(backupType),
                RevisionSize = blobInfo.DataSize,
            };
            ExecuteWithLogging("query13",
                               () =>
                               {
                                   // A revision already stored for the task (the one whose
                                   // download started it) is reused with the file name it gets.
                                   var stored = (from bkp in Context.SchRestore_Revisions
                                                 where bkp.Guid == blobInfo.RevisionId && bkp.TaskId == taskId
                                                 select bkp).FirstOrDefault();
                                   if (stored != null)
                                   {
                                       stored.FileName = filename;
                                       stored.DownloadStatus = rev.DownloadStatus;
                                       // Returning the stored entity instead of the new object
                                       // lets later AfterRevDownload calls update the tracked row.
                                       rev = stored;
                                   }
                                   else
                                   {
                                       var sourceDb = (from d in Context.SchRestore_SourceDatabases
                                                       where d.CloudDatabaseId == cloudDbId && d.TaskId == taskId
                                                       select d).FirstOrDefault();
                                       // With no source database for this cloud id and task,
                                       // SourceDatabaseId stays unset.
                                       if (sourceDb != null)
                                           rev.SourceDatabaseId = sourceDb.Id;
                                       rev.DateCreated = DateTime.UtcNow;
                                       Context.SchRestore_Revisions.InsertOnSubmit(rev);
                                   }
                                   Context.SubmitChanges();
                               });
            ServiceManager.InstGuiStateSaver.SetGuiState(EGuiState.RevisionsDownloadingQueue);
            return rev;
        }

        /// <summary>
        /// revision must be tracked by Context, such as the one BeforePureDownload returns, for
        /// SubmitChanges to write the new status.
        /// </summary>
        public void AfterRevDownload(SchRestore_Revision revision, RestoredRevisionDownloadStatus status)
        {
            ExecuteWithLogging("query13_1",
                               () =>
                               {
                                   revision.DownloadStatus = status;
                                   Context.SubmitChanges();
                               });
            ServiceManager.InstGuiStateSaver.SetGuiState(EGuiState.RevisionsDownloadingQueue);
        }

        /// <summary>
        /// Single throws when no revision, or more than one, matches the Guid and task. The
        /// exception leaves the lock and reaches the caller, and the GUI state is not changed.
        /// </summary>
        public void AfterRevDownload(int taskId, Guid revisionId, RestoredRevisionDownloadStatus status)
        {
            ExecuteWithLogging("query13_2",
                               () =>
                               {
                                   var revision = (from bkp in Context.SchRestore_Revisions
                                                   where bkp.Guid == revisionId && bkp.TaskId == taskId
                                                   select bkp).Single();
                                   revision.DownloadStatus = status;
                                   Context.SubmitChanges();
                               });
            ServiceManager.InstGuiStateSaver.SetGuiState(EGuiState.RevisionsDownloadingQueue);
        }

        /// <summary>
        /// Turns each link still InProgress into Failed with an end time of now, and each revision
        /// still Downloading into Failed. Links left Pending are not touched.
        /// </summary>
        public void ResetIncompleteItems()
        {
            ExecuteWithLogging("query14",
                               () =>
                               {
                                   (from rev2targetdb in Context.SchRestore_Rev2TargetDbs
                                    where rev2targetdb.RestoreStatus == RestoredRevisionStatus.InProgress
                                    select rev2targetdb).ToList().ForEach((x) =>
                                                                          {
                                                                              x.RestoreStatus =
                                                                                  RestoredRevisionStatus.Failed;
                                                                              x.DateEnded = DateTime.UtcNow;
                                                                          });

                                   (from revisions in Context.SchRestore_Revisions
                                    where revisions.DownloadStatus == RestoredRevisionDownloadStatus.Downloading
                                    select revisions).ToList().ForEach((x) =>
                                                                    {
                                                                        x.DownloadStatus =
                                                                            RestoredRevisionDownloadStatus.Failed;
                                                                    });

                                   // One SubmitChanges writes both sets of changes together.
                                   Context.SubmitChanges();
                               });
        }

        /// <summary>
        /// Rewrites the state of the task's failed revisions in one SubmitChanges. failedRevisions
        /// is read into memory first, so the later query can test its entities with Contains.
        /// </summary>
        public void TakeNewAttemptForFailedItem(int taskId)
        {
            ExecuteWithLogging("query14_1",
                               () =>
                               {
                                   //выбираем все ревизии и задачи на восстановление,
                                   //которые имеют статус Failed
                                   //и не имеют ни одной записи с 
                                   //RestoredRevisionStatus=InProgress или Success
                                   var failedRevisions = (from rev in Context.SchRestore_Revisions
                                              where rev.TaskId == taskId && 
                                              (
                                              rev.DownloadStatus == RestoredRevisionDownloadStatus.Failed
                                              ||
                                              Context.SchRestore_Rev2TargetDbs.Any(r=>r.RevisionId==rev.Id && r.RestoreStatus==RestoredRevisionStatus.Failed)
                                              )
                                              let isBad =
                               (from rev2targetdb in Context.SchRestore_Rev2TargetDbs
                                where rev.Id == rev2targetdb.RevisionId
                                      &&
                                      (rev2targetdb.RestoreStatus ==
                                       RestoredRevisionStatus.InProgress ||
                                       rev2targetdb.RestoreStatus ==
                                       RestoredRevisionStatus.Success
                                      )
                                select rev2targetdb.Id).Any()
                                              where !isBad
                                              select rev
                                       ).ToList();
                                   var badIdList = (from rev in failedRevisions
                                                    from rev2targetdb in rev.SchRestore_Rev2TargetDbs
                                                    where rev2targetdb.Id==1
                                                    select rev2targetdb.Id).ToList();
                                       
                                   (from revision in Context.SchRestore_Revisions
                                    where failedRevisions.Contains(revision)
                                    select revision).ToList().ForEach(
                                        (x) =>
                                        {
                                            // Each selected revision gets a Failed download
                                            // status, and each of its links is either set to
                                            // Failed or deleted, depending on whether its id is in
                                            // badIdList.
                                            x.DownloadStatus =
                                                RestoredRevisionDownloadStatus.Failed;

                                            (from rev2targetdb in Context.SchRestore_Rev2TargetDbs
                                             where rev2targetdb.RevisionId==x.Id
                                             select rev2targetdb).ToList().ForEach(
                                                 (r) => 
                                                 {
                                                      if (badIdList.Contains(r.Id) == false)
                                                            r.RestoreStatus = RestoredRevisionStatus.Failed;
                                                      else
                                                        Context.SchRestore_Rev2TargetDbs.DeleteOnSubmit(r);
                                                 });
                                    }
                                           );
                                   Context.SubmitChanges();
                               });
        }

        /// <summary>
        /// Empties the five tables with raw SQL, from link rows up to tasks, so rows holding
        /// another table's ids go before the rows they point to.
        /// </summary>
        public void DeleteAllObjects()
        {
            ExecuteWithLogging("query15",
            () =>
            {
                Context.ExecuteCommand("DELETE FROM SchRestore_Rev2TargetDbs");
                Context.ExecuteCommand("DELETE FROM SchRestore_Revisions");
                Context.ExecuteCommand("DELETE FROM SchRestore_SourceDatabases");
                Context.ExecuteCommand("DELETE FROM SchRestore_TargetDatabases");
                Context.ExecuteCommand("DELETE FROM SchRestore_Tasks");
            });
        }

        /// <summary>
        /// For each target database of the cloud database, finds successful restores whose link has
        /// no end time and whose revision downloaded successfully with a backup started before
        /// backupCreationStartedUtc. It then keeps only the latest backup start per target.
        /// Example: backups at 09:00 and 11:00 on target 4 with a limit of 12:00 return only the
        /// 11:00 pair; two backups at 11:00 would both be returned.
        /// </summary>
        public List<KeyValuePair<SchRestore_Rev2TargetDb, SchRestore_Revision>> GetPrevOnlineRevs(int cloudDatabaseId, DateTime backupCreationStartedUtc)
        {
            var items = new List<KeyValuePair<SchRestore_Rev2TargetDb, SchRestore_Revision>>();
            ExecuteWithLogging("query16",
            () =>
            {
                // target.Id != 0 leaves out unsaved rows. The cloud id filter limits the search to
                // targets of one cloud database.
                var queryResult = from target in Context.SchRestore_TargetDatabases
                                  where target.CloudDatabaseId == cloudDatabaseId && target.Id != 0
                                  join rev2target in Context.SchRestore_Rev2TargetDbs on
                                      new { tid = target.Id, rst = RestoredRevisionStatus.Success, dateEnded = DateTime.MinValue } equals
                                      new { tid = rev2target.TargetDatabaseId, rst = rev2target.RestoreStatus, dateEnded = rev2target.DateEnded ?? DateTime.MinValue }
                                  join revision in Context.SchRestore_Revisions on rev2target.RevisionId equals revision.Id
                                  where revision.DownloadStatus == RestoredRevisionDownloadStatus.Success
                                      && revision.BackupCreationStarted < backupCreationStartedUtc
                                  group new { rev2target, revision, target } by new { clid = target.CloudDatabaseId, tid = target.Id } into grouped
                                  let maxDateCreated = grouped.Max(p => p.revision.BackupCreationStarted)
                                  select grouped.Where(p => p.revision.BackupCreationStarted == maxDateCreated);

                // Each result element is a group of rows that share the latest backup start for
                // one target; the loops flatten these groups into pairs.
                foreach (var res in queryResult.ToList())
                {
                    foreach (var r in res)
                    {
                        var pair = new KeyValuePair<SchRestore_Rev2TargetDb, SchRestore_Revision>(r.rev2target, r.revision);
                        items.Add(pair);
                    }
                }
            });

            return items;
        }

        /// <summary>
        /// Only sets IsGoingToBeDeleted on the revision; no row is removed. Because of the join
        /// with tasks, a revision whose task row is gone is not found.
        /// </summary>
        public void MarkRevAsDeleted(int taskId, Guid revisionGuid)
        {
            ExecuteWithLogging("query17",
            () =>
            {
                var revision = (from task in Context.SchRestore_Tasks
                                join revs in Context.SchRestore_Revisions on task.Id equals revs.TaskId
                                where revs.TaskId == taskId && revs.Guid == revisionGuid
                                select revs).FirstOrDefault();
                if (revision != null)
                {
                    revision.IsGoingToBeDeleted = true;
                    Context.SubmitChanges();
                }
            });
        }

        /// <summary>
        /// Counts the links started between fromDate and toDate, both inclusive, plus the active
        /// target databases. A link can count in several totals: a success on an active target adds
        /// to SuccessRestoreCount and InProgressRestoreCount but not to CompletelyRestoredCount.
        /// The backup-type counts take links in range whose revision downloaded successfully, split
        /// by RevBackupType.
        /// </summary>
        public ScheduledRestoreSummary GetSummary(DateTime fromDate, DateTime toDate)
        {
            ScheduledRestoreSummary oSummary = new ScheduledRestoreSummary();
            ExecuteWithLogging("query18",
            () =>
            {
                // The query stays an IQueryable, so each Count below runs as a separate SQL
                // statement over the same date range.
                IQueryable<SchRestore_Rev2TargetDb> query =
                    from rv2db in Context.SchRestore_Rev2TargetDbs
                    where rv2db.DateStarted >= fromDate && rv2db.DateStarted <= toDate
                    select rv2db;

                IQueryable<SchRestore_TargetDatabase> query_db =
                    from targetdb in Context.SchRestore_TargetDatabases
                    where targetdb.IsActive > 0
                    select targetdb;

                // The active ids are read into a HashSet first. LINQ to SQL sends Contains over
                // that set to the server as an IN list of those ids.
                HashSet<int> activeDbIds = query_db.Select(rv => rv.Id).ToHashSet();
                oSummary.ActiveRestoringDbsCount = activeDbIds.Count();
                oSummary.CompletelyRestoredCount =
                    query.Count(rv => rv.RestoreStatus == RestoredRevisionStatus.Success && !activeDbIds.Contains(rv.TargetDatabaseId));

                // Counts links that have not finished, plus links on any active target, whatever
                // their status.
                oSummary.InProgressRestoreCount = query.Count(rv => rv.DateEnded == null || activeDbIds.Contains(rv.TargetDatabaseId));
                oSummary.SuccessRestoreCount = query.Count(rv => rv.RestoreStatus == RestoredRevisionStatus.Success);
                oSummary.FailedRestoreCount = query.Count(rv => rv.RestoreStatus == RestoredRevisionStatus.Failed);

                var downloadedBackups =
                    from rv in Context.SchRestore_Revisions
                    where rv.DownloadStatus == RestoredRevisionDownloadStatus.Success
                    select rv;

                // Each link in range joins to at most one revision by id, so this counts links,
                // not distinct revisions. A revision restored into two targets counts twice.
                oSummary.FullBackups = (from rev2db in query
                                        from rev in downloadedBackups
                                        where rev2db.RevisionId == rev.Id &&
                                        rev.RevBackupType == (int)RevBackupType.Full
                                        select rev).Count();

                oSummary.TlogBackups = (from rev2db in query
                                        from rev in downloadedBackups
                                        where rev2db.RevisionId == rev.Id &&
                                        rev.RevBackupType == (int)RevBackupType.TransactionLog
                                        select rev).Count();

                oSummary.DiffBackups = (from rev2db in query
                                        from rev in downloadedBackups
                                        where rev2db.RevisionId == rev.Id &&
                                        rev.RevBackupType == (int)RevBackupType.Differential
                                        select rev).Count();
            });
            return oSummary;
        }

        /// <summary>
        /// Builds one summary row per target database that has a link started in the range, with
        /// success and failure counts taken from that target's links.
        /// </summary>
        public List<ScheduledRestoreSummaryItem> GetDbSummary(int sqlServerId, DateTime fromDate, DateTime toDate)
        {
            List<ScheduledRestoreSummaryItem> items = null;

            ExecuteWithLogging("query18_1",
            () =>
            {
                // This return leaves only the action, so items stays null and null is returned
                // when the server has no task.
                if (Context.SchRestore_Tasks.Any(z => z.SqlServerId == sqlServerId) == false)
                    return ;

                var query =
                    from rv2db in Context.SchRestore_Rev2TargetDbs
                    where rv2db.DateStarted >= fromDate && rv2db.DateStarted <= toDate
                    group rv2db by rv2db.TargetDatabaseId into gr
                    join target in Context.SchRestore_TargetDatabases on gr.Key equals target.Id
                    let sourceServerName = target.SourceSqlServerName
                    let targetName = target.Parameters
                    select new ScheduledRestoreSummaryItem
                    {
                        // TargetName carries the target's Parameters text.
                        SourceSqlServerName = sourceServerName,
                        TargetName = targetName,
                        CompletelyRestoredCount = gr.Count(rl2db => rl2db.RestoreStatus == RestoredRevisionStatus.Success),
                        SuccessRestoreCount = gr.Count(rl2db => rl2db.RestoreStatus == RestoredRevisionStatus.Success),
                        FailedRestoreCount = gr.Count(rl2db => rl2db.RestoreStatus == RestoredRevisionStatus.Failed),
                    };

                items = query.ToList();
            });

            return items;
        }

        /// <summary>
        /// Returns string.Empty for an id missing from id2name instead of throwing.
        /// </summary>
        private string GetSqlServerNameById(int sqlServerId, Dictionary<int, string> id2name)
        {
            if (id2name.ContainsKey(sqlServerId))
            {
                return id2name[sqlServerId];
            }
            else
            {
                return string.Empty;
            }
        }
        #endregion
        
        #region ScheduledRestoreTask

        /// <summary>
        /// An unknown taskId is ignored. Status is stored through GetHashCode, as in ToProxy.
        /// </summary>
        public void ChangeTaskStatus(int taskId, CommonStatus status)
        {
            ExecuteWithLogging("query19",
            () =>
            {
                SchRestore_Task task = (from tk in Context.SchRestore_Tasks
                                        where tk.Id == taskId
                                        select tk).FirstOrDefault();

                if (task != null)
                {
                    task.Status = status.GetHashCode();
                    Context.SubmitChanges();
                }
            });
        }

        /// <summary>
        /// Deletes the task together with its revisions and their links. It returns how many target
        /// databases the task had, or 0 when no task matched. Revisions and links are submitted
        /// before the task is deleted, so the task row goes only after the rows that carry its id.
        /// </summary>
        public int RemoveTask(int taskId)
        {
            int iTargetDbCount = 0;
            ExecuteWithLogging("query20",
            () =>
            {
                var tasks = from t in Context.SchRestore_Tasks
                            where t.Id == taskId
                            select t;

                foreach (var t in tasks)
                {
                    var targetdbs = from a in Context.SchRestore_TargetDatabases
                                    where a.TaskId == t.Id
                                    select a;

                    // The count is taken before any revision is removed.
                    iTargetDbCount = targetdbs.Count();

                    var rel = from a in Context.SchRestore_Revisions
                              where a.TaskId == t.Id
                              select a;

                    // Удаляем ревизии
                    foreach (var r in rel)
                    {
                        RemoveRev(r);
                    }

                    Context.SubmitChanges();

                    Context.SchRestore_Tasks.DeleteOnSubmit(t);
                }

                Context.SubmitChanges();
            });

            return iTargetDbCount;
        }

        /// <summary>
        /// Marks the revision and its links to target databases for deletion; the caller submits
        /// the changes.
        /// </summary>
        private void RemoveRev(SchRestore_Revision revision)
        {
            Context.SchRestore_Rev2TargetDbs.DeleteAllOnSubmit(revision.SchRestore_Rev2TargetDbs);
            Context.SchRestore_Revisions.DeleteOnSubmit(revision);
        }

        /// <summary>
        /// Deletes a target database and all its links only when the database exists and is
        /// inactive, and returns true only in that case. ExecuteCommand turns {0} into a command
        /// parameter. Links go first, so none is left pointing at a removed target.
        /// </summary>
        public bool DeleteDbFromRestoringHistory(int targetDatabaseId)
        {
            bool bWereChanges = false;
            ExecuteWithLogging("query20_1",
            () =>
            {
                var query_target_dbs =
                    from targetdb in Context.SchRestore_TargetDatabases
                    where targetdb.Id == targetDatabaseId
                    select targetdb;

                var target_db = query_target_dbs.FirstOrDefault();
                if (target_db == null)
                    return;

                if (target_db.IsActive > 0)
                    return;

                Context.ExecuteCommand("DELETE FROM SchRestore_Rev2TargetDbs WHERE TargetDatabaseId = {0}", target_db.Id);
                Context.ExecuteCommand("DELETE FROM SchRestore_TargetDatabases WHERE Id = {0}", target_db.Id);
                bWereChanges = true;
            });

            return bWereChanges;
        }

        /// <summary>
        /// Returns null when the server has no task, and SingleOrDefault throws if it has more than
        /// one. Otherwise it returns the revisions restored into targets of that task whose source
        /// database is databaseName, filtered by onlyFail, range and backup types. There is one
        /// entry per link, so a revision restored into two targets appears twice.
        /// </summary>
        public TalreRix.SharedLocalBLL.DAL.RestoredRevision[] GetRevisionHistoryForDb(int sqlServerId, string databaseName, HistoryRange range, bool onlyFail, RevBackupTypeFlags backupTypes)
        {
            TalreRix.SharedLocalBLL.DAL.RestoredRevision[] revisions = null;
            ExecuteWithLogging("query21",
            () =>
                {
                    int id = 0;
                    // SingleOrDefault gives 0 when no task matches, and 0 is read as no task.
                    if ((id = Context.SchRestore_Tasks.Where(x => x.SqlServerId == sqlServerId).Select(x => x.Id).SingleOrDefault()) == 0)
                    {
                        return;
                    }
                    // A ConstantExpression body marks the unrestricted range from the default
                    // case, which lets the in-memory filter skip compiling. For other ranges the
                    // lambda is compiled and run per row, so DateTime.UtcNow is read when each row
                    // is tested.
                    var linqRange = GetRangeConditionFunc(range);
                    // The in-memory filter uses RevBackupType as a bit position: a revision with
                    // RevBackupType 2 passes only if backupTypes has bit 4 (1 << 2) set.
                    var query =
                        from rev2db in Context.SchRestore_Rev2TargetDbs
                        where !onlyFail || rev2db.RestoreStatus == RestoredRevisionStatus.Failed
                        let targetdb = Context.SchRestore_TargetDatabases.Where(x=>x.Id==rev2db.TargetDatabaseId).Single()
                        where  targetdb.TaskId ==id
                        where  targetdb.SourceDatabaseName== databaseName
                        let revision = Context.SchRestore_Revisions.Where(x=>x.Id==rev2db.RevisionId).Single()
                        select new { rev2db, revision };
                    // The range and the backup types are tested on the rows once read: LINQ to SQL
                    // translates neither an invoked lambda nor a shift.
                    revisions = query.ToList()
                        .Where(x => linqRange.Body is ConstantExpression || linqRange.Compile().Invoke(x.rev2db))
                        .Where(x => ((int)(backupTypes & ((RevBackupTypeFlags)(1 << x.revision.RevBackupType))))!=0)
                        .Select(x => x.revision).Select(Mapper.RevisionToClientRevision).ToArray();
                });
            return revisions;

        }

        /// <summary>
        /// Builds the date filter for a history range. The open-ended ranges compare against
        /// DateTime.UtcNow when the expression runs, not when it is built. Today turns the local
        /// calendar day of range.LocalDate into UTC bounds, both inclusive, so a link started
        /// exactly at the next local midnight still counts. Example: at UTC+3, day D maps to D-1
        /// 21:00 through D 21:00 UTC.
        /// </summary>
        private Expression<Func<SchRestore_Rev2TargetDb, bool>> GetRangeConditionFunc(HistoryRange range)
        {
            switch (range.Type)
            {
                case HistoryRangeType.Last24Hours:
                    return x => x.DateStarted >= DateTime.UtcNow.AddDays(-1);
                case HistoryRangeType.Last7Days:
                    return x => x.DateStarted >= DateTime.UtcNow.AddDays(-7);
                case HistoryRangeType.Last30Days:
                    return x => x.DateStarted >= DateTime.UtcNow.AddDays(-30);
                case HistoryRangeType.Today:
                    DateTime date1 = range.LocalDate.Date.ToUniversalTime();
                    DateTime date2 = range.LocalDate.Date.AddDays(1).ToUniversalTime();
                    return x => x.DateStarted >= date1 && x.DateStarted <= date2;
                default:
                    // Any other range type yields a lambda whose body is the constant true, the
                    // form GetRevisionHistoryForDb checks for.
                    var x1 = Expression.Parameter(typeof(SchRestore_Rev2TargetDb),"x");
                    return Expression.Lambda<Func<SchRestore_Rev2TargetDb, bool>>(Expression.Constant(true), x1);
            }
        }

        /// <summary>
        /// Returns one entry per revision with this Guid that has a link to the target database,
        /// each paired with its link mapped for the client. SingleOrDefault leaves Rev2targetdb
        /// null when no link matches and throws when several match.
        /// </summary>
        public TalreRix.SharedLocalBLL.DAL.RestoringLogInfo[] GetRevisionsAndTasksByGuid(int targetDatabaseId, Guid revisionId)
        {
            TalreRix.SharedLocalBLL.DAL.RestoringLogInfo[] result = null;
            ExecuteWithLogging("query21",
            () =>
            {
                var query =
                    from rev in Context.SchRestore_Revisions
                    where Context.SchRestore_Rev2TargetDbs.Any(rev2db => rev2db.RevisionId == rev.Id && rev2db.TargetDatabaseId == targetDatabaseId) &&
                     rev.Guid == revisionId
                    select rev;
                // Revisions are read into memory first, then mapped to client objects in query
                // order. The Id of each mapped revision selects its link below.
                var clientRevisions=query.ToList().Select(Mapper.RevisionToClientRevision).ToArray();
                result = new TalreRix.SharedLocalBLL.DAL.RestoringLogInfo[clientRevisions.Length];
                for (int i=0; i < result.Length;++i)
                {
                    result[i] = new TalreRix.SharedLocalBLL.DAL.RestoringLogInfo();
                    result[i].revision = clientRevisions[i];
                    result[i].Rev2targetdb =  Context.SchRestore_Rev2TargetDbs.Where(x => x.TargetDatabaseId == targetDatabaseId && x.RevisionId==clientRevisions[i].Id).Select(Mapper.Rev2TargetDbToClientRestoreInfo).WithDbList(Context.SchRestore_TargetDatabases,Mapper.TargetDbToClientRestoreInfo).SingleOrDefault();
                }
            });
            return result;
        }

        /// <summary>
        /// Public form that discards the revision and link the private overload finds.
        /// </summary>
        public bool RevisionWasRestored(int targetDatabaseId, System.Guid revisionId)
        {
            SchRestore_Revision revision;
            SchRestore_Rev2TargetDb r2targetDb;
            return RevisionWasRestored(targetDatabaseId, revisionId, out revision, out r2targetDb);
        }

        /// <summary>
        /// A cache hit returns true with both out values null; only a database lookup fills them. A
        /// link found with a status other than Success gives false with both out values set, and
        /// BeforeRevisionProcessing reuses them instead of creating new rows.
        /// </summary>
        private bool RevisionWasRestored(int targetDatabaseId, System.Guid revisionId,
            out SchRestore_Revision revision, out SchRestore_Rev2TargetDb r2targetDb)
        {
            revision = null;
            r2targetDb = null;
            var p = new Pair<Guid, int>(revisionId, targetDatabaseId);
            if (RestoredRevisionIds.Contains(p))
                return true;
            var oInfo = GetRestoredRevision(targetDatabaseId, revisionId);
            revision = oInfo.Value;
            r2targetDb = oInfo.Key;
            // Only a Success link counts as restored and is cached. Other statuses are looked up
            // again on each call.
            if (oInfo.Key != null && oInfo.Value != null
                    && oInfo.Key.RestoreStatus == RestoredRevisionStatus.Success)
            {
                RestoredRevisionIds.Add(new Pair<Guid, int>(revisionId, targetDatabaseId));
                return true;
            }
            return false;
        }

        /// <summary>
        /// Updates the status of the first link that ties the revision Guid to an active target
        /// database of the task. Other matching links keep their status, and DateEnded is not
        /// changed.
        /// </summary>
        public void ChangeRevisionRestoreStatus(int taskId, Guid revisionId, RestoredRevisionStatus status)
        {
            ExecuteWithLogging("query22",
            () =>
            {
                var query_restore_targetdbs =
                    from rstask in Context.SchRestore_Tasks
                    where rstask.Id == taskId
                    from targetdb in Context.SchRestore_TargetDatabases
                    where targetdb.TaskId == rstask.Id && targetdb.IsActive > 0
                    select targetdb;

                // Active target ids are read first, so the second query can send them as an IN
                // list.
                HashSet<int> rst_dbids = query_restore_targetdbs.Select(run => run.Id).ToHashSet();


                var query_restoring_revision =
                    from rev2db in Context.SchRestore_Rev2TargetDbs
                    where rst_dbids.Contains(rev2db.TargetDatabaseId) &&
                    rev2db.SchRestore_Revision.Guid == revisionId
                    select rev2db;

                // FirstOrDefault yields null when no active target of the task is linked to this
                // revision, and then nothing is written.
                var stRevision = query_restoring_revision.FirstOrDefault();

                if (stRevision != null)
                {
                    stRevision.RestoreStatus = status;
                    Context.SubmitChanges();
                }
            });
        }

        /// <summary>
        /// Requires both the task and the target row to belong to sqlServerId, and compares the
        /// name in the database query. Returns null when no active target has that name.
        /// </summary>
        public SchRestore_TargetDatabase GetActiveDbByName(int sqlServerId, string targetDatabaseName)
        {
            SchRestore_TargetDatabase oDb = null;
            ExecuteWithLogging("query23",
            () =>
            {
                var query_restore_targetdbs =
                    from rstask in Context.SchRestore_Tasks
                    where rstask.SqlServerId == sqlServerId
                    from targetdb in Context.SchRestore_TargetDatabases
                    where targetdb.TaskId == rstask.Id
                    && targetdb.IsActive > 0
                    && targetdb.SqlServerId == sqlServerId
                    && targetdb.DatabaseName == targetDatabaseName
                    select targetdb;

                oDb = query_restore_targetdbs.FirstOrDefault();
            });
            return oDb;
        }

        /// <summary>
        /// Starts a download-driven restore. No file exists yet, so the file name is empty and no
        /// write time is passed. The revision is stored as Downloading with its link Pending, and
        /// the cloud database id and download size are recorded.
        /// </summary>
        public StartRestoreInfoSet BeforeRevisionDownload(ScheduledRestoreTask task, RevisionInfoAD2 revisionInfo, long sizeToDownload)
        {
            string filename = string.Empty;
            RevBackupType backupType = EnumConvertor.ConvertBackupType(revisionInfo.BackupType);
            RevStorageType storageType = EnumConvertor.ConvertStorageType(revisionInfo.StorageType);

            StartRestoreInfoSet set = BeforeRevisionProcessing(task,
                                    revisionInfo.SqlServerName, revisionInfo.DatabaseName, filename, null,
                                    revisionInfo.RevisionId, revisionInfo.VisibleDataSize,
                                    revisionInfo.BackupCreationStarted, storageType, backupType,
                                    RestoredRevisionDownloadStatus.Downloading,
                                    RestoredRevisionStatus.Pending, revisionInfo.DatabaseId, sizeToDownload);

            return set;
        }

        /// <summary>
        /// Starts a restore from a file already on disk. The server and database names come from
        /// the file header, the Guid and length from the revision entry, and the backup time and
        /// types from the revision header. The revision is stored as downloaded and its link as
        /// InProgress, with no cloud id and 0 bytes to download.
        /// </summary>
        public StartRestoreInfoSet BeforeRevisionRestore(ScheduledRestoreTask task,
                                FileInfo fileInfo, StorageInfo fileHeader, Revision revisionEntry, RevHeader revHeader)
        {
            StartRestoreInfoSet set = BeforeRevisionProcessing(task,
                                    fileHeader.Instance, fileHeader.Database, fileInfo.FullName, fileInfo.LastWriteTimeUtc,
                                    revisionEntry.GUID, revisionEntry.Length, revHeader.StartBackupTime.Utc,
                                    revHeader.RevStorageType, revHeader.RevBackupType,
                                    RestoredRevisionDownloadStatus.Success,
                                    RestoredRevisionStatus.InProgress, null, 0);

            return set;
        }

        /// <summary>
        /// Chooses the target database, then either reports that the revision was already restored
        /// into it, writing nothing, or finds or creates the revision and link and saves them. The
        /// order matters: RevisionWasRestored and the link both need the target id from
        /// ConfigureDatabase. When WasRestored comes from the cache, Rev2Db and Revision in the
        /// result are null.
        /// </summary>
        private StartRestoreInfoSet BeforeRevisionProcessing(ScheduledRestoreTask task,
                                                    string sourceSqlServer, string sourceDatabase,
                                                    string filename, DateTime? fileLastWriteUtc,
                                                    System.Guid revisionId, long revisionSize, DateTime backupStartedUtc,
                                                    RevStorageType storageType, RevBackupType backupType,
                                                    RestoredRevisionDownloadStatus downloadStatus,
                                                    RestoredRevisionStatus restoreStatus,
                                                    int? cloudDbId, long sizeToDownload)
        {
            ConfigureDbResult configResult = ConfigureDatabase(task, sourceSqlServer, sourceDatabase,
                                                    backupType, storageType);
            SchRestore_TargetDatabase targetDb = configResult.Database;

            SchRestore_Revision revision;
            SchRestore_Rev2TargetDb r2targetDb;
            bool wasRestored = RevisionWasRestored(targetDb.Id, revisionId, out revision, out r2targetDb);

            // PrevRestoreStatus keeps the status of an existing link, for example Failed from an
            // earlier attempt, before SaveRevisionEntity overwrites it; with no link it is the
            // enum's default. ErrorMessage from ConfigureDatabase is passed along even though a
            // target database was still chosen.
            StartRestoreInfoSet set = new StartRestoreInfoSet
                        {
                            Rev2Db = r2targetDb,
                            Revision = revision,
                            TargetDb = targetDb,
                            WasRestored = wasRestored,
                            PrevRestoreStatus = r2targetDb != null ? r2targetDb.RestoreStatus : default(RestoredRevisionStatus),
                            ErrorMessage = configResult.ErrorMsg
                        };

            // An already-restored revision returns here, so nothing is saved and the GUI state is
            // not touched.
            if (set.WasRestored)
            {
                return set;
            }


            ExecuteWithLogging("query24",
                () =>
                {
                    // The revision may be stored already without a link to this target database.
                    if (set.Revision == null)
                    {
                        set.Revision = (from bkp in Context.SchRestore_Revisions
                                        where bkp.Guid == revisionId && bkp.TaskId == task.Id
                                        select bkp).FirstOrDefault();
                    }
                });

            if (set.Revision == null)
            {
                // A new revision starts with Id 0, which makes SaveRevisionEntity insert it
                // together with its source database.
                set.Revision = new SchRestore_Revision
                                {
                                    DownloadStatus = downloadStatus,
                                    Guid = revisionId,
                                    FileName = filename,
                                    TaskId = task.Id,
                                    BackupCreationStarted = backupStartedUtc,
                                    RevStorageType = Convert.ToInt16(storageType),
                                    RevBackupType = Convert.ToInt16(backupType),
                                    RevisionSize = revisionSize,
                                    SizeToDownload = sizeToDownload,
                                };
            }

            if (set.Rev2Db == null)
            {
                // For a new revision RevisionId is still 0 here; SaveRevisionEntity fills it in
                // once the revision is inserted.
                set.Rev2Db = new SchRestore_Rev2TargetDb
                {
                    DateCreated = DateTime.UtcNow,
                    RevisionId = set.Revision.Id,
                    TargetDatabaseId = set.TargetDb.Id
                };
            }

            SaveRevisionEntity(set.Revision, set.Rev2Db, set.TargetDb.Id, sourceSqlServer, sourceDatabase,
                                downloadStatus, restoreStatus, cloudDbId);
            
            return set;
        }

        /// <summary>
        /// Derives the target database name from the task's template, the source names, a short
        /// backup-type code and the local current time, then decides which target database row to
        /// use. An active target of that name is reused only when it restores the same source
        /// server and database, compared ignoring case, under this task. On a clash, a task that
        /// requires the exact name still gets a target row under that name, returned with the error
        /// text.
        /// </summary>
        private ConfigureDbResult ConfigureDatabase(ScheduledRestoreTask task, string sourceSqlServer, string sourceDatabase,
                                    RevBackupType backupType, RevStorageType storageType)
        {
            string shortDescr = StorageFileNameGenerator.BackupTypeToShortString(backupType, storageType);
            string newDbName = StorageFileNameGenerator.GetFileNameWithTemplate(sourceSqlServer,
                                    sourceDatabase, shortDescr, task.TargetDbNameTemplate, DateTime.Now, false);

            SchRestore_TargetDatabase activeDb = GetActiveDbByName(task.SqlServerId, newDbName);

            if (activeDb != null)
            {
                string errorMessage;
                // A difference in either the source server name or the source database name counts
                // as a clash, even when the same task owns the target.
                if (string.Compare(activeDb.SourceDatabaseName,
                    sourceDatabase, true) != 0
                    || string.Compare(activeDb.SourceSqlServerName,
                    sourceSqlServer, true) != 0
                    )
                {
                    errorMessage = string.Format("Попытка восстановления из бекапов {0}. {1}."
                                                 + " Однако база {2} уже восстанавливается из бекапов {3}.{4}",
                                                 sourceSqlServer, sourceDatabase, newDbName,
                                                 activeDb.SourceSqlServerName, activeDb.SourceDatabaseName);
                }
                else if (activeDb.TaskId != task.Id)
                {
                    errorMessage = string.Format("База {0} уже восстанавливается по другому активному расписанию",
                                                 newDbName);
                }
                else
                {
                    // Same source and same task: the active target is reused and no error is
                    // raised.
                    errorMessage = string.Empty;
                }

                if (!string.IsNullOrEmpty(errorMessage))
                {
                    if (task.IsNeedRestoreWithSpecifiedName())
                    {
                        activeDb = CreateTargetDb(task, sourceSqlServer, sourceDatabase, newDbName, false);
                        return new ConfigureDbResult { ErrorMsg = errorMessage, Database = activeDb };
                    }
                    else
                    {
                        // On this path the result carries only the database from
                        // CreateDbWithNewName; the error text is not returned.
                        activeDb = CreateDbWithNewName(task, sourceSqlServer, sourceDatabase, newDbName);                    
                    }
                }
            }
            else if (task.IsNeedRestoreWithSpecifiedName())
            {
                //Проверить, есть ли база данных с данным именем
                //т.е. база данных создана НЕ в рамках данного шаблона
                List<string> dbNames = _DbAdapter.GetExistingDbNames(task.TargetConnectionSettings);
                // Names are compared ignoring case under the current culture, so a database that
                // differs only in case counts as existing.
                bool isExists = dbNames.Contains(newDbName, StringComparer.Create(System.Globalization.CultureInfo.CurrentCulture, true));
                if (!isExists)
                {
                    // The last argument to CreateTargetDb is true only when no database of that
                    // name exists on the target server yet.
                    activeDb = CreateTargetDb(task, sourceSqlServer, sourceDatabase, newDbName, true);
                }
                else
                {
                    activeDb = CreateTargetDb(task, sourceSqlServer, sourceDatabase, newDbName, false);
                    string errorMessage = string.Format("База данных {0} уже существует и была создана не в рамках текущей задачи."
                            + " Для устранения конфликта удалите существующую БД.", newDbName);
                    return new ConfigureDbResult { ErrorMsg = errorMessage, Database = activeDb };
                }
            }
            else
            {
                // With no active target of this name and no exact-name requirement,
                // CreateDbWithNewName supplies the target.
                activeDb = CreateDbWithNewName(task, sourceSqlServer, sourceDatabase, newDbName);
            }

            return new ConfigureDbResult { Database = activeDb };
        }
        #endregion
    }
}

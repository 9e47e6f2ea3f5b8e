/*
 * Keeps the scheduled-restore tables in step with restore work: source databases, revisions,
 * target databases and the rows linking revisions to target databases. Writers such as
 * SetRevisionStatus and SetRevision look up a parent row and insert it when it is missing. They
 * rely on SubmitChanges to assign the identity value that child rows then reference. Each public
 * writer commits through its own SubmitChanges call. The first CleanRestoreHistory tears history
 * down in order: revision files, per-target folders and linked servers, then link rows, revisions
 * and source databases left without revisions.
 */
using LinqToSql;
using Microsoft.WindowsAzure.Storage.Blob;
using Newtonsoft.Json;
using TalreRix.AgentBLL.CrossCutting;
using TalreRix.AgentBLL.CrossCutting.Compression;
using TalreRix.AgentBLL.CrossCutting.FileManagement;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.StorageSharedTypes.DAL;
using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.Linq;

namespace TalreRix.AgentBLL.ContinuousRestore
{
    public partial class ScheduledRestoreSdfAdapter : IScheduledRestoreSdfAdapter
    {
        /// <summary>
        /// Creates or updates the revision (if <see cref="LinqToSql.SchRestore_Revision.Id"/>==0) and the connection of the revision to a <see cref="LinqToSql.SchRestore_TargetDatabase"/> (<see cref="LinqToSql.SchRestore_Rev2TargetDb"/>).
        /// </summary>
        /// <param name="revision"></param>
        /// <param name="r2targetDb"></param>
        /// <param name="sourceSqlServerName"></param>
        /// <param name="sourceDbName"></param>
        /// <param name="downloadStatus"></param>
        /// <param name="restoreStatus"></param>
        public void SetRevisionStatus(LinqToSql.SchRestore_Revision revision, LinqToSql.SchRestore_Rev2TargetDb r2targetDb, string sourceSqlServerName, string sourceDbName, RestoredRevisionDownloadStatus downloadStatus, RestoredRevisionStatus restoreStatus,int? cloudDbId)
        {
            // For a new revision this value is written by the insert below.
            revision.DownloadStatus = downloadStatus;

            #region Get Key Ids
            //get / insert source database as stored in CB Repository
            if (revision.Id == 0)
            {

                // The source database is matched on server name, database name and task;
                // FirstOrDefault takes the first row if there are duplicates.
                var db = (from d in Context.SchRestore_SourceDatabases where d.SqlServerName == sourceSqlServerName && d.DatabaseName == sourceDbName && d.TaskId == revision.TaskId select d).FirstOrDefault();
                if (db == null)
                {
                    db = new SchRestore_SourceDatabase()
                    {
                        DateCreated = DateTime.UtcNow,
                        TaskId = revision.TaskId,
                        DatabaseName = sourceDbName,
                        SqlServerName = sourceSqlServerName,
                        CloudDatabaseId = cloudDbId
                    };
                    Context.SchRestore_SourceDatabases.InsertOnSubmit(db);
                    // Submitted at once so db.Id holds the identity value used for
                    // revision.SourceDatabaseId below.
                    Context.SubmitChanges();
                }

                // DateTime.MinValue is the default of an unset DateTime, so a creation date
                // supplied by the caller is kept and only a missing one is stamped with UTC now.
                if(revision.DateCreated == DateTime.MinValue)
                {
                    revision.DateCreated = DateTime.UtcNow;
                }
                revision.SourceDatabaseId = db.Id;

                Context.SchRestore_Revisions.InsertOnSubmit(revision);//can be committed without r2Db
                // Committing here assigns revision.Id, which the link row needs as its foreign
                // key. When the revision already has an Id, this branch is skipped, so the caller
                // must have set r2targetDb.RevisionId.
                Context.SubmitChanges();

                r2targetDb.RevisionId = revision.Id;
            }
            #endregion

            r2targetDb.RestoreStatus = restoreStatus;
            if(r2targetDb.DateCreated == DateTime.MinValue)
            {
                r2targetDb.DateCreated = DateTime.UtcNow;
            }
            // Every call restarts the timing: DateStarted is reset to now and DateEnded is
            // cleared, even when the link already existed.
            r2targetDb.DateStarted = DateTime.UtcNow;
            r2targetDb.DateEnded = null;

            //insert/update
            if (r2targetDb.Id == 0)
            {
                // Only a new link (Id 0) is queued for insert; changes to an existing link are
                // written only if Context already tracks that entity.
                Context.SchRestore_Rev2TargetDbs.InsertOnSubmit(r2targetDb);
            }

            Context.SubmitChanges();
        }

        #region task based restore methods

        public ScheduledRestoreTask GetTask(int taskId, IErrorManager errorManager)
        {
            // An unknown task id gives null instead of an exception; otherwise the row is passed
            // to FromProxy together with errorManager.
            var proxyResult = Context.SchRestore_Tasks.Where(x => x.Id == taskId).FirstOrDefault();
            if (proxyResult == null)
                return null;
            return FromProxy(proxyResult, errorManager);
        }

        public List<LinqToSql.SchRestore_TargetDatabase> GetActiveTargetDatabases(int sqlServerId)
        {
            return GetTargetDatabases(sqlServerId, true);
        }

        public List<LinqToSql.SchRestore_TargetDatabase> GetTargetDatabases(int sqlServerId, bool onlyActive = false)
        {
            // The query stays deferred, so the optional Active filter becomes part of the same SQL
            // before ToList runs it.
            var databases = Context.SchRestore_TargetDatabases.Where(d => d.SqlServerId == sqlServerId);
            if (onlyActive)
                databases = databases.Where(d => d.Status == CommonStatus.Active);

            return databases.ToList();
        }

        public void SetTargetDatabase(LinqToSql.SchRestore_TargetDatabase db, bool activate)
        {
            // A target database is identified by its task plus target name, source server name and
            // source database name, each compared with String.Compare's ignore-case flag.
            // SingleOrDefault throws if more than one row matches.
            var sqlDb = Context.SchRestore_TargetDatabases.Where(d => d.TaskId == db.TaskId && (String.Compare(d.DatabaseName, db.DatabaseName, true) == 0 && String.Compare(d.SourceSqlServerName, db.SourceSqlServerName, true) == 0 && String.Compare(d.SourceDatabaseName, db.SourceDatabaseName, true) == 0)).SingleOrDefault();
            if (sqlDb != null)
            {
                if (activate)//restore activates the databases, but not the other way around.unARCHIVE operation does that
                {
                    sqlDb.Status = CommonStatus.Active;
                    if(sqlDb.DateCreated == DateTime.MinValue)
                    {
                        sqlDb.DateCreated = DateTime.UtcNow;
                    }
                }
                // Only the Id is copied back to the caller's object; its other fields are not
                // written to the stored row, and activate=false never deactivates an existing row.
                db.Id = sqlDb.Id;//so that insert/update is ready to happen
            }
            else//target db not already there
            {
                // A new row keeps whatever Status the caller set unless activate forces Active.
                if (activate)
                    db.Status = CommonStatus.Active;

                if(db.DateCreated == DateTime.MinValue)
                {
                    db.DateCreated = DateTime.UtcNow;
                }
                Context.SchRestore_TargetDatabases.InsertOnSubmit(db);//no insert/update needed after this
            }
            Context.SubmitChanges();
        }

        public LinqToSql.SchRestore_Revision GetRevision(int taskId, Guid revisionId)
        {
            // Null when no revision of the task has this Guid; SingleOrDefault throws when several
            // do.
            var oRevision = (from r in Context.SchRestore_Revisions where r.TaskId == taskId && r.Guid == revisionId select r).SingleOrDefault();
            return oRevision;
        }

        public List<KeyValuePair<int, DateTime>> GetLastCompletedFullRestoreDateByCloudDatabase(int taskId, params RestoredRevisionStatus[] statuses)
        {
            // Keeps the task's full revisions that have ended, whose restore status is in statuses
            // and whose source database has a cloud database id, then takes the latest DateEnded
            // per cloud database. Example: cloud database 7 with full revisions ended at 10:00 and
            // 12:00 yields one pair (7, 12:00). An empty statuses array matches nothing.
            var dictionary = (from r in Context.SchRestore_Revisions where r.TaskId == taskId && statuses.Contains(r.RestoreStatus) && r.Type == TalreRix.StorageSharedTypes.DAL.RevisionType.Full && r.DateEnded.HasValue && r.SourceDatabase != null && r.SourceDatabase.CloudDatabaseId != null select new { CloudDatabaseId = r.SourceDatabase.CloudDatabaseId, r.DateEnded }).GroupBy(x => x.CloudDatabaseId, (key, group) => new { CloudDatabaseId = key, Date = group.Max(g => g.DateEnded.Value) }).ToList().ToDictionary(x => x.CloudDatabaseId.Value, x => x.Date);

            // Pairs whose latest end date is DateTime.MinValue, the unset value, are dropped.
            var returnValue = dictionary.Where(x => !x.Value.Equals(DateTime.MinValue)).ToList();
            return returnValue;
        }
        public LinqToSql.SchRestore_Revision SetRevision(int cloudDbId, LinqToSql.SchRestore_Revision revision)
        {
            // The source database is found by cloud database id within the task; SingleOrDefault
            // throws if two source rows share that id.
            var sourceDb = (from d in Context.SchRestore_SourceDatabases where d.CloudDatabaseId == cloudDbId && d.TaskId == revision.TaskId select d).SingleOrDefault();
            if (sourceDb == null)//shouldn't happen. Source Db should have been stored when Target Database was created.
                return null;

            var oRevision = GetRevision(revision.TaskId, revision.Guid);
            // When a revision with the same task and Guid exists, only its FileName is refreshed
            // from the argument. The stored entity then replaces the argument, so the other fields
            // of the passed object are discarded.
            if (oRevision != null)
            {
                oRevision.FileName = revision.FileName;
                revision = oRevision;
            }
            // New and existing revisions alike end up marked Stored and pointed at this source
            // database.
            revision.DownloadStatus = RestoredRevisionDownloadStatus.Stored;

            revision.SourceDatabaseId = sourceDb.Id;
            if (revision.Id == 0)
            {
                if (revision.DateCreated == DateTime.MinValue)
                {
                    revision.DateCreated = DateTime.UtcNow;
                }
                Context.SchRestore_Revisions.InsertOnSubmit(revision);
            }
            Context.SubmitChanges();
            // Returns the entity actually saved, which may be a different instance from the one
            // passed in.
            return revision;
        }

        public void SetRenovationDownloadProgress(int taskId, Guid revisionId, RestoredRevisionDownloadStatus status)
        {

            // An unknown task/Guid pair is ignored without error.
            var revision = (from r in Context.SchRestore_Revisions where r.Guid == revisionId&&r.TaskId==taskId select r).FirstOrDefault();
            if (revision != null)
            {
                revision.DownloadStatus = status;
                Context.SubmitChanges();
            }
        }

        public void CleanRestoreHistory(int taskId, List<RestoredRevisionDownloadStatus> updatableStatuses, bool takeUps2days)
        {
            // Revisions are chosen by download status: their files are deleted right below and
            // their rows at the end.
            var storedReversions = (from r in Context.SchRestore_Revisions where r.TaskId == taskId && updatableStatuses.Contains(r.DownloadStatus) select r).ToList();
            string backup2DaysDestinationParent;
            
            var continiousRestoreSettings = Context.Settings.SingleOrDefault(x => x.Key == SettingKeys.CONTINIOUS_RESTORE_SETTINGS);
            // When the setting holds "-1" no JSON is read and the parent folder defaults to
            // c:\temp; otherwise it comes from Task1BackupLog2DaysDestination.
            if (!continiousRestoreSettings.Value.Equals("-1"))
            {
                ICRTaskSettings crSettings = JsonConvert.DeserializeObject<ICRTaskSettings>(continiousRestoreSettings.Value);
                backup2DaysDestinationParent = crSettings.Task1BackupLog2DaysDestination;
            }
            else
                backup2DaysDestinationParent = @"c:\temp";

            foreach (var r in storedReversions)
            {
                // Files are deleted only when present, so a revision whose file is already gone
                // still has its row removed.
                if (File.Exists(FileAbstract.GetFullPath(r.FileName)))
                    File.DeleteFile(FileAbstract.GetFullPath(r.FileName));
            }

            var allTargetDatabases = Context.SchRestore_TargetDatabases.Where(t => t.TaskId == taskId);
            foreach (var t in allTargetDatabases)
            {
                // The empty catch below swallows any failure for one target database, so the loop
                // moves on to the next and the table deletes after the loop still run.
                try
                {
                    var destinationParent = backup2DaysDestinationParent;
                    //Backup Removal
                    if (takeUps2days)
                    {
                        var couName = t.TargetSqlServer.CredentialsOsUser;
                        var couPswd = Context.SchRestore_Tasks.Single(x => x.Id == taskId).TargetServerCredentialsOsPassword;
                        // The OS user comes from the target server and the password from the task;
                        // the password is decrypted just before impersonating.
                        var couPswdDecrypted = couPswd.Decrypt();

                        var impersonator = new ImpersonationHelper();

                        impersonator.Impersonate(t.TargetSqlServer.SqlServer, couName, couPswdDecrypted);
                        try
                        {
                            // The subfolder name joins source server, source database and target
                            // database with '#'; for example SRV1, Sales and Sales_copy give
                            // SRV1#Sales#Sales_copy.
                            var destinationSubFolder = t.SourceSqlServerName + "#" + t.SourceDatabaseName + "#" + t.DatabaseName;
                            destinationParent = System.IO.Path.Combine(destinationParent, destinationSubFolder);
                            File.CleanupBackup2DaysFolder(destinationParent, DateTime.UtcNow);
                        }
                        finally
                        {
                            // The finally block ends impersonation even when the cleanup throws,
                            // so the folder removal below runs without impersonation.
                            impersonator.UndoImpersonation();
                        }
                    }
                    // Either way this removes the per-database subfolder, not the parent folder
                    // itself.
                    removeFolder(takeUps2days ? destinationParent : System.IO.Path.Combine(destinationParent, t.SourceSqlServerName + "#" + t.SourceDatabaseName + "#" + t.DatabaseName));

                    #region linked server end
                    // Runs for every target database of the task, whether or not takeUps2days is
                    // set.
                    removeLinkedServer(t.Id, t.TargetSqlServer.SqlServer);
                    #endregion
                }
                catch { }
            }

            // Revision links are matched on their revision's download status, so the links of
            // every revision removed here are deleted too.
            Context.SchRestore_Rev2TargetDbs.DeleteAllOnSubmit(from r in Context.SchRestore_Rev2TargetDbs where r.Revision.TaskId == taskId && updatableStatuses.Contains(r.Revision.DownloadStatus) select r);
            Context.SchRestore_Revisions.DeleteAllOnSubmit(storedReversions);
            Context.SchRestore_SourceDatabases.DeleteAllOnSubmit(from d in Context.SchRestore_SourceDatabases where d.TaskId == taskId && !d.Revisions.Any() select d);
            // A single SubmitChanges commits the link, revision and source-database deletions
            // together.
            Context.SubmitChanges();
        }

        public void CleanRestoreHistory(int taskId, List<RestoredRevisionStatus> updatableStatuses)
        {//call us only when there are no source or target dbs left behind. to take the risk of deleting the landing folder
            // Only link rows are deleted, picked by their own RestoreStatus; revisions, source
            // databases, files and folders are left as they are.
            Context.SchRestore_Rev2TargetDbs.DeleteAllOnSubmit(from r in Context.SchRestore_Rev2TargetDbs where r.Revision.TaskId == taskId && updatableStatuses.Contains(r.RestoreStatus) select r);
            Context.SubmitChanges();
        }

        private void removeFolder(String destinationPath)
        {
            // A missing folder is not an error.
            if (!System.IO.Directory.Exists(destinationPath))
                return;
            // GetFiles is not recursive, so only files directly in the folder are deleted; a file
            // that cannot be deleted throws to the caller.
            var filePaths = System.IO.Directory.GetFiles(destinationPath);
            foreach (string filePath in filePaths)
                System.IO.File.Delete(filePath);
            try
            {
                // A non-recursive delete fails if subfolders remain; that failure is swallowed and
                // the folder stays.
                System.IO.Directory.Delete(destinationPath);
            }
            catch { }
        }

        private void removeLinkedServer(int targetDbId, SqlServerAbstract targetServer)
        {
            try
            {
                //Linked server still used by another target database?
                var sqlServerId = Context.SchRestore_TargetDatabases.Where(d => d.Id == targetDbId).Select(d => d.SqlServerId).FirstOrDefault();
                // sqlServerId is 0 when the target database id is unknown. The count spans all
                // tasks and includes this target database, whose row still exists here, so more
                // than one means another target database on the same SQL server remains.
                if (Context.SchRestore_TargetDatabases.Where(x => x.SqlServerId == sqlServerId).ToList().Count > 1)
                {
                    return;
                }

                //Non-linked server added by another target database?
                if (!targetServer.IsRemote)
                {
                    return;
                }

                // The stored-procedure type is loaded by name through reflection. It runs with the
                // current web-services user's credentials, and the target server's name goes into
                // both serverName and name.
                var agentAssembly = System.Reflection.Assembly.Load("TalreRix.AgentBLL");
                var internalUsage = agentAssembly.GetType("TalreRix.AgentBLL.DAL.InternalUsage");
                var serverSp = (AbstractStoredProcedure)Activator.CreateInstance(internalUsage);
                serverSp.SetProperty(SqlPropertyKey.username, WebServicesUserInfo.Current.LoginName);
                serverSp.SetProperty(SqlPropertyKey.password, WebServicesUserInfo.Current.PasswordDecrypted);
                serverSp.SetProperty(SqlPropertyKey.serverName, targetServer.Name);
                serverSp.SetProperty(SqlPropertyKey.userId, WebServicesUserInfo.Current.UserId);
                serverSp.SetProperty(SqlPropertyKey.permissionLevel, PermissionLevel.full);
                serverSp.SetProperty(SqlPropertyKey.name, targetServer.Name);

                // Any exception from the lookup or the execution is caught below, so a failed
                // removal never stops the cleanup.
                serverSp.ExecuteStoredProcedure_SqlCommand();
            }
            catch(Exception ex)
            {//ignored. linked server remains. it can't be harmful.
            }

            return;
        }

        #endregion

    }
}

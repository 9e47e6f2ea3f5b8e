/*
 * Stores a queue of tasks in a TaskQueue table of a SQL Server Compact database and rebuilds typed
 * task objects from its rows. Database work here runs inside ExecuteInTransaction from the base
 * factory, and every read goes through CreateTask, which picks the task class from the TaskType
 * column. Tasks are grouped into sets by RootId: Insert makes a task its own root when RootTaskId
 * is -1, and moving a root task to InProgress deletes the other rows of its set. Download progress
 * is kept as a state string in CurrentState, written by SaveState and read back by GetCurrentPos.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;
using System.Text;
using System.Xml;
using TalreRix.AgentBLL.DAL;
using TalreRix.AgentBLL.DAL.Factories;
using TalreRix.SharedLocalBLL.Downloading;

namespace TalreRix.AgentBLL.DalFactories
{
    /// <summary>
    /// Serves both as the queue worker and as the progress saver, so progress writes land in the
    /// same TaskQueue rows that hold the tasks.
    /// </summary>
    public class TaskQueueFactory : BaseDbFactory, ISdfTaskQueueWorker, IProgressSaver
    {
        #region Constructor

        public TaskQueueFactory(SyncCeEngine connection)
            : base(connection)
        {
        }

        #endregion

        #region ISdfTaskQueueWorker Members

        /// <summary>
        /// A new row always starts Queued, with null result log, dates and state; only the type,
        /// root id, current action and post actions come from the task.
        /// </summary>
        public void Insert(BaseTask task)
        {
            string sSql = @"
INSERT INTO [TaskQueue]
           ([DateCreated]
		   ,[Status]
		   ,[ResultLog]
           ,[DateStarted]
           ,[DateFinished]
           ,[TaskType]
           ,[RootId]
		   ,[CurrentState]
           ,[CurrentAction]
           ,[PostActions])
     VALUES
           (@DateCreated
           ,@Status
           ,null
           ,null
           ,null
           ,@TaskType
           ,@RootId
           ,null
           ,@CurrentAction
           ,@PostActions)
";
            ExecuteInTransaction(delegate(SqlCeTransaction transaction)
            {
                using (IDbCommand cmd = CreateCommand(transaction, sSql))
                {
                    AddParameterWithValue(cmd, "@DateCreated", DateTime.UtcNow);
                    AddParameterWithValue(cmd, "@Status", UniversalTaskStatus.Queued);
                    AddParameterWithValue(cmd, "@TaskType", task.Type);

                    AddParameterWithValue(cmd, "@RootId", task.RootTaskId);
                    AddParameterWithValue(cmd, "@CurrentAction", task.CurrentAction);
                    AddParameterWithValue(cmd, "@PostActions", task.PostActions);

                    TryExecuteNonQuery(cmd);
                }
                // SELECT @@IDENTITY runs in the same transaction right after the insert, so it
                // returns the Id generated for this row, which is written back into task.Id.
                using (IDbCommand cmd = CreateCommand(transaction, @"SELECT @@IDENTITY"))
                {
                    task.Id = Convert.ToInt32(TryExecuteScalar(cmd));
                    // RootTaskId -1 marks a task that starts a new set; if the insert yields Id
                    // 42, RootId becomes 42 both on the object and in the row, so tasks inserted
                    // later with RootTaskId 42 join that set.
                    if (task.RootTaskId == -1)
                    {
                        task.RootTaskId = task.Id;
                        // Id is an int, so formatting it into the SQL yields only digits, and the
                        // one {0} fills both the new RootId and the row filter.
                        cmd.CommandText = string.Format("UPDATE [TaskQueue] SET RootId = {0} WHERE Id = {0}", task.Id);
                        TryExecuteNonQuery(cmd);
                    }
                }
            });
        }

        /// <summary>
        /// Returns null when no row is Queued; the query has no ORDER BY, so which of several
        /// queued rows comes back is left to the database.
        /// </summary>
        public BaseTask GetNextTask()
        {
            BaseTask task = null;
            ExecuteInTransaction(delegate(SqlCeTransaction transaction)
            {
                SqlQueryPart oQuery = new SqlQueryPart(@"
select top 1	
	*
from TaskQueue
WHERE
	Status = @Status
");
                oQuery.AddParameter("Status", UniversalTaskStatus.Queued);
                using (IDbCommand cmd = CreateCommand(transaction, oQuery.Text))
                {
                    oQuery.ApplyParametersToCmd(cmd);
                    using (IDataReader reader = TryExecuteReader(cmd))
                    {
                        if (reader.Read())
                        {
                            task = CreateTask(reader);
                        } 
                    }
                }
            });
            return task;
        }

        /// <summary>
        /// Each task constructor reads its own columns from the reader's current row; an unlisted
        /// TaskType throws NotImplementedException with the type name, which also ends any Select
        /// that reaches such a row.
        /// </summary>
        private BaseTask CreateTask(IDataReader dataReader)
        {
            UniversalTaskType type = (UniversalTaskType)Convert.ToInt32(dataReader["TaskType"]);
            switch (type) {
                case UniversalTaskType.Download :
                    return new DownloadTask(dataReader);
                case UniversalTaskType.ValidateIntegrity :
                    return new ValidateIntegrityTask(dataReader);
                case UniversalTaskType.RestoreDb :
                    return new RestoreDbTask(dataReader);
                case UniversalTaskType.RunSql:
                    return new RunSqlScriptTask(dataReader);
                case UniversalTaskType.DeleteFile :
                    return new DeleteFileTask(dataReader);
                case UniversalTaskType.EmailNotify:
                    return new EmailNotifyTask(dataReader);
                case UniversalTaskType.ShowMsgBox :
                    return new ShowMsgBoxTask(dataReader);
                default:
                    throw new NotImplementedException(type.ToString());
            }
        }

        /// <summary>
        /// Builds an extra SET fragment before running the update: Terminated, Error and Completed
        /// stamp DateFinished, InProgress and Queued stamp DateStarted, and any other status such
        /// as Paused changes no date.
        /// </summary>
        public void ChangeStatus(BaseTask task, UniversalTaskStatus status, string message, bool resetState)
        {
            message = message ?? string.Empty;
            DateTime dtNow = DateTime.UtcNow;
            SqlQueryPart oQuery = new SqlQueryPart();
            if (status == UniversalTaskStatus.Terminated ||
                status == UniversalTaskStatus.Error ||
                status == UniversalTaskStatus.Completed) {
                // The fragment starts with a comma because it is placed after the [Status] =
                // @Status assignment.
                oQuery.Text = ",\r\n\tDateFinished = @DateNow";
                oQuery.AddParameter("DateNow", dtNow);
            } else if (
                status == UniversalTaskStatus.InProgress ||
                status == UniversalTaskStatus.Queued
                ) {
                oQuery.Text = ",\r\n\tDateStarted = @DateNow";
                oQuery.AddParameter("DateNow", dtNow);
            }
            if (resetState) {
                // Appended after any date fragment, so with no date it still begins with its own
                // comma.
                oQuery.Text += ", CurrentState=''";
            }
            ExecuteInTransaction(delegate(SqlCeTransaction transaction)
            {
                // The same query object is reused so that the DateNow parameter added earlier
                // stays attached; Completed with resetState gives "set [Status] = @Status,
                // DateFinished = @DateNow, CurrentState='' where [Id] = @Id".
                oQuery.Text = 
             string.Format(
@"
update [TaskQueue]
set
	[Status] = @Status
{0}
where
	[Id] = @Id",
			oQuery.Text);
                oQuery.AddParameter("Status", status);
                oQuery.AddParameter("Id", task.Id);
                TryExecuteNonQuery(transaction, oQuery);
                // The log message goes through BaseTask.SaveLogMessage as an empty string when the
                // caller passed null.
                BaseTask.SaveLogMessage(task.Id, message);

                // The in-memory task is updated to match the row, using the same timestamp that
                // was written to the database.
                task.Status = status;
                task.ResultLogMessage = message;

                if (status == UniversalTaskStatus.Terminated ||
                status == UniversalTaskStatus.Error ||
                status == UniversalTaskStatus.Completed)
                {
                    task.DateFinishedUtc = dtNow;
                }
                else if (
                    status == UniversalTaskStatus.InProgress ||
                    status == UniversalTaskStatus.Queued
                    )
                {
                    task.DateStartedUtc = dtNow;
                }

                if (resetState)
                {
                    task.CurrentState = string.Empty;
                }

                // When the root of a set starts, every other row with its RootId is deleted in the
                // same transaction; root 42 with rows 43 and 44 in its set keeps only row 42.
                if (status == UniversalTaskStatus.InProgress &&
                    task.Id == task.RootTaskId) {
                    const string sDeleteOldSets = @"
DELETE TaskQueue
WHERE RootId = @RootTaskId
and Id <> @RootTaskId
";
                    using (IDbCommand deleteCmd = CreateCommand(transaction, sDeleteOldSets))
                    {
                        AddParameterWithValue(deleteCmd, "@RootTaskId", task.Id);
                        TryExecuteNonQuery(deleteCmd);
                    }
                }
            });
        }

        /// <summary>
        /// The root itself is included because its RootId equals its own Id; results come back
        /// ordered by DateCreated.
        /// </summary>
        public List<BaseTask> GetAllTasksInSet(int rootTaskId)
        {
            string sWhere = string.Format("RootId = {0}", rootTaskId);
            return Select(sWhere);
        }

        /// <summary>
        /// Returns null rather than throwing when no row has that Id.
        /// </summary>
        public BaseTask GetTaskById(int taskId) {
            var where = String.Format("Id = {0}", taskId);
            var tasks = Select(where);
            
            return tasks != null && tasks.Count > 0 ? tasks[0] : null;
        }

        List<BaseTask> Select(string where)
        {
            return Select(where, "DateCreated");
        }

        /// <summary>
        /// Both arguments are inserted into the SQL as raw text; an empty where or orderBy leaves
        /// that clause out entirely.
        /// </summary>
        List<BaseTask> Select(string where, string orderBy)
        {
            string sWhere = string.IsNullOrEmpty(where) ? string.Empty : "WHERE " + where;
            string sOrderBy = string.IsNullOrEmpty(orderBy) ? string.Empty : "ORDER BY " + orderBy;
            string sSql = string.Format(@"
SELECT *
FROM [TaskQueue]
{0}
{1}
", sWhere, sOrderBy);
            // Filled inside the transaction delegate; stays empty when no rows match.
            List<BaseTask> tasks = new List<BaseTask>();
            ExecuteInTransaction(delegate(SqlCeTransaction transaction)
            {
                using (IDbCommand cmd = CreateCommand(transaction, sSql))
                {
                    using (IDataReader reader = TryExecuteReader(cmd))
                    {
                        while (reader.Read())
                        {
                            BaseTask task = CreateTask(reader);
                            tasks.Add(task);
                        }
                    }
                }
            });
            return tasks;
        }

        public List<QueuedTaskInfo> GetAllTasksOfType(UniversalTaskType taskType)
        {
            // GetHashCode on an int-based enum yields its numeric value, so the filter compares
            // against the integer stored in TaskType; newest tasks come first.
            string sWhere = string.Format("TaskType = {0}", taskType.GetHashCode());
            string sOrderBy = "DateCreated desc";
            List<BaseTask> tasks = Select(sWhere, sOrderBy);
            List<QueuedTaskInfo> list = new List<QueuedTaskInfo>();
            foreach (BaseTask task in tasks) {
                QueuedTaskInfo info = QueuedTaskInfo.CreateForTask(task);
                list.Add(info);
            }
            return list;
        }

        #endregion

        #region IProgressSaver Members

        /// <summary>
        /// DownloadTask.WriteState serializes the position and total, and the result overwrites
        /// CurrentState; an Id with no row updates nothing.
        /// </summary>
        public void SaveState(int taskId, long current, long total)
        {
            string xml = DownloadTask.WriteState(current, total);
            string sSql = @"
UPDATE TaskQueue
SET
	CurrentState = @State
WHERE
	Id = @TaskId
";
            ExecuteInTransaction(delegate(SqlCeTransaction transaction)
            {
                using (IDbCommand cmd = CreateCommand(transaction, sSql))
                {
                    AddParameterWithValue(cmd, "State", xml);
                    AddParameterWithValue(cmd, "TaskId", taskId);
                    TryExecuteNonQuery(cmd);
                }
            });
        }

        /// <summary>
        /// Stays -1 when CurrentState comes back as anything other than a string, such as a NULL
        /// column or a missing row; otherwise the position is parsed by
        /// DownloadTask.GetCurrentPosFromState.
        /// </summary>
        public long GetCurrentPos(int taskId)
        {
            string sSql = string.Format(@"
SELECT
	CurrentState
FROM TaskQueue WHERE Id = {0}
", taskId);
            long iResult = -1;
            ExecuteInTransaction(delegate(SqlCeTransaction transaction)
            {
                using (IDbCommand cmd = CreateCommand(transaction, sSql))
                {
                    object oCurrentState = TryExecuteScalar(cmd);
                    if (oCurrentState is string) {
                        DownloadTaskState state =
                            DownloadTask.GetCurrentPosFromState((string)oCurrentState);
                        iResult = state.CurrentPos;
                    }
                }
            });
            return iResult;
        }
        #endregion

        #region ISdfTaskQueueWorker Members
        /// <summary>
        /// The Status filter lets only tasks that are not Completed receive new post actions; a
        /// completed task is left as it is.
        /// </summary>
        public void ModifyPostActions(int taskId, string xmlActions)
        {
            SqlQueryPart oWhere = new SqlQueryPart(@"Id = @TaskId and Status not in (@Completed)");
            oWhere.AddParameter("TaskId", taskId);
            oWhere.AddParameter("Completed", UniversalTaskStatus.Completed);
            Dictionary<string, object> properties = new Dictionary<string, object>
            {
                {"PostActions", xmlActions}
            };
            ExecuteInTransaction(delegate(SqlCeTransaction transaction)
            {
                Update("TaskQueue", oWhere, properties, transaction);
                
            });
        }

        /// <summary>
        /// Removes every row whose RootId equals taskId, so passing a root Id deletes the whole set
        /// including the root.
        /// </summary>
        public void DeleteTask(int taskId) {
            string sWhere = string.Format("RootId = {0}", taskId);
            ExecuteInTransaction(delegate(SqlCeTransaction transaction)
            {
                Delete(sWhere, transaction);
            });
        }

        /// <summary>
        /// Puts InProgress and Paused tasks back to Queued, storing the status as its integer
        /// value, and returns the row count reported by Update.
        /// </summary>
        public int ResetAllCurrentDownloadTasks()
        {
            SqlQueryPart oWhere = new SqlQueryPart("Status in (@InProgress, @Paused)");
            oWhere.AddParameter("InProgress", UniversalTaskStatus.InProgress);
            oWhere.AddParameter("Paused", UniversalTaskStatus.Paused);
            var properties = new Dictionary<string, object>{
                {"Status", UniversalTaskStatus.Queued.GetHashCode()}
            };
            int iAffectedCount = 0;
            ExecuteInTransaction(delegate(SqlCeTransaction transaction)
            {
                iAffectedCount = Update("TaskQueue", oWhere, properties, transaction);
            });
            return iAffectedCount;
        }

        #endregion

        #region BaseDbFactory Members

        protected override string TableName
        {
            get { return "TaskQueue"; }
        }

        #endregion

        /// <summary>
        /// Loads all Queued, InProgress and Paused tasks and compares each TargetPath to filename
        /// ignoring case.
        /// </summary>
        public bool HasActiveTasksForThisFile(string filename)
        {
            string sWhere = string.Format(
                "Status in ({0}, {1}, {2})",
                UniversalTaskStatus.Queued.GetHashCode(),
                UniversalTaskStatus.InProgress.GetHashCode(),
                UniversalTaskStatus.Paused.GetHashCode());
            List<BaseTask> tasks = Select(sWhere);
            foreach (BaseTask baseTask in tasks)
            {
                if (string.Compare(baseTask.TargetPath, filename, true) == 0) {
                    return true;   
                }
            }
            return false;
        }

        /// <summary>
        /// The result holds one entry for each requested root id, empty when that set has no rows;
        /// a repeated id makes Dictionary.Add throw.
        /// </summary>
        public Dictionary<int, List<BaseTask>> ExtractPostActionsDetails(IEnumerable<int> rootTaskIds)
        {
            StringBuilder commaSeparatedIds=new StringBuilder();
            Dictionary<int, List<BaseTask>> allDetails = new Dictionary<int, List<BaseTask>>();
            foreach (int rootId in rootTaskIds)
            {
                allDetails.Add(rootId,new List<BaseTask>());
                commaSeparatedIds.Append(rootId);
                commaSeparatedIds.Append(",");
            }
            string whereClause;
            // Each id adds at least one digit and a comma, so any input reaches length 2; empty
            // input throws ArgumentException.
            if (commaSeparatedIds.Length > 1)
            {
                // Drops the trailing comma, turning "5,7," into "RootId in (5,7)".
                commaSeparatedIds.Remove(commaSeparatedIds.Length - 1, 1);
                whereClause = String.Format("RootId in ({0})", commaSeparatedIds);
            }
            else
            {
                throw new ArgumentException("task count = 0");
            }
            // Ordering by RootId then DateCreated leaves each set's list in creation order.
            List<BaseTask> list = Select(whereClause, "RootId, DateCreated");
            List<BaseTask> tasks;
            foreach (BaseTask task in list)
            {
                if (allDetails.TryGetValue(task.RootTaskId,out tasks))
                {
                    tasks.Add(task);
                }
            }
            return allDetails;
        }

        /// <summary>
        /// Lists every task in the queue, ordered by Id, as QueuedTaskInfo entries.
        /// </summary>
        public List<QueuedTaskInfo> GetAllTasks()
        {
            List<BaseTask> tasks = Select(string.Empty, "Id");
            List<QueuedTaskInfo> list = new List<QueuedTaskInfo>();
            foreach (BaseTask task in tasks)
            {
                QueuedTaskInfo info = QueuedTaskInfo.CreateForTask(task);
                list.Add(info);
            }
            return list;
        }
    }
}

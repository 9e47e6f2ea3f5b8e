using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Xml;
using TalreRix.SharedLocalBLL.Workers;

namespace TalreRix.SharedLocalBLL.Downloading
{
    /// <summary>
    /// One step of a queued task set (download, restore, validate...). A task is stored as a
    /// TaskQueue row: its own XML Action in CurrentAction, the steps still to run after it in
    /// PostActions, and its progress in CurrentState. Tasks of one set share the RootTaskId of the
    /// first task; -1 marks a task that starts a new set.
    /// </summary>
    public abstract class BaseTask : IBaseTask
    {
        #region Properties

        public int Id { get; set; }

        public int RootTaskId { get; set; }

        public UniversalTaskType Type { get; set; }

        public UniversalTaskStatus Status { get; set; }

        /// <summary>
        /// The file the task works on (downloaded, restored from, validated or deleted).
        /// </summary>
        public string TargetPath { get; set; }

        /// <summary>
        /// XML Actions to run after this task, as XmlTaskWorker writes them.
        /// </summary>
        public string PostActions { get; set; }

        /// <summary>
        /// The XML Action of this task itself.
        /// </summary>
        public string CurrentAction { get; set; }

        /// <summary>
        /// XML progress state (see DownloadTask.WriteState).
        /// </summary>
        public string CurrentState { get; set; }

        public string ResultLogMessage { get; set; }

        public string ResultLogMessage2
        {
            get { return ResultLogMessage; }
        }

        public DateTime DateStartedUtc { get; set; }

        public DateTime DateFinishedUtc { get; set; }

        /// <summary>
        /// A task that returns true still runs when a step before it has failed.
        /// </summary>
        public virtual bool ExecuteAnyway
        {
            get { return false; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// A new task, which starts a new task set once it is queued.
        /// </summary>
        protected BaseTask()
        {
            RootTaskId = -1;
            Status = UniversalTaskStatus.Pending;
        }

        /// <summary>
        /// A task read from its XML Action (an element of a PostActions list).
        /// </summary>
        protected BaseTask(UniversalTaskType type, string xmlAction)
            : this()
        {
            Type = type;
            CurrentAction = xmlAction;
            ParseXmlAction(LoadXml(xmlAction));
        }

        /// <summary>
        /// A task read from its TaskQueue row.
        /// </summary>
        protected BaseTask(IDataReader dataReader)
        {
            Id = Convert.ToInt32(dataReader["Id"]);
            RootTaskId = Convert.ToInt32(dataReader["RootId"]);
            Type = (UniversalTaskType)Convert.ToInt32(dataReader["TaskType"]);
            Status = (UniversalTaskStatus)Convert.ToInt32(dataReader["Status"]);
            DateStartedUtc = GetDateTime(dataReader["DateStarted"]);
            DateFinishedUtc = GetDateTime(dataReader["DateFinished"]);
            CurrentState = GetString(dataReader["CurrentState"]);
            CurrentAction = GetString(dataReader["CurrentAction"]);
            PostActions = GetString(dataReader["PostActions"]);

            ResultLogMessage = LoadLogMessage(Id);
            if (ResultLogMessage == null)
            {
                ResultLogMessage = GetString(dataReader["ResultLog"]);
            }

            ParseXmlAction(LoadXml(CurrentAction));
        }

        #endregion

        #region XML

        /// <summary>
        /// Reads the task's own attributes from its Action element.
        /// </summary>
        protected abstract void ParseXmlAction(XmlDocument doc);

        /// <summary>
        /// Writes the task as one Action element.
        /// </summary>
        public abstract void WriteTo(XmlTextWriter writer, bool includeInternal);

        /// <summary>
        /// Writes the attributes kept for the queue only (id, set and status); written only when
        /// includeInternal is set. Call it right after the Action element is opened.
        /// </summary>
        protected void WriteInternal(XmlTextWriter writer, bool includeInternal)
        {
            if (!includeInternal)
            {
                return;
            }
            writer.WriteAttributeString("id", Id.ToString());
            writer.WriteAttributeString("rootId", RootTaskId.ToString());
            writer.WriteAttributeString("status", ((int)Status).ToString());
        }

        /// <summary>
        /// The task's Action element as it is stored in CurrentAction.
        /// </summary>
        protected string GenerateCurrentAction()
        {
            var sb = new StringBuilder();
            using (var xmlWriter = new XmlTextWriter(new StringWriter(sb)))
            {
                WriteTo(xmlWriter, false);
            }
            return sb.ToString();
        }

        private static XmlDocument LoadXml(string xmlAction)
        {
            var doc = new XmlDocument();
            // No resolver, so loading does not fetch external entities or DTDs.
            doc.XmlResolver = null;
            doc.LoadXml(xmlAction);
            return doc;
        }

        #endregion

        /// <summary>
        /// Text added to the task's description, e.g. the kind of SQL script.
        /// </summary>
        public virtual string GetAdditionalDesc()
        {
            return string.Empty;
        }

        #region Static helpers

        public static List<T> GetTasks<T>(List<BaseTask> tasks) where T : BaseTask
        {
            var result = new List<T>();
            if (tasks != null)
            {
                foreach (BaseTask task in tasks)
                {
                    T typedTask = task as T;
                    if (typedTask != null)
                    {
                        result.Add(typedTask);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// The first task of the given class, or null.
        /// </summary>
        public static T GetTask<T>(List<BaseTask> tasks) where T : BaseTask
        {
            List<T> typedTasks = GetTasks<T>(tasks);
            return typedTasks.Count > 0 ? typedTasks[0] : null;
        }

        /// <summary>
        /// The result log of a task can be longer than the ResultLog column holds, so it is kept
        /// in a file per task.
        /// </summary>
        public static void SaveLogMessage(int taskId, string message)
        {
            string filename = GetLogFilename(taskId);
            string dir = Path.GetDirectoryName(filename);
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            File.WriteAllText(filename, message ?? string.Empty, Encoding.UTF8);
        }

        /// <summary>
        /// Null when no log was saved for the task.
        /// </summary>
        private static string LoadLogMessage(int taskId)
        {
            string filename = GetLogFilename(taskId);
            if (!File.Exists(filename))
            {
                return null;
            }
            return File.ReadAllText(filename, Encoding.UTF8);
        }

        private static string GetLogFilename(int taskId)
        {
            return Path.Combine(Path.Combine(AppInfo.AppDataLocal, "TaskQueue"), string.Format("task_{0}_result.log", taskId));
        }

        private static DateTime GetDateTime(object value)
        {
            if (value == null || value == DBNull.Value)
            {
                return DateTime.MinValue;
            }
            return DateTime.SpecifyKind(Convert.ToDateTime(value), DateTimeKind.Utc);
        }

        private static string GetString(object value)
        {
            if (value == null || value == DBNull.Value)
            {
                return null;
            }
            return Convert.ToString(value);
        }

        #endregion
    }
}

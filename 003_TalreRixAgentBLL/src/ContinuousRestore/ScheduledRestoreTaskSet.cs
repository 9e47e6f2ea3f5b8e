/*
 * Tracks the progress of the download and restore steps for one revision of a scheduled restore
 * task. LoadTasks numbers the step list and builds one QueuedTaskInfo per step. The Start and
 * Finish overloads then find an info by step number or step type, stamp its status and UTC times,
 * and push each change with UpdateLog. Finishing takes the log from the caller, or else from the
 * shared FlatSpyListener, which is then reset. It also writes the combined log of all steps to a
 * file for this task and revision. Before LoadTasks, every lookup returns null, which makes those
 * calls no-ops.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.ErrorListeners;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.Utils;
using TalreRix.SharedLocalBLL.Downloading;
using TalreRix.SharedLocalBLL.Notifications;

namespace TalreRix.AgentBLL.ContinuousRestore
{
    public class ScheduledRestoreTaskSet
    {
        private readonly IErrorManager _ErrorManager;
        /// <summary>
        /// Gathers restore output between finishes. FinishTask and UpdateDownloadState read it, and
        /// FinishTask resets it.
        /// </summary>
        public readonly FlatSpyListener _Listener;
        private readonly int TaskId;

        public List<BaseTask> Tasks { get; private set; }

        public List<QueuedTaskInfo> TaskInfos { get; private set; }

        public Guid RevisionId { get; private set; }

        public ScheduledRestoreTaskSet(IErrorManager errorManager, FlatSpyListener listener, int taskId)
        {
            _ErrorManager = errorManager;
            _Listener = listener;
            TaskId = taskId;
        }

        public void LoadTasks(List<BaseTask> tasks, Guid revisionId)
        {
            RevisionId = revisionId;

            // Each step's Id is overwritten with its list position (0, 1, 2, ...), replacing any
            // Id it came with.
            for (int i = 0; i < tasks.Count; i++)
            {
                tasks[i].Id = i;
            }

            Tasks = tasks;
            TaskInfos = tasks.Select(x => QueuedTaskInfo.CreateForTask(x)).ToList();
        }

        public void StartTask(UniversalTaskType taskType)
        {
            var taskInfo = GetTaskInfo(taskType);
            if (taskInfo == null) return;
            StartTask(taskInfo);
        }

        public void StartTask(int taskId)
        {
            var taskInfo = GetTaskInfo(taskId);
            if (taskInfo == null) return;
            StartTask(taskInfo);
        }

        public void FinishTask(int taskId, bool success, string log = null)
        {
            var status = success ? UniversalTaskStatus.Success : UniversalTaskStatus.Error;
            var taskInfo = GetTaskInfo(taskId);
            if (taskInfo == null) return;
            FinishTask(taskInfo, status, log);
        }

        public void FinishTask(bool success, UniversalTaskType taskType, string log = null)
        {
            var status = success ? UniversalTaskStatus.Success : UniversalTaskStatus.Error;
            var taskInfo = GetTaskInfo(taskType);
            if (taskInfo == null) return;
            FinishTask(taskInfo, status, log);
        }

        public void FinishTask(UniversalTaskStatus status, UniversalTaskType taskType, string log = null)
        {
            var taskInfo = GetTaskInfo(taskType);
            if (taskInfo == null) return;
            FinishTask(taskInfo, status, log);
        }

        private void StartTask(QueuedTaskInfo taskInfo)
        {
            taskInfo.Status = UniversalTaskStatus.Processing;
            taskInfo.DateStartedUtc = DateTime.UtcNow;
            taskInfo.UpdateLog();
        }

        private void FinishTask(QueuedTaskInfo taskInfo, UniversalTaskStatus status, string log)
        {
            taskInfo.Status = status;
            taskInfo.DateFinishedUtc = DateTime.UtcNow;
            // A log from the caller takes precedence. Otherwise the listener's log goes into both
            // message fields, and an empty listener log leaves the earlier messages in place.
            if (!string.IsNullOrEmpty(log))
            {
                taskInfo.ResultLogMessage = log;
            }
            else
            {
                //it's a restoring: log is empty
                string restoreLog = _Listener.GetLog();
                if (!string.IsNullOrEmpty(restoreLog))
                {
                    taskInfo.ResultLogMessage = restoreLog;
                    taskInfo.ResultLogMessage2 = restoreLog;
                }
            }

            taskInfo.UpdateLog();

            // The listener is reset after every finish, even when an explicit log was passed, so
            // this step's output does not carry into the next step's log.
            _Listener.Reset();

            //write complete log to separate file
            try //do not propagate exceptions here
            {
                // On every finish, the combined log of all steps so far is written to the file for
                // this task and revision, and its folder is created first if it is missing.
                string filename = DirLocator.GetScheduledRestoreLogFilename(TaskId, RevisionId);
                string dir = Path.GetDirectoryName(filename);
                if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);

                var totalLog = GetTotalLog();
                using (var writer = new StreamWriter(StreamCreator.GetCreatingStream(filename), Encoding.UTF8))
                {
                    writer.Write(totalLog);
                }
            }
            catch (Exception ex)
            {
                // A write failure only reaches the error manager, so logging problems do not fail
                // the step.
                _ErrorManager.AddError(ex);
            }
        }

        public void UpdateDownloadState(DownloadProgressState downloadState)
        {
            var downloadTaskInfo = GetTaskInfo(UniversalTaskType.Download);
            if (downloadTaskInfo != null)
            {
                // A negative percentage leaves the last known value in place.
                if (downloadState.Percents >= 0) downloadTaskInfo.Percents = (decimal)downloadState.Percents;
                // The status is converted through int, so the download status enum and
                // UniversalTaskStatus must keep matching numeric values.
                downloadTaskInfo.Status = (UniversalTaskStatus)((int)downloadState.Status);
                downloadTaskInfo.RemainingTicks = downloadState.RemainingTime.Ticks;
                downloadTaskInfo.ResultLogMessage = _Listener.GetLog();
                downloadTaskInfo.UpdateLog();
            }
        }

        public QueuedTaskInfo GetTaskInfo(UniversalTaskType taskType)
        {
            if (TaskInfos == null) return null;
            // When several steps share a type, the first one in list order is used.
            return TaskInfos.Where(x => x.Type == taskType).FirstOrDefault();
        }

        public QueuedTaskInfo GetTaskInfo(int taskId)
        {
            if (TaskInfos == null) return null;
            return TaskInfos.Where(x => x.TaskId == taskId).FirstOrDefault();
        }

        public string GetTotalLog()
        {
            return DownloadRestoreLogBuilder.GetTotalLog(Tasks, TaskInfos);
        }
    }
}

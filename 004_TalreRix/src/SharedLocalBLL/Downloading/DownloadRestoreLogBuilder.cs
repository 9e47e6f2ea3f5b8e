using System;
using System.Collections.Generic;
using System.Text;
using TalreRix.RepositoryBLL.Utils;

namespace TalreRix.SharedLocalBLL.Downloading
{
    /// <summary>
    /// Builds the text reports of a task set (download, restore and the steps after them): the
    /// full log for the report e-mail and the scheduled restore log file, and a one-line-per-step
    /// summary for the GUI.
    /// </summary>
    public static class DownloadRestoreLogBuilder
    {
        /// <summary>
        /// Log of a scheduled restore: the steps in their order, each with its state and log.
        /// taskInfos[i] is the state of tasks[i].
        /// </summary>
        public static string GetTotalLog(List<BaseTask> tasks, List<QueuedTaskInfo> taskInfos)
        {
            var sb = new StringBuilder();
            if (tasks == null || taskInfos == null)
            {
                return string.Empty;
            }
            for (int i = 0; i < tasks.Count && i < taskInfos.Count; i++)
            {
                QueuedTaskInfo info = taskInfos[i];
                AppendStep(sb, tasks[i], info.Status, info.DateStartedUtc, info.ResultLogMessage2 ?? info.ResultLogMessage);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Log of a queued task set: the steps that have run, in their order, and then the steps
        /// that were not run. With considerEmailAsSent the e-mail step that sends this report is
        /// shown as completed.
        /// </summary>
        public static string GetTotalLog(XmlTaskWorker worker, List<BaseTask> tasks, bool considerEmailAsSent)
        {
            var sb = new StringBuilder();
            if (tasks == null || tasks.Count == 0)
            {
                return string.Empty;
            }
            foreach (BaseTask task in tasks)
            {
                UniversalTaskStatus status = task.Status;
                if (considerEmailAsSent && task.Type == UniversalTaskType.SendEmailNotification &&
                    status == UniversalTaskStatus.InProgress)
                {
                    status = UniversalTaskStatus.Completed;
                }
                AppendStep(sb, task, status, task.DateStartedUtc, task.ResultLogMessage);
            }

            List<BaseTask> notRun = worker.ReadTasks(tasks[tasks.Count - 1].PostActions);
            foreach (BaseTask task in notRun)
            {
                AppendStep(sb, task, UniversalTaskStatus.Pending, DateTime.MinValue, null);
            }
            return sb.ToString();
        }

        /// <summary>
        /// One line per planned step (plan: the root task and its post actions): the step and
        /// how it ended, or that it was not run. tasks are the steps that have run, in order.
        /// </summary>
        public static string GetTaskSetSummary(List<BaseTask> tasks, List<BaseTask> plan)
        {
            var sb = new StringBuilder();
            int next = 0;
            foreach (BaseTask step in plan)
            {
                BaseTask done = null;
                // Steps skipped after a failure leave gaps, so the next run step of the same type
                // is looked for.
                for (int i = next; i < tasks.Count; i++)
                {
                    if (tasks[i].Type == step.Type)
                    {
                        done = tasks[i];
                        next = i + 1;
                        break;
                    }
                }
                UniversalTaskStatus status = done != null ? done.Status : UniversalTaskStatus.Pending;
                sb.AppendFormat("{0}: {1}", GetDescription(done ?? step), GetStatusText(status));
                sb.AppendLine();
            }
            return sb.ToString();
        }

        private static void AppendStep(StringBuilder sb, BaseTask task, UniversalTaskStatus status, DateTime dateStartedUtc, string log)
        {
            string header = string.Format("{0}: {1}", GetDescription(task), GetStatusText(status));
            if (dateStartedUtc != DateTime.MinValue)
            {
                sb.Append(TextWorker.FormatWithDate(dateStartedUtc.ToLocalTime(), header));
            }
            else
            {
                sb.AppendLine(header);
            }
            if (!string.IsNullOrEmpty(log))
            {
                sb.Append(TextWorker.AddAsTabbed(log));
            }
            sb.AppendLine();
        }

        private static string GetDescription(BaseTask task)
        {
            switch (task.Type)
            {
                case UniversalTaskType.Download:
                    return string.Format("Download to {0}", task.TargetPath);
                case UniversalTaskType.RestoreDb:
                    var restoreTask = task as RestoreDbTask;
                    if (restoreTask != null && restoreTask.ConnectionSettings != null)
                    {
                        return string.Format("Restore the {0} database from {1}", restoreTask.ConnectionSettings.Database, task.TargetPath);
                    }
                    return string.Format("Restore from {0}", task.TargetPath);
                case UniversalTaskType.ValidateIntegrity:
                    return string.Format("Validate {0}", task.TargetPath);
                case UniversalTaskType.RunSqlScript:
                    return task.GetAdditionalDesc();
                case UniversalTaskType.DeleteFile:
                    return string.Format("Delete {0}", task.TargetPath);
                case UniversalTaskType.SendEmailNotification:
                    return "Send e-mail notification";
                case UniversalTaskType.MsgBox:
                    return "Show notification";
                default:
                    return task.Type.ToString();
            }
        }

        private static string GetStatusText(UniversalTaskStatus status)
        {
            switch (status)
            {
                case UniversalTaskStatus.Pending:
                    return "not run";
                case UniversalTaskStatus.InProgress:
                    return "in progress";
                case UniversalTaskStatus.Completed:
                    return "completed";
                case UniversalTaskStatus.Paused:
                    return "paused";
                case UniversalTaskStatus.Failed:
                    return "failed";
                case UniversalTaskStatus.Cancelled:
                    return "cancelled";
                default:
                    return status.ToString();
            }
        }
    }
}

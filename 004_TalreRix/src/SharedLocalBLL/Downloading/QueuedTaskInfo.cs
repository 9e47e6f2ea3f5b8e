using System;
using System.Collections.Generic;
using System.Text;

namespace TalreRix.SharedLocalBLL.Downloading
{
    /// <summary>
    /// What the GUI is told about a queued task: its state, progress and log. The steps of a set
    /// that have run after its root task are listed in ExecutedPostActions of the root.
    /// </summary>
    [Serializable]
    public class QueuedTaskInfo : IBaseTask
    {
        public int TaskId { get; set; }

        public int RootTaskId { get; set; }

        public UniversalTaskType Type { get; set; }

        public UniversalTaskStatus Status { get; set; }

        /// <summary>
        /// The revision a download or restore task works on.
        /// </summary>
        public Guid RevisionId { get; set; }

        public decimal Percents { get; set; }

        public long RemainingTicks { get; set; }

        public DateTime DateStartedUtc { get; set; }

        public DateTime DateFinishedUtc { get; set; }

        /// <summary>
        /// The log of this task alone.
        /// </summary>
        public string ResultLogMessage { get; set; }

        /// <summary>
        /// The log shown for the task: its own log followed by the logs of the steps that have
        /// run after it. UpdateLog builds it.
        /// </summary>
        public string ResultLogMessage2 { get; set; }

        /// <summary>
        /// XML Actions still to run after this task.
        /// </summary>
        public string PostActionsXml { get; set; }

        public List<QueuedTaskInfo> ExecutedPostActions { get; set; }

        /// <summary>
        /// Builds ResultLogMessage2 after the log of the task or of one of its steps changed.
        /// </summary>
        public void UpdateLog()
        {
            var sb = new StringBuilder();
            AppendLog(sb, ResultLogMessage);
            if (ExecutedPostActions != null)
            {
                foreach (QueuedTaskInfo postAction in ExecutedPostActions)
                {
                    AppendLog(sb, postAction.ResultLogMessage);
                }
            }
            ResultLogMessage2 = sb.ToString();
        }

        private static void AppendLog(StringBuilder sb, string log)
        {
            if (string.IsNullOrEmpty(log))
            {
                return;
            }
            if (sb.Length > 0 && !sb.ToString().EndsWith(Environment.NewLine))
            {
                sb.AppendLine();
            }
            sb.Append(log);
        }

        public static QueuedTaskInfo CreateForTask(BaseTask task)
        {
            var info = new QueuedTaskInfo
            {
                TaskId = task.Id,
                RootTaskId = task.RootTaskId,
                Type = task.Type,
                Status = task.Status,
                DateStartedUtc = task.DateStartedUtc,
                DateFinishedUtc = task.DateFinishedUtc,
                ResultLogMessage = task.ResultLogMessage,
                PostActionsXml = task.PostActions
            };

            var downloadTask = task as DownloadTask;
            if (downloadTask != null)
            {
                info.RevisionId = downloadTask.RevisionId;
            }
            var restoreTask = task as RestoreDbTask;
            if (restoreTask != null)
            {
                info.RevisionId = restoreTask.RevisionId;
            }

            if (task.Status == UniversalTaskStatus.Completed)
            {
                info.Percents = 100;
            }
            else
            {
                DownloadTaskState state = DownloadTask.GetCurrentPosFromState(task.CurrentState);
                info.Percents = GetPercents(state.CurrentPos, state.TotalSize);
            }

            info.UpdateLog();
            return info;
        }

        /// <summary>
        /// Share of current in total, in percent from 0 to 100 with one decimal; 0 when the total
        /// is not known.
        /// </summary>
        public static decimal GetPercents(long current, long total)
        {
            if (total <= 0 || current <= 0)
            {
                return 0;
            }
            decimal percents = Math.Round(100m * current / total, 1);
            return Math.Min(percents, 100m);
        }
    }
}

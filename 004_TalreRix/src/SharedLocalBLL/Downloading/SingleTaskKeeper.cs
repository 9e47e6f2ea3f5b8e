/*
 * An ITaskQueueKeeper for one task. Every update goes to the single QueuedTaskInfo given at
 * construction, whatever taskId is passed, and it is returned so callers can attach a log. A
 * negative percent updates only the status.
 */
namespace TalreRix.SharedLocalBLL.Downloading
{
    public class SingleTaskKeeper : ITaskQueueKeeper
    {
        private readonly QueuedTaskInfo TaskInfo;

        public SingleTaskKeeper( QueuedTaskInfo task )
        {
            TaskInfo = task;
        }

        #region ITaskQueueKeeper Members

        public QueuedTaskInfo UpdateTaskStateInCache( int taskId, UniversalTaskStatus status, decimal percents )
        {
            if( percents >= 0 )
            {
                TaskInfo.Percents = percents;
            }
            TaskInfo.Status = status;
            return TaskInfo;
        }
        #endregion
    }
}

/*
 * Updates a task's cached status and percent progress and returns a QueuedTaskInfo.
 */
namespace TalreRix.SharedLocalBLL.Downloading
{
    public interface ITaskQueueKeeper
    {
        QueuedTaskInfo UpdateTaskStateInCache(int taskId, UniversalTaskStatus status, decimal percents);
    }
}

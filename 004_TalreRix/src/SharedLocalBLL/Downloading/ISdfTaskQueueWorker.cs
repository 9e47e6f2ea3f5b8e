using System.Collections.Generic;

namespace TalreRix.SharedLocalBLL.Downloading
{
    /// <summary>
    /// Also a progress saver, so a single store holds both tasks and their download positions.
    /// </summary>
    public interface ISdfTaskQueueWorker : IProgressSaver
    {
        BaseTask GetTaskById(int taskId);
        BaseTask GetNextTask();

        /// <summary>
        /// resetState decides whether saved progress is cleared along with the status change.
        /// </summary>
        void ChangeStatus(BaseTask task, UniversalTaskStatus status, string message, bool resetState);

        void Insert(BaseTask task);

        //each task will have ResultLogMessage2 field!!!
        List<BaseTask> GetAllTasksInSet(int rootTaskId);
        /// <summary>
        /// Returns summary info, not full tasks, unlike GetAllTasksInSet.
        /// </summary>
        List<QueuedTaskInfo> GetAllTasksOfType(UniversalTaskType taskType);

        /// <summary>
        /// Deletes a single task by id; the other tasks in its set are not touched here.
        /// </summary>
        void DeleteTask(int taskId);

        /// <summary>
        /// Change status from InProgress to Pending for all current download tasks. Returns updated tasks count.
        /// </summary>
        int ResetAllCurrentDownloadTasks();

        /// <summary>
        /// Returns list of all tasks (pending, in progress, paused)
        /// </summary>
        List<QueuedTaskInfo> GetAllTasks();

        /// <summary>
        /// Updated json-serialized CommonTaskParameters
        /// </summary>
        void ModifyPostActions(int taskId, string xmlActions);

        /// <summary>
        /// Extracts xml serialized actions. DeserializeEx them here. Return only {taskId, CommonParameters.PostAction} for each
        /// root task.
        /// </summary>
        Dictionary<int, List<BaseTask>> ExtractPostActionsDetails(IEnumerable<int> rootTaskIds);
    }
}

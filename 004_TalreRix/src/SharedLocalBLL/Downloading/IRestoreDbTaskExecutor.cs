/*
 * Runs a database restore task and reports errors through an error manager. The queue keeper is
 * optional and defaults to null.
 */
using TalreRix.SharedLocalBLL;
using TalreRix.RepositoryBLL.Interfaces;

namespace TalreRix.SharedLocalBLL.Downloading
{
    public interface IRestoreDbTaskExecutor
    {
        TaskExecutionResult ExecuteRestoreDbTask(RestoreDbTask task, IErrorManager errorManager, ITaskQueueKeeper taskKeeper = null);
    }
}

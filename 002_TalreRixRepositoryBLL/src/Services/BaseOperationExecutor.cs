/*
 * Base for executors whose Stop only raises the Stopped flag, for derived Execute implementations
 * to check.
 */
namespace TalreRix.RepositoryBLL.Services
{
    public abstract class BaseOperationExecutor : IOperationExecutor
    {
        protected bool Stopped;
        public abstract SubsequentAction Execute();

        public virtual void Stop()
        {
            Stopped = true;
        }
    }
}

/*
 * Returned by IOperationExecutor.Execute; Unknown is the first member, so it is also the default
 * value.
 */
namespace TalreRix.RepositoryBLL.Services {
	public enum SubsequentAction {
		Unknown, Break, ExecuteNextWithoutPause, ExecuteNextAfterPause
	}

}

/*
 * Declares starting and stopping all threads of a service core.
 */
namespace TalreRix.RepositoryBLL.Services {
	public interface IServiceCore  {

		void StartAllThreads();

		void StopAllThreads();
	}
}

/*
 * Receives lines of output text, either plain or built from a format string.
 */
namespace TalreRix.RepositoryBLL.Interfaces
{
	public interface IOutputListener
	{
		void WriteLine(string text);
		void WriteLine(string format, params object[] args);
	}
}

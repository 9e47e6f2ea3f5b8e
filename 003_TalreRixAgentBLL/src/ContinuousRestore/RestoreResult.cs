/*
 * Carries the outcome of restoring one revision file: the success flag, the target server and
 * database names, the restored database's local id, the file name, the revision header and any
 * error message. The names and the error message are readonly after construction; the other fields
 * can still be changed.
 */
using CloudBLL;
using TalreRix.AgentBLL.DAL;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.RepoSections;
using TalreRix.SharedLocalBLL.DAL;

namespace TalreRix.AgentBLL.ContinuousRestore
{
	public class RestoreResult
	{
		public bool Success;
		public RevHeader Header;
		public readonly string SqlServerName;
		public readonly string DatabaseName;
		public int RestoredDatabaseSdfId;
		public string Filename;
		public readonly string ErrorMessage;

		public RestoreResult(bool success, string sqlServerName, string databaseName,
			int restoredDatabaseSdfId,
			string filename, RevHeader header, string errorMessage)
		{
			Success = success;
			SqlServerName = sqlServerName;
			DatabaseName = databaseName;
			Filename = filename;
			RestoredDatabaseSdfId = restoredDatabaseSdfId;
			Header = header;
			ErrorMessage = errorMessage;
		}
	}
}

using System.Linq;
using TalreRix.RepositoryBLL;

namespace TalreRix.AgentBLL.BackupDB
{
	/// <summary>
	/// This interface is responsible for passing through backup database stream.
	/// </summary>
	public interface IBackupDataHandler : ITransferDatabaseInfo
	{
		/// <summary>
		/// Process data, received from SQL Server
		/// </summary>
		/// <param name="data">Data received from SQL Server</param>
		/// <param name="size">Size of data puffer</param>
		/// <returns>Size of data that is sucessfully processed</returns>
		int ProcessData(byte[] data, int size, BackupSectionType blockType);

		/// <summary>
		/// Hooks around the ProcessData calls. Each ProcessData call passes the BackupSectionType
		/// its data belongs to.
		/// </summary>
		void StartProcess();

		void EndProcess();
	}
}

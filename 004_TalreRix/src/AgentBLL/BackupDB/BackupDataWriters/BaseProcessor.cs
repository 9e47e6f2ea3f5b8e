/*
 * Base for fragment processors: CreateNodes builds the write chain and returns its repository
 * stream, and WriteFragment forwards to TopChainNode, dropping fragments silently while it is
 * null.
 */
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.StorageSharedTypes;

namespace TalreRix.AgentBLL.BackupDB.BackupDataWriters
{
	public abstract class BaseProcessor
	{
		protected IErrorManager _ErrorManager;
		protected IWritableStream TopChainNode;

		public void WriteFragment(FragmentData dataSet)
		{
			if (TopChainNode == null) return;
			TopChainNode.WriteFragment(dataSet);
		}

		public abstract RepoWritingStream CreateNodes(string storagePath, string passPhrase, ChainNode chainNodes, string virtualDeviceName,
			RevBackupType revBackupType);


		protected BaseProcessor()
		{

		}

	}
}

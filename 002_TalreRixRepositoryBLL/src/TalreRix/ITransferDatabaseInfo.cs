/*
 * Disposable sink that receives storage info together with a revision header.
 */
using System;
using TalreRix.RepositoryBLL.RepoSections;

namespace TalreRix
{
	public interface ITransferDatabaseInfo : IDisposable
	{
		void TransmitInfo(StorageInfo info, RevHeader revInfo);
	}
}

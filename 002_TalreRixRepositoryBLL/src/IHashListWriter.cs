/*
 * Buffer writer that stores the hashes held by a HashSetKeeper as a hash list.
 */
using TalreRix.RepositoryBLL.IO;
using TalreRix.RepositoryBLL.RepoSections;
using TalreRix.RepositoryBLL.RepoSections.Writers;

namespace TalreRix.RepositoryBLL
{
	public interface IHashListWriter : IBufferWriter
	{
		void WriteHashList(HashSetKeeper hashSetKeeper);
	}
}

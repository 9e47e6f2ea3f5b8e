/*
 * Writes Chain records, singly or as a list, through a buffer writer.
 */
using System.Collections.Generic;

using TalreRix.RepositoryBLL.Domain;
using TalreRix.RepositoryBLL.RepoSections.Writers;

namespace TalreRix.RepositoryBLL
{
	public interface IChainWriter : IBufferWriter
	{
		void WriteChains(List<Chain> chains);
		void Write(Chain chain);
	}
}

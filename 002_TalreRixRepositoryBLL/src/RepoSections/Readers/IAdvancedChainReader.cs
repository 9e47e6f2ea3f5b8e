/*
 * Section-bound chain reader that can also return every chain within given bounds.
 */
using System.Collections.Generic;
using TalreRix.RepositoryBLL.Domain;

namespace TalreRix.RepositoryBLL.RepoSections.Readers
{
	public interface IAdvancedChainReader : ISectionReader, IChainReader
	{
		List<Chain> ReadAll(SectionBounds bounds);
	}
}

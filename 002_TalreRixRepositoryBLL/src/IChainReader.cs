/*
 * Reads Chain records one at a time; also enumerable and disposable.
 */
using System;
using System.Collections.Generic;

using TalreRix.RepositoryBLL.Domain;
using TalreRix.RepositoryBLL.RepoSections.Readers;

namespace TalreRix.RepositoryBLL
{
	public interface IChainReader : IDisposable, IEnumerable<Chain>
	{
		Chain ReadNextChain();
	}
}

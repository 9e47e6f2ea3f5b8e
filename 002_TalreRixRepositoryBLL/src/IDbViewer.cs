/*
 * Disposable view over a repository's revisions: list them all, or fetch one revision or its
 * header by Guid.
 */
using System;
using System.Collections.Generic;

using TalreRix.RepositoryBLL.Domain;
using TalreRix.RepositoryBLL.RepoSections;

namespace TalreRix.RepositoryBLL
{
	public interface IDbViewer : IDisposable
	{
		List<Revision> GetRevisions();
		Revision GetRevision(Guid guid);
		RevHeader GetRevisionInfo(Guid guid);
	}
}

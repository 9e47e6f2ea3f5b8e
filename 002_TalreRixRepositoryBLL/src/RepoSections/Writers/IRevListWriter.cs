/*
 * Declares a buffered revision list writer that starts, ends and saves revisions and clones the
 * list.
 */
using System;
using TalreRix.RepositoryBLL.Domain;

namespace TalreRix.RepositoryBLL.RepoSections.Writers {
	public interface IRevListWriter : IBufferWriter {
		Revision Revision { get; }


		long StartRevision(Guid revisionGuid);

		long EndRevision(long endRevisionPos);

		long CreateCloneRevisionList();

		void SaveSingleRevision(Revision revision);
	}
}

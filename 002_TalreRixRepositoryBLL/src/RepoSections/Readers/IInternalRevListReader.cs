/*
 * Declares a reader over one revision list that reads its header, single revisions or all of them,
 * and a long position for the next list.
 */
using System.Collections.Generic;
using TalreRix.RepositoryBLL.Domain;

namespace TalreRix.RepositoryBLL.RepoSections.Readers {
	public interface IInternalRevListReader : ISectionReader {

		#region Fields

		int RevisionCount { get; }

		bool IsFull { get; }

		#endregion Fields

		#region Methods

		void ReadHeaderAdv();
		Revision ReadRevision();
		long ReadNextRevListPos();
		List<Revision> ReadAllRevisionsInCurrentList();
		#endregion Methods
	}
}

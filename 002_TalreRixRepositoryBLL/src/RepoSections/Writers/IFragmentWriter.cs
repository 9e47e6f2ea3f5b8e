/*
 * Declares a buffered fragment writer whose block id bounds are set along with an error manager,
 * and which writes fragments singly or as a list.
 */
using System.Collections.Generic;
using TalreRix.RepositoryBLL.Domain;
using TalreRix.RepositoryBLL.Interfaces;

namespace TalreRix.RepositoryBLL.RepoSections.Writers {
	public interface IFragmentWriter : IBufferWriter, ISectionWriter {

		#region Methods


		void SetBlockIdBounds(long start, long length, IErrorManager errorManager);
		void WriteAll(List<StoredFragment> fragments);
		void Write(StoredFragment fragment);
		#endregion Methods

	}

}

using System.Collections.Generic;
using TalreRix.RepositoryBLL.Domain;
using System.Data.Common;
using System.Data.SqlClient;
using TalreRix.RepositoryBLL.Interfaces;

namespace TalreRix.RepositoryBLL.RepoSections.Readers {
	/// <summary>
	/// Reads revisions across the chained revision lists, newest first.
	/// </summary>
	public interface IRevListReader : ISectionReader {

		#region Methods

		/// <summary>
		/// Read all revisions in reverse chronological order.
		/// </summary>
		List<Revision> ReadAll();

		/// <summary>
		/// Read all revisions to a given revision in reverse chronological order.
		/// </summary>
		List<Revision> ReadTo(int revisionId);

		/// <summary>
		/// Get last revision in the current repo list (that has been completed on the database).
		/// </summary>
		Revision GetLastCompletedRevision();

		#endregion Methods

	}

}

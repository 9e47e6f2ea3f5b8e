using TalreRix.RepositoryBLL.Domain;

namespace TalreRix.RepositoryBLL.RepoSections.Writers {
	/// <summary>
	/// Writes the FragmentsMap inside a StartWrite and EndWrite pair.
	/// </summary>
	public interface IFragmentsMapWriter : IBufferWriter {

		#region Methods

		/// <summary>
		/// Write sector with FragmentsMap to physical streamWriter
		/// </summary>
		void Write(FragmentsMap map);
		#endregion Methods

	}
}

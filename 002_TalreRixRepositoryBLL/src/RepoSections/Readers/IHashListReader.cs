using TalreRix.RepositoryBLL.IO;

namespace TalreRix.RepositoryBLL.RepoSections.Readers {
	/// <summary>
	/// Reads the hash list section into a HashSetKeeper used after connecting.
	/// </summary>
	public interface IHashListReader : ISectionReader {

		#region Methods

		/// <summary>
		/// Initialize the HashSetKeeper when connecting the repo and reading the repo version.
		/// </summary>
		HashSetKeeper ReadHashes();

		#endregion Methods

	}
}

namespace TalreRix.RepositoryBLL.RepoSections.Readers {

	/// <summary>
	/// Reads the fragments map section back into a FragmentsMap object.
	/// </summary>
	public interface IFragmentsMapReader : ISectionReader {

		#region Methods

		/// <summary>
		/// Read fragments map sector and return the fragments map object.
		/// </summary>
		FragmentsMap Read();
		#endregion Methods

	}
}

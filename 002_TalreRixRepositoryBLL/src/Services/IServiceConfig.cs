namespace TalreRix.RepositoryBLL.Services {
	/// <summary>
	/// Loads service settings from persistent storage.
	/// </summary>
	public interface IServiceConfig {

		/// <summary>
		/// Load config from persistence storage.
		/// </summary>
		void Load();
	}
}

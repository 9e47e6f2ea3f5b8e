namespace TalreRix.RepositoryBLL.Services {
	/// <summary>
	/// Watcher on its own thread; Stop only signals, Abort forces termination.
	/// </summary>
	public interface IWatcher  {

		/// <summary>
		/// Kill watcher forcefully and wait for watcher to actually stop.
		/// </summary>
		void Abort(bool join);

		/// <summary>
		/// Start watching in a new thread.
		/// </summary>
		void Start();

		/// <summary>
		/// Signal watcher to stop (async).
		/// </summary>
		void Stop();
	}

}

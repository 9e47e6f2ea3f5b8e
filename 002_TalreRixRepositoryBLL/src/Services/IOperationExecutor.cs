namespace TalreRix.RepositoryBLL.Services {
	/// <summary>
	/// Runs one operation step; the returned action tells the caller what follows.
	/// </summary>
	public interface IOperationExecutor {

		/// <summary>
		/// Stop execution.
		/// </summary>
		void Stop();

		/// <summary>
		/// Execute command.
		/// </summary>
		/// <returns>Instruction for the caller what to do next.</returns>
		SubsequentAction Execute();
	}

}

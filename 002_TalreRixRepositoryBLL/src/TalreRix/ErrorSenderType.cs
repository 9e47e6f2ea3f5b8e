namespace TalreRix
{
	/// <summary>
	/// Type of sender who's sending error report.
	/// </summary>
	public enum ErrorSenderType
	{
		/// <summary>
		/// Values are explicit and not contiguous, so a new sender needs an unused number.
		/// </summary>
		Agent = 1,
		GuiTool = 2,
		StorageService = 8,
		StorageAPI = 9,
		ReplicationAgent = 10,
		ReplicationService = 11,
		StorageServerMaintenanceService = 12
	}
}

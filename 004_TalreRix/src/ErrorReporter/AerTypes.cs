/*
 * Enums classify an error report by sender, severity and priority, numbered from 0 in declared
 * order. Only SeverityType begins with Unknown, so Trivial is 1 there but 0 in PriorityType.
 */
namespace TalreRix.ErrorReporter.Aer
{
	/// <summary>
	/// The application that sends a report.
	/// </summary>
	public enum SenderType
	{
		AgentWindowsService,
		GuiTool,
		RestorableStorageWindowsService,
		RestorableStorageApi,
		ReplicationAgentWindowsService,
		ReplicationRestorableStorageSchedulerWindowsService,
		StorageServerMaintenanceService
	}

	public enum SeverityType
	{
		Unknown,
		Trivial,
		Minor,
		Major,
		Critical,
		Blocker
	}

	public enum PriorityType
	{
		Trivial,
		Minor,
		Major,
		Critical,
		Blocker
	}
}

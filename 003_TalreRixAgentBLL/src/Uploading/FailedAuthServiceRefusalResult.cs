/*
 * Subclass of OperationResult that adds no state, so only its type tells it apart.
 */
using TalreRix.StorageSharedTypes;

namespace TalreRix.AgentBLL.Uploading
{
	public class FailedAuthServiceRefusalResult : OperationResult
	{
		public FailedAuthServiceRefusalResult()
		{
		}
	}
}

/*
 * Immutable service reply holding a type, a message and a number of minutes to wait, all set once
 * in the constructor.
 */
namespace TalreRix.AgentBLL.Uploading
{
	public class ServiceResponse
	{
		public readonly ServiceResponseType Type;
		public readonly string Message;
		public readonly int MinutesToWait;

		public ServiceResponse( ServiceResponseType type, string message, int minutesToWait )
		{
			Type = type;
			Message = message;
			MinutesToWait = minutesToWait;
		}

		/// <summary>
		/// Returns a new instance on each call, with an empty message and zero minutes to wait.
		/// </summary>
		public static ServiceResponse SuccessInstance()
		{
			return new ServiceResponse( ServiceResponseType.Success, string.Empty, 0 );
		}
	}
}

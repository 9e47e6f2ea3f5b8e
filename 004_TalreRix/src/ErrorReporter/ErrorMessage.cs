/*
 * Carries one error report as plain settable properties: who sent it (application, key, version),
 * how serious and urgent it is, and the message with its stack trace. It holds no logic and is
 * marked for runtime serialization.
 */
using System;
using TalreRix.ErrorReporter.Aer;

namespace TalreRix.ErrorReporter
{
	/// <summary>
	/// One error report as the error-reporting service receives it.
	/// </summary>
	[Serializable]
	public class ErrorMessage
	{
		public SenderType SenderType { get; set; }
		public SeverityType Severity { get; set; }
		public PriorityType Priority { get; set; }
		public Guid SenderKey { get; set; }
		public string SenderVersion { get; set; }
		public string Message { get; set; }
		public string StackTrace { get; set; }

		public ErrorMessage()
		{
		}

		/// <summary>
		/// Stores every argument unchanged. Nothing is validated, so null strings pass through.
		/// </summary>
		public ErrorMessage(SenderType senderType, SeverityType severity, PriorityType priority, Guid senderKey, string senderVersion, string message, string stackTrace)
		{
			SenderType = senderType;
			Severity = severity;
			Priority = priority;
			SenderKey = senderKey;
			SenderVersion = senderVersion;
			Message = message;
			StackTrace = stackTrace;
		}
	}
}

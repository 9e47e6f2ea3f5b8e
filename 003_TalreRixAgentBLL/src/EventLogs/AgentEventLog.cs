/*
 * Writes Windows event log entries for the agent through one shared instance named by the
 * application's short name. When the base class fails to write, the failure goes to the service
 * core's error manager instead of being thrown.
 */
using System;
using TalreRix.RepositoryBLL;
using TalreRix.SharedLocalBLL.DAL;
using System.Diagnostics;
using System.ComponentModel;


namespace TalreRix.AgentBLL.EventLogs
{
	public class AgentEventLog : BaseEventLog
	{
		static AgentEventLog self;
		/// <summary>
		/// Created on first access and reused afterwards.
		/// </summary>
		public static AgentEventLog Inst
		{
			get {
				if(self == null) {
					self = new AgentEventLog();
				}
				return self;
			}
		}

	    private AgentEventLog()
			: base(AppInfo.ShortName)
		{
        }

        protected override void ProcessException(string message, Exception ex)
        {
            var win32Ex = ex as Win32Exception;
            if (win32Ex != null)
            {
                // If ServiceCore.Instance is null, the failure is dropped here and in the else
                // branch.
                if (ServiceCore.Instance != null)
                {
                    // Any other native code is recorded as an error with the code in its text; the
                    // overflow code only logs the message that could not be written.
                    if (win32Ex.NativeErrorCode != I_ERROR_CODE_OVERFLOW_EVENTLOG)
                    {
                        ServiceCore.Instance.CoreErrorManager.AddError(win32Ex, string.Format("Error code: {0}", win32Ex.NativeErrorCode));
                    }
                    else
                    {
                        ServiceCore.Instance.CoreErrorManager.Log(message);
                    }
                }
            }
            else
            {
                if (ServiceCore.Instance != null)
                {
                    ServiceCore.Instance.CoreErrorManager.AddError(ex);
                }
            }
        }

		public void WriteEntry(string message, EventLogEntryType type, EventId eventId, TaskCategory category = TaskCategory.General)
        {
			// Casts the enum id and category to the base method's numeric types.
			WriteEntry(message, type, (int)eventId, (byte)category);
		}
	}
}

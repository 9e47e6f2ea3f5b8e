/*
 * Abstract base for event log writers. It ensures the event source exists, writes entries, splits
 * long messages into pieces and passes any write failure to the subclass's ProcessException
 * instead of throwing.
 */
using System;
using System.Diagnostics;

namespace TalreRix.AgentBLL.EventLogs
{
    public abstract class BaseEventLog
    {
        private const int I_MAX_MESSAGE_LENGTH = 24576;
        public const int I_ERROR_CODE_OVERFLOW_EVENTLOG = 1502;
        public readonly EventLog _BaseEventLog;

        public BaseEventLog(string sourceName)
        {
            // Create the source, if it does not already exist.
            if (!EventLog.SourceExists(sourceName))
            {
                // Registers a missing source under the Application log before the EventLog is
                // bound to it.
                EventLog.CreateEventSource(sourceName, "Application");
            }

            _BaseEventLog = new EventLog();
            _BaseEventLog.Source = sourceName;
        }

        protected abstract void ProcessException(string message, Exception ex);

        public void WriteEntry(string message, EventLogEntryType type, Int32 eventId, Int16 category)
        {
            try
            {
                if (message.Length <= I_MAX_MESSAGE_LENGTH)
                {
                    _BaseEventLog.WriteEntry(message, type, eventId, category);
                }
                else
                {
                    // Longer messages become consecutive entries with the same type, id and
                    // category; for example 50000 characters are written as 24576, 24576 and 848.
                    var read = 0;
                    while (read < message.Length)
                    {
                        var partLen = Math.Min(I_MAX_MESSAGE_LENGTH, message.Length - read);
                        var part = message.Substring(read, partLen);
                        _BaseEventLog.WriteEntry(part, type, eventId, category);
                        read = read + partLen;
                    }
                }
            }
            catch (Exception ex)
            {
                // The full original message is passed on, even when some pieces were already
                // written.
                ProcessException(message, ex);
            }
        }
    }
}

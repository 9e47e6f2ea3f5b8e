/*
 * Collects the exceptions reported during one backup operation and turns them into a single event
 * record. OnAddError stores each exception unless it repeats the one stored just before it, while
 * text errors and log lines are dropped. GetEvents merges the stored exceptions through
 * GetUnitedError, falls back to a BackupSuccess event when none were stored, and then stamps
 * revision, action and date. GetEvents does not empty the list, so Clear must be called between
 * operations.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.Utils;
using TalreRix.SharedLocalBLL;
using TalreRix.SharedLocalBLL.DAL;

namespace TalreRix.AgentBLL.OutputListeners
{
    class BackupOperationErrorListener : BaseErrorListener
    {
        /// <summary>
        /// Exceptions in arrival order, with consecutive repeats left out.
        /// </summary>
        readonly List<Exception> _Exceptions = new List<Exception>();

        public BackupOperationErrorListener()
            : base()
        {
        }

        public override void OnAddError(ErrorSeverityType severity, Exception exception)
        {
            // Only the most recent entry is compared, so A, A keeps one entry but A, B, A keeps
            // all three. Two entries match when their runtime types are equal and their messages
            // are equal ignoring case.
            if (_Exceptions.Count > 0)
            {
                var last = _Exceptions[_Exceptions.Count - 1];
                if (last.GetType() == exception.GetType() && string.Compare(last.Message, exception.Message, true) == 0)
                {
                    // such error already present - skip it
                    return;
                }
            }
            _Exceptions.Add(exception);
        }

        public override void OnAddError(ErrorSeverityType severity, string text)
        {
            // only exceptions are reported for now
        }

        public override void Log(string text)
        {
            // do nothing: we don't store log info
        }

        /// <summary>
        /// An EventIdException carries its own event code. Any other exception goes through
        /// ExceptionProcessing, which decides whether a friendly message replaces the raw one.
        /// </summary>
        EventsInfo GetErrorFromException(Exception ex)
        {
            if (ex is EventIdException)
            {
                var eventIdException = ex as EventIdException;
                var eventId = eventIdException.ErrorCode;
                return new EventsInfo
                {
                    EventId = eventId,
                    Message = ex.Message,
                    Severity = GetSeverity(eventId)
                };
            }

            ExceptionResult friendlyMessage = ExceptionProcessing.GetFriendlyMessage(ex);
            string message = string.Empty;
            EventId eventId2;
            // When no report is needed, the friendly text is used and the event is always
            // SqlError, whatever the exception type.
            if (!friendlyMessage.NeedSendReport)
            {
                message = friendlyMessage.Message;
                eventId2 = EventId.SqlError;
            }
            else
            {
                eventId2 = (ex is SqlException) ? EventId.SqlError : EventId.InternalError;
                // A non-SQL exception gets the application short name and the numeric
                // InternalError code in front of its message.
                message = eventId2 == EventId.SqlError ? ex.Message :
                      string.Format("{0} internal error {1}: {2}", RepositoryBLL.AppInfo.ShortName, (int)eventId2, ex.Message);
            }

            return new EventsInfo
            {
                EventId = eventId2,
                Message = message,
                Severity = GetSeverity(eventId2)
            };
        }

        EventsType GetSeverity(EventId eventId)
        {
            // Only TheNoTrackRestrictionIsUnsupported becomes a warning.
            switch (eventId)
            {
                case EventId.TheNoTrackRestrictionIsUnsupported:
                    return EventsType.Warning;
                default:
                    return EventsType.Error;
            }
        }

        /// <summary>
        /// Returns null when nothing was stored, which GetEvents treats as success.
        /// </summary>
        EventsInfo GetUnitedError()
        {
            if (_Exceptions.Count == 0)
            {
                return null;
            }
            EventId eventId = EventId.InternalError;
            string text = string.Empty;
            bool isSqlError = false;
            // A first pass finds any SqlException so that the second pass can drop
            // TargetInvocationException entries.
            foreach (var ex in _Exceptions)
            {
                if (ex is SqlException)
                {
                    isSqlError = true;
                    break;
                }
            }
            foreach (var ex in _Exceptions)
            {
                // IOException with HRESULT 0x80070070
                if (ex is IOException)
                {
                    var errorCode = Marshal.GetHRForException(ex);
                    // This is the signed 32-bit form of the HRESULT named above. A match returns
                    // at once with only this exception's message, and the other collected messages
                    // are discarded.
                    if (errorCode == -2147024784)
                    {
                        eventId = EventId.RevBackupDeviceAlreadyExists;
                        return new EventsInfo
                        {
                            EventId = eventId,
                            Message = ex.Message.TrimEnd(),
                            Severity = GetSeverity(eventId)
                        };
                    }
                }
                // TargetInvocationException is skipped when a SQL error is present
                if (ex is TargetInvocationException && isSqlError)
                {
                    continue;
                }

                var oneEvent = GetErrorFromException(ex);
                // The event id ends up as the last one that is not InternalError. For example,
                // [SqlError, InternalError] gives SqlError, while the messages of both are joined
                // line by line.
                if (oneEvent.EventId != EventId.InternalError)
                {
                    eventId = oneEvent.EventId;
                } 
                text += oneEvent.Message + Environment.NewLine;
            }

            // If every entry was skipped, the text is empty and the id stays InternalError.
            return new EventsInfo
            {
                EventId = eventId,
                Message = text.TrimEnd(),
                Severity = GetSeverity(eventId)
            };
        }

        public void Clear()
        {
            _Exceptions.Clear();
        }

        public EventsInfo GetEvents(LocalRevisionInfo revision, DateTime date)
        {
            var ev = GetUnitedError();
            ev = ev ?? new EventsInfo
            {
                EventId = EventId.BackupSuccess,
                Message = null,
                Severity = EventsType.Success
            };
            // A null revision gives RevisionId 0.
            ev.RevisionId = revision != null ? revision.Id : 0;
            ev.Revision = revision;
            ev.Action = ActionType.Backup;
            ev.Date = new DateTimeController(date);
            return ev;
        }
    }
}

/*
 * Exception that carries an EventId code alongside its message, readable through the ErrorCode
 * field.
 */
using System;

namespace TalreRix.SharedLocalBLL.DAL
{
    public class EventIdException : Exception
    {
        public readonly EventId ErrorCode;

        public EventIdException(EventId errorCode, string message)
            : base(message)
        {
            ErrorCode = errorCode;
        }
    }
}

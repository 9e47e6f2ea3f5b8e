namespace TalreRix.SharedLocalBLL.DAL
{
    /// <summary>
    /// Severity of an event. Stored as a byte in the Events and Errors tables; the summary queries
    /// count EventType 3 as an error and 2 as a warning. The other names are kept by their callers
    /// and share the value of the severity they mean.
    /// </summary>
    public enum EventsType
    {
        Success = 0,
        Info = 1,
        Warning = 2,
        Error = 3,

        ValidRevChain = Success,
        Information = Info,
        Informational = Info,
        Fail = Error,
        InnerError = Error,
        CorruptedChain = Error,
    }
}

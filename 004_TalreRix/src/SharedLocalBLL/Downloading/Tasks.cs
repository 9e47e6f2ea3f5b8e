/*
 * Enumerations shared by the download and task queue code: quick date filters for revision lists,
 * kinds of SQL script, and the status and type of a queued task. The script, status and type enums
 * add aliases that reuse existing values, so several names can stand for one stored number.
 */
using TalreRix.SharedLocalBLL.DALSerializable;

namespace TalreRix.SharedLocalBLL.Downloading
{
    /// <summary>
    /// The values are implicit, from Today as 0 to Custom as 4, so reordering the members changes
    /// the stored numbers.
    /// </summary>
    public enum QuickFilter
    {
        Today,
        Yesterday,
        Last3Days,
        Last25Revisions,
        Custom
    }

    public enum SqlScriptTaskType
    {
        Unknown = 0,
        DbccCheckDb = 1,
        DropDb = 2,

        // Other names the callers use for DBCC CHECKDB.
        CheckDb = DbccCheckDb,
        DbCheck = DbccCheckDb
    }


    public enum UniversalTaskStatus
    {
        /// <summary>
        /// Unknown is 0, the default of a status field that was never set.
        /// </summary>
        Unknown = 0,
        Pending = 1,
        InProgress = 2,
        Completed = 3,
        Paused = 4,
        Failed = 5,
        Cancelled = 6,

        // Other names the callers use for the same states.
        Queued = Pending,
        Processing = InProgress,
        Receiving = InProgress,
        Complete = Completed,
        Success = Completed,
        Finished = Completed,
        Suspended = Paused,
        Error = Failed,
        Fail = Failed,
        TaskFail = Failed,
        Canceled = Cancelled,
        /// <summary>
        /// Canceled, Terminated and Interrupted all equal 6 with Cancelled, so a switch cannot have
        /// separate cases for them.
        /// </summary>
        Terminated = Cancelled,
        Interrupted = Cancelled
    }

    public enum UniversalTaskType
    {
        Unknown = 0,
        Download = 1,
        RestoreDb = 2,
        ValidateIntegrity = 3,
        RunSqlScript = 4,
        SendEmailNotification = 5,
        MsgBox = 6,
        DeleteFile = 7,

        // Other names the callers use for the same types.
        Restore = RestoreDb,
        RunSql = RunSqlScript,
        EmailNotify = SendEmailNotification,
        ShowMsgBox = MsgBox
    }
}

/*
 * Numeric identifiers for event log entries: successes are numbered from 1 upward, and failures
 * from 500, with UnknownError at 500.
 */
namespace TalreRix.AgentBLL.EventLogs
{
    public enum EventId
    {
        ChangeScheduleSuccess = 1,
        BackupSuccess = 2,
        UploadSuccess = 3,
        IntegrityCheckSuccess = 4,
        ClearOldFilesSuccess = 5,
        LocalReplicationSuccess = 6,

        UnknownError = 500,
        /// <summary>
        /// Each failure code is its matching success code plus 500, for example BackupSuccess 2 and
        /// BackupFailed 502.
        /// </summary>
        ChangeScheduleFailed = 501,
        BackupFailed = 502,
        UploadFailed = 503,
        IntegrityCheckFailed = 504,
        ClearOldFilesFailed = 505,
        LocalReplicationFailed = 506,
    }
}

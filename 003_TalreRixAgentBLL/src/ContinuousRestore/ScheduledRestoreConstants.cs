using System;

namespace TalreRix.AgentBLL.ContinuousRestore
{
    public static class ScheduledRestoreConstants
    {
        /// <summary>
        /// 10 minutes.
        /// </summary>
        public const int THREAD_TIMEOUT_SEC = 10 * 60;

        /// <summary>
        /// 3 hours.
        /// </summary>
        public const int UMS_PING_TIMEOUT_SEC = 3 * 60 * 60;
        public const int SIGNALR_RECONNECT_TIMEOUT_SEC = 1 * 60;

        /// <summary>
        /// How long restored revisions can stay in settings SDF. 
        /// Later they will be erased and revisions can be restored again if they are located on cloud.
        /// </summary>
        public static TimeSpan ReviewedPeriod = TimeSpan.FromDays(1);

        /// <summary>
        /// To download revision file we try 5 times (the server might be inaccessible or spool can be out of space).
        /// </summary>
        public static int DownloadAttemptCount = 5;
    }
}

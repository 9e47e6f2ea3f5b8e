/*
 * Carries the outcome of one scheduled cloud download: a success flag with error text, the source
 * revision and local file, the restore target, and flags for restoring the whole chain and
 * pausing.
 */
using CloudBLL.BLL;

namespace TalreRix.AgentBLL.ContinuousRestore
{
    public class ScheduledDownloadResult
    {
        public bool SuccessDownload;
        public string ErrorMessage;

        public RevisionInfoAD2 CloudRevision;
        public string Filename;

        public string TargetSqlServerName;
        public string TargetDbName;
        public int RestoredDatabaseSdfId;

        // Признак, что нужно восстановить всю цепочку
        public bool RestoreWholeChain;

        public bool NeedPause;
    }
}

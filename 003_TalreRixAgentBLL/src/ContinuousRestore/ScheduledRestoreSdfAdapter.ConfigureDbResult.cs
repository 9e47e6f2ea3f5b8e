/*
 * Pairs an error message with a target database record, for ScheduledRestoreSdfAdapter's internal
 * use only.
 */
using System;
using LinqToSql;

namespace TalreRix.AgentBLL.ContinuousRestore
{
    public partial class ScheduledRestoreSdfAdapter : IScheduledRestoreSdfAdapter
    {
        private struct ConfigureDbResult
        {
            public string ErrorMsg;
            public SchRestore_TargetDatabase Database;
        }
    }
}

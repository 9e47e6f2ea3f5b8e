/*
 * Serializable service result that bundles backup and event summaries with the overall status and
 * the current-problem status.
 */
using System;

namespace TalreRix.SharedLocalBLL.DAL
{
    [Serializable]
    public class SummaryInfoQueryResult : ServiceQueryResult
    {
        public BackupSummary Backups;
        public EventsSummary Events;
        public SummaryStatus GeneralStatus;
        public CurrentProblemStatus CurrentProblemStatus;
    }
}

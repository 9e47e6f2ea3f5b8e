/*
 * Outcome of an account state update: error text and which schedules need rework.
 */
namespace TalreRix.AgentBLL
{
    public class FeaturesUpdateResult
    {
        public string Error;
        public bool NeedUpdateBackupSchedules;
        public bool NeedUpdateRestoreSchedules;
    }
}

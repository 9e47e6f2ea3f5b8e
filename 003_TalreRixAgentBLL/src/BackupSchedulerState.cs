/*
 * Holds a nullable active flag set once at construction; reading Active throws
 * InvalidOperationException if it was null.
 */
namespace TalreRix.AgentBLL
{
    public class BackupSchedulerState
    {
        readonly bool? _Active;

        public BackupSchedulerState(bool? active)
        {
            _Active = active;
        }

        public bool Active
        {
            get { return _Active.Value; }
        }
    }
}

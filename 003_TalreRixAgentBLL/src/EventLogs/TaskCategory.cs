/*
 * Every member equals General, which is 0, so the values cannot be told apart at runtime.
 */
using System.Web.Services;
using System.Web.Services.Protocols;

namespace TalreRix.AgentBLL.EventLogs
{
    public enum TaskCategory : byte
    {
        General = 0,
        Backup = General,
        Restore = General,
        Upload = General,
        IntegrityCheck = General,
        Replication = General
    }
}

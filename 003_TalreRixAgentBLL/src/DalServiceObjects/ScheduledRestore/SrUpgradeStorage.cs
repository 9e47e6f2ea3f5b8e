/*
 * Passes this assembly and the ScheduledRestore.UpgradeScripts resource prefix to
 * BaseUpgradeStorage.
 */
using System.Reflection;
using TalreRix.AgentBLL.DAL;

namespace TalreRix.AgentBLL.DalServiceObjects.ScheduledRestore
{
    public class SrUpgradeStorage : BaseUpgradeStorage
    {
        public SrUpgradeStorage()
            : base(Assembly.GetExecutingAssembly(),
            "TalreRix.AgentBLL.DalServiceObjects.ScheduledRestore.UpgradeScripts")
        {
        }
    }
}

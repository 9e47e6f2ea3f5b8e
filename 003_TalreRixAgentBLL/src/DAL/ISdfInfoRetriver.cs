/*
 * Returns the last LocalRevisionInfo for an instance and database name.
 */
using TalreRix.SharedLocalBLL.DAL;

namespace TalreRix.AgentBLL.DAL
{
    public interface ISdfInfoRetriver
    {
        LocalRevisionInfo GetLastRevisionFor(string instance, string database);
    }
}

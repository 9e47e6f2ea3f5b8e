using TalreRix.SharedLocalBLL.DAL;

namespace TalreRix.SharedLocalBLL.ServiceManagerInterfaces
{
    /// <summary>
    /// The one call every version of the agent's remoting interface answers: which version it is,
    /// so a client can tell whether it can talk to it.
    /// </summary>
    public interface IVersionedServiceManager
    {
        VersionQueryResult GetVersions();
    }
}

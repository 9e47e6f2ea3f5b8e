using System;
using CloudBLL.BLL;
using UmsForAgent;

namespace TalreRix.SharedLocalBLL.UmsLight
{
    /// <summary>
    /// Logs the agent in to the authentication service and keeps the session it gets: the session
    /// key for the other services and the user management URL from the handshake.
    /// </summary>
    public interface IAuthServiceAdapter
    {
        /// <summary>
        /// Guid.Empty until a login succeeds.
        /// </summary>
        Guid SessionKey { get; }

        /// <summary>
        /// Empty until a handshake has answered.
        /// </summary>
        string UmsUrl { get; }

        CloudBLL.BLL.OperationResult TryLoginAndHandshake(bool loadBalancingAllowed, AgentConnectionReason connectionReason);

        CheckUpdateResponse CheckUpdates(Guid agentId, int productId, CheckUpdatesAgentInfo agentInfo);
    }
}

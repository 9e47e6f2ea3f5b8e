/*
 * Declares the calls to the authentication service: handshake, activation by login or product key,
 * reactivation, login, update checks, account creation, password reset, getting a token for an
 * agent, and deactivation. An AuthHeader property can be read and set alongside them.
 * AccountTimestampDel is a delegate type that takes one date.
 */
using System;
using CloudBLL.BLL;
using UmsForAgent;

namespace TalreRix.SharedLocalBLL.UmsLight
{
    public delegate void AccountTimestampDel(DateTime date);

    public interface IAuthService
    {
        AuthHeader AuthHeaderValue { get; set; }

        HandshakeResponse Handshake(string agentVersion, ServerInfo serverInfo);
        UserActivationResult Activate(string login, string password);
        UserActivationResult ActivateByKey(string productKey);
        UserActivationResult Reactivate(Guid agentId, string login, string password);
        LoginResult Login(Guid guid, string version, string login, string password);
        /// <summary>
        /// Unlike Login, it takes a token salt, a load-balancing flag and a connection reason
        /// instead of a login and password.
        /// </summary>
        LoginResult LoginByKeyEx(Guid guid, string version, string tokenSolt, bool loadBalancingAllowed, AgentConnectionReason connectionReason);
        CheckUpdateResponse CheckUpdates(Guid agentId, int productId, CheckUpdatesAgentInfo agentInfo);
        CreateAccountResult CreateAccount(UserInfoForRegistration userInfo);
        OperationResult ResetUserPassword(string email);
        OperationResult<string> GetTokenForAgent(Guid agentId);
        OperationResult DeactivateAgent();
    }
}

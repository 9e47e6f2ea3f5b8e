/*
 * Holds the authentication service address, login, password and agent id, plus a token that can be
 * set.
 */
using System;

namespace TalreRix.SharedLocalBLL.UmsLight
{
    public interface IAuthCredentials
    {
        string AuthenticationServiceURL { get; }
        string Login { get; }
        string Password { get; }
        Guid AgentID { get; }
        string Token { get; set; }
    }
}

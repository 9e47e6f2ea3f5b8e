/*
 * Holds the authentication URL, agent ID, login, password and token that the authentication
 * adapter reads when it logs in. Instances come only from Create, and every value except the URL
 * can change afterwards.
 */
using System;
using TalreRix.SharedLocalBLL.UmsLight;

namespace TalreRix.SharedLocalBLL.Ums.UmsLight {
    public class UmsConnectionSettings : IAuthCredentials {
        private UmsConnectionSettings() {
        }

        public string AuthenticationServiceURL { get; private set; }
        public string Login { get; set; }
        public string Password { get; set; }
        public Guid AgentID { get; set; }
        /// <summary>
        /// AuthServiceAdapter.TryLogin writes a fetched token back into Token, so a login changes
        /// the object that was passed in.
        /// </summary>
        public string Token { get; set; }

        public static UmsConnectionSettings Create(string authUrl, Guid agentId,
                                                   string login, string password, string token) {
            return new UmsConnectionSettings {
                AuthenticationServiceURL = authUrl,
                AgentID = agentId,
                Login = login,
                Password = password,
                Token = token
            };
        }
    }
}

/*
 * Wraps the authentication service: it logs in with stored credentials and keeps the returned
 * session token. It then performs a handshake whose response supplies the user management service
 * URL. TryLoginAndHandshake must run first for SessionKey and UmsUrl to hold anything; before that
 * they are Guid.Empty and an empty string. Each call builds a new auth service through the
 * injected ServiceFactory, so login state lives only in this adapter's fields.
 */
using System;
using CloudBLL.BLL;
using TalreRix.RepositoryBLL;
using TalreRix.SharedLocalBLL.Ums;
using UmsForAgent;

namespace TalreRix.GuiTool.Ums
{
    internal class AuthServiceAdapter : BaseUmsWrapper, IAuthServiceAdapter
    {
        /// <summary>
        /// The credentials are kept for the adapter's lifetime and sent again on every login
        /// attempt.
        /// </summary>
        readonly string Login;
        readonly string Password;
        readonly string AuthenticationServiceURL;
        readonly Guid AgentID;

        /// <summary>
        /// Set by TryLogin, and Guid.Empty after a failed login.
        /// </summary>
        Guid _SessionKey;
        /// <summary>
        /// Holds the last handshake response whether it succeeded or failed; UmsUrl reads from it.
        /// </summary>
        HandshakeResponse _HandshakeResponse = null;

        readonly ServiceFactory _ServiceFactory;

        public Guid SessionKey { get { return _SessionKey; } }
        public string UmsUrl { get
        {
            if (_HandshakeResponse == null)
                return string.Empty;

            return _HandshakeResponse.UserManagementServiceUrl;
        } }

        public AuthServiceAdapter(string login, string password, Guid agentId, string authServiceUrl, ServiceFactory serviceFactory) : base(null, 0, false)
        {
            Login = login;
            Password = password;
            AgentID = agentId;
            AuthenticationServiceURL = authServiceUrl;
            _ServiceFactory = serviceFactory;
        }

        /// <summary>
        /// Try login and handshake.
        /// </summary>
        /// <returns>Handshake result.
        /// If logon clientReponse Type is Fail, then login failure and set up new handshake clientReponse type fail. 
        /// In particularly, you can get sessionKey access via TokenKey</returns>
        public OperationResult TryLoginAndHandshake()
        {
            var authService = _ServiceFactory.CreateAuthService(AuthenticationServiceURL);

            _ErrorManager.Log("Login: start");

            var loginResult = TryLogin(authService);
            _ErrorManager.Log("Login-end: type-{0}, reason-{1}", loginResult.Type, loginResult.FailReason);
            if (loginResult.Type == ResultType.Fail)
                return loginResult;

            var svrInfo = new ServerInfo
                {
                    ServerName = System.Environment.MachineName,
                    OSVersion = System.Environment.OSVersion.ToString(),
                    NetVersion = System.Environment.Version.ToString(4)
                };

            // The header is set on this same service instance before the handshake, so the request
            // carries the session key from the login just done.
            authService.AuthHeaderValue = new AuthHeader { SessionKey = _SessionKey };

            _HandshakeResponse = authService.Handshake(AppInfo.Version, svrInfo);
            _ErrorManager.Log("Handshake-result: type-{0}", _HandshakeResponse.Type);

            return _HandshakeResponse;
        }

        /// <summary>
        /// Login to clouddbbackup side.
        /// It set up _SessionKey.
        /// </summary>
        /// <param name="authService">service instance</param>
        /// <returns>login result</returns>
        OperationResult TryLogin(IAuthService authService)
        {
            var loginResult = authService.Login(AgentID, AppInfo.Version, Login, Password);
            if (loginResult.Type == ResultType.Fail)
            {
                _SessionKey = Guid.Empty;
                return loginResult;
            }

            _SessionKey = loginResult.Token;
            // A success with an empty token becomes an UnexpectedResult failure, so callers never
            // get a success without a usable session key.
            if (_SessionKey == Guid.Empty)
            {
                _ErrorManager.AddError("Session key is empty.");
                return UmsResultFactory.GetFail(UmsFailReason.UnexpectedResult, 0);
            }

            return loginResult;
        }

        public CheckUpdateResponse CheckUpdates(Guid agentId, int productId, string agentVersion)
        {
            // No auth header is set here, and none of this adapter's login state is used.
            var authService = _ServiceFactory.CreateAuthService(AuthenticationServiceURL);
            var result = authService.CheckUpdates(agentId, productId, agentVersion);
            return result;
        }
    }
}

/*
 * Logs an agent in to the authentication service and then performs a handshake that returns the
 * user management service URL and optional debug parameters. TryLoginAndHandshake gets a service
 * client from the ServiceFactory and lets TryLogin choose between password login and key login. It
 * stores the session key and, only after a login that did not fail, sends the handshake with that
 * key in the auth header. The handshake response is kept so UmsUrl can be read later, and
 * LoginSuccess and DebugInfoRequest subscribers are called back during the same call.
 * TestUmsConnection wraps the whole sequence into a pass or an error message.
 */
using System;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.SharedLocalBLL.Ums;
using UmsForAgent;
using CloudBLL.BLL;
using TalreRix.ErrorReporter.BLL;
using TalreRix.RepositoryBLL;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.SharedLocalBLL.UmsLight;
using OperationResult = CloudBLL.BLL.OperationResult;
using ResultType = CloudBLL.BLL.ResultType;
using UmsFailReason = CloudBLL.BLL.UmsFailReason;

namespace TalreRix.SharedLocalBLL.UmsLight {
    // this wrapper groups common AuthenticationService operations: Login, Handshake, TestConnection
    public class AuthServiceAdapter : BaseUmsWrapper, IAuthServiceAdapter {
        /// <summary>
        /// Raised with the account info timestamp only after a successful key-based login; the
        /// password path in TryLogin returns before it reaches this.
        /// </summary>
        public AccountTimestampDel LoginSuccess;
        public EventHandler<DebugInfoArgs> DebugInfoRequest;
        
        private readonly IAuthCredentials AuthInfo;
        /// <summary>
        /// Guid.Empty after a failed login; otherwise taken from the login result's Token.
        /// </summary>
        private Guid _SessionKey;
        private HandshakeResponse _HandshakeResponse;
        private readonly ServiceFactory _ServiceFactory;

        public Guid SessionKey { get { return _SessionKey; } }

        public string UmsUrl {
            get {
                // UmsUrl stays empty until TryLoginAndHandshake has stored a handshake response.
                if (_HandshakeResponse == null) {
                    return string.Empty;
                }
                return _HandshakeResponse.UserManagementServiceUrl;
            }
        }

        public AuthServiceAdapter(IErrorManager errorManager, IAuthCredentials authInfo, ServiceFactory serviceFactory, int webExTimeout) : base(errorManager, webExTimeout, false) {
            AuthInfo = authInfo;
            _ServiceFactory = serviceFactory;
        }

        public OperationResult TryLoginAndHandshake(bool loadBalancingAllowed, AgentConnectionReason connectionReason) {
            // Each call creates a new service client, so the session header set below applies only
            // to this client.
            var h = _ServiceFactory.CreateAuthService(AuthInfo.AuthenticationServiceURL, _ServiceExceptionTimeout);
            _ErrorManager.Log("Login: start");
            var loginResult = TryLogin(h, loadBalancingAllowed, connectionReason);
            _ErrorManager.Log("Login-end: type-{0}, reason-{1}", loginResult.Type, loginResult.FailReason);

            // The handshake is attempted only when the login result is not Fail.
            if (loginResult.Type == ResultType.Fail) {
                return loginResult;
            }

            var info = new ServerInfo { 
                ServerName = Environment.MachineName, 
                OSVersion = OSVersionInfo.FullDescription, 
                NetVersion = NETVersionChecker.InstalledVersions
            };
            // The handshake is authenticated with the session key that TryLogin just stored.
            h.AuthHeaderValue = new AuthHeader {
                SessionKey = _SessionKey
            };

            _HandshakeResponse = h.Handshake(AppInfo.Version, info);
            // Debug parameters are parsed only when a handler is subscribed. LoadFromXml returns
            // null when the XML cannot be loaded, so a handler can receive a null argument.
            if (!string.IsNullOrEmpty(_HandshakeResponse.DbgInfoParams) && DebugInfoRequest != null) {
                var args = DebugInfoArgs.LoadFromXml(_HandshakeResponse.DbgInfoParams, _ErrorManager);
                DebugInfoRequest(this, args);
            }

            _ErrorManager.Log("Handshake-result: type-{0}", _HandshakeResponse.Type);
            return _HandshakeResponse;
        }

        /// <summary>
        /// Picks the login route. With no token and no agent ID, it uses password login. With an
        /// agent ID but no token, it first fetches a token for the agent and falls back to password
        /// login if that fails. With a token already present, it goes straight to key login.
        /// Example: AgentID is set, Token is empty and GetTokenForAgent succeeds, so the token is
        /// saved into AuthInfo and LoginByKeyEx follows.
        /// </summary>
        private OperationResult TryLogin(IAuthService authService, bool loadBalancingAllowed, AgentConnectionReason connectionReason) {
            LoginResult loginResult = null;

            if (string.IsNullOrEmpty(AuthInfo.Token)) {
                var withLogin = AuthInfo.AgentID == Guid.Empty;

                if (!withLogin) {
                    var tokenResult = authService.GetTokenForAgent(AuthInfo.AgentID);
                    if (tokenResult.Type == ResultType.Fail) {
                        _ErrorManager.AddError("Get token failed.");
                        withLogin = true;
                    } else {
                        AuthInfo.Token = tokenResult.Data;
                    }
                }

                if (withLogin) {
                    // Guid.Empty makes AuthServiceWrapper.Login call the service's
                    // LoginWithoutAgent.
                    loginResult = authService.Login(Guid.Empty, AppInfo.Version, AuthInfo.Login, AuthInfo.Password);

                    if (loginResult.Type == ResultType.Fail) {
                        _SessionKey = Guid.Empty;
                    } else {
                        _SessionKey = loginResult.Token;
                        // A non-failed result that carries no session key is replaced by an error
                        // result from UmsResultFactory.
                        if (_SessionKey == Guid.Empty) {
                            _ErrorManager.AddError("Session key is empty."); 
                            return UmsResultFactory.GetFail(UmsFailReason.Error, 0);
                        }
                    }

                    return loginResult;
                }
            }

            // Reached when a token was already stored or was just fetched for the agent.
            loginResult = authService.LoginByKeyEx(AuthInfo.AgentID, AppInfo.Version, AuthInfo.Token, loadBalancingAllowed, connectionReason);

            if (loginResult.Type == ResultType.Fail) {
                _SessionKey = Guid.Empty;
            } else {
                _SessionKey = loginResult.Token;
                if (_SessionKey == Guid.Empty) {
                    _ErrorManager.AddError("Session key is empty.");
                    return UmsResultFactory.GetFail(UmsFailReason.Error, 0);
                }
            }

            if (loginResult.Type == ResultType.Success && LoginSuccess != null) {
                LoginSuccess(loginResult.AccountInfoTimeStamp);
            }
            return loginResult;
        }

        /// <summary>
        /// Uses a new client with no session header; the agent ID is passed explicitly.
        /// </summary>
        public CheckUpdateResponse CheckUpdates(Guid agentId, int productId, CheckUpdatesAgentInfo agentInfo) {
            var authService = _ServiceFactory.CreateAuthService(AuthInfo.AuthenticationServiceURL, _ServiceExceptionTimeout);
            var result = authService.CheckUpdates(agentId, productId, agentInfo);
            return result;
        }

        

        /// <summary>
        /// Runs a full login and handshake through a new factory with a timeout of 0, load
        /// balancing allowed and the Download reason. The new factory has no LoginSuccess or
        /// DebugInfoRequest handlers, so none are attached. Success returns a result with no Error
        /// set; otherwise Error holds the short message for the fail reason.
        /// </summary>
        public static ServiceQueryResult TestUmsConnection(IErrorManager errorManager, IAuthCredentials connectionSettings) {
            var factory = new ServiceFactory();
            var authServiceAdapter = factory.CreateAuthServiceAdapter(errorManager, connectionSettings, 0);
            var loginResult = authServiceAdapter.TryLoginAndHandshake(true, AgentConnectionReason.Download);

            if (loginResult.Type != ResultType.Success) {
                return new ServiceQueryResult {
                    Error = UmsResultManager.GetShortErrorMessage(loginResult.FailReason)
                };
            }

            return new ServiceQueryResult();
        }
    }
}

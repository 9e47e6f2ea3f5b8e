/*
 * Adapts the generated authentication web service client to the IAuthService interface. Every
 * operation has the same shape: the service call runs inside UmsDoIt, and ToSharedType maps the
 * service's string-typed response to the shared result type. When the OperationResult that comes
 * back is not of the expected type, it is passed to UmsResultFactory to build a result of that
 * type. ResetUserPassword and DeactivateAgent return the plain OperationResult directly, because
 * no narrower type is expected.
 */
using System;
using CloudBLL.BLL;
using TalreRix.RepositoryBLL;
using TalreRix.SharedLocalBLL.Ums;
using UmsForAgent;
using OperationResult = CloudBLL.BLL.OperationResult;

namespace TalreRix.SharedLocalBLL.UmsLight {
    internal class AuthServiceWrapper : BaseAuthServiceWrapper, IAuthService {
        public AuthServiceWrapper(ClientAuthentication authService, int webExTimeout) : base (authService, null, webExTimeout, false) {
        }

        /// <summary>
        /// A non-empty guid selects the agent-bound Login; Guid.Empty, which AuthServiceAdapter
        /// passes, selects LoginWithoutAgent.
        /// </summary>
        public LoginResult Login(Guid guid, string version, string login, string password) {
            OperationResult result;
            if (guid != Guid.Empty) {
                result = UmsDoIt(
                    delegate {
                        return _RepoProxy2Common.ToSharedType<LoginResultString, LoginResult>(
                            _AuthService.Login(guid, version, login, password));
                    }
                );
            } else {
                result = UmsDoIt(
                    delegate {
                        return _RepoProxy2Common.ToSharedType<LoginResultString, LoginResult>(
                            _AuthService.LoginWithoutAgent(version, login, password));
                    }
                );
            }

            // The cast gives null when UmsDoIt returns something other than a LoginResult; that
            // result is then handed to UmsResultFactory to produce a LoginResult.
            var loginResult = result as LoginResult;
            if  (loginResult != null) {
                return loginResult;
            }

            return UmsResultFactory.GetFailLoginResult(result);
        }

        /// <summary>
        /// Sends an encrypted timestamp instead of the stored token itself, so each call produces a
        /// different value.
        /// </summary>
        public LoginResult LoginByKeyEx(Guid guid, string version, string tokenSolt, bool loadBalancingAllowed, AgentConnectionReason connectionReason) {
            // The key is the MD5 hash of the agent ID in upper case, followed by the stored token.
            // Guid.ToString gives lower-case hex, so ToUpper fixes the form that is hashed: hex
            // letters a to f are hashed as A to F.
            var key = Cryptography.GetMd5Hash(guid.ToString().ToUpper()) + tokenSolt;
            // The plaintext is the current UTC tick count as a decimal string, encrypted under
            // that key.
            var token = Cryptography.Encrypt(DateTime.UtcNow.Ticks.ToString(), key);

            var result = UmsDoIt(delegate {
                    return _RepoProxy2Common.ToSharedType<LoginResultString, LoginResult>(
                        _AuthService.LoginByKeyEx(guid, version, token, loadBalancingAllowed, connectionReason));
                }
            );

            // Same type check and fallback as in Login.
            var loginResult = result as LoginResult;
            if (loginResult != null) {
                return loginResult;
            }

            return UmsResultFactory.GetFailLoginResult(result);
        }

        /// <summary>
        /// Activates with login and password and sends the application version along.
        /// </summary>
        public UserActivationResult Activate(string login, string password) {
            var result = UmsDoIt(delegate {
                    return _RepoProxy2Common.ToSharedType<UserActivationResponseString, UserActivationResult>(
                        _AuthService.Activate2(login, password, AppInfo.Version));
                }
            );
            var loginResult = result as UserActivationResult;
            if (loginResult != null) {
                return loginResult;
            }

            return UmsResultFactory.GetFailUserActivationResult(result);
        }

        /// <summary>
        /// Unlike Activate, passes the agent ID and sends no version.
        /// </summary>
        public UserActivationResult Reactivate(Guid agentId, string login, string password) {
            var result = UmsDoIt(delegate {
                    return _RepoProxy2Common.ToSharedType<UserActivationResponseString, UserActivationResult>(
                        _AuthService.Reactivate(agentId, login, password));
                }
            );
            var loginResult = result as UserActivationResult;
            if (loginResult != null) {
                return loginResult;
            }

            return UmsResultFactory.GetFailUserActivationResult(result);
        }

        /// <summary>
        /// Activates with a product key instead of credentials, sending the application version.
        /// </summary>
        public UserActivationResult ActivateByKey(string productKey) {
            var result = UmsDoIt(delegate {
                    return _RepoProxy2Common.ToSharedType<UserActivationResponseString, UserActivationResult>(
                        _AuthService.ActivateByKey2(productKey, AppInfo.Version));
                }
            );
            var registerResult = result as UserActivationResult;
            if (registerResult != null) {
                return registerResult;
            }

            return UmsResultFactory.GetFailUserActivationResult(result);
        }

        /// <summary>
        /// Registers a new account from the given details, together with the application version.
        /// </summary>
        public CreateAccountResult CreateAccount(UserInfoForRegistration userInfo) {
            var result = UmsDoIt(delegate {
                    return _RepoProxy2Common.ToSharedType<CreateAccountResultString, CreateAccountResult>(
                        _AuthService.CreateAccount2(userInfo, AppInfo.Version));
                }
            );
            var registerResult = result as CreateAccountResult;
            if (registerResult != null) {
                return registerResult;
            }

            return UmsResultFactory.GetFailCreateAccountResult(result);
        }

        /// <summary>
        /// Maps the CheckUpdates2 response to CheckUpdateResponse; UmsResultFactory covers any
        /// other result.
        /// </summary>
        public CheckUpdateResponse CheckUpdates(Guid agentId, int productId, CheckUpdatesAgentInfo agentInfo) {
            var result = UmsDoIt(delegate {
                    return _RepoProxy2Common.ToSharedType<CheckUpdateResponseString, CheckUpdateResponse>(
                        _AuthService.CheckUpdates2(agentId, productId, agentInfo));
                }
            );
            var checkResult = result as CheckUpdateResponse;
            if (checkResult != null) {
                return checkResult;
            }

            return UmsResultFactory.GetFailCheckUpdates(result);
        }

        #region xxx

        /// <summary>
        /// The result is already the plain OperationResult type, so it needs no type check or
        /// fallback.
        /// </summary>
        public OperationResult ResetUserPassword(string email) {
            var result = UmsDoIt(delegate {
                    return _RepoProxy2Common.ToSharedType<UmsForAgent.OperationResultString, OperationResult>(
                        _AuthService.ResetUserPassword(email));
                }
            );
            return result;
        }

        /// <summary>
        /// AuthServiceAdapter stores the token returned here and later uses it as the key suffix in
        /// LoginByKeyEx.
        /// </summary>
        public CloudBLL.BLL.OperationResult<string> GetTokenForAgent(Guid agentId) {
            var result = UmsDoIt(delegate {
                    return _RepoProxy2Common.ToSharedType<UmsForAgent.OperationResultStringOfString, CloudBLL.BLL.OperationResult<string>>(
                        _AuthService.GetTokenForAgent(agentId));
                }
            );
            var registerResult = result as CloudBLL.BLL.OperationResult<string>;
            if (registerResult != null) {
                return registerResult;
            }

            return UmsResultFactory.GetFailOperation<string>(result);
        }

        /// <summary>
        /// Calls the service's Deactivate; no agent ID is passed from here.
        /// </summary>
        public OperationResult DeactivateAgent() {
            var result = UmsDoIt(delegate {
                    return _RepoProxy2Common.ToSharedType<UmsForAgent.OperationResultString, OperationResult>(
                        _AuthService.Deactivate());
                }
            );
            return result;
        }

        #endregion
    }
}

/*
 * Builds the web service clients and wrappers used for authentication and user management. Raw
 * clients get the given URL and WebRequestTimeout.MsecPerHour as their timeout; CreateAuthService
 * and CreateUmsService wrap them. The adapter methods create AuthServiceAdapter instances that
 * reuse this factory for their own service clients. Handlers set on LoginSuccess and
 * DebugInfoRequest are copied onto each adapter when it is created.
 */
using System;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.SharedLocalBLL.Ums;
using TalreRix.SharedLocalBLL.Ums.UmsLight;
using UmsForAgent;

namespace TalreRix.SharedLocalBLL.UmsLight {
    public class ServiceFactory : IServiceFactory {
        public AccountTimestampDel LoginSuccess;

        public EventHandler<DebugInfoArgs> DebugInfoRequest;

        #region Impl IServiceFactory

        public IAuthService CreateAuthService(string authServiceUrl, int webExTimeout) {
            var svc = GetNativeAuthService(authServiceUrl);
            return new AuthServiceWrapper(svc, webExTimeout);
        }

        public ClientAuthentication GetNativeAuthService(string authServiceUrl) {
            return new ClientAuthentication {
                Url = authServiceUrl,
                Timeout = WebRequestTimeout.MsecPerHour
            };
        }

        public IUmsAccountInfoRetriever CreateUmsService(Guid sessionKey, string umsUrl) {
            return new UmsAccountInfoRetriever(GetNativeUms(sessionKey, umsUrl));
        }

        /// <summary>
        /// The session key goes into the auth header, so every call on this client carries it.
        /// AuthServiceAdapter exposes SessionKey and UmsUrl, the two values this method takes.
        /// </summary>
        public ClientUserManagementService GetNativeUms(Guid sessionKey, string umsUrl) {
            return new ClientUserManagementService {
                Url = umsUrl,
                Timeout = WebRequestTimeout.MsecPerHour,
                AuthHeaderValue = new AuthHeader {
                    SessionKey = sessionKey
                }
            };
        }

        /// <summary>
        /// Uses a new ErrorManager and a timeout of 0.
        /// </summary>
        public IAuthServiceAdapter CreateAuthServiceAdapter(IAuthCredentials credentials) {
            return CreateAuthServiceAdapter(new ErrorManager(), credentials, 0);
        }

        public IAuthServiceAdapter CreateAuthServiceAdapter(IErrorManager errorManager, IAuthCredentials credentials, int webExTimeout) {
            var res = new AuthServiceAdapter(errorManager, credentials, this, webExTimeout);
            // The delegate's current value is combined in, so handlers assigned to the factory
            // later do not reach adapters already created.
            if (LoginSuccess != null) {
                res.LoginSuccess += LoginSuccess;
            }
            if (DebugInfoRequest != null) {
                res.DebugInfoRequest += DebugInfoRequest;
            }
            return res;
        }

        public IAuthServiceAdapter CreateAuthServiceAdapter(IErrorManager errorManager, IAuthCredentials credentials, 
            int webExTimeout, AccountTimestampDel del, EventHandler<DebugInfoArgs> debugInfoRequest) {
            // The given handlers are used instead of the factory's own; a null argument leaves
            // that event unset.
            var res = new AuthServiceAdapter(errorManager, credentials, this, webExTimeout);
            res.LoginSuccess += del;
            res.DebugInfoRequest += debugInfoRequest;
            return res;
        }

        public PublicServiceWrapper CreatePublicService(IErrorManager errorManager, int webExTimeout, string serviceUrl) {
            return new PublicServiceWrapper(errorManager, webExTimeout, serviceUrl);
        }

        #endregion
    }
}

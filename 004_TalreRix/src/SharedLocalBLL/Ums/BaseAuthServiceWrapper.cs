using System;
using System.Security.Cryptography.X509Certificates;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.AgentBLL;
#if !NO_UMS_SERVICES
using CloudBLL.BLL;
#else
using UmsForAgent = global::UmsForAgent;
#endif

namespace TalreRix.SharedLocalBLL.Ums
{
    public abstract class BaseAuthServiceWrapper : BaseUmsWrapper
    {
        protected readonly UmsForAgent.ClientAuthentication _AuthService;
        protected RepoProxy2Common _RepoProxy2Common;

        public UmsForAgent.AuthHeader AuthHeaderValue
        {
            get { return _AuthService.AuthHeaderValue; }
            set { _AuthService.AuthHeaderValue = value; }
        }

        private static readonly object SyncRoot = new object();

        public BaseAuthServiceWrapper(
            UmsForAgent.ClientAuthentication authService,
            IErrorManager errorManager,
            int serviceExceptionTimeout,
            bool waitHere
            )
            : base(errorManager, serviceExceptionTimeout, waitHere)
        {
            this._AuthService = authService;
            this._RepoProxy2Common = new RepoProxy2Common(errorManager);
        }

        public static void DisableCertificateValidation(IErrorManager errorManager)
        {
            lock (SyncRoot)
            {
                if (System.Net.ServicePointManager.ServerCertificateValidationCallback == null)
                {
                    System.Net.ServicePointManager.ServerCertificateValidationCallback
                        = delegate(Object sender, X509Certificate certificate,
                           System.Security.Cryptography.X509Certificates.X509Chain chain,
                           System.Net.Security.SslPolicyErrors sslPolicyErrors)
                    {
                        return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
                    };

                    if (errorManager != null)
                    {
                        errorManager.Log("Disable Certificate Validation");
                    }
                }
            }
        }

        public HandshakeResponse Handshake(string agentVersion, UmsForAgent.ServerInfo serverInfo)
        {
            OperationResult handshakeResult = UmsDoIt(
                () => 
                {
                    return _RepoProxy2Common.ToSharedType<UmsForAgent.HandshakeResponseString, HandshakeResponse>(
                        _AuthService.AgentHandshake(agentVersion, serverInfo));
                });
            if (handshakeResult is HandshakeResponse)
            {
                return (HandshakeResponse) handshakeResult;
            }
            else
            {
                return UmsResultFactory.GetFailHandshakeResult(handshakeResult);
            }
        }
    }
}

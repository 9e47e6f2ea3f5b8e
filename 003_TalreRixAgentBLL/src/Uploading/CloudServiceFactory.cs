/*
 * Builds the client proxies the agent uses to reach the cloud: authentication, Ums and repository
 * services. Each proxy is wrapped in an adapter that shares this factory's error manager. Every
 * service proxy gets a 3,600,000 ms timeout, which is one hour. TestMode is always false, so the
 * adapters it builds talk to the configured services.
 */
namespace TalreRix.AgentBLL.Uploading
{
    using System;

    using global::TalreRix.AgentBLL.Interfaces;
    using global::TalreRix.RepositoryBLL.Interfaces;
    using global::TalreRix.SharedLocalBLL.UmsLight;

    public class CloudServiceFactory : ICloudServiceFactory
    {
        private readonly IErrorManager ErrorManager;

        public CloudServiceFactory(IErrorManager errorManager)
        {
            this.ErrorManager = errorManager;
        }

        public IAuthServiceForAgent CreateAuthService(string authenticationServiceUrl)
        {
            // No exception handling here, unlike the other two factory methods, so a URL that
            // fails to parse surfaces without extra data.
            var authService = new UmsForAgent.ClientAuthentication
                                  {
                                      Url = authenticationServiceUrl,
                                      Timeout = 3600000
                                  };
            var wrapper = new AuthServiceWrapperForAgent(authService, ErrorManager);
            return wrapper;
        }

        public IUmsService CreateUmsService(Guid sessionKey, string userManagementServiceUrl)
        {
            try
            {
                var umsService = new UmsForAgent.ClientUserManagementService
                                     {
                                         Url = userManagementServiceUrl,
                                         Timeout = 3600000,
                                         AuthHeaderValue = new UmsForAgent.AuthHeader
                                                               {
                                                                   SessionKey = sessionKey
                                                               }
                                     };
                var wrapper = new UmsServiceWrapper(umsService, ErrorManager);
                return wrapper;
            }
            catch (UriFormatException ex)
            {
                // The rejected URL is attached to the exception's Data, and the bare `throw;`
                // rethrows it with the original stack trace.
                ex.Data.Add("URL", userManagementServiceUrl);
                throw;
            }
        }

        public IRepositoryService CreateRepositoryService(
            string storageServiceUrl,
            string storageUploadUrl,
            string storageHashlistDownloadUrl,
            Guid sessionKey)
        {
            try
            {
                var oService = new RepositoryCode.RepositoryService
                {
                    Url = storageServiceUrl,
                    Timeout = 3600000
                };
                return new RepoServiceWrapper(oService, storageUploadUrl, storageHashlistDownloadUrl, sessionKey, ErrorManager);
            }
            catch (UriFormatException ex)
            {
                // All three URLs are attached because the exception does not say which one failed
                // to parse.
                ex.Data.Add("URL1", storageServiceUrl);
                ex.Data.Add("URL2", storageUploadUrl);
                ex.Data.Add("URL3", storageHashlistDownloadUrl);
                throw;
            }

        }
        public bool TestMode
        {
            get
            {
                // Always false in this factory.
                return false;
            }
        }

        public IAuthServiceAdapter CreateAuthAdapter(IAuthCredentials credentials)
        {
            var serviceFactory = new ServiceFactory
            {
                DebugInfoRequest = ServiceCore.OnDebugInfoRequest
            };
            return serviceFactory.CreateAuthServiceAdapter(ErrorManager, credentials, 0);
        }

    }
}

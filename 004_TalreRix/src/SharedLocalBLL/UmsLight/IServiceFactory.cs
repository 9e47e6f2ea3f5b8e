/*
 * Declares how callers obtain authentication and user management clients. The Create methods
 * return interface-typed adapters, while the GetNative methods return the SOAP proxies
 * ClientAuthentication and ClientUserManagementService themselves. The user management clients
 * need a session key from an earlier login, and the adapter overloads add an error manager, a
 * timeout and callbacks.
 */
using System;
using TalreRix.RepositoryBLL.Interfaces;
using UmsForAgent;

namespace TalreRix.SharedLocalBLL.UmsLight
{
    /// <summary>
    /// Creates the clients of the authentication and user management services.
    /// </summary>
    public interface IServiceFactory
    {
        IAuthService CreateAuthService(string authServiceUrl, int webExTimeout);

        ClientAuthentication GetNativeAuthService(string authServiceUrl);

        IUmsAccountInfoRetriever CreateUmsService(Guid sessionKey, string umsUrl);

        ClientUserManagementService GetNativeUms(Guid sessionKey, string umsUrl);

        IAuthServiceAdapter CreateAuthServiceAdapter(IAuthCredentials credentials);

        IAuthServiceAdapter CreateAuthServiceAdapter(IErrorManager errorManager, IAuthCredentials credentials, int webExTimeout);

        IAuthServiceAdapter CreateAuthServiceAdapter(IErrorManager errorManager, IAuthCredentials credentials,
            int webExTimeout, AccountTimestampDel del, EventHandler<DebugInfoArgs> debugInfoRequest);

        PublicServiceWrapper CreatePublicService(IErrorManager errorManager, int webExTimeout, string serviceUrl);
    }
}

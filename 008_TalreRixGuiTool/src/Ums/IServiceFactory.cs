using System;
using UmsForAgent;

namespace TalreRix.GuiTool.Ums
{
    /// <summary>
    /// Create the adapter, call TryLoginAndHandshake, then pass its SessionKey and UmsUrl to
    /// CreateUmsService. Before the handshake, UmsUrl is empty.
    /// </summary>
    public interface IServiceFactory
    {
        /// <summary>
        /// Get instance of IAuthService with concrete url.
        /// </summary>
        /// <param name="authServiceUrl"></param>
        /// <returns></returns>
        IAuthService CreateAuthService(string authServiceUrl);

        /// <summary>
        /// Get implementation of IAuthService with concrete login.
        /// This wrapper can read from authService output session guid, ums service URL, types of result.
        /// </summary>
        /// <param name="login"></param>
        /// <param name="password"></param>
        /// <param name="agentId"></param>
        /// <param name="authServiceUrl">url to ums</param>
        /// <returns></returns>
        IAuthServiceAdapter CreateAuthServiceAdapter(string login, string password, Guid agentId, string authServiceUrl);

        /// <summary>
        /// Get instance of IUmsService with concrete url and sessionGuid.
        /// </summary>
        /// <param name="sessionKey">token, which you can get via authService wrapper</param>
        /// <param name="umsUrl">url to ums, which you can get via authService wrapper</param>
        IUmsService CreateUmsService(Guid sessionKey, string umsUrl);
    }
}

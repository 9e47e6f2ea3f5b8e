using System;
using CloudBLL.BLL;
using UmsForAgent;

namespace TalreRix.GuiTool.Ums
{
    /// <summary>
    /// Represents instance of authorize service response.
    /// </summary>
    public interface IAuthService
    {
        /// <summary>
        /// AuthServiceAdapter sets this only after login and before Handshake, so Login is sent
        /// without a header.
        /// </summary>
        AuthHeader AuthHeaderValue { get; set; }

        /// <summary>
        /// Handshake to the system.
        /// </summary>
        /// <param name="agentVersion">Describes product version</param>
        /// <param name="serverInfo">Describes OS version info, .net version and machine name.</param>
        /// <returns>New instance of handshake response without errors or with errors.</returns>
        /// <exception cref="Fault_Exception_GettingWebService">Any exceptions, which is not concern UMS errors.</exception>
        /// <exception cref="UmsServiceException">Exception, which wraps errors, related to communication with user management service.</exception>
        HandshakeResponse Handshake(string agentVersion, ServerInfo serverInfo);

        /// <summary>
        /// Send request to create new agent instance.
        /// After stage of activation an agent sends email about email confirmation, then UMS saves agent`s ID.
        /// </summary>
        /// <param name="login">User login. Email is acceptable.</param>
        /// <param name="password">User password.</param>
        /// <returns>Object, which describes request`s result.</returns>
        GuidMethodResult Activate(string login, string password);

        /// <summary>
        /// Send request to login.
        /// </summary>
        /// <param name="guid">Agent Id.</param>
        /// <param name="version">Agent version.</param>
        /// <param name="login">User login.</param>
        /// <param name="password">User password.</param>
        /// <returns>Operation result on logon in the system.</returns>
        LoginResult Login(Guid guid, string version, string login, string password);

        /// <summary>
        /// AuthServiceAdapter calls this on a new instance without setting AuthHeaderValue.
        /// </summary>
        CheckUpdateResponse CheckUpdates(Guid agentId, int productId, string agentVersion);
    }

    /// <summary>
    /// Represents wrapper for authorize service.
    /// </summary>
    public interface IAuthServiceAdapter
    {
        /// <summary>
        /// Gets session key, which allows request to other UMS`s services.
        /// </summary>
        Guid SessionKey { get; }

        ///<summary>
        /// Send request to create new agent`s instance.
        ///Try to login and handshake.
        ///It updates user management service url (if needed).
        ///</summary>
        ///<exception cref="Fault_Exception_GettingWebService">Any exceptions, which is not concern UMS errors.</exception>
        ///<exception cref="UmsServiceException">Exception, which wraps errors, related to communication with user management service.</exception>
        ///<returns>Handshake response</returns>
        OperationResult TryLoginAndHandshake();

        /// <summary>
        /// In AuthServiceAdapter this is empty until a handshake response exists; after that it is
        /// the user management URL from that response.
        /// </summary>
        string UmsUrl { get; }

        /// <summary>
        /// AuthServiceAdapter creates a new auth service for each call, so this works before login.
        /// </summary>
        CheckUpdateResponse CheckUpdates(Guid agentId, int productId, string agentVersion);
    }

    /// <summary>
    /// Represents service, which can be gotten via session key.
    /// </summary>
    public interface IUmsService
    {
        /// <summary>
        /// UmsServiceWrapper returns a failed UserInfoResponse when the call gives anything else.
        /// </summary>
        UserInfoResponse GetUserInfo();

        OperationResult ConfirmSLA();
    }
}

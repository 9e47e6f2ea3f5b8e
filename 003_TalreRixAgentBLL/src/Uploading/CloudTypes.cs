/*
 * Declares the cloud service seam. It has an uploader tagged with its storage type and a factory
 * that builds four services from URLs and a session key: the auth adapter, the authentication
 * service, the user management service and the repository service. The authentication service logs
 * in and handshakes, holding its AuthHeader in a settable property. The user management service
 * registers servers, databases and revisions.
 */
using System;
using CloudBLL.BLL;
using TalreRix.AgentBLL.Interfaces;
using TalreRix.RepositoryBLL;
using UmsForAgent;

namespace TalreRix.AgentBLL.Uploading
{
    public interface ICloudRevUploader : IRevUploader
    {
        StorageType StorageType { get; }
    }

    public interface ICloudServiceFactory
    {
        bool TestMode { get; }
        TalreRix.SharedLocalBLL.UmsLight.IAuthServiceAdapter CreateAuthAdapter(TalreRix.SharedLocalBLL.UmsLight.IAuthCredentials credentials);
        IAuthServiceForAgent CreateAuthService(string authenticationServiceUrl);
        IUmsService CreateUmsService(Guid sessionKey, string userManagementServiceUrl);
        IRepositoryService CreateRepositoryService(string storageServiceUrl, string storageUploadUrl, string storageHashlistDownloadUrl, Guid sessionKey);
    }

    public interface IAuthServiceForAgent
    {
        LoginResult Login(Guid guid, string version, string login, string password);
        HandshakeResponse Handshake(string agentVersion, ServerInfo serverInfo);
        AuthHeader AuthHeaderValue { get; set; }
    }

    public interface IUmsService
    {
        OperationResult RegisterDb(string sqlServerInstance, string databaseName);
        OperationResult RegisterSqlServer(SqlServerInfo serverInfo);
        RegisterRevisionResponse RegisterRevision(string instance, string db, RegisteredRevisionInfo revInfo);
        OperationResult ComfirmSLA();
    }
}

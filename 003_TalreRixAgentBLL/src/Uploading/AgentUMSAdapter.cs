/*
 * Declares upload problem kinds and an adapter for the user management service. A factory builds
 * the adapter from a login, password, service factory and error manager. The adapter logs in and
 * prepares a revision for upload. It also exposes the storage URLs, session key, resume flag and
 * test mode used for uploading.
 */
using System;
using CloudBLL.BLL;
using RepositoryCode;
using TalreRix.AgentBLL.DAL;
using TalreRix.AgentBLL.Interfaces;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.Domain;
using TalreRix.RepositoryBLL.RepoSections;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.SharedLocalBLL.UmsLight;
using UmsForAgent;

namespace TalreRix.AgentBLL.Uploading
{
    public enum AgentUploadProblemType
    {
        None,
        ThinningError,
        Exception,
        RevisionNotFound
    }

    public interface IAgentUmsAdapterFactory
    {
        IAgentUmsAdapter CreateAdapter(string login, string password, ICloudServiceFactory serviceFactory, IErrorManager errorManager);
    }

    public interface IAgentUmsAdapter
    {
        bool IsFirstRevisionUms { get; }
        string MessageForUser { get; }
        /// <summary>
        /// Takes a time zone offset as a long, beside the revision, file and header.
        /// </summary>
        OperationResult PrepareForUpload(LocalRevisionInfo revisionForUpload, string file, long timeZoneOffset, RevHeader revHeader);
        string StorageServiceUrl { get; }
        string StorageUploadUrl { get; }
        string StorageHashlistDownloadUrl { get; }
        bool ResumeUpload { get; }
        Guid SessionKey { get; }
        OperationResult TryLoginAndHandshake();
        string UmsUrl { get; }
        DebugFlagsForUpload TestMode { get; }
    }
}

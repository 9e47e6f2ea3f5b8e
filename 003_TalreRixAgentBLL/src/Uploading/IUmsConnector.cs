/*
 * Declares a connection to the user management service: a session key, repository service, resume
 * and first-revision flags and debug mode, alongside ConnectToUms for a revision and header.
 */
using System;
using CloudBLL.BLL;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.AgentBLL.Interfaces;
using TalreRix.RepositoryBLL.RepoSections;
using TalreRix.RepositoryBLL;

namespace TalreRix.AgentBLL.Uploading
{
    public interface IUmsConnector
    {
        Guid SessionKey { get; }
        IRepositoryService RepoService { get; }
        bool ResumeUpload { get; }
        bool IsFirstRevisionOnUms { get; set; }
        DebugFlagsForUpload DebugMode { get; }
        UploadResult ConnectToUms(LocalRevisionInfo localRevisionInfo, RevHeader revHeader);
    }
}

/*
 * Declares an upload location that creates section senders and commits the revision.
 */
using TalreRix.StorageSharedTypes;
using System.Xml.Serialization;
using TalreRix.RepositoryBLL.RepoSections;

namespace TalreRix.AgentBLL.Uploading.DataSending
{
    public interface IUploadLocationProxy
    {
        OperationResult CommitRevision();
        ISectionSender CreateSectionSender();
    }
}

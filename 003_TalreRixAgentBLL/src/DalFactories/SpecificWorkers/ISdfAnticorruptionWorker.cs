/*
 * Declares how to mark a corrupted revision offline and how to list corrupted revisions due for
 * deletion.
 */
using LinqToSql;
using TalreRix.AgentBLL.DAL;
using TalreRix.AgentBLL.DAL.Factories;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.SharedLocalBLL.DAL;

namespace TalreRix.AgentBLL.DalFactories.SpecificWorkers
{
    public interface ISdfAnticorruptionWorker
    {
        void MarkCorruptedRevisionsAsOffline(LocalRevisionInfo revisionInfo);
        System.Collections.Generic.List<LocalRevisionInfo> GetCorruptedRevisionsForDeletion();
    }
}

/*
 * Declares what lock-held database work needs: a drop-revision timeout, an anticorruption worker,
 * a remover per file, and callbacks for a completed mission and for a corrupted revision.
 */
using System;
using LinqToSql;
using TalreRix.AgentBLL.DalFactories.SpecificWorkers;
using TalreRix.AgentBLL.Uploading;
using TalreRix.SharedLocalBLL.DAL;

namespace TalreRix.AgentBLL.IntegrityValidation
{
    public interface ILockedDbInfoEnvironment
    {
        int DropRevAttemptTimeout { get; }
        ISdfAnticorruptionWorker GetSdfAnticorruptionWorker();
        TalraVanRemover GetRevisionRemover(string fileName);
        void InformAboutMissionCompetion(LocalRevisionInfo revisionInfo);
		void InformAboutCorruptedRevision(LocalRevisionInfo revisionInfo);
	}

    public interface TalraVanRemover
    {
        /// <summary>
        /// The argument is how many revisions remain, not how many are removed.
        /// </summary>
        void RemoveLastRevisions(int countThatShouldBeRemain);
        void RemoveRevisionsFrom(Guid revisionGuid);
    }
}

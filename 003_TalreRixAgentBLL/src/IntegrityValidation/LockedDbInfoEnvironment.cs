/*
 * Supplies the helpers used when corrupted revisions are dropped from a local database file: an
 * SdfAnticorruptionWorker built from the settings, a RevisionRemover for each file, a fixed
 * timeout, and a log entry once the removal is done.
 */
namespace TalreRix.AgentBLL.IntegrityValidation
{
    using System;
    using SharedLocalBLL;
    using SharedLocalBLL.DAL;
    using RepositoryBLL.Interfaces;
    using TalreRix.AgentBLL.DalFactories.SpecificWorkers;

    public class LockedDbInfoEnvironment : ILockedDbInfoEnvironment
    {
        #region Fields

        private readonly DAL.SettingsStorage _Settings;
        private readonly IErrorManager _ErrorManager;

        #endregion

        #region Constructor

        public LockedDbInfoEnvironment(DAL.SettingsStorage settings, IErrorManager errorManager)
        {
            _ErrorManager = errorManager;
            _Settings = settings;
        }

        #endregion

        #region ILockedDbInfoEnvironment

        public int DropRevAttemptTimeout
        {
            // A constant that does not depend on the settings.
            get { return 1000; }
        }

        public ISdfAnticorruptionWorker GetSdfAnticorruptionWorker()
        {
            return new SdfAnticorruptionWorker(_Settings);
        }

        /// <summary>
        /// Creates a new remover on each call, bound to the given file and sharing this error
        /// manager.
        /// </summary>
        public TalraVanRemover GetRevisionRemover(string fileName)
        {
            return new RevisionRemover(fileName, _ErrorManager);
        }

        public void InformAboutMissionCompetion(LocalRevisionInfo revisionInfo)
        {
            // Only the file name and the Guid of the first deleted revision are logged.
            _ErrorManager.Log("Corrupted revisions were deleted from the {0} file. First deleted revision: {1}",
                             revisionInfo.FileName, revisionInfo.Guid);
        }

        public void InformAboutCorruptedRevision(LocalRevisionInfo revisionInfo)
        {
        }
        #endregion
    }
}

using System;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.RepoSections;
using TalreRix.RepositoryBLL.RepoSections.Readers;
using TalreRix.RepositoryBLL.Utils;
using TalreRix.SharedLocalBLL;

namespace TalreRix.SharedLocalBLL.BackupDB
{
    /// <summary>
    /// Представляет вспомогательные методы для операции непосредственного восстановления резервных копий на экземпляре сервера.
    /// </summary>
    public class AutomaticRestoreHelper
    {
        private readonly ConfigurationRestore Configuration;
        private readonly string DataPath;
        private readonly IErrorManager _ErrorManager;
        /// <summary>
        /// Создает новый вспомогательный объект с указанной конфигурацией.
        /// </summary>
        public AutomaticRestoreHelper(ConfigurationRestore configuration, string dataPath,IErrorManager errorManager)
        {
            this.Configuration = configuration;
            this.DataPath = dataPath;
            this._ErrorManager = errorManager;
        }

        /// <summary>
        /// Операция не поддерживается.
        /// </summary>
        public void Execute()
        {
            // Every call throws; the stored configuration, data path and error manager are never
            // used by this class.
            throw new NotSupportedException();
        }
    }
}

/*
 * Settings database for file uploads, built on BaseSettingsStorage. It supplies the schema
 * resource name and the value stored as schema version when the data is first set up. Access to
 * four tables is offered through factory objects that are created on first use and all share the
 * base class Engine.
 */
using System.IO;
using System.Data.SqlServerCe;

using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Utils;
using TalreRix.AgentBLL.DAL;
using TalreRix.AgentBLL.DAL.Factories;

namespace TalreRix.AgentBLL.DalServiceObjects.FileUpload
{
    public class SettingsStorageFU: BaseSettingsStorage
	{
		/// <summary>
		/// InitData stores this number as the current version, so a newly initialised database is
		/// marked as version 4.
		/// </summary>
		public const int CURRENT_SCHEMA_VERSION = 4;

		/// <summary>
		/// Default location: a file named settingsFU.sdf in the folder given by
		/// AppInfo.AppDataLocal.
		/// </summary>
		public static string GetDefaultFileName()
		{
			return Path.Combine(AppInfo.AppDataLocal, "settingsFU.sdf");
		}

		public SettingsStorageFU(string filename)
            : base(filename)
		{
		}

        protected override string GetDbSchemaFile()
        {
           // Resource name built from the namespace, for example
           // "TalreRix.AgentBLL.DalServiceObjects.FileUpload.DbSchemaFU.sql". Moving the class to
           // another namespace changes the name it looks for.
           return typeof(SettingsStorageFU).Namespace + ".DbSchemaFU.sql";
        }

		#region Tables

        private DalFactories.FileSetTasksDbFactory _FileSetTasks;
        /// <summary>
        /// Created on first read and then reused. The same lazy pattern is used for the three
        /// properties below, and each factory runs through the shared Engine.
        /// </summary>
        public DalFactories.FileSetTasksDbFactory FileSetTasks
        {
            get
            {
                if (_FileSetTasks == null)
                {
                    _FileSetTasks = new DalFactories.FileSetTasksDbFactory(Engine);
                }
                return _FileSetTasks;
            }
        }

        private DalFactories.FileSetFilesDbFactory _FileSetFiles;
        public DalFactories.FileSetFilesDbFactory FileSetFiles
        {
            get
            {
                if (_FileSetFiles == null)
                {
                    _FileSetFiles = new DalFactories.FileSetFilesDbFactory(Engine);
                }
                return _FileSetFiles;
            }
        }

        private DalFactories.DownloadFilesQueueDbFactory _DownloadQueue;
        public DalFactories.DownloadFilesQueueDbFactory DownloadQueue
        {
            get
            {
                if (_DownloadQueue == null)
                {
                    _DownloadQueue = new DalFactories.DownloadFilesQueueDbFactory(Engine);
                }
                return _DownloadQueue;
            }
        }

        private DalFactories.DownloadTasksDbFactory _DownloadTasks;
        public DalFactories.DownloadTasksDbFactory DownloadTasks
        {
            get
            {
                if (_DownloadTasks == null)
                {
                    _DownloadTasks = new DalFactories.DownloadTasksDbFactory(Engine);
                }
                return _DownloadTasks;
            }
        }
		#endregion Tables

        /// <summary>
        /// Runs inside the caller's transaction, so the version value is written only if that
        /// transaction commits.
        /// </summary>
        protected override void InitData(SqlCeTransaction transaction)
        {
            var factory = new ConfigurationFactory(Engine);
            factory.SetCurrentVersion(transaction, CURRENT_SCHEMA_VERSION);
		}

	}
}

/*
 * Registers new backup revisions in the local SQL Server CE store and applies the rules that
 * decide whether their uploads are skipped. Both StartCreateRevision methods follow the same steps
 * inside one transaction. They save the file info, find the previous revision, apply the
 * database's skip-upload flags, insert the revision and then insert its upload-location links. The
 * scheduler path also computes a cloud expiration date for each location. The wizard path first
 * registers the server and database and marks earlier incomplete revisions for the same file as
 * failed. A separate sweep marks every in-progress backup as failed, one transaction per revision.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using TalreRix.SharedLocalBLL;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.StorageSharedTypes;
using System.Data.SqlServerCe;
using TalreRix.AgentBLL.DalFactories;
using TalreRix.SharedLocalBLL.Downloading;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.Utils;
using UploadStatus = TalreRix.SharedLocalBLL.DAL.UploadStatus;

namespace TalreRix.AgentBLL.DAL.Factories
{
	public class RevRegistratorFactory: BaseDbFactory
    {
		private readonly RevisionInfoDbFactory RevFactory;
        private readonly Rev2UploadLocationsDbFactory Rev2LocFactory;
		private readonly SqlServersInfoDbFactory SqlServerFactory;
		private readonly DatabaseDbFactory DbFactory;
        private readonly EventInfoDbFactory ErrorFactory;
        private readonly FilesDbFactory FilesFactory;
        private readonly UploadLocationsDbFactory UploadLocationsFactory;
        readonly IErrorManager _ErrorManager;

		public RevRegistratorFactory(SyncCeEngine connection, IErrorManager errorManager, SqlServersInfoDbFactory sqlServerFactory, DatabaseDbFactory dbFactory, RevisionInfoDbFactory revFactory, Rev2UploadLocationsDbFactory rev2LocFactory, EventInfoDbFactory errFactory, FilesDbFactory filesFactory, UploadLocationsDbFactory uploadLocationsFactory)
            : base(connection)
        {
            this._ErrorManager = errorManager;
			SqlServerFactory = sqlServerFactory;
			DbFactory = dbFactory;
			RevFactory = revFactory;
            Rev2LocFactory = rev2LocFactory;
            ErrorFactory = errFactory;
            FilesFactory = filesFactory;
            UploadLocationsFactory = uploadLocationsFactory;
		}
		
        /// <summary>
        /// Expects the revision to already carry its DatabaseId. Returns the revision that preceded
        /// it, or null when none was found.
        /// </summary>
        public LocalRevisionInfo StartCreateRevision_By_Scheduler(LocalRevisionInfo revision, int scheduleGroupId, int quotaExpirationPeriodInDays)
        {
            LocalRevisionInfo oPrevRevision = null;
            ExecuteInTransaction(transaction =>
            {
                revision.FileId = FilesFactory.Save(revision.GetFilesInfo(), transaction);
                revision.ScheduleGroupId = scheduleGroupId;
                if (revision.UploadLocations != null)
                {
                    foreach (Rev2UploadLocation loc in revision.UploadLocations)
                    {
                        int period = BaseUploadTaskInfo.GetExpirationPeriod(loc.XmlParameters);
                        // The quota caps the location's own period and stands in for it when it is
                        // 0. With a quota of 30, a period of 0 or 45 becomes 30 and a period of 10
                        // stays 10. With a quota of 0 the period is kept, and if that period is
                        // also 0 the location gets an empty DateTimeController instead of a date.
                        if (quotaExpirationPeriodInDays > 0)
                            if (period == 0 || period > quotaExpirationPeriodInDays) period = Convert.ToInt32(quotaExpirationPeriodInDays);
                        loc.CloudExpirationDate = period > 0 ? new DateTimeController(DateTime.Now.AddDays(period)) : new DateTimeController();
                    }
                }
                // This is selected before Insert below, so the new revision cannot be the one
                // returned.
                oPrevRevision = RevFactory.SelectPreviousRevision(transaction, revision.DatabaseId, revision.RevBackupType, revision.RevStorageType);

                DatabaseInfo oDb = DbFactory.GetDatabaseBy(revision.DatabaseId, transaction);
                // This may set location upload statuses to Skipped. It has to run before Insert
                // and AddRev2Locations so that those statuses are the ones stored.
                Process_SkipUploadRevisionType(oDb, revision, transaction);
                
                RevFactory.Insert(revision, transaction);
                AddRev2Locations(revision, transaction);
            });
            return oPrevRevision;
        }

		public LocalRevisionInfo StartCreateRevision_By_BackupWizard(LocalRevisionInfo revision)
		{
            LocalRevisionInfo oPrevRevision = null;
            ExecuteInTransaction(transaction =>
			{
                // The wizard path does not rely on an existing DatabaseId. It registers the
                // instance and database from the revision and takes the id from the registered
                // row. Wizard revisions get ScheduleGroupId 0.
                SqlServerInfo s = SqlServerFactory.RegisterInstance(revision, transaction);
				DatabaseInfo d = DbFactory.RegisterDatabase(s, revision.Database, transaction);
                revision.ScheduleGroupId = 0;
                revision.DatabaseId = d.Id;

                // Any unfinished revision already writing to the same file name is marked as
                // failed inside this transaction, before the new revision is saved. The log call
                // is made only when an error manager was supplied. In the message, {0} is the
                // revision Guid and {1} is the file name.
                List<LocalRevisionInfo> incomplRevs = RevFactory.SelectIncompletedRevisions(revision.FileName, transaction);
                foreach (LocalRevisionInfo incomplRev in incomplRevs)
                {
                    RevFactory.MarkActiveRevisionAsBackupFailed(incomplRev.FileId, transaction);
                    if (_ErrorManager != null) 
                    {
                        _ErrorManager.Log("A conflict occurred when starting database backup to the {1} file: incomplete database backup data was found in this file. This backup will be discarded.\r\nRevision Id: {0}", incomplRev.Guid, incomplRev.FileName);
                    }
                }

                revision.FileId = FilesFactory.Save(revision.GetFilesInfo(), transaction);                
                oPrevRevision = RevFactory.SelectPreviousRevision(transaction, revision.DatabaseId, revision.RevBackupType, revision.RevStorageType);

                Process_SkipUploadRevisionType(d, revision, transaction);

                RevFactory.Insert(revision, transaction);
                AddRev2Locations(revision, transaction);
            });
            return oPrevRevision;
		}

        /// <summary>
        /// Returns early when HasRev2Loc is false. A location link is inserted only when its
        /// LocationId matches a configured upload location, and links with any other id are dropped
        /// without notice.
        /// </summary>
        public void AddRev2Locations(LocalRevisionInfo revision, SqlCeTransaction transaction)
        {
            if (!revision.HasRev2Loc) return;
            Dictionary<int, BaseUploadStorage> availStorages = UploadLocationsFactory.GetUploadLocations(transaction);

            foreach (Rev2UploadLocation loc in revision.UploadLocations)
            {
                if (availStorages.ContainsKey(loc.LocationId))
                    Rev2LocFactory.Insert(loc, transaction);
            }
        }

        /// <summary>
        /// Decides whether this revision's uploads are skipped, based on the database's skip flags.
        /// A Full backup clears the flags. A Differential backup clears them only when they are exactly
        /// Log.
        /// </summary>
        private void Process_SkipUploadRevisionType(DatabaseInfo db, LocalRevisionInfo revision, SqlCeTransaction transaction)
        {
            switch (revision.RevBackupType)
            {
                case RevBackupType.Full:
                    if (db.SkipUploadRevisionType != RevBackupTypeFlags.Empty)
                    {
                        db.SkipUploadRevisionType = RevBackupTypeFlags.Empty;
                        DbFactory.Update_SkipUploadRevisionType(db.Id, RevBackupTypeFlags.Empty, transaction);
                    }
                    break;
                case RevBackupType.Differential:
                    // On an exact Full_DiffBase match, every location of this differential is
                    // marked Skipped and the database flags are left unchanged, so later
                    // differentials are skipped too. A combined value such as Full_DiffBase with
                    // Log matches neither branch and changes nothing.
                    if (db.SkipUploadRevisionType == RevBackupTypeFlags.Full_DiffBase)
                    {
                        if (revision.HasRev2Loc)
                        {
                            foreach (Rev2UploadLocation loc in revision.UploadLocations)
                                loc.UploadStatus = UploadStatus.Skipped;
                        }   
                    }
                    else if (db.SkipUploadRevisionType == RevBackupTypeFlags.Log)
                    {
                        // The in-memory DatabaseInfo and the stored row are updated together so
                        // that both hold Empty for the rest of this transaction.
                        db.SkipUploadRevisionType = RevBackupTypeFlags.Empty;
                        DbFactory.Update_SkipUploadRevisionType(db.Id, RevBackupTypeFlags.Empty, transaction);
                    }
                    break;
                case RevBackupType.TransactionLog:
                    // Log is tested as a bit, so any flag combination that contains Log skips this
                    // upload. Differential above uses exact equality instead.
                    if (((db.SkipUploadRevisionType) & (RevBackupTypeFlags.Log)) == (RevBackupTypeFlags.Log))
                    {
                        if (revision.HasRev2Loc)
                        {
                            foreach (Rev2UploadLocation loc in revision.UploadLocations)
                                loc.UploadStatus = UploadStatus.Skipped;
                        }
                    }
                    break;
            }
        }

		/// <summary>
		/// The in-progress list is read outside any transaction. Each revision is then marked as
		/// failed in its own transaction through Engine, so each change commits separately.
		/// </summary>
		public void MarkIncompleteRevisionAsBackupFailed()
		{
			List<LocalRevisionInfo> listIncomplete = RevFactory.SelectBackupInProgress();
			foreach (LocalRevisionInfo oRevision in listIncomplete)
			{
				Engine.ExecuteInTransaction(transaction =>
					RevFactory.MarkActiveRevisionAsBackupFailed(oRevision.FileId, transaction));
				EventsInfo oInfo = new EventsInfo()
				{
					EventId = EventId.Cancel_BackupToDiskIteration,
                    Revision = oRevision, 
                    RevisionId = oRevision.Id,
					Date = new DateTimeController(DateTime.Now),
					Severity = EventsType.Error,
					Action = ActionType.Nothing
				};
			}
		}

		/// <summary>
		/// Gives the base factory the table name it works against.
		/// </summary>
		protected override string TableName
		{
			get { return "Revisions"; }
		}
	}

	/// <summary>
	/// Holds a total number of schedules together with how many of them are active.
	/// </summary>
	public class SchedulesCountInfo
	{
        public int SchedulesCount;
        public int ActiveSchedulesCount;

        public SchedulesCountInfo(int schedulesCount, int activeSchedulesCount)
		{
			this.SchedulesCount = schedulesCount;
			this.ActiveSchedulesCount = activeSchedulesCount;
		}
	}
}

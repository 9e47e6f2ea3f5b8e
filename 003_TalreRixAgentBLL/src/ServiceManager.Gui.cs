using System;
using System.Collections.Generic;
using System.Linq;
using TalreRix.AgentBLL.BackupDB.Configurations;
using TalreRix.SharedLocalBLL;
using TalreRix.SharedLocalBLL.DAL;
using RevBackupType = TalreRix.StorageSharedTypes.RevBackupType;

namespace TalreRix.AgentBLL
{
    /// <summary>
    /// The GUI tool's contract (IServiceManager), served by the same remoted object over the agent's
    /// own methods and settings. The GUI keeps one schedule per SQL Server and no sessions, and it
    /// gets its older result types, converted here.
    /// </summary>
    public partial class ServiceManager : IServiceManager
    {
        /// <summary>
        /// The GUI tool has no session of its own: its watch object and GUI state are kept under
        /// this one.
        /// </summary>
        private static readonly Guid GuiToolSessionId = Guid.Empty;

        #region Watch object and GUI state

        public ServiceQueryResult SetWatchObject(SqlServersInfo instance)
        {
            return SetWatchObjectInstance(GuiToolSessionId, instance.Id);
        }

        public ServiceQueryResult SetWatchObject(DatabaseInfo db)
        {
            return SetWatchObjectDb(GuiToolSessionId, db.InstanceId, db.Id);
        }

        public ServiceQueryResult ResetGuiState()
        {
            return Do(() =>
            {
                InstGuiStateSaver.ResetGuiState(GuiToolSessionId);
                return new ServiceQueryResult();
            });
        }

        public ServiceQueryResult SetGuiState(EGuiState state)
        {
            return Do(() =>
            {
                InstGuiStateSaver.SetGuiState(state);
                return new ServiceQueryResult();
            });
        }

        public ServiceQueryResult ResetGuiState(EGuiState state)
        {
            return ResetGuiState(GuiToolSessionId, state);
        }

        public ServiceQueryEGuiStateResult GetGuiState()
        {
            ServiceQueryResult<EGuiState> state = GetGuiState(GuiToolSessionId);
            return ToGuiResult(state, new ServiceQueryEGuiStateResult { Value = state.Value });
        }

        #endregion

        #region Backup

        /// <summary>
        /// Only backups run here; the error text is empty when the backup went well.
        /// </summary>
        public string Execute(BaseConfiguration args)
        {
            return Backup(args, null).Error;
        }

        /// <summary>
        /// args is the GUI's backup command line: backup &lt;file&gt; /server: /db: [/login: /pwd:]
        /// [/nocompress] /noencrypt|/encryptionkey: [/enqueueupload] /sync /log.
        /// </summary>
        public ServiceQueryResult Backup(string[] args, string passPhrase)
        {
            return Do(() => Backup(BaseConfiguration.CreateInstance(args), passPhrase));
        }

        /// <summary>
        /// Runs a parsed backup command through the agent's own Backup; /enqueueupload names the
        /// cloud upload location.
        /// </summary>
        private ServiceQueryResult Backup(BaseConfiguration args, string passPhrase)
        {
            ConfigurationForServer cfg = args as ConfigurationForServer;
            if (cfg == null || !cfg.IsBackupOperation)
            {
                return new ServiceQueryResult
                {
                    Error = String.Format("The agent does not run the {0} operation.", args.OperationType),
                    FailReason = ServiceFailReason.Exception
                };
            }

            BackupConfiguration backup = new BackupConfiguration
            {
                Instance = cfg.Instance,
                Database = cfg.Database,
                Login = cfg.Login,
                Password = cfg.Password,
                WinAuth = String.IsNullOrEmpty(cfg.Login),
                FileName = cfg.StorageFile,
                BackupType = RevBackupType.Full,
                Compress = (cfg.ChainNodes & RepositoryBLL.ChainNode.Compress) != 0,
                Encrypt = (cfg.ChainNodes & RepositoryBLL.ChainNode.Encrypt) != 0,
                Passphrase = passPhrase ?? cfg.PassPhrase,
                LogOn = cfg.NeedLogging
            };
            if (cfg.NeedUpload)
                backup.UploadLocationLinks = new[] { CloudUploadLink(backup.Encrypt, backup.Passphrase) };
            return Backup(backup);
        }

        /// <summary>
        /// The GUI's "Upload to the Cloud": the cloud upload location with its task info, as the
        /// agent's callers name an upload. As the agent's upgrade to upload locations
        /// (UpgraderTo46) carried a schedule's upload over, a backup that is not encrypted is
        /// encrypted on the way with the GUI's passphrase.
        /// </summary>
        private Schedule2UploadLocationInfo CloudUploadLink(bool encrypted, string passphrase)
        {
            UploadLocationInfo cloud = _Service.Settings.UploadLocations.SelectAll().Single(x => x.Id == DalFactories.Rev2UploadLocationsDbFactory.CLOUD_LOCATION_ID);
            var task = new SharedLocalBLL.Downloading.GalviRenTaskInfo { EncryptOnFly = !encrypted && !String.IsNullOrEmpty(passphrase), Passphrase = passphrase };
            return new Schedule2UploadLocationInfo { LocationId = cloud.Id, StorageInfo = cloud, Status = CommonStatus.Enabled, XmlParameters = task.ToXml() };
        }

        #endregion

        #region SQL Servers and databases

        public ServiceQueryResult AddSqlServerInfo(SqlServersInfo server)
        {
            return AddSqlServerInfo(ToSqlServerInfo(server, null));
        }

        public ServiceQueryResult UpdateSqlServerInfo(SqlServersInfo server)
        {
            return Do(() => UpdateSqlServerInfo(ToSqlServerInfo(server, _Service.Settings.SqlServers.GetSqlServerWithId(server.Id, false))));
        }

        /// <summary>
        /// The registered (active) servers, with their schedule and its databases when asked.
        /// </summary>
        ServersQueryResult IServiceManager.GetSqlServers(bool extractSchedule)
        {
            return Do(() => new ServersQueryResult
            {
                Instanses = _Service.Settings.SqlServers.SelectAllSqlServers(true).Select(x => ToGuiServer(x, extractSchedule)).ToArray()
            });
        }

        ServerQueryResult IServiceManager.GetSqlServerByName(string instance)
        {
            ServiceQueryResult<SqlServerInfo> server = GetSqlServerByName(instance);
            return ToGuiResult(server, new ServerQueryResult { Instanse = server.Value != null ? ToGuiServer(server.Value, false) : null });
        }

        public ServiceQueryResult AddDatabaseInfo(DatabaseInfo db)
        {
            return Do(() =>
            {
                _Service.Settings.Databases.Insert(db);
                return new ServiceQueryResult();
            });
        }

        /// <summary>
        /// Of a database only its upload skip flags can change; its schedule goes with SetSchedule.
        /// </summary>
        public ServiceQueryResult UpdateDatabaseInfo(DatabaseInfo db)
        {
            return Do(() =>
            {
                _Service.Settings.Engine.ExecuteInTransaction(transaction =>
                    _Service.Settings.Databases.Update_SkipUploadRevisionType(db.Id, db.SkipUploadRevisionType, transaction));
                return new ServiceQueryResult();
            });
        }

        public DatabasesQueryResult GetDatabases(SqlServersInfo server)
        {
            return Do(() => new DatabasesQueryResult
            {
                Databases = _Service.Settings.Schedules.GetDatabasesBySqlServerId(server.Id).Select(x => ToGuiDatabase(x)).ToArray()
            });
        }

        public DatabasesQueryResult GetAllDatabases()
        {
            return Do(() => new DatabasesQueryResult
            {
                Databases = _Service.Settings.SqlServers.SelectAllSqlServers(true)
                    .SelectMany(x => _Service.Settings.Schedules.GetDatabasesBySqlServerId(x.Id))
                    .Select(x => ToGuiDatabase(x)).ToArray()
            });
        }

        DatabaseQueryResult IServiceManager.GetDatabaseBy(int instanceId, string dbName)
        {
            return Do(() =>
            {
                DatabaseToScheduleInfo db = _Service.Settings.Schedules.GetDatabaseByName(instanceId, dbName);
                return new DatabaseQueryResult { Db = db != null ? ToGuiDatabase(db) : null };
            });
        }

        #endregion

        #region Schedules

        public ScheduleQueryResult GetSchedule(SqlServersInfo server)
        {
            return Do(() =>
            {
                ScheduleGroup group = GetGuiScheduleGroup(server.Id);
                return new ScheduleQueryResult { Schedule = group != null ? group.Schedules[0] : null };
            });
        }

        /// <summary>
        /// The agent decides itself whether the schedule's rows are written anew, so recreate is not
        /// passed on.
        /// </summary>
        public ServiceQueryResult SetSchedule(ScheduleInfo schedule, DatabaseInfo[] databases, bool recreate)
        {
            return Do(() => ToGuiResult(SetSchedule(ToScheduleGroup(schedule, databases), false), new ServiceQueryResult()));
        }

        /// <summary>
        /// Removes the server's schedules; their backup files stay.
        /// </summary>
        public ServiceQueryResult RemoveSchedule(SqlServersInfo server)
        {
            return Do(() =>
            {
                ServiceQueryResult result = new ServiceQueryResult();
                foreach (ScheduleGroup group in _Service.Settings.Schedules.SelectScheduleGroups(server.Id, false))
                {
                    result = RemoveSchedule(group.Id, server.Id, false);
                    if (!String.IsNullOrEmpty(result.Error))
                        break;
                }
                return result;
            });
        }

        public ServiceQueryResult ChangeScheduleStatus(ScheduleInfo schedule)
        {
            return ChangeScheduleStatus(schedule.GroupId, schedule.Status);
        }

        #endregion

        #region History, events, progress and summary

        public RevisionListQueryResult GetHistoryRevisionsFor(SqlServersInfo instance, int pageSize, int pageNumber)
        {
            return GetHistoryPage(instance, null, pageSize, pageNumber);
        }

        public RevisionListQueryResult GetHistoryRevisionsFor(SqlServersInfo instance, DatabaseInfo db, int pageSize, int pageNumber)
        {
            return GetHistoryPage(instance, db, pageSize, pageNumber);
        }

        /// <summary>
        /// The agent's history has no Full range (the GUI's "Full" choice): that is the whole
        /// history, as one page.
        /// </summary>
        public RevisionListQueryResult GetHistoryRevisionsFor(SqlServersInfo instance, HistoryRange range)
        {
            if (range.Type == HistoryRangeType.Full)
                return GetHistoryPage(instance, null, Int32.MaxValue, 1);
            return ToGuiRevisions(GetHistoryRevisionsForInstance(instance.Id, range));
        }

        public RevisionListQueryResult GetHistoryRevisionsFor(DatabaseInfo db, HistoryRange range)
        {
            if (range.Type == HistoryRangeType.Full)
                return GetHistoryPage(null, db, Int32.MaxValue, 1);
            return ToGuiRevisions(GetHistoryRevisionsForDb(db.Id, range));
        }

        /// <summary>
        /// Whether revisions of the server still wait for upload (the ones UncheckNeedUploadRevisions
        /// skips).
        /// </summary>
        public ServiceQueryBoolResult HasNotUploadedRevision(SqlServersInfo instance)
        {
            return Do(() => new ServiceQueryBoolResult
            {
                Value = _Service.Settings.Revisions.SelectForUpload().Exists(x => String.Compare(x.Instance, instance.Name, true) == 0)
            });
        }

        public ServiceQueryResult UncheckNeedUploadRevisions(SqlServersInfo instance)
        {
            return UncheckNeedUploadRevisions(instance.Id);
        }

        /// <summary>
        /// The GUI's events carry no event id: their message is the event's text, as the agent
        /// writes it for the revision.
        /// </summary>
        EventListQueryResult IServiceManager.GetEventsFor(int revisionId)
        {
            ServiceQueryResult<TransEventsInfo[]> events = GetEventsFor(revisionId);
            LocalRevisionInfo revision = events.Value != null ? _Service.Settings.Revisions.GetRevisionById(revisionId) : null;
            return ToGuiResult(events, new EventListQueryResult { Events = events.Value != null ? Array.ConvertAll(events.Value, x => ToGuiEvent(x, revision)) : null });
        }

        RevisionListQueryResult IServiceManager.GetRevisionsBackupInProgress()
        {
            return ToGuiRevisions(GetRevisionsBackupInProgress());
        }

        public RevisionListQueryResult GetRevisionsUploadingInProgress()
        {
            return Do(() => new RevisionListQueryResult { Revisions = ToGuiRevisions(_Service.Settings.Revisions.GetUploadingRevisions()) });
        }

        public UploadProgressQueryResult GetUploadProgress()
        {
            return Do(() =>
            {
                TransUploadProgressInfo progress = UploadProgress.Progress;
                return new UploadProgressQueryResult
                {
                    Progress = new UploadProgressInfo
                    {
                        Status = progress.Status,
                        Percent = progress.Percent,
                        StartUploadTime = progress.StartUploadTime,
                        EndUploadTime = progress.EndUploadTime,
                        CurrentSpeed = progress.CurrentSpeed,
                        UploadedByteCount = progress.UploadedByteCount,
                        ApproximateTotalByteCount = progress.ApproximateTotalByteCount,
                        WaitingTime = progress.WaitingTime,
                        Revision = progress.Revision != null ? ToGuiRevision(progress.Revision) : null
                    }
                };
            });
        }

        public SummaryInfoQueryResult GetSummaryInfo(SqlServersInfo instance, DateTime beginDate)
        {
            DateTime beginDateUtc = beginDate.ToUniversalTime();
            return Do(() => ToGuiSummary(
                _Service.Settings.Revisions.GetSummaryInfoForInstance(instance.Id, beginDateUtc),
                _Service.Settings.Revisions.GetUploadRevisionCountForInstance(instance.Id, beginDateUtc),
                _Service.Settings.Events.GetSummaryEventsForInstance(instance.Id, beginDateUtc)));
        }

        public SummaryInfoQueryResult GetSummaryInfo(DatabaseInfo db, DateTime beginDate)
        {
            DateTime beginDateUtc = beginDate.ToUniversalTime();
            return Do(() => ToGuiSummary(
                _Service.Settings.Revisions.GetSummaryInfoForDb(db.Id, beginDateUtc),
                _Service.Settings.Revisions.GetUploadRevisionCountForDb(db.Id, beginDateUtc),
                _Service.Settings.Events.GetSummaryEventsForDb(db.Id, beginDateUtc)));
        }

        #endregion

        #region Options

        ServiceQueryStringResult IServiceManager.GetOption(int itemId)
        {
            ServiceQueryResult<string> option = GetOption(itemId);
            return ToGuiResult(option, new ServiceQueryStringResult { Value = option.Value });
        }

        ServiceQueryBoolResult IServiceManager.IsServiceHasSaPermission(string instance)
        {
            ServiceQueryResult<bool> permission = IsServiceHasSaPermission(instance);
            return ToGuiResult(permission, new ServiceQueryBoolResult { Value = permission.Value });
        }

        #endregion

        #region Conversions to the GUI's types

        /// <summary>
        /// Puts the error of a result of the agent's own API into a result of the GUI's type.
        /// </summary>
        private static T ToGuiResult<T>(ServiceQueryResult source, T result)
            where T : ServiceQueryResult
        {
            result.Error = source.Error;
            result.FailReason = source.FailReason;
            return result;
        }

        /// <summary>
        /// The GUI knows no saved logins: those of the stored server are kept.
        /// </summary>
        private static SqlServerInfo ToSqlServerInfo(SqlServersInfo server, SqlServerInfo stored)
        {
            return new SqlServerInfo
            {
                Id = server.Id,
                Name = server.Name,
                WinAuth = server.WinAuth,
                Login = server.Login,
                Password = server.Password,
                DisplayName = server.DisplayName,
                ServerLoginsInfo = stored != null ? stored.ServerLoginsInfo : null
            };
        }

        private SqlServersInfo ToGuiServer(SqlServerInfo server, bool extractSchedule)
        {
            SqlServersInfo result = new SqlServersInfo
            {
                Id = server.Id,
                Name = server.Name,
                WinAuth = server.WinAuth,
                Login = server.Login,
                Password = server.Password,
                DisplayName = server.DisplayName
            };

            ScheduleGroup group = extractSchedule ? GetGuiScheduleGroup(server.Id) : null;
            if (group != null)
            {
                result.Schedule = group.Schedules[0];
                result.BackupDatabases = group.Databases.Select(x => ToGuiDatabase(x)).ToArray();
            }
            return result;
        }

        /// <summary>
        /// The GUI's schedule of a server is the first schedule (the full backup) of the server's
        /// first schedule group.
        /// </summary>
        private ScheduleGroup GetGuiScheduleGroup(int instanceId)
        {
            return _Service.Settings.Schedules.SelectScheduleGroups(instanceId, true).FirstOrDefault();
        }

        /// <summary>
        /// A database is backed up when it is in a schedule group, and uploaded when that group has
        /// an enabled upload location.
        /// </summary>
        private DatabaseInfo ToGuiDatabase(DatabaseToScheduleInfo db)
        {
            DatabaseInfo result = db.ToDatabaseInfo();
            ScheduleGroup group = db.ScheduleGroupId > 0 ? _Service.Settings.Schedules.SelectScheduleGroupById(db.ScheduleGroupId) : null;
            result.NeedBackup = group != null;
            result.NeedUpload = group != null && group.UploadLocationLinks != null
                && group.UploadLocationLinks.Any(x => x.Status == CommonStatus.Enabled);
            return result;
        }

        /// <summary>
        /// The GUI's schedule takes the place of the schedule with its Id in its group; the group's
        /// other schedules and its other upload locations, which the GUI does not know, stay. The
        /// databases are those the GUI marks NeedBackup; as the agent's upgrade to upload locations
        /// (UpgraderTo46) turned databases marked NeedUpload into their group's cloud location, the
        /// group uploads to the cloud when the GUI marks one NeedUpload.
        /// </summary>
        private ScheduleGroup ToScheduleGroup(ScheduleInfo schedule, DatabaseInfo[] databases)
        {
            if (schedule.BackupType == RevBackupType.Unknown)
                schedule.BackupType = RevBackupType.Full;

            ScheduleGroup group = _Service.Settings.Schedules.SelectScheduleGroupById(schedule.GroupId)
                ?? new ScheduleGroup { Schedules = new ScheduleInfo[0] };
            group.Schedules = new[] { schedule }.Concat(group.Schedules.Where(x => x.Id != schedule.Id)).ToArray();
            group.Databases = databases.Where(x => x.NeedBackup).Select(x => new DatabaseToScheduleInfo
            {
                DatabaseId = x.Id,
                DatabaseName = x.Name,
                SqlServerId = schedule.InstanceId,
                ScheduleGroupId = group.Id
            }).ToArray();
            Schedule2UploadLocationInfo[] links = (group.UploadLocationLinks ?? new Schedule2UploadLocationInfo[0])
                .Where(x => x.LocationId != DalFactories.Rev2UploadLocationsDbFactory.CLOUD_LOCATION_ID).ToArray();
            group.UploadLocationLinks = databases.Any(x => x.NeedBackup && x.NeedUpload) ? links.Concat(new[] { CloudUploadLink(schedule.Encrypt, schedule.PassPhrase) }).ToArray() : links;
            return group;
        }

        /// <summary>
        /// Revisions of the server (or of one of its databases), newest first; pages count from 1.
        /// </summary>
        private RevisionListQueryResult GetHistoryPage(SqlServersInfo instance, DatabaseInfo db, int pageSize, int pageNumber)
        {
            return Do(() => new RevisionListQueryResult
            {
                Revisions = ToGuiRevisions(_Service.Settings.Revisions.SelectAll(false)
                    .Where(x => db != null ? x.DatabaseId == db.Id : String.Compare(x.Instance, instance.Name, true) == 0)
                    .Skip((pageNumber - 1) * pageSize).Take(pageSize).ToList())
            });
        }

        private static RevisionListQueryResult ToGuiRevisions(ServiceQueryResult<TransRevisionInfo[]> source)
        {
            return ToGuiResult(source, new RevisionListQueryResult
            {
                Revisions = source.Value != null ? Array.ConvertAll(source.Value, ToGuiRevision) : null
            });
        }

        private SerializableLocalRevisionInfo[] ToGuiRevisions(IList<LocalRevisionInfo> revisions)
        {
            return Array.ConvertAll(Convert(revisions), ToGuiRevision);
        }

        /// <summary>
        /// SerializableLocalRevisionInfo adds nothing to TransRevisionInfo: the fields are copied.
        /// </summary>
        private static SerializableLocalRevisionInfo ToGuiRevision(TransRevisionInfo revision)
        {
            SerializableLocalRevisionInfo result = new SerializableLocalRevisionInfo();
            foreach (System.Reflection.FieldInfo field in typeof(TransRevisionInfo).GetFields())
            {
                field.SetValue(result, field.GetValue(revision));
            }
            return result;
        }

        private static SerializableEventsInfo ToGuiEvent(TransEventsInfo info, LocalRevisionInfo revision)
        {
            return new SerializableEventsInfo
            {
                Id = info.Id,
                RevisionId = info.RevisionId,
                Message = new EventsInfo(info) { Revision = revision }.GetEventMessage(),
                Action = info.Action,
                EventType = info.EventType,
                Date = info.Date,
                TimeZoneOffset = info.TimeZoneOffset,
                Crc32 = info.Crc32
            };
        }

        /// <summary>
        /// The same totals and status as GetSummaryInfoForInstance/ForDb give, from the GUI's begin
        /// date; a failed backup or upload is the current problem.
        /// </summary>
        private static SummaryInfoQueryResult ToGuiSummary(BackupSummary backups, int uploadRevisionCount, EventsSummary events)
        {
            backups.TotalUploadRevisionCount = uploadRevisionCount;
            events.TotalSuccessEventsCount = backups.TotalUploadRevisionCount + backups.TotalRevisionCount;

            SummaryInfoQueryResult result = new SummaryInfoQueryResult { Backups = backups, Events = events };
            if (events.TotalErrorCount > 0)
                result.GeneralStatus = SummaryStatus.Fail;
            else if (events.TotalWarningCount > 0)
                result.GeneralStatus = SummaryStatus.Warning;
            else if (events.TotalSuccessEventsCount > 0)
                result.GeneralStatus = SummaryStatus.Success;
            else
                result.GeneralStatus = SummaryStatus.NeverBeenRun;

            result.CurrentProblemStatus = result.GeneralStatus == SummaryStatus.Fail
                ? CurrentProblemStatus.Error
                : CurrentProblemStatus.OK;
            return result;
        }

        #endregion
    }
}

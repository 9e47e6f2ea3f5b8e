/*
 * Reads and writes backup schedule groups in a SQL Server Compact store and keeps an in-memory
 * cache of them. The first read loads every Schedules row, joined with its upload location links,
 * groups the rows by GroupId and attaches each group's linked databases; later reads filter this
 * cache and hand out copies. Writes run SQL inside a transaction from the base factory and then
 * patch the cache, while Apply drops and reloads it after its transaction. Database records,
 * database-to-schedule links and upload location parameters are written through the three injected
 * factories inside the same transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;
using System.Linq;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.StorageSharedTypes;
using static TalreRix.SharedLocalBLL.Crypting.SettingsCrypter;
using TalreRix.SharedLocalBLL.Features;

namespace TalreRix.AgentBLL.DAL.Factories
{
	public class ScheduleInfoDbFactory : BaseDbFactory
	{
		#region Dependencies & Constructor

		/// <summary>
		/// Creates or resolves Databases rows for a group in Apply, and sets SkipUploadRevisionType
		/// on them.
		/// </summary>
		private readonly DatabaseDbFactory DbFactory;
		/// <summary>
		/// Handles the DatabaseToSchedule links: they are removed with a group and rewritten in
		/// Apply from the old and the new group.
		/// </summary>
		private readonly DatabaseToScheduleDbFactory DbToScheduleFactory;
		/// <summary>
		/// Stores per-group upload location link parameters in Apply; its static reader also parses
		/// the joined link columns in _Select.
		/// </summary>
		private readonly Schedule2UploadLocationDbFactory Sch2locDbFactory;

		public ScheduleInfoDbFactory(SyncCeEngine connection,
			DatabaseDbFactory dbFactory,
			DatabaseToScheduleDbFactory dbToScheduleFactory,
			Schedule2UploadLocationDbFactory sch2locDbFactory)
			: base(connection)
		{
			DbFactory = dbFactory;
			DbToScheduleFactory = dbToScheduleFactory;
			Sch2locDbFactory = sch2locDbFactory;
		}

		#endregion // Dependencies & Constructor

		/// <summary>
		/// Quota checker set through SetFeatures after construction; while it is null, schedules
		/// count as allowed and keep their stored status.
		/// </summary>
		private FeaturesManager Features;

		/// <summary>
		/// Lazily filled cache of every group, where null means not loaded. Public selects return
		/// CreateCopy results, and write methods patch the cached objects after their SQL.
		/// </summary>
		private List<ScheduleGroup> _Schedules;

		/// <summary>
		/// Throws, so base-class code that reads the table name cannot be used with this factory;
		/// every query here names its tables directly.
		/// </summary>
		protected override string TableName
		{
			get { throw new NotSupportedException(); }
		}

		/// <summary>
		/// Loads only while the cache is null, so calling it at the start of each public method
		/// costs nothing after the first time. A transaction is passed when the caller is already
		/// inside one, so the read joins it instead of opening another through Engine.
		/// </summary>
		private void load_schedules(SqlCeTransaction transaction = null)
		{
			if (_Schedules != null)
				return;

			if (transaction == null)
				_Schedules = _Select(string.Empty, true);
			else
				_Schedules = _Select(string.Empty, true, transaction);
		}

		public void SetFeatures(FeaturesManager features)
		{
			Features = features;
		}

		/// <summary>
		/// Wraps the read in its own transaction from Engine and returns the list built inside the
		/// callback.
		/// </summary>
		private List<ScheduleGroup> _Select(string where, bool includeUploadInfo)
		{
			List<ScheduleGroup> items = null;
			Engine.ExecuteInTransaction(transaction =>
			{
				items = _Select(where, includeUploadInfo, transaction);
			});
			return items;
		}

		/// <summary>
		/// Builds one query over Schedules, optionally left-joined to upload locations so that a
		/// schedule with N links yields N rows, and folds the rows into groups. The where text is
		/// appended as-is after the FROM and join clauses, so it must carry its own WHERE keyword.
		/// </summary>
		private  List<ScheduleGroup> _Select(string where, bool includeUploadInfo, SqlCeTransaction transaction)
		{
			string selectUploadLocationInfoPart,
				uploadLocationJoinClause;

			if (includeUploadInfo)
			{
				uploadLocationJoinClause = @"
left join Schedule2UploadLocations sch2l on sch2l.GroupId = s.GroupId
left join UploadLocations l on sch2l.LocationId = l.Id
";
				// The joined columns start with a comma so they extend the select list after
				// PreBackupScriptEnabled through the {0} slot.
				selectUploadLocationInfoPart = @",
	l.Id as LocationId,
	l.Status as LocationStatus,
	l.Type as LocationType,
	l.Parameters as LocationParameters,
	sch2l.Parameters as LinkParameters
";
			}
			else
			{
				selectUploadLocationInfoPart = String.Empty;
				uploadLocationJoinClause = String.Empty;
			}

			string uSql = string.Format(@"
SELECT
	s.[Id], s.[GroupId], s.[Name], s.[InstanceId], s.[WinAuth], s.[BackupLogin], s.[BackupPwd], s.[BackupRootPath], s.[CreateSubFolder], s.[BackupFileTemplate],
	s.[Compress], s.[Encrypt], s.UseDeduplication, s.[CryptoProvider], s.[CryptoProviderType], s.[CryptoAlgorithmId], s.[HashAlgorithmId], s.[PassPhrase], s.[Schedule],
	s.[LastRunDate],
	s.[CreateNewStorage], s.[StartDate], s.[Status], s.[RevBackupType], s.[AllRevsToSingleFile], s.[StoredBackupsetCount], s.[PreBackupScript], s.[PreBackupScriptEnabled] {0}
FROM [Schedules] s
{1}
",
				selectUploadLocationInfoPart,
				uploadLocationJoinClause);

			if (!string.IsNullOrEmpty(where))
				uSql += " " + where;

			// Ordering by GroupId keeps each group's rows together; within a group, schedules come
			// out by backup type, then by instance.
			uSql += " ORDER BY s.[GroupId], [RevBackupType], [InstanceId]";

			// dictSchedules maps GroupId to its schedules in read order, and dictDateTimes holds
			// one LastRunDate per group.
			var dictSchedules = new Dictionary<int, List<ScheduleInfo>>();
			var dictDateTimes = new Dictionary<int, DateTime>();
			ScheduleInfo prevSchedule = null;

			using (IDbCommand uCmd = CreateCommand(transaction, uSql))
			using (IDataReader uDr = TryExecuteReader(uCmd))
			{
				while (uDr.Read())
				{
					var iSchId = Convert.ToInt32(uDr["Id"]);
					var iGroupId = (int)uDr["GroupId"];

					// A new ScheduleInfo is read only when the Id differs from the previous row's;
					// repeated rows for that schedule, produced by the location join, only add
					// links. For example, schedule 7 with two links gives two rows, one
					// ScheduleInfo and two AddUploadLink calls.
					if (prevSchedule == null || iSchId != prevSchedule.Id)
					{
						var pSch = ReadSchedule(uDr);
						if (!dictSchedules.ContainsKey(iGroupId))
							dictSchedules.Add(iGroupId, new List<ScheduleInfo>());

						dictSchedules[iGroupId].Add(pSch);
						prevSchedule = pSch;
					}

					// NULL dates arrive as DBNull and are skipped; when several rows of a group
					// carry a date, the one read last is kept.
					object lastBackupDateRaw = uDr["LastRunDate"];
					if (lastBackupDateRaw is DateTime)
						dictDateTimes[iGroupId] = (DateTime)lastBackupDateRaw;

					if (includeUploadInfo)
					{
						// A schedule without links still returns one row from the left join, with
						// NULL location columns, so it gets no link.
						if (!(uDr["LocationId"] is DBNull))
						{
							var upInfo = Schedule2UploadLocationDbFactory.ReadSchedule2Loc(uDr);
							prevSchedule.AddUploadLink(upInfo);
						}
					}
				}
			}

			// The quota check runs once for the whole load, not once per group.
			bool canUseSchedules = CanUseSchedules();
			var oSchedGrps = new List<ScheduleGroup>();
			foreach (KeyValuePair<int, List<ScheduleInfo>> pair in dictSchedules)
			{
				if (pair.Value.Count == 0)
					continue;

				// Runs a second query per group inside the same transaction, returning the group's
				// linked databases ordered by name.
				List<DatabaseToScheduleInfo> oDbInfoList = get_dbs_by_schedule_id(pair.Key, transaction);
				var oGrp = new ScheduleGroup(pair.Key, pair.Value.ToArray(), oDbInfoList.ToArray());

				if (dictDateTimes.ContainsKey(oGrp.Id))
					oGrp.LastRunDateUtc = dictDateTimes[oGrp.Id];

				// The group's links are taken from its first schedule only.
				oGrp.UploadLocationLinks = pair.Value[0].UploadLocationLinks;

				// Blocking here changes only the loaded objects; the Status column in the table
				// keeps its stored value.
				if (!canUseSchedules && oGrp.Schedules != null)
				{
					foreach (ScheduleInfo scheduleInfo in oGrp.Schedules)
					{
						scheduleInfo.Status = CommonStatus.Blocked;
					}
				}

				oSchedGrps.Add(oGrp);
			}
			return oSchedGrps;
		}

		/// <summary>
		/// Columns are cast directly, so a NULL in any of them makes the cast throw. The three
		/// secret fields are decrypted with StringEncrypter, matching the EncryptValue calls in
		/// Insert and Update. RevBackupType is read as a byte before its enum cast, while the other
		/// enums go through int.
		/// </summary>
		private ScheduleInfo ReadSchedule(IDataReader reader)
		{
			return new ScheduleInfo
			{
				Id = (int)reader["Id"],
				GroupId = (int)reader["GroupId"],
				AllRevsToSingleFile = (bool) reader["AllRevsToSingleFile"],
				StoredBackupsetCount = Convert.ToInt32(reader["StoredBackupsetCount"]),
				Name = (string)reader["Name"],
				InstanceId = (int)reader["InstanceId"],
				WinAuth = (bool)reader["WinAuth"],
				BackupLogin = StringEncrypter.DecryptValue((string) reader["BackupLogin"]),
				BackupPwd = StringEncrypter.DecryptValue((string) reader["BackupPwd"]),
				BackupRootPath = (string)reader["BackupRootPath"],
				CreateSubFolder = (bool)reader["CreateSubFolder"],
				BackupFileTemplate = (string)reader["BackupFileTemplate"],
				Compress = (bool)reader["Compress"],
				Encrypt = (bool)reader["Encrypt"],
				Deduplicate = Convert.ToBoolean(reader["UseDeduplication"]),
				CryptoProvider = (string) reader["CryptoProvider"],
				CryptoProviderType = (int) reader["CryptoProviderType"],
				CryptoAlgorithmId = (int) reader["CryptoAlgorithmId"],
				HashAlgorithmId = (int) reader["HashAlgorithmId"],
				PassPhrase = StringEncrypter.DecryptValue((string) reader["PassPhrase"]),
				Schedule = (string) reader["Schedule"],
				StorageRecreationPeriod = (TypeCreateNewStorageFile)(int)reader["CreateNewStorage"],
				StartDate = (DateTime)reader["StartDate"],
				Status = (CommonStatus)(int)reader["Status"],
				BackupType = (RevBackupType) (byte)reader["RevBackupType"],
				PreBackupScript = Convert.ToString(reader["PreBackupScript"]),
				PreBackupScriptEnabled = Convert.ToBoolean(reader["PreBackupScriptEnabled"])			
			};
		}

		/// <summary>
		/// Serves the left-joined queries in GetDatabasesBySqlServerId and GetDatabaseByName, where
		/// NextRevMustBeFull is NULL for a database without a link, so GetBool is given false as
		/// the default.
		/// </summary>
		private DatabaseToScheduleInfo ReadDbToSchedule(IDataReader reader)
		{
			return new DatabaseToScheduleInfo(){
				DatabaseId = Convert.ToInt32(reader["DatabaseId"]),
				DatabaseName = Convert.ToString(reader["Name"]),
				ScheduleGroupId = Convert.ToInt32(reader["GroupId"]),
				SqlServerId = Convert.ToInt32(reader["SqlServerId"]),
				NextRevMustBeFull = GetBool(reader["NextRevMustBeFull"], false),
			};
		}

		/// <summary>
		/// Returns true when no FeaturesManager has been set.
		/// </summary>
		private bool CanUseSchedules()
		{
			return Features == null || Features.CanDo(QuotaCanDo.CanUseSchedule);
		}

		/// <summary>
		/// Builds a parameterized GroupId filter and sorts the links by database name.
		/// </summary>
		private List<DatabaseToScheduleInfo> get_dbs_by_schedule_id(int scheduleGroupId, SqlCeTransaction transaction)
		{
			SqlQueryPart where = SqlQueryPart.CreateWhere("GroupId", scheduleGroupId);
			return SelectDb2Schedules(where, "d.Name ASC", transaction);
		}

		/// <summary>
		/// Appends WHERE and ORDER BY to the fixed select; the inner join drops links whose
		/// database row is missing. The where part's parameters are copied into the combined query
		/// so they reach the command later.
		/// </summary>
		private List<DatabaseToScheduleInfo> SelectDb2Schedules(SqlQueryPart where, string orderby, SqlCeTransaction transaction)
		{
			var qSel = new SqlQueryPart();

			qSel.Text = @"
SELECT
	d2sch.DatabaseId, d2sch.GroupId, d2sch.NextRevMustBeFull,
	d.Name, d.InstanceId as SqlServerId
FROM [DatabaseToSchedule] d2sch
inner join Databases d on d.Id = d2sch.DatabaseId
";

			if (where != null)
			{
				qSel.Text += " WHERE " + where.Text;
				where.CopyParametersTo(qSel);
			}

			if (!string.IsNullOrEmpty(orderby))
				qSel.Text += " ORDER BY " + orderby;

			return SelectDb2Schedules(qSel, transaction);
		}

		/// <summary>
		/// Runs the assembled query with its parameters and maps each row through FillDb2Schedule.
		/// </summary>
		private List<DatabaseToScheduleInfo> SelectDb2Schedules(SqlQueryPart query, SqlCeTransaction transaction)
		{
			var rv = new List<DatabaseToScheduleInfo>();

			using (IDbCommand cmd = CreateCommand(transaction, query.Text))
			{
				query.ApplyParametersToCmd(cmd);
				using (IDataReader dataReader = TryExecuteReader(cmd))
					while (dataReader.Read())
					{
						DatabaseToScheduleInfo item = FillDb2Schedule(dataReader);
						rv.Add(item);
					}
			}

			return rv;
		}

		/// <summary>
		/// Unlike ReadDbToSchedule, converts NextRevMustBeFull without a default, matching the
		/// inner join in SelectDb2Schedules where every row comes from a link row.
		/// </summary>
		protected DatabaseToScheduleInfo FillDb2Schedule(IDataReader dataReader)
		{
			var info = new DatabaseToScheduleInfo
			{
				SqlServerId = Convert.ToInt32(dataReader["SqlServerId"]),
				DatabaseId = Convert.ToInt32(dataReader["DatabaseId"]),
				ScheduleGroupId = Convert.ToInt32(dataReader["GroupId"]),
				NextRevMustBeFull = Convert.ToBoolean(dataReader["NextRevMustBeFull"]),
				DatabaseName = Convert.ToString(dataReader["Name"])
			};
			return info;
		}

		#region Public methods

	#region Select

		/// <summary>
		/// Returns a copy of the cached group, or null when no group has that Id.
		/// </summary>
		public ScheduleGroup SelectScheduleGroupById(int groupId)
		{
			load_schedules();

			return _Schedules.Where(x => x.Id == groupId).Select(x => x.CreateCopy()).FirstOrDefault();
		}

		/// <summary>
		/// A group matches by the SqlServerId of its first linked database only, so groups without
		/// databases never match.
		/// </summary>
		public List<ScheduleGroup> SelectScheduleGroups(int instanceId, bool includeUploadInfo, SqlCeTransaction transaction)
		{
			load_schedules(transaction);
			
			return _Schedules.Where(x => x.Databases != null && x.Databases.Length > 0 && x.Databases[0].SqlServerId == instanceId)
				.Select(x => x.CreateCopy()).ToList();
		}

		/// <summary>
		/// Same filter as the overload above, but any needed load opens its own transaction.
		/// </summary>
		public List<ScheduleGroup> SelectScheduleGroups(int instanceId, bool includeUploadInfo)
		{
			load_schedules(null);

			return _Schedules
				.Where(x => x.Databases != null && x.Databases.Length > 0 && x.Databases[0].SqlServerId == instanceId)
				.Select(x => x.CreateCopy()).ToList();
		}

		/// <summary>
		/// With onlyActive, a group passes when its first schedule's status is Active; without it,
		/// every cached group is returned.
		/// </summary>
		public List<ScheduleGroup> SelectScheduleGroups(bool onlyActive, bool includeUploadInfo)
		{
			load_schedules();

			return _Schedules
				.Where(x => !onlyActive || (x.Schedules != null && x.Schedules.Length > 0 && x.Schedules[0].Status == CommonStatus.Active))
				.Select(x => x.CreateCopy()).ToList();
		}
	#endregion // Select

		/// <summary>
		/// Uses the same first-schedule rule as SelectScheduleGroups: three groups, of which one
		/// has an Active first schedule, give SchedulesCountInfo(3, 1).
		/// </summary>
		public SchedulesCountInfo GetSchedulesCount()
		{
			load_schedules();

			int actSchedulesCount = _Schedules.Count(x => x.Schedules != null && x.Schedules.Length > 0 && x.Schedules[0].Status == CommonStatus.Active);
			int allCount = _Schedules.Count;

			return new SchedulesCountInfo(allCount, actSchedulesCount);
		}

		/// <summary>
		/// Sets the date on every schedule row of the group, then on the cached group; a group Id
		/// with no rows changes nothing.
		/// </summary>
		public void SetLastRunDate(int groupId, DateTime lastRunDateUtc)
		{
			// Loads the cache first so the cached group can be updated after the SQL.
			load_schedules();

			string uSql = @"UPDATE [Schedules] SET [LastRunDate] = @LastRunDate WHERE [GroupId] = @GroupId";

			ExecuteInTransaction(delegate(SqlCeTransaction transaction)
			{
				using (var uCmd = CreateCommand(transaction, uSql))
				{
					AddParameterWithValue(uCmd, "@LastRunDate", TryGetValueForSql(lastRunDateUtc));
					AddParameterWithValue(uCmd, "@GroupId", groupId);

					TryExecuteNonQuery(uCmd);
				}
			});

			var curSchedule = _Schedules.FirstOrDefault(x => x.Id == groupId);
			if (curSchedule != null)
				curSchedule.LastRunDateUtc = lastRunDateUtc;
		}

		/// <summary>
		/// Updates every link of that database in DatabaseToSchedule, then each cached link object
		/// for it across all groups.
		/// </summary>
		public void SetNextRevMustBeFull(int databaseId, bool value)
		{
			load_schedules();

			string uSql = @"
UPDATE [DatabaseToSchedule]
SET
	[NextRevMustBeFull] = @Value
WHERE
	DatabaseId = @DatabaseId";
			
			ExecuteInTransaction(delegate(SqlCeTransaction transaction)
			{
				using (var uCmd = CreateCommand(transaction, uSql))
				{
					AddParameterWithValue(uCmd, "@DatabaseId", databaseId);
					AddParameterWithValue(uCmd, "@Value", value);

					TryExecuteNonQuery(uCmd);
				}
			});

			// ToList materializes the matches before ForEach sets the flag on the cached objects.
			_Schedules.SelectMany(sch => sch.Databases, (sch, d) => new {sch, d}).Where(d => d.d.DatabaseId == databaseId)
				.Select(d => d.d)
				.ToList().ForEach(x => x.NextRevMustBeFull = value);
		}

		/// <summary>
		/// Reads the tables directly, not the cache, and returns every database of the server
		/// including unlinked ones. COALESCE reports GroupId 0 for a database without a link, and a
		/// database linked to several groups appears once per link.
		/// </summary>
		public List<DatabaseToScheduleInfo> GetDatabasesBySqlServerId(int sqlServerId)
		{
			string sSql = string.Format(@"
SELECT
	d.Id as DatabaseId,
	d.Name,
	d.InstanceId as SqlServerId,
	COALESCE(d2sch.GroupId, 0) as GroupId,
	d2sch.NextRevMustBeFull
FROM Databases d
left join [DatabaseToSchedule] d2sch on d.Id = d2sch.DatabaseId
WHERE d.InstanceId = {0}
ORDER BY d.Name
", sqlServerId);

			var databases = new List<DatabaseToScheduleInfo>();

			ExecuteInTransaction(delegate(SqlCeTransaction transaction)
			{
				using (IDbCommand cmd = CreateCommand(transaction, sSql))
				using (IDataReader dr = TryExecuteReader(cmd))
					while (dr.Read())
					{
						DatabaseToScheduleInfo db = ReadDbToSchedule(dr);
						databases.Add(db);
					}
			});

			return databases;
		}

		/// <summary>
		/// Returns the group of the first cached link found for the database, or 0 from
		/// FirstOrDefault when it has none.
		/// </summary>
		public int GetScheduleGroupIdByDatabaseId(int databaseId)
		{
			load_schedules();

			int schedGroupId = _Schedules.SelectMany(sch => sch.Databases, (sch, d) => new { sch, d }).Where(d => d.d.DatabaseId == databaseId)
				.Select(d => d.sch.Id)
				.FirstOrDefault();

			return schedGroupId;
		}

		/// <summary>
		/// Returns the cached link objects themselves, not copies; an unknown group gives an empty
		/// list.
		/// </summary>
		public List<DatabaseToScheduleInfo> GetDatabasesByScheduleId(int groupId)
		{
			load_schedules();

			var list = _Schedules.Where(sch => sch.Id == groupId).SelectMany(sch => sch.Databases, (sch, d) => d)
				.ToList();

			return list;
		}

		/// <summary>
		/// Same query as GetDatabasesBySqlServerId, narrowed by parameters to one name; only the
		/// first row is read, and null is returned when no database matches.
		/// </summary>
		public DatabaseToScheduleInfo GetDatabaseByName(int sqlServerId, string dbName)
		{
			string sSql = @"
SELECT
	d.Id as DatabaseId,
	d.Name,
	d.InstanceId as SqlServerId,
	COALESCE(d2sch.GroupId, 0) as GroupId,
	d2sch.NextRevMustBeFull
FROM Databases d
left join [DatabaseToSchedule] d2sch on d.Id = d2sch.DatabaseId
WHERE d.InstanceId = @SqlServerId and d.Name = @DbName
ORDER BY d.Name
";
			DatabaseToScheduleInfo oDbItem = null;

			ExecuteInTransaction(delegate(SqlCeTransaction transaction)
			{
				using (IDbCommand cmd = CreateCommand(transaction, sSql))
				{
					AddParameterWithValue(cmd, "@SqlServerId", sqlServerId);
					AddParameterWithValue(cmd, "@DbName", dbName);
					using (IDataReader dr = TryExecuteReader(cmd))
						if (dr.Read())
						{
							oDbItem = ReadDbToSchedule(dr);
						}
				}
			});

			return oDbItem;
		}

        /// <summary>
        /// Saves a group and returns it with its Ids filled in. In one transaction it registers the
        /// databases, writes the schedules, rewrites database links and upload parameters,
        /// optionally blocks the group and may mark its databases to skip upload; afterwards the
        /// cache is reloaded. A group whose Id is not in the cache gets a new Id one above the
        /// highest cached group Id.
        /// </summary>
        public ScheduleGroup Apply(ScheduleGroup scheduleGroup, bool recreate, bool shouldBeBlocked)
        {
            load_schedules();

            int iGroupId = scheduleGroup.Id;

            ExecuteInTransaction(delegate(SqlCeTransaction transaction)
            {
                // All databases are registered under the first schedule's instance, or 0 when the
                // group has no schedules.
                int instanceId = scheduleGroup.Schedules.Length > 0 ? scheduleGroup.Schedules[0].InstanceId : 0;

                // The Id returned by CreateForSchedule is written back into each link, so the
                // later steps work with stored database Ids.
                foreach (DatabaseToScheduleInfo db in scheduleGroup.Databases)
                    db.DatabaseId = DbFactory.CreateForSchedule(transaction, db.DatabaseId, instanceId, db.DatabaseName);

                // oldSch is the cached state before this change; it is still passed to
                // SetLinksToDbs and NeedSkipUpload after remove_group has dropped it from the
                // cache.
                ScheduleGroup oldSch = _Schedules.FirstOrDefault(x => x.Id == scheduleGroup.Id);
                if (oldSch != null)
                {
                    // Without recreate, schedules are merged by Id; with it, all rows of the group
                    // are deleted and reinserted, so every schedule gets a new Id.
                    if (!recreate)
                        update_group(scheduleGroup, transaction);
                    else
                    {
                        remove_group(oldSch.Id, transaction);
                        register_group(scheduleGroup, transaction);
                    }
                }
                else
                {
                    scheduleGroup.Id = GetNewGroupId(transaction);
                    register_group(scheduleGroup, transaction);
                }

                iGroupId = scheduleGroup.Id;

                DbToScheduleFactory.SetLinksToDbs(oldSch, scheduleGroup, transaction);

                Sch2locDbFactory.SetParametersForSchedule(scheduleGroup.Id, scheduleGroup.UploadLocationLinks, transaction);

                // Runs after the schedule writes because Update stores every schedule as Active.
                if (shouldBeBlocked)
                    ChangeScheduleStatus(scheduleGroup.Id, CommonStatus.Blocked, transaction);

                bool needSkipUpload = scheduleGroup.NeedSkipUpload(oldSch);
                if (needSkipUpload)
                {
                    // SkipUploadRevisionType = Full | DiffToBackup = 6
                    string perRevIds = string.Join(", ", scheduleGroup.Databases.Select(x => x.DatabaseId.ToString()).ToArray());
                    // The Id list holds the group's database Ids, so a group without databases
                    // skips the update.
                    if (!string.IsNullOrEmpty(perRevIds))
                    {
                        var where = new SqlQueryPart(string.Format("Id in ({0})", perRevIds));
                        DbFactory.Update(where, new Dictionary<string, object> { { "SkipUploadRevisionType", (RevBackupTypeFlags.Full | RevBackupTypeFlags.DiffToBackup).GetHashCode() } },
                            transaction);
                    }
                }
            });

            // The cache is discarded and reloaded once the transaction has run, so it holds the
            // rows as stored, including new schedule Ids and the rewritten links.
            _Schedules = null;
            load_schedules();

            return scheduleGroup;
        }

		/// <summary>
		/// Deletes stored schedules that are missing from the incoming group, then updates those
		/// with a positive Id and inserts the rest. For example, stored Ids 10, 11 and 12 with
		/// incoming 10 plus a new schedule with Id 0 delete 11 and 12, update 10 and insert the new
		/// one.
		/// </summary>
		private void update_group(ScheduleGroup scheduleGroup, SqlCeTransaction transaction)
		{
			int[] scheduleIds = get_schedules_for_remove(scheduleGroup, transaction);

			foreach (int scheduleId in scheduleIds)
				remove_group_by_id(scheduleId, transaction);

			foreach (ScheduleInfo schedule in scheduleGroup.Schedules)
			{
				if (schedule.Id > 0)
					Update(schedule, transaction);
				else
					Insert(schedule, scheduleGroup.Id, transaction);
			}
		}

		/// <summary>
		/// Deletes the group's database links and schedule rows in one transaction and drops the
		/// group from the cache.
		/// </summary>
		public void RemoveGroup(int groupId)
		{
			ExecuteInTransaction(delegate(SqlCeTransaction transaction)
				{
					remove_group(groupId, transaction);
				});
		}

		/// <summary>
		/// Links are removed first, then the Schedules rows. If the cache was not loaded yet, it is
		/// loaded inside this transaction after the delete, so the group is already absent from it.
		/// </summary>
		private void remove_group(int groupId, SqlCeTransaction transaction)
		{
			DbToScheduleFactory.Remove(groupId, transaction);

			string uWhere = string.Format(" WHERE [GroupId] = {0}", groupId);
			remove_group_body(uWhere, transaction);

			load_schedules(transaction);
			ScheduleGroup grp = _Schedules.FirstOrDefault(x => x.Id == groupId);
			if (grp != null)
				_Schedules.Remove(grp);
		}

		/// <summary>
		/// Deletes a single Schedules row by its own Id, not by GroupId.
		/// </summary>
		private void remove_group_by_id(int scheduleId, SqlCeTransaction transaction)
		{
			string uWhere = string.Format(" WHERE [Id] = {0}", scheduleId);
			remove_group_body(uWhere, transaction);
		}

		private void remove_group_body(string where, SqlCeTransaction transaction)
		{
			string uSql = "DELETE FROM [Schedules] " + where;
			TryExecuteNonQuery(transaction, uSql);
		}

		/// <summary>
		/// Selects stored Ids of the group that are not among the incoming schedules' Ids; new
		/// schedules contribute their Id of 0, which matches no stored row.
		/// </summary>
		private int[] get_schedules_for_remove(ScheduleGroup scheduleGroup, SqlCeTransaction transaction)
		{
			var iExIds = new List<string>();
			foreach (ScheduleInfo schedule in scheduleGroup.Schedules)
				iExIds.Add(schedule.Id.ToString());

			var rIds = new List<int>();

			string uSql = string.Format(
@"select [Id] FROM [Schedules] where [GroupId] = {0} AND [Id] NOT IN ({1})",
scheduleGroup.Id, string.Join(", ", iExIds.ToArray()));

			using (IDbCommand cmd = CreateCommand(transaction, uSql))
			using (IDataReader dr = TryExecuteReader(cmd))
				while (dr.Read())
				{
					rIds.Add((int)dr["Id"]);
				}

			return rIds.ToArray();
		}

		/// <summary>
		/// Inserts one schedule under the given group Id, encrypting login, password and
		/// passphrase, and writes the new identity value back into schedule.Id.
		/// </summary>
		private void Insert(ScheduleInfo schedule, int groupId, SqlCeTransaction transaction)
		{
			string uSql = @"
INSERT INTO [Schedules]
(
	[GroupId], [Name], [InstanceId], [WinAuth], [BackupLogin], [BackupPwd], [BackupRootPath], [CreateSubFolder], [BackupFileTemplate],
	[Compress], [Encrypt], UseDeduplication, [CryptoProvider], [CryptoProviderType], [CryptoAlgorithmId], [HashAlgorithmId], [PassPhrase], [Schedule],
	[CreateNewStorage], [StartDate], [Status], [RevBackupType], [AllRevsToSingleFile], [StoredBackupsetCount], [PreBackupScript], [PreBackupScriptEnabled]
)
VALUES
(
	@GroupId, @Name, @InstanceId, @WinAuth, @BackupLogin, @BackupPwd, @BackupRootPath, @CreateSubFolder, @BackupFileTemplate,
	@Compress, @Encrypt, @UseDeduplication, @CryptoProviderName, @CryptoProviderType, @CryptoAlgorithmId, @HashAlgorithmId, @PassPhrase, @Schedule,
	@CreateNewStorage, @StartDate, @Status, @RevBackupType, @AllRevsToSingleFile, @StoredBackupsetCount, @PreBackupScript, @PreBackupScriptEnabled
)";

			using (IDbCommand cmd = CreateCommand(transaction, uSql))
			{
				AddParameterWithValue(cmd, "@GroupId", groupId);
				AddParameterWithValue(cmd, "@Name", schedule.Name);
				AddParameterWithValue(cmd, "@InstanceId", schedule.InstanceId);
				AddParameterWithValue(cmd, "@WinAuth", schedule.WinAuth);
				AddParameterWithValue(cmd, "@BackupLogin", StringEncrypter.EncryptValue(schedule.BackupLogin));
				AddParameterWithValue(cmd, "@BackupPwd", StringEncrypter.EncryptValue(schedule.BackupPwd));
				AddParameterWithValue(cmd, "@BackupRootPath", schedule.BackupRootPath);
				AddParameterWithValue(cmd, "@CreateSubFolder", schedule.CreateSubFolder);
				AddParameterWithValue(cmd, "@BackupFileTemplate", schedule.BackupFileTemplate);
				AddParameterWithValue(cmd, "@Compress", schedule.Compress);
				AddParameterWithValue(cmd, "@Encrypt", schedule.Encrypt);
				AddParameterWithValue(cmd, "@UseDeduplication", schedule.Deduplicate);
				AddParameterWithValue(cmd, "@CryptoProviderName", schedule.CryptoProvider);
				AddParameterWithValue(cmd, "@CryptoProviderType", schedule.CryptoProviderType);
				AddParameterWithValue(cmd, "@CryptoAlgorithmId", schedule.CryptoAlgorithmId);
				AddParameterWithValue(cmd, "@HashAlgorithmId", schedule.HashAlgorithmId);
				AddParameterWithValue(cmd, "@PassPhrase", StringEncrypter.EncryptValue(schedule.PassPhrase));
				AddParameterWithValue(cmd, "@Schedule", schedule.Schedule);
				AddParameterWithValue(cmd, "@CreateNewStorage", schedule.StorageRecreationPeriod);
				AddParameterWithValue(cmd, "@StartDate", schedule.StartDate);
				AddParameterWithValue(cmd, "@Status", schedule.Status);
				AddParameterWithValue(cmd, "@RevBackupType", schedule.BackupType);
				AddParameterWithValue(cmd, "@AllRevsToSingleFile", schedule.AllRevsToSingleFile);
				AddParameterWithValue(cmd, "@StoredBackupsetCount", schedule.StoredBackupsetCount);
				AddParameterWithValue(cmd, "@PreBackupScript", schedule.PreBackupScript ?? string.Empty);
				AddParameterWithValue(cmd, "@PreBackupScriptEnabled", schedule.PreBackupScriptEnabled);

				TryExecuteNonQuery(cmd);

				// Reuses the command in the same transaction so @@IDENTITY returns the Id just
				// inserted; the parameters left on the command are not referenced by this text.
				cmd.CommandText = "SELECT @@IDENTITY";
				schedule.Id = Convert.ToInt32(TryExecuteScalar(cmd));
			}
		}

		/// <summary>
		/// Overwrites the editable columns of the row with this Id; GroupId and InstanceId stay
		/// unchanged. The Status column is written as Active whatever schedule.Status holds, which
		/// is why Apply blocks afterwards when asked.
		/// </summary>
		private void Update(ScheduleInfo schedule, SqlCeTransaction transaction)
		{
			string uSql = @"
UPDATE [Schedules]
SET
	[Name] = @Name,
	[WinAuth] = @WinAuth,
	[BackupLogin] = @BackupLogin,
	[BackupPwd] = @BackupPwd,
	[BackupRootPath] = @BackupRootPath,
	[CreateSubFolder] = @CreateSubFolder,
	[BackupFileTemplate] = @BackupFileTemplate,
	[AllRevsToSingleFile] = @AllRevsToSingleFile,
	[Schedule] = @Schedule,
	[Compress] = @Compress,
	[Encrypt] = @Encrypt,
	[UseDeduplication] = @Deduplicate,
	[CryptoProvider] = @CryptoProviderName,
	[CryptoProviderType] = @CryptoProviderType,
	[CryptoAlgorithmId] = @CryptoAlgorithmId,
	[HashAlgorithmId] = @HashAlgorithmId,
	[Passphrase] = @Passphrase,
	[CreateNewStorage] = @CreateNewStorage,
	[StoredBackupsetCount] = @StoredBackupsetCount,
	[StartDate] = @StartDate,
	[Status] = @Status,
	[RevBackupType] = @RevBackupType,
	[PreBackupScript] = @PreBackupScript,
	[PreBackupScriptEnabled] = @PreBackupScriptEnabled
WHERE
	[Id] = @Id";

			using (IDbCommand cmd = CreateCommand(transaction, uSql))
			{
				AddParameterWithValue(cmd, "@Name", schedule.Name);
				AddParameterWithValue(cmd, "@WinAuth", schedule.WinAuth);
				AddParameterWithValue(cmd, "@BackupLogin", StringEncrypter.EncryptValue(schedule.BackupLogin));
				AddParameterWithValue(cmd, "@BackupPwd", StringEncrypter.EncryptValue(schedule.BackupPwd));
				AddParameterWithValue(cmd, "@BackupRootPath", schedule.BackupRootPath);
				AddParameterWithValue(cmd, "@CreateSubFolder", schedule.CreateSubFolder);
				AddParameterWithValue(cmd, "@BackupFileTemplate", schedule.BackupFileTemplate);
				AddParameterWithValue(cmd, "@AllRevsToSingleFile", schedule.AllRevsToSingleFile);
				AddParameterWithValue(cmd, "@Schedule", schedule.Schedule);
				AddParameterWithValue(cmd, "@Compress", schedule.Compress);
				AddParameterWithValue(cmd, "@Encrypt", schedule.Encrypt);
				AddParameterWithValue(cmd, "@Deduplicate", schedule.Deduplicate);
				AddParameterWithValue(cmd, "@CryptoProviderName", schedule.CryptoProvider);
				AddParameterWithValue(cmd, "@CryptoProviderType", schedule.CryptoProviderType);
				AddParameterWithValue(cmd, "@CryptoAlgorithmId", schedule.CryptoAlgorithmId);
				AddParameterWithValue(cmd, "@HashAlgorithmId", schedule.HashAlgorithmId);
				AddParameterWithValue(cmd, "@Passphrase", StringEncrypter.EncryptValue(schedule.PassPhrase));
				AddParameterWithValue(cmd, "@CreateNewStorage", schedule.StorageRecreationPeriod);
				AddParameterWithValue(cmd, "@StoredBackupsetCount", schedule.StoredBackupsetCount);
				AddParameterWithValue(cmd, "@StartDate", schedule.StartDate);
				AddParameterWithValue(cmd, "@Status", CommonStatus.Active);
				AddParameterWithValue(cmd, "@RevBackupType", schedule.BackupType);
				AddParameterWithValue(cmd, "@PreBackupScript", schedule.PreBackupScript ?? string.Empty);
				AddParameterWithValue(cmd, "@PreBackupScriptEnabled", schedule.PreBackupScriptEnabled);
				AddParameterWithValue(cmd, "@Id", schedule.Id);
				TryExecuteNonQuery(cmd);
			}
		}

		/// <summary>
		/// Derived from the cache, not the table: group Ids 1 and 3 give 4, and an empty cache
		/// gives 1.
		/// </summary>
		private int GetNewGroupId(SqlCeTransaction transaction)
		{
			load_schedules(transaction);
			int lastGrpIndex = _Schedules.Count > 0 ? _Schedules.Max(x => x.Id) : 0;
			return lastGrpIndex + 1;
		}

		/// <summary>
		/// Inserts every schedule of the group under its Id, each getting a new identity Id.
		/// </summary>
		private void register_group(ScheduleGroup scheduleGroup, SqlCeTransaction transaction)
		{
			foreach (ScheduleInfo schedule in scheduleGroup.Schedules)
				Insert(schedule, scheduleGroup.Id, transaction);
		}
		
		#region BackupState functions

		/// <summary>
		/// Public entry that wraps the status change in its own transaction.
		/// </summary>
		public void ChangeScheduleStatus(int groupId, CommonStatus status)
		{
			ExecuteInTransaction(delegate(SqlCeTransaction transaction)
				{
					ChangeScheduleStatus(groupId, status, transaction);
				});
		}

		/// <summary>
		/// Updates every schedule row of the group, then the cached schedules, loading the cache
		/// inside the same transaction when needed.
		/// </summary>
		private void ChangeScheduleStatus(int groupId, CommonStatus status, SqlCeTransaction transaction)
		{
			string uSql = @"UPDATE [Schedules] SET [Status] = @Status WHERE [GroupId] = @GroupId";

			using (IDbCommand cmd = CreateCommand(transaction, uSql))
			{
				AddParameterWithValue(cmd, "@Status", (int)status);
				AddParameterWithValue(cmd, "@GroupId", groupId);
				TryExecuteNonQuery(cmd);
			}

			load_schedules(transaction);
			ScheduleGroup grp = _Schedules.FirstOrDefault(x => x.Id == groupId);
			if (grp != null && grp.Schedules != null)
			{
				foreach (ScheduleInfo sch in grp.Schedules)
				{
					sch.Status = status;
				}
			}
		}

		/// <summary>
		/// Matches schedules by their own InstanceId across all groups. The table gets 1 or 0,
		/// while cached schedules get Active or Blocked.
		/// </summary>
		public void ChangeScheduleStatusForSqlServer(int sqlServerId, bool enabled)
		{
			ExecuteInTransaction(transaction =>
			{
				const string uSql = "update Schedules set Status = @Status where InstanceId = @SqlServerId";

				using (IDbCommand cmd = CreateCommand(transaction, uSql))
				{
					AddParameterWithValue(cmd, "@Status", enabled ? 1 : 0);
					AddParameterWithValue(cmd, "@SqlServerId", sqlServerId);
					TryExecuteNonQuery(cmd);
				}
			});

			// Loaded after the transaction, so a first load here already reads the new values
			// before the loop sets them again.
			load_schedules();

			var scheds = _Schedules.SelectMany(g => g.Schedules, (g, sch) => new { g, sch }).Where(d => d.sch.InstanceId == sqlServerId)
				.Select(d => d.sch);
			foreach (ScheduleInfo schedule in scheds)
				schedule.Status = enabled ? CommonStatus.Active : CommonStatus.Blocked;
		}

		#endregion // BackupState functions

		#endregion // Public methods
	}
}

/*
 * Reads and updates backup revision records in a SQL Server Compact database, building on the
 * generic Select, SelectOne, Update and transaction helpers inherited from RevisionInfoRepository.
 * Most queries describe their filter as a SqlQueryPart with named parameters, and multi-step work
 * runs inside a single ExecuteInTransaction delegate whose results are captured in outer locals.
 * Each revision carries its own BackupStatus, while per-location upload state lives in
 * Revision2UploadLocations rows, reached through a join or the Rev2LocDbFactory. Uploads are
 * claimed with GetRevisionForUpload2 and continued per database with
 * GetNextUploadRevisionForDbAfter, and skipping goes through GetInfoForUploadSkip and
 * SkipRevision. The file list stored by MarkRevisionAsBackupEnd is the one that
 * GetRevisionFileList reads back by hash.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;
using System.Data.SqlTypes;
using System.Linq;
using DalfRepository = TalreRix.AgentBLL.DalFactories;

using RC = RepositoryCode;
using TalreRix.SharedLocalBLL;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.StorageSharedTypes;
using TalreRix.AgentBLL.Uploading;
using TalreRix.RepositoryBLL.Utils;
using UploadStatus = TalreRix.SharedLocalBLL.DAL.UploadStatus;
#endregion Using Directives

namespace TalreRix.AgentBLL.DAL.Factories
{
	/// <summary>
	/// Repository for revision rows that passes its connection and the upload-location and
	/// large-text factories to the base class; the methods below read them through Rev2LocDbFactory
	/// and _LargeTextsFactory.
	/// </summary>
	public class RevisionInfoDbFactory : RevisionInfoRepository
	{
		#region Constructors
		public RevisionInfoDbFactory(SyncCeEngine connection, DalfRepository.Rev2UploadLocationsDbFactory rev2LocDbFactory, LargeTextsDbFactory textDbFactory)
			: base(connection, rev2LocDbFactory, textDbFactory)
		{
		} 
		#endregion Constructors

		/// <summary>
		/// Returns every revision with a left join, so revisions without upload locations are
		/// included; asc=false yields " ORDER BY [StartCreateTS] DESC".
		/// </summary>
		public List<LocalRevisionInfo> SelectAll(bool asc)
		{
			string sOrderDirection = asc ? "ASC" : "DESC";
			string sOrder = string.Format(" ORDER BY [StartCreateTS] {0}", sOrderDirection);
			return this.Select(0, JoinType.Left, new SqlQueryPart(string.Empty), sOrder);
		}
		/// <summary>
		/// Lists online, fully backed-up revisions that still have at least one location neither
		/// Completed nor Skipped, oldest finish time first.
		/// </summary>
		public List<LocalRevisionInfo> SelectForUpload()
		{
			// The order clause is part of this where text, which is why an empty string is passed
			// as the separate order argument.
			SqlQueryPart oWhere = new SqlQueryPart(
@"
WHERE
	r.Online = 1 AND
	r.BackupStatus = @BackupStatus AND 
	r2l.Status is not null AND
	r2l.Status not in (@UploadCompleted, @UploadSkipped)
ORDER BY FinishCreateTS ASC");
			oWhere.AddParameter("BackupStatus", BackupStatus.Completed);
			oWhere.AddParameter("UploadCompleted", UploadStatus.Completed);
			oWhere.AddParameter("UploadSkipped", UploadStatus.Skipped);
			return this.Select(0, JoinType.Inner, oWhere, string.Empty);
		}
		/// <summary>
		/// Gets the instance's revisions within the given range, newest first; the range condition
		/// from the base class is wrapped so the instance filter comes first and is joined with
		/// AND.
		/// </summary>
		internal List<LocalRevisionInfo> SelectHistoryForInstance(int instanceId, HistoryRange range)
		{
			SqlQueryPart oWhere = base.GetConditionForRange(range, "StartCreateTS");
			// GetConditionForRange returns bare condition text, so the WHERE keyword is added
			// here; an empty range text would leave a dangling AND.
			oWhere.Text = string.Format(" WHERE [S].[Id] = @InstanceId AND {0}", oWhere.Text);
			oWhere.AddParameter("InstanceId", instanceId);
			string sOrder = " ORDER BY [StartCreateTS] DESC";
			return this.Select(0, JoinType.Left, oWhere, sOrder);
		}
		/// <summary>
		/// Same as SelectHistoryForInstance, but the filter is on the revision's DatabaseId instead
		/// of the server Id.
		/// </summary>
		internal List<LocalRevisionInfo> SelectHistoryForDb(int databaseId, HistoryRange range)
		{
			SqlQueryPart oWhere = base.GetConditionForRange(range, "StartCreateTS");
			oWhere.Text = string.Format(" WHERE R.[DatabaseId] = @DatabaseId AND {0}", oWhere.Text);
			oWhere.AddParameter("DatabaseId", databaseId);
			string sOrder = " ORDER BY [StartCreateTS] DESC";
			return this.Select(0, JoinType.Left, oWhere, sOrder);
		}

		/// <summary>
		/// Returns the first row matching the numeric Id, or null when there are none.
		/// </summary>
		public LocalRevisionInfo GetRevisionById(int id)
		{
			SqlQueryPart oWhere = new SqlQueryPart("WHERE [R].[Id] = @Id");
			oWhere.AddParameter("Id", id);
			List<LocalRevisionInfo> oRevisionInfos = this.Select(1, JoinType.Left, oWhere, string.Empty);
			if (oRevisionInfos.Count > 0)
			{
				return oRevisionInfos[0];
			}
			return null;
		}
		/// <summary>
		/// Looks the revision up by its Guid; MarkActiveRevisionAsBackupFailed gives failed
		/// revisions a new Guid, so an old Guid no longer finds them.
		/// </summary>
		public LocalRevisionInfo GetRevisionByGuid(Guid guid)
		{
			SqlQueryPart oWhere = new SqlQueryPart("WHERE [R].[Guid] = @Guid");
			oWhere.AddParameter("Guid", guid);
			List<LocalRevisionInfo> oRevisionInfos = this.Select(0, JoinType.Left, oWhere, string.Empty);
			if (oRevisionInfos.Count > 0)
			{
				return oRevisionInfos[0];
			}
			return null;
		}
		/// <summary>
		/// With onlyNeedUpload set, returns the pending-upload list; otherwise returns all
		/// revisions, oldest start first.
		/// </summary>
		public List<LocalRevisionInfo> GetRevisions(bool onlyNeedUpload)
		{
			if (onlyNeedUpload)
			{
				return SelectForUpload();
			}
			return SelectAll(true);
		}
		/// <summary>
		/// Revisions whose own backup is still running; JoinType.None suggests no location rows are
		/// joined in.
		/// </summary>
		public List<LocalRevisionInfo> SelectBackupInProgress()
		{
			SqlQueryPart oWhere = new SqlQueryPart(" WHERE [BackupStatus] = @Status");
			oWhere.AddParameter("Status", BackupStatus.InProgress);
			return this.Select(0, JoinType.None, oWhere, string.Empty);
		}
		/// <summary>
		/// Filters on an [UploadStatus] column with an inner join, unlike the other upload queries,
		/// which filter on r2l.Status.
		/// </summary>
		public List<LocalRevisionInfo> SelectUploadingInProgress()
		{
			SqlQueryPart oWhere = new SqlQueryPart(" WHERE [UploadStatus] = @Status");
			oWhere.AddParameter("Status", UploadStatus.InProgress);
			return this.Select(0, JoinType.Inner, oWhere, string.Empty);
		}
		/// <summary>
		/// Copies the finished backup's fields onto the revision row and stores the list of
		/// database files as a LargeTexts entry keyed by DbFilesHash. GetRevisionFileList later
		/// joins on that same hash.
		/// </summary>
		public void MarkRevisionAsBackupEnd(LocalRevisionInfo revision, string dbFiles)
		{
			Dictionary<string, object> updateRevisionProps = new Dictionary<string, object>();
			updateRevisionProps.Add("BackupStatus", (int)revision.BackupStatus);
			// Each finished backup starts out as NotValidated, whatever validation state the row
			// had before.
			updateRevisionProps.Add("ValidationStatus", (byte)ValidationStatus.NotValidated);
			updateRevisionProps.Add("FinishCreateTS", revision.FinishCreateTS.Utc);
			updateRevisionProps.Add("RevisionSize", revision.RevisionSize);
			updateRevisionProps.Add("BackupSize", revision.BackupSize);
			updateRevisionProps.Add("RevStorageType", revision.RevStorageType);
			updateRevisionProps.Add("RevBackupType", revision.RevBackupType);
			updateRevisionProps.Add("Online", revision.Online);
			updateRevisionProps.Add("DbFilesHash", revision.DbFilesHash);
			updateRevisionProps.Add("BackupsetId", revision.BackupsetId);
			LargeTextsDb oText = new LargeTextsDb
			{
				Hash = revision.DbFilesHash,
				Type = LargetTextType.RevisionFilesInfo,
				Value = dbFiles
			};
			// The row update and the text save share one transaction, so they are committed or
			// rolled back together.
			base.ExecuteInTransaction(delegate(SqlCeTransaction transaction)
			{
				SqlQueryPart oWhere = SqlQueryPart.CreateWhere("Id", revision.Id);
				this.Update(oWhere, updateRevisionProps, transaction);
				this._LargeTextsFactory.Save(oText, transaction);
			});
		}

		/// <summary>
		/// Returns the newest Full AllFragments revision this schedule group made for the
		/// database (Maker = scheduleGroupId), or null when there is none. A second query reads the
		/// creation date of the file that revision lives in.
		/// </summary>
		public LastRevInFileInfo GetLastFullAllFragmentsRevisionInfo(int databaseId, int scheduleGroupId)
		{
			LastRevInFileInfo oRevInfo = null;
			// Both queries run in one transaction. A return inside the delegate only leaves the
			// delegate, and the method then returns whatever oRevInfo holds.
			base.ExecuteInTransaction(delegate(SqlCeTransaction transaction)
			{
				// Ids and enum values are formatted straight into the SQL text. The
				// DatabaseToSchedule left join falls back to 0 for NextRevMustBeFull when there is
				// no schedule row.
				string sSql = string.Format(@"
select top(1)
	r.StartCreateTS, r.TimeZoneOffset,
	d.SkipUploadRevisionType,
	r.FileId, f.FileName,
	r.BackupStatus,
	r.Online,
	case WHEN d2s.NextRevMustBeFull IS NULL THEN 0 ELSE d2s.NextRevMustBeFull END AS NextRevMustBeFull,
	r.ValidationStatus
from Revisions r
inner join Databases d on r.DatabaseId = d.Id
left join Revision2UploadLocations r2l on r2l.RevisionId = r.Id
inner join files f on r.FileId = f.Id
left join DatabaseToSchedule d2s on d2s.DatabaseId = {0} and GroupId = {1}
where r.DatabaseId = {0} and Maker = {1} and RevBackupType = {2} and RevStorageType = {3}
order by r.StartCreateTS desc
", databaseId, scheduleGroupId, (int)RevBackupType.Full, (int)RevStorageType.AllFragments);
				using (IDbCommand cmd = CreateCommand(transaction, sSql))
				{
					int iFileId = 0;
					using (IDataReader reader = TryExecuteReader(cmd))
					{
						// No matching revision means oRevInfo stays null and the second query is
						// skipped.
						if (reader.Read())
						{
							oRevInfo = new LastRevInFileInfo();
							DateTimeController oTime = new DateTimeController((DateTime)reader["StartCreateTS"], Convert.ToInt64(reader["TimeZoneOffset"]));
							oRevInfo.LastRevDate = oTime.Local;
							oRevInfo.FileName = (string)reader["FileName"];
							oRevInfo.NextRevMustBeFull = Convert.ToBoolean(reader["NextRevMustBeFull"]);
							oRevInfo.SkipUploadRevisionType = (RevBackupTypeFlags)Convert.ToByte(reader["SkipUploadRevisionType"]);
							BackupStatus oStatus = (BackupStatus)Convert.ToByte(reader["BackupStatus"]);
							// Reported as online only when the row is online and its backup is
							// Completed, so an online but in-progress or failed revision counts as
							// offline.
							oRevInfo.Online = Convert.ToBoolean(reader["Online"]) && oStatus == BackupStatus.Completed;
							oRevInfo.ValidationStatus = (ValidationStatus)(Convert.ToInt32(reader["ValidationStatus"]));
							iFileId = Convert.ToInt32(reader["FileId"]);
						}
						else
						{
							return;
						}
					}
					// The earliest revision stored in the same file gives the file's creation
					// date, converted to local time with that row's own time zone offset.
					string sSql2 = string.Format(@"
select top (1) r.StartCreateTS, r.TimeZoneOffset
from Revisions r
where r.FileId = {0}
order by r.StartCreateTS asc
", iFileId);
					cmd.CommandText = sSql2;
					using (IDataReader reader = TryExecuteReader(cmd))
					{
						if (reader.Read())
						{
							DateTimeController oTime = new DateTimeController((DateTime)reader["StartCreateTS"], Convert.ToInt64(reader["TimeZoneOffset"]));
							oRevInfo.FileCreationDate = oTime.Local;
						}
						else
						{
							// If the file query finds nothing, the revision info is still
							// returned, just without FileCreationDate set.
							return;
						}
					}
				}
			});
			return oRevInfo;
		}

		/// <summary>
		/// Revisions in the named file whose backup is still InProgress, read within the caller's
		/// transaction.
		/// </summary>
		public List<LocalRevisionInfo> SelectIncompletedRevisions(string filename, SqlCeTransaction transaction)
		{
			SqlQueryPart oWhere = new SqlQueryPart(" WHERE [FileName] = @FileName AND [BackupStatus] = @Status");
			oWhere.AddParameter("FileName", filename);
			oWhere.AddParameter("Status", BackupStatus.InProgress);
			return this.Select(0, JoinType.None, oWhere, string.Empty, transaction);
		}

		/// <summary>
		/// Marks every InProgress revision of the file as Failed and gives each a fresh newid()
		/// Guid, so lookups by the previous Guid stop matching these rows.
		/// </summary>
		public void MarkActiveRevisionAsBackupFailed(int fileId, SqlCeTransaction transaction)
		{
			string sSql = "UPDATE [Revisions] SET [Guid] = newid(), [BackupStatus] = @BackupStatus " +
				" WHERE [BackupStatus] = @OldBackupStatus AND [FileId] = @FileId";
			using (IDbCommand cmd = CreateCommand(transaction, sSql))
			{
				AddParameterWithValue(cmd, "@BackupStatus", BackupStatus.Failed);
				AddParameterWithValue(cmd, "@OldBackupStatus", BackupStatus.InProgress);
				AddParameterWithValue(cmd, "@FileId", fileId);
				TryExecuteNonQuery(cmd);
			}
		}

		/// <summary>
		/// Returns true only when no revision in a file with this name has Maker greater than 0. A
		/// null name is searched for as the empty string.
		/// </summary>
		public bool CanCreateRevByConsole(string fileName, SqlCeTransaction transaction)
		{
			string sSql = @"select top (1) [filename] from Revisions r 
inner join Files f on r.FileId = f.id
where FileName = @FileName and maker > 0";
			using (IDbCommand cmd = CreateCommand(transaction, sSql))
			{
				AddParameterWithValue(cmd, "@FileName", fileName ?? string.Empty);
				using (IDataReader reader = TryExecuteReader(cmd))
				{
					// A row found means a revision with Maker > 0 already exists, so the answer is
					// false.
					return !reader.Read();
				}
			}
		}

		/// <summary>
		/// Same filter as SelectIncompletedRevisions, but outside any caller transaction; returns
		/// the first match or null.
		/// </summary>
		public LocalRevisionInfo GetBackupInprogressRevision(string storageFile)
		{
			SqlQueryPart oWhere = new SqlQueryPart(" WHERE [FileName] = @FileName AND [BackupStatus] = @Status");
			oWhere.AddParameter("FileName", storageFile);
			oWhere.AddParameter("Status", BackupStatus.InProgress);
			List<LocalRevisionInfo> oRevInfos = this.Select(1, JoinType.None, oWhere, string.Empty);
			if (oRevInfos.Count > 0)
			{
				return oRevInfos[0];
			}
			return null;
		}

		/// <summary>
		/// Marks every location row of the instance's databases that is neither Completed nor
		/// Skipped as Skipped, in one transaction.
		/// </summary>
		public void UncheckNeedUploadRevisions(int instanceId)
		{
			base.ExecuteInTransaction(delegate(SqlCeTransaction transaction)
			{
				SqlQueryPart oWhere = new SqlQueryPart(
				@"
select r2l.Id as Id
from Revisions r
inner join Revision2UploadLocations r2l on r2l.RevisionId = r.Id
inner join Databases d on d.Id = r.DatabaseId
where r2l.Status not in (@UploadCompleted, @UploadSkipped) AND d.InstanceId = @InstanceId
");
				oWhere.AddParameter("UploadCompleted", UploadStatus.Completed);
				oWhere.AddParameter("UploadSkipped", UploadStatus.Skipped);
				oWhere.AddParameter("InstanceId", instanceId);

				List<int> iIds = GetIds(transaction, oWhere, "Id");
				// Returning early avoids building an empty "Id in ()" clause.
				if (iIds.Count == 0)
					return;

				// IdsToString's result is placed into the Id in (...) condition of a plain Update
				// on the location table.
				string sIds = IdsToString(iIds);

				Dictionary<string, object> updateLocProps = new Dictionary<string, object>();
				updateLocProps.Add("Status", (int)UploadStatus.Skipped);

				string sSql = string.Format(@"Id in ({0})", sIds);

				this.Rev2LocDbFactory.Update(new SqlQueryPart(sSql), updateLocProps, transaction);
			});
		}

		/// <summary>
		/// Claims the oldest eligible revision for upload and marks its location row InProgress, or
		/// returns null. Database/location pairs already uploading or delayed, and pairs in
		/// excludedUploadItems, are left out so that no second upload starts for the same pair.
		/// </summary>
		public LocalRevisionInfo GetRevisionForUpload2(IList<UploadBlockItem> excludedUploadItems)
		{
			LocalRevisionInfo oRevision = null;
			base.ExecuteInTransaction(delegate(SqlCeTransaction transaction)
			{
				SqlQueryPart oWhere0 = new SqlQueryPart(
@"
WHERE
	[R].Online = 1
AND [R].BackupStatus = @BackupStatus
AND [R2L].Status IN (@UploadInProgress, @UploadDelayed)
AND [R].ValidationStatus <> @ValidationCorrupted
");
				oWhere0.AddParameter("BackupStatus", BackupStatus.Completed);
				oWhere0.AddParameter("UploadInProgress", UploadStatus.InProgress);
				oWhere0.AddParameter("UploadDelayed", UploadStatus.Delayed);
				oWhere0.AddParameter("ValidationCorrupted", ValidationStatus.Corrupted);
				// First pass: collect the revisions whose locations are already InProgress or
				// Delayed.
				List<LocalRevisionInfo> inProgressLocs = Select(0, JoinType.Inner, oWhere0, string.Empty, transaction);

				List<string> oAdditionalWhere = new List<string>();
				foreach (LocalRevisionInfo oRev in inProgressLocs)
				{
					if (!oRev.HasRev2Loc)
					{
						continue;
					}
					foreach (Rev2UploadLocation oLoc in oRev.UploadLocations)
					{
						// A revision of database 5 uploading to location 2 yields "NOT
						// (r.DatabaseId = 5 and r2l.LocationId = 2)". This excludes all of that
						// database's revisions for location 2, not just this one.
						oAdditionalWhere.Add(
							string.Format("NOT (r.DatabaseId = {0} and r2l.LocationId = {1})", oRev.DatabaseId, oLoc.LocationId)
						);
					}
				}

				if (excludedUploadItems != null)
				{
					foreach (UploadBlockItem uploadBlockItem in excludedUploadItems)
					{
						oAdditionalWhere.Add(
							string.Format(
								"NOT (r.DatabaseId = {0} AND r2l.LocationId = {1})",
								uploadBlockItem.DatabaseId,
								uploadBlockItem.LocationId
								));
					}
				}

				string sAdditionalWhere;
				if (oAdditionalWhere.Count != 0)
				{
					// Two conditions A and B become " AND A AND B"; with none, nothing is appended
					// to the where text.
					sAdditionalWhere = " AND " + string.Join(" AND ", oAdditionalWhere.ToArray());
				}
				else
				{
					sAdditionalWhere = string.Empty;
				}

				// Second pass: online, completed, non-corrupted revisions whose location status is
				// none of Completed, Skipped, InProgress or Delayed, oldest start first, within
				// the exclusions built above.
				SqlQueryPart oWhere = new SqlQueryPart(
string.Format(
@"
WHERE
	[R].Online = 1
AND [R].BackupStatus = @BackupStatus
AND [R2L].Status NOT IN (@UploadCompleted, @UploadSkipped, @UploadInProgress, @UploadDelayed)
AND [R].ValidationStatus <> @ValidationCorrupted
{0}
",
sAdditionalWhere)
);

				oWhere.AddParameter("BackupStatus", BackupStatus.Completed);
				oWhere.AddParameter("UploadCompleted", UploadStatus.Completed);
				oWhere.AddParameter("UploadSkipped", UploadStatus.Skipped);
				oWhere.AddParameter("UploadInProgress", UploadStatus.InProgress);
				oWhere.AddParameter("UploadDelayed", UploadStatus.Delayed);
				oWhere.AddParameter("ValidationCorrupted", ValidationStatus.Corrupted);
				List<LocalRevisionInfo> oRevisions = this.Select(1, JoinType.Inner, oWhere, "ORDER BY [StartCreateTS] ASC", transaction);
				if (oRevisions.Count == 0)
				{
					return;
				}

				oRevision = oRevisions[0];

				// The inner join is expected to bring exactly one location row per returned
				// revision; anything else throws before any status is changed.
				if (oRevision.UploadLocations == null)
				{
					throw new NullReferenceException("oRevision.UploadLocations");
				}
				if (oRevision.UploadLocations.Length != 1)
				{
					throw new ArgumentException($"oRevision.UploadLocations.Length = {oRevision.UploadLocations.Length}");
				}

				// The start time is taken from the local clock and stored in UTC in the location
				// row, while the returned object keeps it in memory.
				oRevision.UploadLocation.StartUploadTS = new DateTimeController(DateTime.Now);

				Dictionary<string, object> updateLocProps = new Dictionary<string, object>();
				updateLocProps.Add("Status", (int)UploadStatus.InProgress);
				updateLocProps.Add("StartUploadTS", oRevision.UploadLocation.StartUploadTS.Utc);

				Rev2UploadLocation oUploadLoc = oRevision.UploadLocations[0];
				SqlQueryPart oWhere2 = new SqlQueryPart("Id = @Id");
				oWhere2.AddParameter("Id", oUploadLoc.Id);
				// Only the single location row by its Id is set to InProgress; the revision row
				// itself is not changed.
				Update("Revision2UploadLocations", oWhere2, updateLocProps, transaction);
			});
			return oRevision;
		}
		/// <summary>
		/// True when no InProgress revision exists for this server name and database name, which
		/// keeps two backups of the same database from running at once; a null result also counts
		/// as none.
		/// </summary>
		public bool CanBackupDb(string instance, string db)
		{
			SqlQueryPart oWhere = new SqlQueryPart("WHERE [S].[Name] = @Instance AND [D].[Name] = @DbName AND [BackupStatus] = @BackupStatus");
			oWhere.AddParameter("Instance", instance);
			oWhere.AddParameter("DbName", db);
			oWhere.AddParameter("BackupStatus", BackupStatus.InProgress);
			
			List<LocalRevisionInfo> revisions = this.Select(1, JoinType.None, oWhere, string.Empty);
			return revisions == null || revisions.Count == 0;
		}
		/// <summary>
		/// Totals count and sizes of the instance's revisions started on or after beginDate.
		/// </summary>
		public BackupSummary GetSummaryInfoForInstance(int instanceId, DateTime beginDate)
		{
			BackupSummary oSummary = null;
			base.ExecuteInTransaction(delegate(SqlCeTransaction transaction)
			{
				string sSql = @"
select count(*) as TotalRevisionCount, sum(RevisionSize) as TotalRevisionsSize, sum(BackupSize) as TotalBackupsSize from Revisions [R]
inner join [Databases] [D] on [R].[DatabaseId] = [D].[Id]
inner join [SqlServers] [S] on [D].[InstanceId] = [S].[Id]
where [S].[Id] = @Id AND StartCreateTS >= @Date";
				using (IDbCommand cmd = base.CreateCommand(transaction, sSql))
				{
					AddParameterWithValue(cmd, "@Id", instanceId);
					AddParameterWithValue(cmd, "@Date", beginDate);
					using (IDataReader reader = base.TryExecuteReader(cmd))
					{
						oSummary = ReadBackupSummary(reader);
					}
				}
			});
			return oSummary;
		}
		/// <summary>
		/// Same totals as GetSummaryInfoForInstance, filtered by database Id instead of instance
		/// Id.
		/// </summary>
		public BackupSummary GetSummaryInfoForDb(int databaseId, DateTime beginDate)
		{
			BackupSummary oSummary = null;
			base.ExecuteInTransaction(delegate(SqlCeTransaction transaction)
			{
				string sSql = @"
select count(*) as TotalRevisionCount, sum(RevisionSize) as TotalRevisionsSize, sum(BackupSize) as TotalBackupsSize from Revisions [R]
inner join [Databases] [D] on [R].[DatabaseId] = [D].[Id]
inner join [SqlServers] [S] on [D].[InstanceId] = [S].[Id]
where [D].[Id] = @Id AND StartCreateTS >= @Date";
				using (IDbCommand cmd = base.CreateCommand(transaction, sSql))
				{
					AddParameterWithValue(cmd, "@Id", databaseId);
					AddParameterWithValue(cmd, "@Date", beginDate);
					using (IDataReader reader = base.TryExecuteReader(cmd))
					{
						oSummary = ReadBackupSummary(reader);
					}
				}
			});
			return oSummary;
		}
		/// <summary>
		/// An aggregate query always returns one row, so no row is treated as an error. SUM over
		/// zero matching rows gives NULL, which is read as 0 here.
		/// </summary>
		private BackupSummary ReadBackupSummary(IDataReader reader)
		{
			BackupSummary oSummary = new BackupSummary();
			if (!reader.Read())
			{
				throw new Exception("Summary not found");
			}
			oSummary.TotalRevisionCount = reader["TotalRevisionCount"] is DBNull ? 0 : Convert.ToInt32(reader["TotalRevisionCount"]);
			oSummary.TotalRevisionsSize = reader["TotalRevisionsSize"] is DBNull ? 0 : Convert.ToInt64(reader["TotalRevisionsSize"]);
			oSummary.TotalBackupsSize = reader["TotalBackupsSize"] is DBNull ? 0 : Convert.ToInt64(reader["TotalBackupsSize"]);
			return oSummary;
		}

		/// <summary>
		/// Counts distinct revision Guids with a Completed location uploaded since beginDate, so a
		/// revision uploaded to three locations counts once.
		/// </summary>
		public int GetUploadRevisionCountForInstance(int instanceId, DateTime beginDate)
		{
			int iCount = 0;
			base.ExecuteInTransaction(delegate(SqlCeTransaction transaction)
			{
				SqlQueryPart sq = new SqlQueryPart(@"
select count(*) as TotalUploadRevisionCount
from
(
	select distinct r.Guid
	from Revisions [R]
	inner join Revision2UploadLocations r2l on r2l.RevisionId = r.Id
	inner join [Databases] [D] on [R].[DatabaseId] = [D].[Id]
	where
		d.InstanceId = @InstanceId AND
		FinishUploadTS >= @BeginDate AND 
		r2l.Status = @UploadCompleted
) x
");
				sq.AddParameter("InstanceId", instanceId);
				sq.AddParameter("BeginDate", beginDate);
				sq.AddParameter("UploadCompleted", UploadStatus.Completed);

				using (IDbCommand cmd = CreateCommand(transaction, sq.Text))
				{
					sq.ApplyParametersToCmd(cmd);
					// The scalar is cast straight to int, so the provider must return count(*) as
					// an Int32.
					iCount = (int)TryExecuteScalar(cmd);
				}
			});
			return iCount;
		}
		/// <summary>
		/// Per-database variant of GetUploadRevisionCountForInstance; it needs no Databases join
		/// because DatabaseId is on the revision.
		/// </summary>
		public int GetUploadRevisionCountForDb(int databaseId, DateTime beginDate)
		{
			int iCount = 0;
			base.ExecuteInTransaction(delegate(SqlCeTransaction transaction)
			{
				SqlQueryPart sq = new SqlQueryPart(@"
select count(*) as TotalUploadRevisionCount
from
(
	select distinct r.Guid
	from Revisions [R]
	inner join Revision2UploadLocations r2l on r2l.RevisionId = r.Id
	where
		r.DatabaseId = @DatabaseId AND
		FinishUploadTS >= @BeginDate AND 
		r2l.Status = @UploadCompleted
) x
");
				sq.AddParameter("DatabaseId", databaseId);
				sq.AddParameter("BeginDate", beginDate);
				sq.AddParameter("UploadCompleted", UploadStatus.Completed);

				using (IDbCommand cmd = CreateCommand(transaction, sq.Text))
				{
					sq.ApplyParametersToCmd(cmd);
					iCount = (int)TryExecuteScalar(cmd);
				}
			});
			return iCount;
		}
		/// <summary>
		/// Marks every still-online revision in the file offline inside the caller's transaction;
		/// rows that are already offline are not touched.
		/// </summary>
		public void SetOffline(int fileId, SqlCeTransaction transaction)
		{
			Dictionary<string, object> oProps = new Dictionary<string, object>();
			oProps.Add("Online", false);
			SqlQueryPart oWhere = new SqlQueryPart("[FileId] = @FileId AND [Online] = 1");
			oWhere.AddParameter("FileId", fileId);
			Update(oWhere, oProps, transaction);
		}
		/// <summary>
		/// Latest online revision for the server and database names, where "latest" means the
		/// highest Id rather than the newest timestamp; returns null when none.
		/// </summary>
		public LocalRevisionInfo GetLastRevisionFor(string instance, string database)
		{
			SqlQueryPart oWhere = new SqlQueryPart(" WHERE S.Name = @Instance AND D.Name = @DbName AND R.Online = 1 ");
			oWhere.AddParameter("Instance", instance);
			oWhere.AddParameter("DbName", database);
			string sOrder = "ORDER BY R.Id DESC ";
			List<LocalRevisionInfo> oRevisionInfos = this.Select(1, JoinType.Left, oWhere, sOrder);
			if (oRevisionInfos == null || oRevisionInfos.Count == 0)
				return null;
			return oRevisionInfos[0];
		}

		/// <summary>
		/// Builds a report keyed by server DisplayName, each holding one DbReportInfo per database
		/// with revision counts, summed sizes, and counts of uploaded and total location rows for
		/// revisions started between the inclusive dates.
		/// </summary>
		public Dictionary<string, InstanceReportInfo> GetSummaryReport(DateTime startDate, DateTime endDate)
		{
			SqlQueryPart oQuery = new SqlQueryPart(
@"
select ss.DisplayName, d.Name as DbName,
	count(1) as TotalRevCount,
	sum(r.RevisionSize) as TotalDataSize,
	sum(r.BackupSize) as TotalBackupSize,
	sum(case when r2l.RevisionId is not null then r2l.UploadedCount else 0 end) as UploadedRevCount,
	sum(case when r2l.RevisionId is not null then r2l.LocCount else 0 end) as NeedToUploadRevCount
from revisions r
left join (select RevisionId, sum(case when Status = 2 then 1 else 0 end) as UploadedCount, count(1) as LocCount from Revision2UploadLocations group by RevisionId) r2l on r.Id = r2l.RevisionId
inner join databases d on d.id = r.databaseId
inner join SqlServers ss on ss.id = d.InstanceId
where r.StartCreateTS between @StartDate and @EndDate
group by ss.DisplayName, d.Name
order by ss.DisplayName, d.Name
");
			oQuery.AddParameter("StartDate", startDate);
			oQuery.AddParameter("EndDate", endDate);
			Dictionary<string, InstanceReportInfo> oReportInfo = new Dictionary<string, InstanceReportInfo>();
			base.ExecuteInTransaction(delegate(SqlCeTransaction transaction)
			{
				using (IDbCommand cmd = this.CreateCommand(transaction, oQuery.Text))
				{
					oQuery.ApplyParametersToCmd(cmd);
					using (IDataReader reader = this.TryExecuteReader(cmd))
					{
						while (reader.Read())
						{
							string sDisplayName = Convert.ToString(reader["DisplayName"]);
							InstanceReportInfo iri;
							// Rows come grouped and ordered by DisplayName then database name, so
							// each instance entry gets its databases in name order; repeated
							// DisplayNames reuse the same entry.
							if (!oReportInfo.ContainsKey(sDisplayName))
							{
								iri = new InstanceReportInfo();
								oReportInfo.Add(sDisplayName, iri);
							}
							else
							{
								iri = oReportInfo[sDisplayName];
							}
							int iTotalRevCount = Convert.ToInt32(reader["TotalRevCount"]);
							int iUploadedRevCount = Convert.ToInt32(reader["UploadedRevCount"]);
							int iNeedToUploadRevCount = Convert.ToInt32(reader["NeedToUploadRevCount"]);
							DbReportInfo dri = new DbReportInfo()
							{
								DbName = Convert.ToString(reader["DbName"]),
								TotalBackupSize = Convert.ToInt64(reader["TotalBackupSize"]),
								TotalDataSize = Convert.ToInt64(reader["TotalDataSize"]),
								TotalRevCount = iTotalRevCount,
								NeedToUploadRevCount = iNeedToUploadRevCount,
								UploadedRevCount = iUploadedRevCount
							};
							iri.Databases.Add(dri);
						}
					}
				}
			});
			return oReportInfo;
		}

		/// <summary>
		/// Revisions with any location currently InProgress or Delayed; a revision may appear once
		/// per matching location row.
		/// </summary>
		public List<LocalRevisionInfo> GetUploadingRevisions()
		{
			SqlQueryPart oWhere = new SqlQueryPart("WHERE r2l.Status in (@InProgress, @Delayed)");
			oWhere.AddParameter("InProgress", UploadStatus.InProgress);
			oWhere.AddParameter("Delayed", UploadStatus.Delayed);

			List<LocalRevisionInfo> revs = this.Select(0, JoinType.Inner, oWhere, string.Empty);
			return revs;
		}

		/// <summary>
		/// Gathers what skipping a revision needs: the revision itself (by Guid, with a location
		/// not yet Completed), the next later revision that starts a new chain, and the dependent
		/// revisions in between. If no revision is found, all three come back null.
		/// </summary>
		private SkipPrepareResult GetInfoForUploadSkip(Guid revisionId, SqlCeTransaction transaction)
		{
			SkipPrepareResult oResult = new SkipPrepareResult();
			SqlQueryPart oWhere = new SqlQueryPart("r.Guid = @Guid and r2l.Status <> @UploadCompleted");
			oWhere.AddParameter("Guid", revisionId);
			oWhere.AddParameter("UploadCompleted", UploadStatus.Completed);
			List<LocalRevisionInfo> revs = this.Select(0, JoinType.Inner, oWhere, string.Empty, transaction);
			oResult.Revision = revs != null && revs.Count > 0 ? revs[0] : null;
			if (oResult.Revision != null)
			{
				string sDiffOrLog;
				// For a Differential or TransactionLog revision, the "next full" search also
				// accepts a later Differential; for a Full revision, only a later Full counts.
				if (oResult.Revision.RevBackupType != RevBackupType.Full)
				{
					// GetHashCode on these enum values supplies the numbers written into the IN
					// list.
					sDiffOrLog = string.Format("{0}, {1}", RevBackupType.Full.GetHashCode(), RevBackupType.Differential.GetHashCode());
				}
				else
				{
					sDiffOrLog = RevBackupType.Full.GetHashCode().ToString();
				}
				SqlQueryPart qWhere1 = new SqlQueryPart(string.Format("r.RevBackupType in ({0}) and r.DatabaseId = @DatabaseId and r.StartCreateTS > @Date", sDiffOrLog));
				qWhere1.AddParameter("DatabaseId", oResult.Revision.DatabaseId);
				qWhere1.AddParameter("Date", oResult.Revision.StartCreateTS.Utc);
				oResult.NextFullRevision = this.SelectOne(transaction, JoinType.Inner, qWhere1, string.Empty);

				string sLog;
				// Dependents of a Full are later Differential and TransactionLog revisions;
				// dependents of any other type are later TransactionLog revisions only.
				if (oResult.Revision.RevBackupType == RevBackupType.Full)
				{
					sLog = string.Format("{0}, {1}", RC.RevBackupType.Differential.GetHashCode(), RC.RevBackupType.TransactionLog.GetHashCode());
				}
				else
				{
					sLog = RC.RevBackupType.TransactionLog.GetHashCode().ToString();
				}
				SqlQueryPart oWhere2;
				// Example: a Differential at T0 with a next Full-or-Differential at T1 selects the
				// TransactionLog revisions strictly between T0 and T1. With no T1, every later
				// TransactionLog revision of that database is selected.
				if (oResult.NextFullRevision != null)
				{
					oWhere2 = new SqlQueryPart(string.Format("r.DatabaseId = @DatabaseId and r.RevBackupType in ({0}) and r.StartCreateTS > @Date1 and " +
						"r.StartCreateTS < @Date2", sLog));
					oWhere2.AddParameter("DatabaseId", oResult.Revision.DatabaseId);
					oWhere2.AddParameter("Date1", oResult.Revision.StartCreateTS.Utc);
					oWhere2.AddParameter("Date2", oResult.NextFullRevision.StartCreateTS.Utc);
				}
				else
				{
					oWhere2 = new SqlQueryPart(string.Format("r.DatabaseId = @DatabaseId and r.RevBackupType in ({0}) and r.StartCreateTS > @Date", sLog));
					oWhere2.AddParameter("DatabaseId", oResult.Revision.DatabaseId);
					oWhere2.AddParameter("Date", oResult.Revision.StartCreateTS.Utc);
				}
				oResult.RevisionsForSkipping = Select(0, JoinType.Inner, oWhere2, "ORDER BY r.StartCreateTS", transaction);
			}
			else
			{
				oResult.RevisionsForSkipping = null;
				oResult.NextFullRevision = null;
			}
			return oResult;
		}

		/// <summary>
		/// Runs the private overload in its own transaction; targetLocationId is not passed on.
		/// </summary>
		public SkipPrepareResult GetInfoForUploadSkip(Guid revisionId, int targetLocationId)
		{
			SkipPrepareResult oResult = null;
			ExecuteInTransaction(delegate(SqlCeTransaction transaction)
			{
				oResult = GetInfoForUploadSkip(revisionId, transaction);
			});
			return oResult;
		}
		/// <summary>
		/// Marks the revision and all of its dependents as Skipped in Rev2UploadLocations, leaving
		/// Completed rows as they are. A locationId of 0 or less applies this to every location.
		/// Returns false only when the revision was not found.
		/// </summary>
		public bool SkipRevision(Guid revisionId, int locationId, DatabaseDbFactory dbWorker)
		{
			bool bWasChanges = false;
			base.ExecuteInTransaction(delegate(SqlCeTransaction transaction)
			{
				SkipPrepareResult oSkip = GetInfoForUploadSkip(revisionId, transaction);
				if (oSkip.Revision == null)
				{
					return;
				}
				RevBackupTypeFlags backupType = RevBackupTypeFlags.None;

				// With no later chain start, the database is told which backup type to skip from
				// now on: Full for a Full revision, DiffAndLog for a Differential or
				// TransactionLog revision.
				if (oSkip.NextFullRevision == null)
				{
					switch (oSkip.Revision.RevBackupType)
					{
						case RevBackupType.Full:
							backupType = RevBackupTypeFlags.Full;
							break;
						case RevBackupType.Differential:
						case RevBackupType.TransactionLog:
							backupType = RevBackupTypeFlags.DiffAndLog;
							break;
					}
				}
				// Ids are joined as "12, 15, 18" into the RevisionId in (...) condition; the
				// skipped revision itself always comes first.
				List<string> ids = new List<string>();
				ids.Add(string.Format("{0}", oSkip.Revision.Id));
				if (oSkip.RevisionsForSkipping != null)
				{
					foreach (LocalRevisionInfo revision in oSkip.RevisionsForSkipping)
					{
						ids.Add(string.Format("{0}", revision.Id));
					}
				}
				Dictionary<string, object> updateLocProps = new Dictionary<string, object>();
				updateLocProps.Add("Status", UploadStatus.Skipped.GetHashCode());
				SqlQueryPart oQuery = new SqlQueryPart(string.Format("RevisionId in ({0}) and Status <> @UploadCompleted", string.Join(", ", ids.ToArray())));
				oQuery.AddParameter("UploadCompleted", UploadStatus.Completed);
				if (locationId > 0)
				{
					oQuery.Text += " AND LocationId = @LocationId";
					oQuery.AddParameter("LocationId", locationId);
				}

				Rev2LocDbFactory.Update(oQuery, updateLocProps, transaction);
				// The location update and the database flag update share the same transaction.
				if (backupType != RevBackupTypeFlags.None)
				{
					dbWorker.Update_SkipUploadRevisionType(oSkip.Revision.DatabaseId, backupType, transaction);
				}
				// Set whenever the revision exists, even if the update touched no rows because
				// every location was already Completed.
				bWasChanges = true;
			});
			return bWasChanges;
		}

		/// <summary>
		/// Finds the newest completed, online revision of the database for the given backup type.
		/// Full with AllFragments storage always returns null. Full with other storage and
		/// Differential both look for the newest Full. TransactionLog matches any type. Any other
		/// backup type throws NotSupportedException.
		/// </summary>
		public LocalRevisionInfo SelectPreviousRevision(SqlCeTransaction transaction, int databaseId, RevBackupType backupType, RevStorageType storageType)
		{
			SqlQueryPart oWhere = new SqlQueryPart("r.DatabaseId = @DatabaseId and r.BackupStatus = @BackupStatus and r.Online = 1");
			oWhere.AddParameter("DatabaseId", databaseId);
			oWhere.AddParameter("BackupStatus", BackupStatus.Completed);
			switch (backupType)
			{
				case RevBackupType.Full:
					if (storageType == RevStorageType.AllFragments)
					{
						return null;
					}
					oWhere.Text += " and RevBackupType = @BackupType";
					oWhere.AddParameter("BackupType", RepositoryCode.RevBackupType.Full);
					// Full and Differential both add the Full-type filter and then fall through to
					// the shared single-row query; TransactionLog reaches it without any type
					// filter.
					goto case RevBackupType.TransactionLog;
				case RevBackupType.Differential:
					oWhere.Text += " and RevBackupType = @BackupType";
					oWhere.AddParameter("BackupType", RepositoryCode.RevBackupType.Full);
					goto case RevBackupType.TransactionLog;
				case RevBackupType.TransactionLog:
					LocalRevisionInfo oRevision = SelectOne(transaction, JoinType.None, oWhere, "StartCreateTS desc");
					return oRevision;
			}
			throw new NotSupportedException(backupType.ToString());
		}
		/// <summary>
		/// True when the named file holds at least one online revision with a location neither
		/// Completed nor Skipped; a revision with several pending locations adds more than one to
		/// the count.
		/// </summary>
		public bool HasNotUploadedRevisionInFile(string filename)
		{
			string sSql = 
@"
select count(*) from [Revisions] r
inner join Revision2UploadLocations r2l on r2l.RevisionId = r.Id
inner join [Files] f on r.FileId = f.Id
where 
	r.[Online] = 1 AND 
	r2l.Status not in (@Completed, @Skipped) AND
	f.FileName = @FileName";
			int iCount = 0;
			this.ExecuteInTransaction(delegate(SqlCeTransaction transaction)
			{
				using (IDbCommand cmd = this.CreateCommand(transaction, sSql))
				{
					AddParameterWithValue(cmd, "Completed", UploadStatus.Completed);
					AddParameterWithValue(cmd, "Skipped", UploadStatus.Skipped);
					AddParameterWithValue(cmd, "FileName", filename);
					iCount = (int)TryExecuteScalar(cmd);
				}
			});
			return iCount > 0;
		}

		/// <summary>
		/// Reads back the file list stored by MarkRevisionAsBackupEnd, found through the revision's
		/// DbFilesHash; returns null when no such revision or text row exists.
		/// </summary>
		public string GetRevisionFileList(Guid revisionId)
		{
			string sSql = 
@"
select Value
from LargeTexts t
inner join Revisions r on t.Hash = r.DbFilesHash
where 
	r.Guid = @Guid
";
			string sResult = null;
			this.ExecuteInTransaction(delegate(SqlCeTransaction transaction)
			{
				using (IDbCommand cmd = this.CreateCommand(transaction, sSql))
				{
					AddParameterWithValue(cmd, "Guid", revisionId);
					using (IDataReader reader = TryExecuteReader(cmd))
					{
						if (reader.Read())
						{
							sResult = Convert.ToString(reader[0]);
						}
					}
				}
			});
			return sResult;
		}

		/// <summary>
		/// Finds the next uploadable revision of the same database that started after
		/// currentRevison, using the same eligibility rules as the second query in
		/// GetRevisionForUpload2. Unlike that method, it does not mark any location InProgress.
		/// </summary>
		public LocalRevisionInfo GetNextUploadRevisionForDbAfter(LocalRevisionInfo currentRevison)
		{
			LocalRevisionInfo oRevision = null;
			base.ExecuteInTransaction(delegate(SqlCeTransaction transaction)
			{
				SqlQueryPart oWhere = new SqlQueryPart(string.Format(
@"
WHERE
	[R].Online = 1
AND [R].BackupStatus = @BackupStatus
AND [R2L].Status NOT IN (@UploadCompleted, @UploadSkipped, @UploadInProgress, @UploadDelayed)
AND [R].ValidationStatus <> @ValidationCorrupted
AND [R].DatabaseId = @DatabaseId
AND [R].StartCreateTS > @StartCreateTS
"));
				oWhere.AddParameter("BackupStatus", BackupStatus.Completed);
				oWhere.AddParameter("UploadCompleted", UploadStatus.Completed);
				oWhere.AddParameter("UploadSkipped", UploadStatus.Skipped);
				oWhere.AddParameter("UploadInProgress", UploadStatus.InProgress);
				oWhere.AddParameter("UploadDelayed", UploadStatus.Delayed);
				oWhere.AddParameter("ValidationCorrupted", ValidationStatus.Corrupted);
				oWhere.AddParameter("DatabaseId", currentRevison.DatabaseId);
				oWhere.AddParameter("StartCreateTS", currentRevison.StartCreateTS.Utc);
				// Ascending order picks the earliest later revision; a current start of T0 returns
				// the first eligible revision with a start time after T0.
				List<LocalRevisionInfo> oRevisions = this.Select(1, JoinType.Inner, oWhere, "ORDER BY [StartCreateTS] ASC", transaction);
				if (oRevisions.Count == 0)
				{
					return;
				}

				oRevision = oRevisions[0];
			});
			return oRevision;
		}
	}
}

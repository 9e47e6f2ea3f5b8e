/*
 * Stores and updates rows of Revision2UploadLocations, which record for each revision and upload
 * location pair its upload status, timestamps, online flag, checksum flag and server validation
 * status. Insert runs in a transaction supplied by the caller. The update methods wrap their work
 * in ExecuteInTransaction and go through the base Update, keyed by revision and location, by
 * status, or by location and a revision list. ReadRev2Location maps a reader row into a
 * Rev2UploadLocation.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Data.SqlClient;
using System.Linq;
using System.Data;
using TalreRix.AgentBLL.DAL;
using TalreRix.AgentBLL.DAL.Factories;
using TalreRix.RepositoryBLL.Utils;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.SharedLocalBLL;

using TalreRix.StorageSharedTypes;
using UploadStatus = TalreRix.SharedLocalBLL.DAL.UploadStatus;


namespace TalreRix.AgentBLL.DalFactories
{
	public class Rev2UploadLocationsDbFactory : BaseDbFactory
	{
		public const int CLOUD_LOCATION_ID = 1;
		public Rev2UploadLocationsDbFactory(SyncCeEngine connection) : base(connection) { }

		/// <summary>
		/// Requires non-empty XmlParameters: both null and empty throw NullReferenceException.
		/// DateCreated comes from the database clock, both upload timestamps start as NULL and
		/// Online starts at 1.
		/// </summary>
		public void Insert(Rev2UploadLocation rev2loc, SqlCeTransaction transaction)
		{
			string xmlParameters = rev2loc.XmlParameters ?? string.Empty;
			if(string.IsNullOrEmpty(xmlParameters))
				throw new NullReferenceException("XmlParameters");

			SqlQueryPart insert = new SqlQueryPart(string.Format(@"
insert {0}
(
	DateCreated,
	Status,
	RevisionId,
	LocationId,
	StartUploadTS,
	FinishUploadTS,
	Online,
	ChecksumWasSent,
	ValidationStatusOnServer,
	CloudExpirationDate,
	XmlParameters
)
values
(
	getdate(),
	@Status,
	@RevisionId,
	@LocationId,
	NULL,
	NULL,
	1,
	@ChecksumWasSent,
	@ValidationStatusOnServer,
	@ExpirationDate,
	@XmlParameters
)
", TableName));

			insert.AddParameter("Status", rev2loc.UploadStatus);
			insert.AddParameter("RevisionId", rev2loc.RevisionId);
			insert.AddParameter("LocationId", rev2loc.LocationId);
			insert.AddParameter("ChecksumWasSent", rev2loc.ChecksumWasSent);
			insert.AddParameter("ValidationStatusOnServer", rev2loc.ValidationStatusOnServer);
			// A null expiration controller is stored as SQL NULL; otherwise its UTC value is
			// stored.
			insert.AddParameter("ExpirationDate", rev2loc.CloudExpirationDate.IsNull ? DBNull.Value : (object)rev2loc.CloudExpirationDate.Utc);
			insert.AddParameter("XmlParameters", xmlParameters);

			using (IDbCommand cmd = CreateCommand(transaction, insert.Text))
			{
				insert.ApplyParametersToCmd(cmd);
				TryExecuteNonQuery(cmd);
			}
		}

		protected override string TableName
		{
			get { return "Revision2UploadLocations"; }
		}

		/// <summary>
		/// Expects a row where the link's own id is aliased r2l_id, Id holds the revision id and
		/// the status is read from UploadStatus. Returns null when r2l_id is NULL.
		/// </summary>
		public static Rev2UploadLocation ReadRev2Location(System.Data.IDataReader dataReader)
		{
			object objId = dataReader["r2l_id"];
			if (objId is DBNull || objId == null)
				return null;

			return new Rev2UploadLocation
			{
				Id = Convert.ToInt32(objId),

				CloudExpirationDate = new DateTimeController(BaseDbFactory.ReadNullableDateTime(dataReader["CloudExpirationDate"])),
				ChecksumWasSent = Convert.ToBoolean(dataReader["ChecksumWasSent"]),
				ValidationStatusOnServer = (ValidationStatus)Convert.ToInt32(dataReader["ValidationStatusOnServer"]),
				UploadStatus = (UploadStatus)Convert.ToInt32(dataReader["UploadStatus"]),
				StartUploadTS = new DateTimeController(BaseDbFactory.ReadNullableDateTime(dataReader["StartUploadTS"])),
				FinishUploadTS = new DateTimeController(BaseDbFactory.ReadNullableDateTime(dataReader["FinishUploadTS"])),

				RevisionId = Convert.ToInt32(dataReader["Id"]),
				LocationId = Convert.ToInt32(dataReader["LocationId"]),
				XmlParameters = Convert.ToString(dataReader["XmlParameters"]),
				LocationType = (UploadStorageType)Convert.ToInt32(dataReader["LocationType"])
			};
		}

		/// <summary>
		/// This overload runs the update in its own transaction.
		/// </summary>
		public void UpdateDuringUpload(Rev2UploadLocation rev2Loc)
		{
			ExecuteInTransaction(delegate (SqlCeTransaction transaction)
			{
				UpdateDuringUpload(rev2Loc, transaction);
			});
		}

		/// <summary>
		/// Writes only the status and the two upload timestamps, converted through
		/// TryGetValueForSql, to the row identified by the revision and location pair.
		/// </summary>
		public void UpdateDuringUpload(Rev2UploadLocation rev2Loc, SqlCeTransaction transaction)
		{
			Dictionary<string, object> dicParameters = new Dictionary<string, object>();
			// A byte's GetHashCode returns its numeric value, so the status is stored as that int.
			dicParameters.Add("Status", ((byte)rev2Loc.UploadStatus).GetHashCode());
			dicParameters.Add("StartUploadTS", TryGetValueForSql(rev2Loc.StartUploadTS));
			dicParameters.Add("FinishUploadTS", TryGetValueForSql(rev2Loc.FinishUploadTS));

			SqlQueryPart condition = new SqlQueryPart("RevisionId = @RevisionId and LocationId = @LocationId");
			condition.AddParameter("RevisionId", rev2Loc.RevisionId);
			condition.AddParameter("LocationId", rev2Loc.LocationId);

			Update(condition, dicParameters, transaction);
		}

		/// <summary>
		/// Turns every InProgress or Delayed row into Canceled, so no row keeps an in-flight
		/// status.
		/// </summary>
		public void ResetUploadStatuses()
		{
			SqlQueryPart oWhere = new SqlQueryPart("Status in (@InProgress, @Delayed)");
			oWhere.AddParameter("InProgress", UploadStatus.InProgress);
			oWhere.AddParameter("Delayed", UploadStatus.Delayed);

			Dictionary<string, object> properties = new Dictionary<string, object>();
			properties.Add("Status", (int)UploadStatus.Canceled);

			ExecuteInTransaction(delegate (SqlCeTransaction transaction)
			{
				Update(oWhere, properties, transaction);
			});
		}

		/// <summary>
		/// Sets Online to 0 for the listed revisions at one location and returns the number of rows
		/// updated. A null or empty list returns 0 without a query. Revision ids are formatted into
		/// the IN list as integers, while the location is passed as a parameter.
		/// </summary>
		public int MarkRevisionsAsOffline(int locationId, List<LocalRevisionInfo> revisions)
		{
			if (revisions == null || revisions.Count == 0)
				return 0;

			string[] revisionIds = new string[revisions.Count];
			for (int i = 0; i < revisions.Count; i++)
				revisionIds[i] = revisions[i].Id.ToString();

			SqlQueryPart oWhere = new SqlQueryPart(string.Format("LocationId = @LocationId and RevisionId in ({0})", string.Join(", ", revisionIds)));
			oWhere.AddParameter("LocationId", locationId);

			Dictionary<string, object> properties = new Dictionary<string, object>();
			properties.Add("Online", 0);

			int iUpdatedCount = 0;
			ExecuteInTransaction(delegate (SqlCeTransaction transaction)
			{
				iUpdatedCount = Update(oWhere, properties, transaction);
			});

			return iUpdatedCount;
		}
	}



}

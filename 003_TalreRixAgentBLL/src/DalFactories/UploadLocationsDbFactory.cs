/*
 * Reads and maintains upload locations stored in an UploadLocations table, caching the active ones
 * in a dictionary keyed by Id. The cache is filled on first read by
 * GetUploadLocations(transaction) through SelectAll, which returns only Active rows, and Save and
 * RemoveOrBlock drop it so the next read reloads. RemoveOrBlock deletes a location outright when
 * no Revision2UploadLocations row refers to it; otherwise it marks the location's pending uploads
 * Skipped and sets the location Disabled with its parameters cleared.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;
using TalreRix.AgentBLL.DAL;
using TalreRix.AgentBLL.DAL.Factories;
using TalreRix.SharedLocalBLL;
using TalreRix.SharedLocalBLL.DAL;

using TalreRix.SharedLocalBLL.Downloading;

namespace TalreRix.AgentBLL.DalFactories
{
    public class UploadLocationsDbFactory : BaseDbFactory
    {
        /// <summary>
        /// Null means not loaded yet; callers receive this same dictionary instance, so changes
        /// they make to it stay in the cache.
        /// </summary>
        private Dictionary<int, BaseUploadStorage> _UploadLocations=null;

        #region Get upload location list
        /// <summary>
        /// Returns the Id of the first Azure location in dictionary order, or -1 when there is
        /// none.
        /// </summary>
        public int GetGalviRenLocationId()
        {
            Dictionary<int, BaseUploadStorage> locations = GetUploadLocations();
            if (locations != null)
            {
                foreach (BaseUploadStorage location in locations.Values)
                {
                    if (location.Type == UploadStorageType.Azure) {
                        return location.Id;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns the cache directly when loaded; otherwise loads it in a new transaction, falling
        /// back to an empty dictionary if the delegate left dict null.
        /// </summary>
        public Dictionary<int, BaseUploadStorage> GetUploadLocations()
        {
            if (_UploadLocations != null)
            {
                return _UploadLocations;
            }
            Dictionary<int, BaseUploadStorage> dict = null;
            ExecuteInTransaction(delegate(SqlCeTransaction transaction)
            {
                dict = GetUploadLocations(transaction);
            });
            if (dict == null)
                return new Dictionary<int, BaseUploadStorage>();
            return dict;

        }

        /// <summary>
        /// Returns null for an Id that is unknown or belongs to a location that is not Active.
        /// </summary>
        public BaseUploadStorage GetUploadLocationById(int locationId)
        {
            Dictionary<int, BaseUploadStorage> locations = GetUploadLocations();
            if (locations != null)
            {
                BaseUploadStorage result;
                if (locations.TryGetValue(locationId, out result))
                {
                    return result;
                }
            }
            return null;
        }


        /// <summary>
        /// Builds the cache on first use inside the caller's transaction, creating each storage
        /// object from its row with BaseUploadStorage.CreateFrom.
        /// </summary>
        public Dictionary<int, BaseUploadStorage> GetUploadLocations(SqlCeTransaction transaction)
        {
            if (_UploadLocations == null)
            {
                _UploadLocations = new Dictionary<int, BaseUploadStorage>();
                List<UploadLocationInfo> infos = SelectAll(transaction);
                BaseUploadStorage location;
                foreach (UploadLocationInfo info in infos)
                {
                    location = BaseUploadStorage.CreateFrom(info);
                    _UploadLocations.Add(info.Id, location);
                }
            }
            return _UploadLocations;
        }

        #endregion

        #region Constructor

        public UploadLocationsDbFactory(SyncCeEngine connection)
            : base(connection)
        {
        }

        #endregion

        #region BaseDbFactory Members

        protected override string TableName
        {
            get { return "UploadLocations"; }
        }
        #endregion

        /// <summary>
        /// Clears the cache before changing rows so the next read reflects the removal or block.
        /// </summary>
        public void RemoveOrBlock(int locationId)
        {
            _UploadLocations = null;
            ExecuteInTransaction(delegate(SqlCeTransaction transaction)
            {
                //delete links schedules
                SqlQueryPart deleteScheduleLinks = new SqlQueryPart(@"
DELETE [Schedule2UploadLocations]
WHERE
	LocationId = @LocationId");
                deleteScheduleLinks.AddParameter("LocationId", locationId);
                // Schedule links are removed whether the location ends up deleted or blocked.
                TryExecuteNonQuery(transaction, deleteScheduleLinks);

                //delete location if unused
                SqlQueryPart deleteLocation = new SqlQueryPart("Id = @LocationId");
                deleteLocation.AddParameter("LocationId", locationId);
                // The check runs in the same transaction, after the links are gone; any
                // Revision2UploadLocations row, whatever its status, counts as use.
                bool UploadsExists = IsThereUploadsForLocation(locationId, transaction);
                if (!UploadsExists)
                {
                    Delete(deleteLocation, transaction);
                    return;
                }

                //location used somewhere. skip its pending uploads
                SqlQueryPart deleteUploads = new SqlQueryPart(@"
UPDATE Revision2UploadLocations
SET
	Status = @StatusSkipped
WHERE
	LocationId = @LocationId AND
	Status not in (@StatusSkipped, @StatusCompleted)
");
                deleteUploads.AddParameter("StatusSkipped", UploadStatus.Skipped);
                deleteUploads.AddParameter("StatusCompleted", UploadStatus.Completed);
                deleteUploads.AddParameter("LocationId", locationId);
                // Only uploads not already Skipped or Completed become Skipped, so completed
                // upload records remain.
                TryExecuteNonQuery(transaction, deleteUploads);

                //block the location
                var dictionary = new Dictionary<string, object>();
                // The row is kept but set Disabled as an integer and its Parameters emptied, so
                // SelectAll no longer returns it.
                dictionary.Add("Status", Convert.ToInt32(UploadLocationStatus.Disabled));
                dictionary.Add("Parameters", string.Empty);
                Update(deleteLocation, dictionary, transaction);
            });
        }

        /// <summary>
        /// True as soon as one Revision2UploadLocations row names the location.
        /// </summary>
        private bool IsThereUploadsForLocation(int locationId, SqlCeTransaction transaction)
        {
            string sCheckLinks = String.Format(
                @"
SELECT TOP 1 Id
FROM Revision2UploadLocations
WHERE
	LocationId = {0}
", locationId);
            bool isUsed = false;
            using (IDbCommand cmd = CreateCommand(transaction, sCheckLinks))
            {
                using (IDataReader reader = TryExecuteReader(cmd))
                {
                    isUsed = reader.Read();
                }
            }
            return isUsed;
        }

        /// <summary>
        /// Fills only parameters related to the upload location
        /// </summary>
        /// <param name="dataReader"></param>
        /// <returns></returns>
        public static UploadLocationInfo FillLocationFromReader(IDataReader dataReader)
        {
            // Reads the aliased columns LocationParameters, LocationType and LocationId that
            // SelectAll's query produces, so any reader passed in needs those names; the type is
            // read as a byte.
            string sLocationXml = Convert.ToString(dataReader["LocationParameters"]);
            UploadStorageType type = (UploadStorageType) Convert.ToByte(dataReader["LocationType"]);
            int locationId = Convert.ToInt32(dataReader["LocationId"]);
            UploadLocationInfo loc = new UploadLocationInfo
            {
                Id = locationId,
                Type = type,
                XmlParameters = sLocationXml
            };
            return loc;
        }

        /// <summary>
        /// Returns only rows whose Status is Active, using the caller's transaction.
        /// </summary>
        public List<UploadLocationInfo> SelectAll(SqlCeTransaction transaction)
        {
            var locations = new List<UploadLocationInfo>();
            const string sSelectLocations=@"
select
	Id as LocationId,
	Type as LocationType,
	Parameters as LocationParameters
from UploadLocations
where
	Status = @Status
";

            SqlQueryPart oQuery = new SqlQueryPart(sSelectLocations);
            oQuery.AddParameter("Status", CommonStatus.Active);

            using (IDbCommand cmd = CreateCommand(transaction, oQuery.Text ))
            {
                oQuery.ApplyParametersToCmd(cmd);
                using (IDataReader reader = TryExecuteReader(cmd))
                {
                    while (reader.Read()) {
                        var info = FillLocationFromReader(reader);
                        locations.Add(info);
                    }
                }
            }
            return locations;
        }
       
        /// <summary>
        /// Runs the transactional overload in a transaction of its own.
        /// </summary>
        public List<UploadLocationInfo> SelectAll()
        {
            List<UploadLocationInfo> list = null;

            ExecuteInTransaction(delegate(SqlCeTransaction transaction)
            {
                list = SelectAll(transaction);
            });
            return list;
        }

        /// <summary>
        /// An Id of zero or less means a new row: it is inserted as Active with the server's
        /// getdate() as DateCreated; an existing row has only Parameters updated, leaving Type and
        /// Status unchanged.
        /// </summary>
        public void Save(UploadLocationInfo info)
        {
            _UploadLocations = null;
            SqlQueryPart oQuery;
            if (info.Id <= 0)
            {
                //insert
                oQuery = new SqlQueryPart(@"
INSERT UploadLocations
	(DateCreated, Status, Type, Parameters)
VALUES
	(getdate(), @Status, @Type, @XmlParameters)
");
                oQuery.AddParameter("Status", CommonStatus.Active);
                oQuery.AddParameter("Type", info.Type);
                oQuery.AddParameter("XmlParameters", info.XmlParameters);
            }
            else
            {
                oQuery = new SqlQueryPart(@"
UPDATE UploadLocations
SET
	Parameters = @XmlParameters
WHERE Id = @Id
");
				oQuery.AddParameter("XmlParameters", info.XmlParameters);
                oQuery.AddParameter("Id", info.Id);
            }          

            ExecuteInTransaction(delegate(SqlCeTransaction transaction)
            {
                using (IDbCommand cmd = CreateCommand(transaction, oQuery.Text))
                {
                    oQuery.ApplyParametersToCmd(cmd);
                    TryExecuteNonQuery(cmd);
                    // Only the insert path reads the identity back, so a location saved with Id 0
                    // comes out carrying its new Id.
                    if (info.Id <= 0)
                    {
                        cmd.CommandText = "SELECT @@IDENTITY";
                        info.Id = Convert.ToInt32(TryExecuteScalar(cmd));
                    }
                }
            });
        }
    }
}

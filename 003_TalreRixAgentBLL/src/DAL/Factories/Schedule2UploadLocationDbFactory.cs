/*
 * Reads and writes the links between a schedule group and upload locations, stored in the
 * Schedule2UploadLocations table. SelectForSchedule joins enabled upload locations with the
 * group's link rows and turns each row into a link object through ReadSchedule2Loc.
 * SetParametersForSchedule rewrites a group's links inside the caller's transaction: it deletes
 * every existing row for the group, then calls InsertLink for each enabled link.
 */
namespace TalreRix.AgentBLL.DAL.Factories
{
    using TalreRix.AgentBLL.DAL;
    using TalreRix.AgentBLL.DalFactories;
    using TalreRix.SharedLocalBLL.DAL;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlServerCe;

    public class Schedule2UploadLocationDbFactory : BaseDbFactory
    {
        public Schedule2UploadLocationDbFactory(SyncCeEngine connection) : base(connection)
        {
        }

        protected override string TableName
        {
            get
            {
                return "Schedule2UploadLocations";
            }
        }

        public List<Schedule2UploadLocationInfo> SelectForSchedule(int groupId, bool onlyConfigured)
        {
            // INNER returns only locations that have a link row for this group; LEFT returns every
            // enabled location, with LinkParameters null where no link exists.
            string joinType = onlyConfigured ? "INNER" : "LEFT";
            // The group filter sits in the ON clause rather than WHERE, so a LEFT join still keeps
            // locations without a link; WHERE keeps only locations whose status is Enabled.
            string sSql = string.Format("\r\nSELECT\r\n\tl.Id as LocationId,\r\n\tl.Status as LocationStatus,\r\n\tl.Type as LocationType,\r\n\tl.Parameters as LocationParameters,\r\n\tsch2l.Parameters as LinkParameters\r\nfrom UploadLocations l\r\n{0} join Schedule2UploadLocations sch2l on sch2l.LocationId = l.Id and sch2l.GroupId = {1}\r\nwhere l.Status={2}\r\n", joinType, groupId, Convert.ToInt32(UploadLocationStatus.Enabled));
            List<Schedule2UploadLocationInfo> res = new List<Schedule2UploadLocationInfo>();
            this.ExecuteInTransaction(delegate (SqlCeTransaction transaction) {
                using (IDbCommand command = base.CreateCommand(transaction, sSql))
                {
                    using (IDataReader dataReader = base.TryExecuteReader(command))
                    {
                        while (dataReader.Read())
                        {
                            Schedule2UploadLocationInfo info = ReadSchedule2Loc(dataReader);
                            // The query does not select GroupId, and unlinked rows have none, so
                            // it is set from the argument.
                            info.GroupId = groupId;
                            res.Add(info);
                        }
                    }
                }
            });
            return res;
        }

        /// <summary>
        /// Expects the location columns read by UploadLocationsDbFactory.FillLocationFromReader
        /// plus LinkParameters. A DBNull LinkParameters means no link row, giving Status Disabled
        /// and null XmlParameters; any other value gives Enabled. For example, location 5 with no
        /// link in a LEFT join comes back Disabled.
        /// </summary>
        public static Schedule2UploadLocationInfo ReadSchedule2Loc(IDataReader oDataReader)
        {
            UploadLocationInfo locationInfo = UploadLocationsDbFactory.FillLocationFromReader(oDataReader);
            object v = oDataReader["LinkParameters"];
            Schedule2UploadLocationInfo info = new Schedule2UploadLocationInfo {
                Status = (v is DBNull) ? CommonStatus.Disabled : CommonStatus.Enabled,
                XmlParameters = (v is DBNull) ? null : ((string) v),
                LocationId = locationInfo.Id,
                StorageInfo = locationInfo
            };
            return info;
        }

        public List<Schedule2UploadLocationInfo> SelectForServer(int serverId)
        {
            List<Schedule2UploadLocationInfo> locations = new List<Schedule2UploadLocationInfo>();
            return locations;
        }

        /// <summary>
        /// Delete-then-insert, so a null or empty list simply clears the group's links. Only
        /// Enabled links are written, which drops the Disabled entries ReadSchedule2Loc makes for
        /// unlinked locations. GroupId is overwritten on the caller's link objects.
        /// </summary>
        public void SetParametersForSchedule(int groupId, IList<Schedule2UploadLocationInfo> links, SqlCeTransaction transaction)
        {
            string sQueryText = string.Format("DELETE Schedule2UploadLocations WHERE GroupId = {0}", groupId);
            base.TryExecuteNonQuery(transaction, sQueryText);
            if ((links != null) && (links.Count != 0))
            {
                foreach (Schedule2UploadLocationInfo link in links)
                {
                    if (link.Status == CommonStatus.Enabled)
                    {
                        link.GroupId = groupId;
                        this.InsertLink(link, transaction);
                    }
                }
            }
        }

        private void InsertLink(Schedule2UploadLocationInfo link, SqlCeTransaction transaction)
        {
            // DateCreated comes from getdate() and Status is always 1; the other values are bound
            // as parameters.
            string sQueryText = "\r\nINSERT Schedule2UploadLocations\r\n(\r\n\t[DateCreated],\r\n\t[Status],\r\n\t[GroupId],\r\n\t[LocationId],\r\n\t[Parameters]\r\n)\r\nVALUES\r\n(\r\n\tgetdate(),\r\n\t1,\r\n\t@GroupId,\r\n\t@LocationId,\r\n\t@XmlParameters\r\n)\r\n";
            using (IDbCommand command = base.CreateCommand(transaction, sQueryText))
            {
                base.AddParameterWithValue(command, "GroupId", link.GroupId);
                base.AddParameterWithValue(command, "LocationId", link.LocationId);
                base.AddParameterWithValue(command, "XmlParameters", link.XmlParameters);
                base.TryExecuteNonQuery(command);
            }
        }
    }
}

/*
 * Reports on and retires the revisions a schedule group made: it totals the size of the group's
 * online revisions, lists the distinct file names they belong to, and switches them offline. All
 * three methods pick rows by the same rule, Maker equal to the group id and Online = 1, so after
 * MarkScheduleCreatedFilesAsOffline the other two return 0 and an empty list until the group makes
 * new online revisions. Each call opens its own transaction on the engine taken from the settings,
 * so the three calls are not atomic together.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using TalreRix.AgentBLL.DAL;
using TalreRix.AgentBLL.DAL.Factories;
using TalreRix.SharedLocalBLL;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.StorageSharedTypes;

namespace TalreRix.AgentBLL.DalFactories
{
    public class ScheduleFilesDeletion
    {
        public ScheduleFilesDeletion(SettingsStorage settings)
        {
            _Settings = settings;
            Engine = _Settings.Engine;
        }

        private readonly SettingsStorage _Settings;
        private readonly SyncCeEngine Engine;

        public long GetSumSizeForSchedule(int scheduleGroupId)
        {
            // Stays 0 when the group has no online revisions: SUM over no rows gives NULL, and the
            // null check below leaves this value untouched.
            var iValue = 0L;
            
            var sSql = @"
select SUM(r.RevisionSize) as SumSize
from Revisions r
where r.Maker = @GroupId and r.Online = 1
";            
            Engine.ExecuteInTransaction(transaction =>
            {
                using (var cmd = Engine.CreateCommand(transaction, sSql))
                {
                    Engine.AddParameterWithValue(cmd, "GroupId", scheduleGroupId);
                    using (var reader = Engine.TryExecuteReader(cmd))
                    {
                        if (reader.Read())
                        {
                            var value = BaseDbFactory.ReadNullableInt64(reader["SumSize"]);
                            if (value.HasValue)
                            {
                                iValue = value.Value;
                            }
                        }    
                    }
                }
            });
            return iValue;
        }

        public IList<string> GetFilesCreatedBySchedule(int scheduleGroupId)
        {
            var fileNames = new List<string>();

            // distinct keeps one name per file, so a file with three online revisions from the
            // group is listed once.
            var sSql = @"
select distinct f.FileName
from Revisions r
inner join Files f on f.Id = r.FileId
where r.Maker = @GroupId and r.Online = 1
";

            Engine.ExecuteInTransaction(transaction =>
            {
                using (var cmd = Engine.CreateCommand(transaction, sSql))
                {
                    Engine.AddParameterWithValue(cmd, "GroupId", scheduleGroupId);
                    using (var reader = Engine.TryExecuteReader(cmd))
                    {
                        while (reader.Read())
                        {
                            string fileName = Convert.ToString(reader["FileName"]);
                            fileNames.Add(fileName);
                        }
                    }
                }
            });
            return fileNames;
        }

        public void MarkScheduleCreatedFilesAsOffline(int groupId)
        {
            Engine.ExecuteInTransaction(transaction =>
            {
                // Selects the same rows the size and file queries read, so what they counted is
                // what goes offline.
                var condition = new SqlQueryPart("Maker = @GroupId and Online = 1");
                condition.AddParameter("GroupId", groupId);

                var updateValues = new Dictionary<string, object>();
                updateValues.Add("Online", 0);
                
                _Settings.Revisions.Update(condition, updateValues, transaction);
            });
        }
    }
}

/*
 * Finds the next backup run for one SQL Server instance. Only the first schedule stored for the
 * instance is used, and only while it is Active; its server and databases are loaded, and
 * SchedulerTaskCreator turns the schedule into the first start time not earlier than now. Any
 * exception along the way goes to the error manager and yields null, which is the same result as
 * having no active schedule.
 */
using System;

using TalreRix.AgentBLL.DAL;
using TalreRix.SharedLocalBLL.DAL;
using ScheduleStatus = TalreRix.SharedLocalBLL.DAL.CommonStatus;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.AgentBLL.Scheduling;

namespace TalreRix.AgentBLL.BackupDB
{
    class ScheduleFinder
    {
        private readonly SettingsStorage _SettingsStorage;
        private readonly IErrorManager _ErrorManger;

        public ScheduleFinder(SettingsStorage settings, IErrorManager errorManager)
        {
            _SettingsStorage = settings;
            _ErrorManger = errorManager;
        }

        internal ScheduledTask FindSchedule(int instanceId)
        {
            try
            {
                _ErrorManger.Log("Looking for database backup tasks...");

                var scheduleInfoList = _SettingsStorage.Schedules.SelectFor(instanceId);
                if (scheduleInfoList == null || scheduleInfoList.Count == 0)
                    return null;

                var scheduleInfo = scheduleInfoList[0];
                if (scheduleInfo.Status != ScheduleStatus.Active)
                    return null;

                // The server is looked up by the schedule's own InstanceId, not by the instanceId
                // argument.
                var sqlInstance = _SettingsStorage.SqlServers.GetSqlServerWithId(scheduleInfo.InstanceId);
                var databases = _SettingsStorage.Databases.SelectFor(sqlInstance, true);
                var scheduler = new SchedulerTaskCreator(sqlInstance, databases, scheduleInfo);
                var result = scheduler.GetTask();
                _ErrorManger.Log("{2} databases will be backed up at {1} on the {0} server.", result.SqlInstance.Name, result.StartTime.ToUniversalTime(), result.Databases.Count);
                return result;
            }
            catch (Exception ex)
            {
                _ErrorManger.AddError(ex);
                return null;
            }
        }
    }
}

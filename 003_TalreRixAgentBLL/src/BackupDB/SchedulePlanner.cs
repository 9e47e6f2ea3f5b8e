/*
 * Works out the next scheduled backup task for one schedule group. On first use, or when a reread
 * is asked for, it builds a NextRunPlanner from stored settings; otherwise it reuses the cached
 * one. Every call runs under one static lock. Any failure goes to the error manager and the call
 * returns null.
 */
using System;
using System.Collections.Generic;
using TalreRix.AgentBLL.DAL;
using TalreRix.AgentBLL.Scheduling;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.SharedLocalBLL.DAL;

namespace TalreRix.AgentBLL.BackupDB
{
    class SchedulePlanner : ISchedulePlanner
    {
        /// <summary>
        /// This lock is static, so FindNextTask calls on all instances wait for each other,
        /// whatever their group.
        /// </summary>
        private static readonly object _syncRoot = new object();
        private readonly SettingsStorage _SettingsStorage;
        private readonly IErrorManager _ErrorManger;
        private readonly int _GroupId;
        private NextRunPlanner _Planner;

public SchedulePlanner(int groupId, SettingsStorage settings, IErrorManager errorManager)
	{
	        _SettingsStorage = settings;
        	_ErrorManger = errorManager;
        	_GroupId = groupId;
	}

public ScheduledTask FindNextTask(DateTime fromDate, bool reread)
	{
            lock (_syncRoot)
            {
            try
            {
                bool createFullBackup;
                if (_Planner == null || reread)
                {
                    var scheduleGroup = _SettingsStorage.Schedules.SelectScheduleGroupById(_GroupId);
                    // If the group is missing, or its first schedule is not On, the cached planner
                    // is dropped, so the next call reads the settings again.
                    if (scheduleGroup == null) { _Planner = null; return null; }
                    // If the schedule array is empty, this throws and ends in the catch below,
                    // which returns null.
                    var schedule = scheduleGroup.Schedules[0];
                    if (schedule.Status != CommonStatus.On) { _Planner = null; return null; }
                    var sqlInstance = _SettingsStorage.SqlServers.GetSqlServerWithId(schedule.InstanceId);
                    var databases = _SettingsStorage.Schedules.GetDatabasesByScheduleId(scheduleGroup.Id);
                    // A full backup is asked for only when every database still has
                    // NextRevMustBeFull set, or when there are no databases; one database with it
                    // cleared turns the request off.
                    createFullBackup = true;
                    foreach (var database in databases)
                    {
                        if (database.NextRevMustBeFull == false)
                        {
                            createFullBackup = false;
                            break;
                        }
                    }
                    var list = new List<DatabaseToScheduleInfo>();
                    foreach (var database in databases)
                    {
                        list.Add(database);
                    }
                    _Planner = new NextRunPlanner(sqlInstance, list, scheduleGroup.Schedules);
                }
                else
                {
                    // When the cached planner is reused, no full backup is forced, so every
                    // schedule in the group competes for the earliest time.
                    createFullBackup = false;
                }

                var taskNext = _Planner.GetTask(fromDate, createFullBackup);
                // The placeholders are out of order in the text: count first, then the UTC start
                // time, then the server name.
                _ErrorManger.Log("{2} databases will be backed up on {1} on the {0} server.", taskNext.SqlInstance.Name, taskNext.StartTime.ToUniversalTime(), taskNext.Databases.Count);
                return taskNext;
            }
            catch (Exception ex)
            {
                _ErrorManger.AddError(ex);
                return null;
            }
            }
	}

    }
}

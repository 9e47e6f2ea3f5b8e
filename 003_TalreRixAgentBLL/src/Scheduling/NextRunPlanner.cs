/*
 * Computes when a schedule group should next run and returns the matching prebuilt task. In the
 * constructor, schedules are sorted by backup type and each one's time template is parsed once.
 * After sorting, the first schedule is the main one, and the others are timed relative to it. A
 * time that falls in the hour daylight saving starts is shifted by the daylight-saving change.
 */
using System;
using System.Collections.Generic;
using TalreRix.AgentBLL.BackupDB;
using TalreRix.SharedLocalBLL.DAL;

namespace TalreRix.AgentBLL.Scheduling
{
    public class NextRunPlanner
    {
        private const int I_MAIN_SUBTASK_INDEX = 0;
        private readonly ScheduledTask[] _TaskPototype;
        private readonly ScheduleTime[] _ScheduleTimeTemplate;
        /// <summary>
        /// Taken for DateTime.Today's year when the planner is built, so Correct only adjusts times
        /// on that year's start date.
        /// </summary>
        private readonly System.Globalization.DaylightTime _DaylightTime;

        public NextRunPlanner(SqlServerInfo sqlInstance, List<DatabaseToScheduleInfo> databases, ScheduleInfo[] schedules)
            : this(sqlInstance, databases, schedules, TimeZone.CurrentTimeZone)
        {
        }

    public NextRunPlanner(SqlServerInfo sqlInstance, List<DatabaseToScheduleInfo> databases, ScheduleInfo[] schedules, TimeZone timeZone)
	{
            _ScheduleTimeTemplate = new ScheduleTime[schedules.Length];
            _TaskPototype = new ScheduledTask[schedules.Length];
            // This sorts the caller's array in place, and Array.Sort gives no fixed order to
            // schedules with equal backup types.
            Array.Sort(schedules, SortSchedules);
            for (int i = 0; i < schedules.Length; i++)
            {
                _ScheduleTimeTemplate[i] = ScheduleTime.LoadFromXml(schedules[i].Schedule);
                _TaskPototype[i] = new ScheduledTask(schedules[i], sqlInstance, databases);
            }
            _DaylightTime = timeZone.GetDaylightChanges(DateTime.Today.Year);
	}

        private int SortSchedules(ScheduleInfo x1, ScheduleInfo x2)
        {
            return x1.BackupType.CompareTo(x2.BackupType);
        }

        public ScheduledTask GetTask(DateTime currentTime, bool createFullBackup)
        {
            int taskIndex = I_MAIN_SUBTASK_INDEX;
            var mainTemplate = _ScheduleTimeTemplate[taskIndex];
            var nextRunTime = mainTemplate.GetNextTimeForExecute(currentTime);
            nextRunTime = Correct(_DaylightTime, nextRunTime);
            // A full-backup request uses only the main schedule and ignores the others.
            if (!createFullBackup)
            {
                for (int i = taskIndex + 1; i < _ScheduleTimeTemplate.Length; i++)
                {
                    var nextTime = _ScheduleTimeTemplate[i].GetNextTimeForExecute(currentTime, mainTemplate);
                    nextTime = Correct(_DaylightTime, nextTime);
                    // Another schedule wins only when it is strictly earlier, so on a tie the
                    // lower index, and the main schedule first of all, is kept.
                    if (nextTime < nextRunTime)
                    {
                        nextRunTime = nextTime;
                        taskIndex = i;
                    }
                }
            }
            // The same task object is returned for a given index on every call, with its start
            // time overwritten each time.
            _TaskPototype[taskIndex].SetStartTime(nextRunTime);
            return _TaskPototype[taskIndex];
        }

        /// <summary>
        /// For example, if daylight saving starts at 02:00 with a one-hour change, 02:30:15 on that
        /// day becomes 02:30:00 and then 03:30:00. Times in any other hour come back unchanged.
        /// </summary>
        private DateTime Correct(System.Globalization.DaylightTime daylightTime, DateTime verifiedTime)
        {
            DateTime startTime = daylightTime.Start;
            if (startTime.Year == verifiedTime.Year
                && startTime.Month == verifiedTime.Month
                && startTime.Day == verifiedTime.Day
                && startTime.Hour == verifiedTime.Hour)
            {
                verifiedTime = new DateTime(verifiedTime.Year, verifiedTime.Month, verifiedTime.Day, verifiedTime.Hour,
                    verifiedTime.Minute, 0);
                verifiedTime = verifiedTime.Add(daylightTime.Delta);
            }
            return verifiedTime;
        }
    }
}

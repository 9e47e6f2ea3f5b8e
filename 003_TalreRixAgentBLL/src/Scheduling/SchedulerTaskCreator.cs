/*
 * Turns a schedule's list of daily execution times into successive concrete start times. The
 * constructor loads the times from the schedule's XML and queues one entry per time for the given
 * day. GetNextTask takes the front entry, queues the same time one day later and stamps the start
 * time on the single ScheduledTask built in the constructor, so every call returns that same
 * object with its start time overwritten. The second constructor switches to test mode and takes
 * the day and the time zone from the caller.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using TalreRix.SharedLocalBLL.DAL;
using TalreRix.AgentBLL.BackupDB;

namespace TalreRix.AgentBLL.Scheduling
{
    public class SchedulerTaskCreator
    {
        private readonly SqlServersInfo _SqlInstance;
        private readonly List<DatabaseInfo> _Databases;
        private readonly ScheduleInfo _ScheduleInfo;
        private readonly TimeSpan _OneDay;
        /// <summary>
        /// Holds one entry per daily execution time. The count never changes, because each dequeue
        /// is paired with an enqueue for the next day; an empty time list makes Dequeue throw
        /// InvalidOperationException.
        /// </summary>
        private Queue<TaskTime> _TodayTasks;
        private ScheduledTask _TaskPototype;
        private TimeZone _TimeZone;
        public DateTime _SleepTime { get; private set; }
        private bool TestMode;

        public SchedulerTaskCreator(SqlServersInfo sqlInstance, List<DatabaseInfo> databases, ScheduleInfo scheduleInfo)
        {
            _SqlInstance = sqlInstance;
            _Databases = databases;
            _ScheduleInfo = scheduleInfo;
            _OneDay = new TimeSpan(1, 0, 0, 0);
            _TaskPototype = new ScheduledTask(scheduleInfo, sqlInstance, databases);
            _TodayTasks = new Queue<TaskTime>();
            CreateScheduler(DateTime.Today);
        }

        public SchedulerTaskCreator(SqlServersInfo sqlInstance, List<DatabaseInfo> databases, ScheduleInfo scheduleInfo, DateTime TodayDate, TimeZone timeZone)
        {
            TestMode = true;
            _SqlInstance = sqlInstance;
            _Databases = databases;
            _ScheduleInfo = scheduleInfo;
            _OneDay = new TimeSpan(1, 0, 0, 0);
            _TaskPototype = new ScheduledTask(scheduleInfo, sqlInstance, databases);
            _TodayTasks = new Queue<TaskTime>();
            _TimeZone = timeZone;
            CreateScheduler(TodayDate);
        }

        void CreateScheduler(DateTime TodayDate)
        {
            var schedule = ScheduleTime.LoadFromXml(_ScheduleInfo.Schedule);
            var executionTimesForDay = schedule.GetExecutionTimesForDay();

            
            DaylightTime daylightTime;
            if (!TestMode)
            {
                var timeZone = TimeZone.CurrentTimeZone;
                daylightTime = timeZone.GetDaylightChanges(TodayDate.Year);
            }
            else
            {
                daylightTime = _TimeZone.GetDaylightChanges(0);
            }
            foreach (var time in executionTimesForDay)
            {
                // Each execution time's ticks are added to TodayDate, so an offset of 2:30 gives
                // 02:30 on that day.
                var nextTime = TodayDate.AddTicks(time.Ticks);

                var CurrentTaskTime = Correct(daylightTime, nextTime);
                _TodayTasks.Enqueue(new TaskTime(CurrentTaskTime, nextTime));
            }
        }

        ScheduledTask GetTask(DateTime taskStartTime)
        {
            _TaskPototype.SetStartTime(taskStartTime);
            return _TaskPototype;
        }

        public ScheduledTask GetTask()
        {
            // Entries are taken in queue order until one starts at or after now, so times that
            // have already passed today roll forward to tomorrow.
            var nowTime = DateTime.Now;
            ScheduledTask result;
            do
            {
                result = GetNextTask();
            } while (!(result.StartTime >= nowTime));
            return result;
        }

        public ScheduledTask GetNextTask()
        {
            var todayTask = _TodayTasks.Dequeue();
            // The next day is built from the uncorrected time, so a daylight-saving shift applied
            // to one day's start does not carry into the following days.
            var tomorrowTime = GetTomorrowTime(todayTask.NextTaskTime);
            _TodayTasks.Enqueue(tomorrowTime);
            return GetTask(todayTask.CurrentTaskTime);
        }

        /// <summary>
        /// When the time falls in the month, day and hour where daylight saving starts (the year is
        /// not compared), it is moved up to the next full hour and then by Delta minus one hour.
        /// With a 2:00 start and a one-hour Delta, 2:30 becomes 3:00.
        /// </summary>
        private DateTime Correct(DaylightTime daylightTime, DateTime verifiedTime)
        {
            var summerTimeStart = daylightTime.Start;
            if (summerTimeStart.Month == verifiedTime.Month && summerTimeStart.Day == verifiedTime.Day && summerTimeStart.Hour == verifiedTime.Hour)
            {
                verifiedTime = verifiedTime.AddSeconds(60 - verifiedTime.Second);
                verifiedTime = verifiedTime.AddMinutes(60 - verifiedTime.Minute);
                verifiedTime = verifiedTime.Add(daylightTime.Delta - new TimeSpan(1, 0, 0));
            }
            return verifiedTime;
        }

        private TaskTime GetTomorrowTime(DateTime taskTime)
        {
            var tomorrow = taskTime.AddDays(1);
            if (!TestMode)
            {
                var timeZone = TimeZone.CurrentTimeZone;
                var daylightTime = timeZone.GetDaylightChanges(tomorrow.Year);

                var nextTaskTime = Correct(daylightTime, tomorrow);
                return new TaskTime(nextTaskTime, taskTime.AddDays(1));
            }
            
                var daylightTime2 = _TimeZone.GetDaylightChanges(0);
                var nextTaskTime2 = Correct(daylightTime2, tomorrow);
                return new TaskTime(nextTaskTime2, taskTime.AddDays(1));
            
        }

        /// <summary>
        /// CurrentTaskTime is the daylight-corrected start that is handed out; NextTaskTime is the
        /// uncorrected time from which the next day's entry is built.
        /// </summary>
        class TaskTime
        {
            public readonly DateTime CurrentTaskTime;
            public readonly DateTime NextTaskTime;
            public TaskTime(DateTime currentTaskTime, DateTime nextTaskTime)
            {
                CurrentTaskTime = currentTaskTime;
                NextTaskTime = nextTaskTime;
            }
            public TaskTime(DateTime currentTaskTime)
            {
                CurrentTaskTime = currentTaskTime;
                NextTaskTime = currentTaskTime;
            }
        }
    }
}

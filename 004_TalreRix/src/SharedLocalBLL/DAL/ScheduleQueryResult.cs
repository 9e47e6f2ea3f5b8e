/*
 * Serializable service result carrying a single schedule in Schedule.
 */
using System;

namespace TalreRix.SharedLocalBLL.DAL
{
    [Serializable]
    public class ScheduleQueryResult : ServiceQueryResult
    {
        public ScheduleInfo Schedule;
    }
}

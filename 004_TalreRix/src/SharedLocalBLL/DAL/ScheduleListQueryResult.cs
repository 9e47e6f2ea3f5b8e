/*
 * Serializable service result carrying an array of schedules in Schedules.
 */
using System;

namespace TalreRix.SharedLocalBLL.DAL
{
    [Serializable]
    public class ScheduleListQueryResult : ServiceQueryResult
    {
        public ScheduleInfo[] Schedules;
    }
}

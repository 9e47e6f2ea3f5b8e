/*
 * Declares how to find the next ScheduledTask from a start date, with a reread flag.
 */
using System;
using TalreRix.SharedLocalBLL.DAL;

namespace TalreRix.AgentBLL.BackupDB
{
    internal interface ISchedulePlanner
    {
        ScheduledTask FindNextTask(DateTime fromDate, bool reread);
    }
}

/*
 * Event data that pairs an error's EventsInfo record with the name of the database it concerns,
 * both fixed at construction.
 */
using System;
using TalreRix.SharedLocalBLL.DAL;

namespace TalreRix.AgentBLL
{
    public class ErrorInfoEventArgs : EventArgs
    {
        public readonly DbFullName DbName;
        public readonly EventsInfo ErrorInfo;

        public ErrorInfoEventArgs(EventsInfo errorInfo, DbFullName dbName)
        {
            ErrorInfo = errorInfo;
            DbName = dbName;
        }
    }
}

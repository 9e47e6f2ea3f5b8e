/*
 * Links a database to a schedule group and a server, converts itself to a DatabaseInfo, and copies
 * arrays of itself member by member.
 */
using System;

namespace TalreRix.SharedLocalBLL.DAL
{
    [Serializable]
    public class DatabaseToScheduleInfo
    {
        public string DatabaseName;
        public int ScheduleGroupId;
        public int DatabaseId;
        public int SqlServerId;

        public bool NextRevMustBeFull;

        /// <summary>
        /// Maps DatabaseId to Id and SqlServerId to InstanceId. ScheduleGroupId and
        /// NextRevMustBeFull have no counterpart and are dropped, and the DatabaseInfo flags stay
        /// false.
        /// </summary>
        public DatabaseInfo ToDatabaseInfo()
        {
            return new DatabaseInfo
                       {
                           Id = DatabaseId,
                           InstanceId = SqlServerId,
                           Name = DatabaseName,
                       };
        }

        /// <summary>
        /// A null array yields null, and a null element throws NullReferenceException. Every
        /// element becomes a new object, so changing a copy leaves the source objects as they were.
        /// </summary>
        internal static DatabaseToScheduleInfo[] CreateCopy(DatabaseToScheduleInfo[] origin)
        {
            if (origin == null)
                return null;
            DatabaseToScheduleInfo[] ret = new DatabaseToScheduleInfo[origin.Length];
            for (int i = 0; i < origin.Length; i++)
            {
                ret[i] = origin[i].CreateCopy();
            }
            return ret;
        }

        /// <summary>
        /// Copies all five fields.
        /// </summary>
        private DatabaseToScheduleInfo CreateCopy()
        {
            return new DatabaseToScheduleInfo
                       {
                           DatabaseId = DatabaseId,
                           DatabaseName = DatabaseName,
                           NextRevMustBeFull = NextRevMustBeFull,
                           ScheduleGroupId = ScheduleGroupId,
                           SqlServerId = SqlServerId
                       };
        }
    }
}

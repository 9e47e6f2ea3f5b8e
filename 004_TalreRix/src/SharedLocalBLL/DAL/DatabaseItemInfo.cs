/*
 * Names a database item for restore; GetName returns the backed-up database's name when BackedUpDb
 * is set and falls back to Name otherwise.
 */
using System;

namespace TalreRix.SharedLocalBLL.DAL
{
    [Serializable]
    public class DatabaseItemInfo
    {
        public string Name;
        public DatabaseToScheduleInfo BackedUpDb;
        public int RestoringTaskId;
        public int TargetDbId;

        public string GetName()
        {
            if (BackedUpDb != null)
                return BackedUpDb.DatabaseName;

            return Name;
        }
    }

}

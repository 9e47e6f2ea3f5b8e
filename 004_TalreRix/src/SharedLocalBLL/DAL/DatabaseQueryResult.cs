/*
 * Serializable service result carrying one database's information in Db.
 */
using System;

namespace TalreRix.SharedLocalBLL.DAL
{
    [Serializable]
    public class DatabaseQueryResult : ServiceQueryResult
    {
        public DatabaseInfo Db;
    }
}

/*
 * Serializable service result carrying an array of database information records.
 */
using System;

namespace TalreRix.SharedLocalBLL.DAL
{
    [Serializable]
    public class DatabasesQueryResult : ServiceQueryResult
    {
        public DatabaseInfo[] Databases;
    }
}

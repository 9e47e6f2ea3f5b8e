/*
 * Serializable id and name pair for a database. CreateFromUmsType copies both fields from a
 * DatabaseInfoAD, which must not be null.
 */
using System;
using CloudBLL.BLL;

namespace TalreRix.SharedLocalBLL.DAL
{
    [Serializable]
    public class CloudDatabaseInfo
    {
        public int Id { get; set; }

        public string DatabaseName { get; set; }

        public static CloudDatabaseInfo CreateFromUmsType(DatabaseInfoAD umsType)
        {
            return new CloudDatabaseInfo
            {
                Id = umsType.Id,
                DatabaseName = umsType.DatabaseName
            };
        }
    }
}

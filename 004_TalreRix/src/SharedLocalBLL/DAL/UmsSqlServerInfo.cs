/*
 * Serializable SQL server entry with an id, display name, agent id and its databases, built from
 * SqlServerInfoAD records. CreateFromUmsTypeArray maps each server through CreateFromUmsType,
 * which maps each database through CloudDatabaseInfo.CreateFromUmsType.
 */
using System;
using System.Collections.Generic;
using CloudBLL.BLL;

namespace TalreRix.SharedLocalBLL.DAL
{
    [Serializable]
    public class UmsSqlServerInfo
    {
        public int Id { get; set; }

        public string DisplayName { get; set; }

        public Guid AgentId { get; set; }

        public CloudDatabaseInfo[] Databases { get; set; }

        /// <summary>
        /// Output keeps list order and count; a null list throws.
        /// </summary>
        public static UmsSqlServerInfo[] CreateFromUmsTypeArray(List<SqlServerInfoAD> umsItems)
        {
            var servers = new UmsSqlServerInfo[umsItems.Count];
            for (int i = 0; i < umsItems.Count; i++)
            {
                servers[i] = CreateFromUmsType(umsItems[i]);
            }
            return servers;
        }

        public static UmsSqlServerInfo CreateFromUmsType(SqlServerInfoAD umsType)
        {
            // Databases must not be null. An empty list gives an empty array, not null.
            var databases = new CloudDatabaseInfo[umsType.Databases.Count];
            for (int i = 0; i < databases.Length; i++)
            {
                databases[i] = CloudDatabaseInfo.CreateFromUmsType(umsType.Databases[i]);
            }

            return new UmsSqlServerInfo
            {
                Id = umsType.Id,
                DisplayName = umsType.DisplayName,
                AgentId = umsType.AgentId,
                Databases = databases
            };
        }
    }
}

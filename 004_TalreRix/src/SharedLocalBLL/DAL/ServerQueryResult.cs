/*
 * Serializable service result carrying one SQL Server instance's information.
 */
using System;

namespace TalreRix.SharedLocalBLL.DAL
{
    [Serializable]
    public class ServerQueryResult : ServiceQueryResult
    {
        public SqlServersInfo Instanse;
    }
}

/*
 * Serializable service result carrying an array of SQL Server instance records.
 */
using System;
using TalreRix.SharedLocalBLL.Workers;

namespace TalreRix.SharedLocalBLL.DAL
{
	[Serializable]
    public class ServersQueryResult : ServiceQueryResult
	{
		public SqlServersInfo[] Instanses;
	}
}

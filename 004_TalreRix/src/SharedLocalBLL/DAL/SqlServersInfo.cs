/*
 * Serializable server entry: id, name, Windows-auth flag, credentials, display name, schedule and
 * databases for backup.
 */
using System;

namespace TalreRix.SharedLocalBLL.DAL
{
	[Serializable]
	public class SqlServersInfo
	{
		public int Id;
		public string Name;
		public bool WinAuth;
		public string Login;
		public string Password;
		public string DisplayName;
		public ScheduleInfo Schedule;
		public DatabaseInfo[] BackupDatabases;
	}
}

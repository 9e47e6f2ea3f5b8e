/*
 * Bundles a schedule, a SQL Server instance and the databases to back up with a start time, and
 * builds the backup connection string from the schedule's authentication settings. The pre-backup
 * script is captured once at construction and is empty when the schedule disables it. The start
 * time defaults to DateTime.MinValue unless given, and can be set later.
 */
using System;
using System.Collections.Generic;
using TalreRix.SharedLocalBLL;
using TalreRix.SharedLocalBLL.DAL;

namespace TalreRix.AgentBLL.BackupDB
{
	public class ScheduledTask
	{
		public readonly ScheduleInfo ScheduleInfo;
		public readonly SqlServerInfo SqlInstance;
		public readonly List<DatabaseToScheduleInfo> Databases;
		public DateTime StartTime { get; private set; }
		public readonly string PreBackupScript;

		public ScheduledTask(ScheduleInfo scheduleInfo, SqlServerInfo sqlInstance, List<DatabaseToScheduleInfo> databases, DateTime startTime)
		{
			ScheduleInfo = scheduleInfo;
			SqlInstance = sqlInstance;
			Databases = databases;
			PreBackupScript = scheduleInfo.PreBackupScriptEnabled ? scheduleInfo.PreBackupScript : string.Empty;
			StartTime = startTime;
		}

		public ScheduledTask(ScheduleInfo scheduleInfo, SqlServerInfo sqlInstance, List<DatabaseToScheduleInfo> databases)
			:this(scheduleInfo, sqlInstance, databases, DateTime.MinValue)
		{
		}

		public void SetStartTime(DateTime time)
		{
			StartTime = time;
		}

		/// <returns>Backup database connection string</returns>
		public string GetConnectionString()
		{
			string connstr;
			// With WinAuth false, the schedule's backup login and password go into the string;
			// otherwise only the instance name is passed.
			if(!ScheduleInfo.WinAuth)
				connstr = ConnectionStringBuilder.GetConnectionString(SqlInstance.Name, ScheduleInfo.BackupLogin, ScheduleInfo.BackupPwd);
			else
				connstr = ConnectionStringBuilder.GetConnectionString(SqlInstance.Name);

			return connstr;
		}
	}
}

/*
 * Serializable settings that pair a backup schedule with its target databases and two flags.
 */
using System;

namespace TalreRix.SharedLocalBLL.DAL
{
	[Serializable()]
	public class RunScheduledBackupSettings
	{
		public ScheduleInfo Schedule;
		public DatabaseToScheduleInfo[] Databases;
		public bool StartNewBackupset;
		public bool ExecPreBackupScript;
	}
}

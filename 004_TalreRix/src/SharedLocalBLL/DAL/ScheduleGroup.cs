/*
 * Groups the schedules, databases and upload-location links of one backup schedule group and
 * answers questions about them. NeedToRecreateFile and NeedSkipUpload compare this group against a
 * previously stored one. GetSummary and GetScheduleSummary build display text by parsing schedule
 * XML through ScheduleTime. CreateCopy duplicates the group through each element type's own
 * CreateCopy helper.
 */
using System;
using System.Linq;
using System.Text;
using TalreRix.SharedLocalBLL.Utils;
using TalreRix.StorageSharedTypes;

namespace TalreRix.SharedLocalBLL.DAL
{
	[Serializable]
	public class ScheduleGroup
	{
		public int Id;
		public ScheduleInfo[] Schedules;
		public DatabaseToScheduleInfo[] Databases;
		public SummaryStatus Status;
		public DateTime LastRunDateUtc;
		public DateTime NextRunDateUtc;
		public Schedule2UploadLocationInfo[] UploadLocationLinks;

		public ScheduleGroup()
		{
		}

		public ScheduleGroup(int id, ScheduleInfo[] schedules, DatabaseToScheduleInfo[] databases)
		{
			this.Id = id;
			this.Schedules = schedules;
			this.Databases = databases;
		}

		/// <summary>
		/// Matches the database name case-insensitively and returns the first hit; gives null when
		/// Databases is null or nothing matches.
		/// </summary>
		public DatabaseToScheduleInfo GetDbByName(string name)
		{
			if (Databases != null)
			{
				foreach (var db in this.Databases)
				{
					if (string.Compare(db.DatabaseName, name, true) == 0)
						return db;
				}
			}
			return null;
		}

		public bool NeedToRecreateFile(ScheduleGroup existingsScheduleGroup)
		{
			// Only the first schedule of each group is compared. A null existing group or an empty
			// Schedules array on either side means a rebuild; both Schedules arrays must
			// themselves be non-null.
			var existingSch = existingsScheduleGroup == null || existingsScheduleGroup.Schedules.Length == 0 ? null : existingsScheduleGroup.Schedules[0];
			var currentSch = this.Schedules.Length == 0 ? null : this.Schedules[0];
			if (existingSch == null || currentSch == null)
				return true;
			// Можно проверить не все параметры, так как этого достаточно для традиционной политики удаления файлов и хранения резервных копий
			if (existingSch.Compress != currentSch.Compress)
				return true;
			if (existingSch.Encrypt != currentSch.Encrypt)
				return true;
			// The pass phrase matters only when the current schedule encrypts.
			if (currentSch.Encrypt && existingSch.PassPhrase != currentSch.PassPhrase)
				return true;
			// Only a switch to single-file storage forces a rebuild; switching back from it does
			// not.
			if (currentSch.AllRevsToSingleFile && !existingSch.AllRevsToSingleFile)
				return true;
			// The file template is compared exactly, the root path case-insensitively.
			if (currentSch.BackupFileTemplate != existingSch.BackupFileTemplate)
				return true;
			if (string.Compare(currentSch.BackupRootPath, existingSch.BackupRootPath, true) != 0)
				return true;
			if (currentSch.CreateSubFolder != existingSch.CreateSubFolder)
				return true;
			return false;
		}

		public string GetSummary()
		{
			var sb = new StringBuilder();
			if (this.Databases != null)
			{
				var s = string.Join(", ", this.Databases.Select(x => x.DatabaseName).ToArray());
				sb.AppendLine(string.Format("Databases: {0}", s));
			}
			// GetScheduleSummary throws when the group has no Full schedule, so GetSummary does
			// too.
			sb.AppendLine(GetScheduleSummary());
			if (Schedules != null && Schedules.Length > 0)
			{
				var schedule = Schedules[0];
				sb.AppendLine("Options:");
				if (schedule.AllRevsToSingleFile)
					sb.AppendLine("Store the entire backup set in a single file");
				if (schedule.Deduplicate)
					sb.AppendLine("\tDeduplicate consecutive full backups");
				sb.AppendLine(string.Format("\tStorageRecreationPeriod: {0}",
																	 schedule.StorageRecreationPeriod));
				sb.AppendLine(string.Format("\tStoredBackupsetCount: {0}", schedule.StoredBackupsetCount));
				if (schedule.Compress)
					sb.AppendLine("\tCompress");
				if (schedule.Encrypt)
					sb.AppendLine("\tEncrypt");
			}
			return sb.ToString();
		}

		public string GetScheduleSummary()
		{
			var sb = new StringBuilder(512);


			// A Full schedule is required; its days and time open the text, and a positive Step
			// adds a repeat line.
			var time = GetScheduleTime(RevBackupType.Full);
			if (time == null)
				throw new ArgumentException(RevBackupType.Full.ToString());
			sb.AppendFormat("Full backup every {0} on {1}", 
				DayOfWeekUtils.GetDaysPeriodText(time.DaysOfWeek), 
				DisplayFormatter.TimeSpanToString(time.Time)
				);
			if (time.Step.Ticks > 0)
			{
				sb.AppendLine();
				sb.AppendFormat("    repeat Full backup {0}", FrequencyToString(time.Step));
			}

			time = GetScheduleTime(RevBackupType.Differential);
			if (time != null)
			{
				sb.AppendLine();
				sb.AppendFormat("Differential backup {0} after Full backup",
					FrequencyToString(time.Step));
			}

			time = GetScheduleTime(RevBackupType.TransactionLog);
			if (time != null)
			{
				sb.AppendLine();
				sb.AppendFormat("Transaction Log backup {0} after Full backup",
					FrequencyToString(time.Step));
			}

			// TrimEnd drops trailing whitespace left by the appended lines.
			return sb.ToString().TrimEnd();
		}

		ScheduleTime GetScheduleTime(RevBackupType type)
		{
			// Returns the first schedule of the requested type, parsed from its XML; Schedules
			// must be non-null.
			foreach(var schedule in this.Schedules)
			{
				if (schedule.BackupType == type)
				{
					var result = ScheduleTime.LoadFromXml(schedule.Schedule);
					return result;
				}
			}
			return null;
		}

		string FrequencyToString(TimeSpan time)
		{
			// Whole hours decide the wording. 45 minutes gives "every 45 minutes" and 30 seconds
			// gives "every minute". 90 minutes truncates to one hour and gives "every hour", and
			// 150 minutes gives "every 2 hours". Zero gives an empty string.
			if (time.Ticks == 0)
				return string.Empty;
			var totalHours = (int)time.TotalHours;
			if (totalHours == 0)
			{
				if (time.TotalMinutes <= 1)
					return "every minute";
				else
					return string.Format("every {0} minutes", (int)time.TotalMinutes);
			}
			else if (totalHours <= 1)
				return "every hour";
			else
				return string.Format("every {0} hours", totalHours);
		}

		public bool NeedSkipUpload(ScheduleGroup oldSchedule)
		{
			// True only when the old group had no link array at all and this group has at least
			// one Enabled link.
			return oldSchedule != null && oldSchedule.UploadLocationLinks == null &&
				this.UploadLocationLinks != null && this.UploadLocationLinks.Any(x => x.Status == CommonStatus.Enabled);
		}

		public ScheduleGroup CreateCopy()
		{
			var copy = new ScheduleGroup
			{
				Schedules = ScheduleInfo.CreateCopy(Schedules),
				Databases = DatabaseToScheduleInfo.CreateCopy(Databases),
				UploadLocationLinks = Schedule2UploadLocationInfo.CreateCopy(UploadLocationLinks),
				Id = Id,
				LastRunDateUtc = LastRunDateUtc,
				NextRunDateUtc = NextRunDateUtc,
				Status = Status
			};
			return copy;
		}
	}
}

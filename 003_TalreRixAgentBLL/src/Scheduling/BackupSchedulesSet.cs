/*
 * Keeps one running BackupWatcher per schedule group, keyed by group id. The constructor, reached
 * through StartThreads, immediately starts watchers for the groups returned by
 * SelectScheduleGroups(true, false). The Notify methods then start, reset or stop single watchers
 * as schedules change, and StopThreads stops them all. Each group's watcher logs to its own file,
 * named from the group's first schedule and the group id.
 */
using System;
using System.Collections.Generic;
using TalreRix.AgentBLL.BackupDB;
using TalreRix.AgentBLL.DAL;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.SharedLocalBLL;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.SharedLocalBLL.Features;
using TalreRix.StorageSharedTypes;

namespace TalreRix.AgentBLL.Scheduling
{
	public class BackupSchedulesSet
	{
		/// <summary>
		/// Filled by StartBackupThreads and changed by NotifyBackupWatcherAboutChanges.
		/// </summary>
		public Dictionary<int, BackupWatcher> BackupScheduleWatchers { get; private set; }

		private readonly FeaturesManager FeaturesInfo;
		private ErrorManagerContext _ErrorManagerContext;
		private readonly SettingsStorage Settings;
		private readonly LockedDbInfoCollector _LockedDbInfoCollector;

		private BackupSchedulesSet(SettingsStorage settings, ErrorManagerContext errorManagerContext, FeaturesManager features, LockedDbInfoCollector lockedDbInfoCollector)
		{
			_ErrorManagerContext = errorManagerContext;
			Settings = settings;
			FeaturesInfo = features;
			_LockedDbInfoCollector = lockedDbInfoCollector;
			StartBackupThreads();
		}

		// Creates the schedule set and starts all schedulers inside
		public static BackupSchedulesSet StartThreads(SettingsStorage settings, ErrorManagerContext errorManagerContext, FeaturesManager features, LockedDbInfoCollector lockedDbInfoCollector)
		{
			var scheduleSet = new BackupSchedulesSet(settings, errorManagerContext, features, lockedDbInfoCollector);
			return scheduleSet;
		}

		// Creates and starts all scheduler threads
		private void StartBackupThreads()
		{
			BackupScheduleWatchers = new Dictionary<int, BackupWatcher>();
			
			// Each group must contain at least one schedule, because its first schedule supplies
			// the instance id and the log name.
			foreach (ScheduleGroup group in Settings.Schedules.SelectScheduleGroups(true, false))
			{
				var logName = _GetLogNameFromGroup(group);
				IErrorManager errorManager = GetBackupErrorManager(logName);
				errorManager.Log("Schedule details:\r\n{0}", group.GetSummary());
				var instanceSettings = Settings.SqlServers.GetSqlServerWithId(group.Schedules[0].InstanceId, false);
				if (instanceSettings == null)
				{
					errorManager.Log("InstanceId: {0} was not found, schedule {1} will be skipped\r\n", group.Schedules[0].InstanceId, group.Schedules[0].Name);
					continue;
				}
				// A group whose instance was unregistered is marked Deleted in the store, rather
				// than only skipped, and no watcher is created for it.
				if (instanceSettings.Status == CommonStatus.Deleted)
				{
					errorManager.Log("Instance {0} was unregistred, schedule {1} will be disabled\r\n", instanceSettings.DisplayName, group.Schedules[0].Name);
					Settings.Schedules.ChangeScheduleStatus(group.Id, CommonStatus.Deleted);
					continue;
				}

				var watcher = new BackupWatcher(Settings, errorManager, FeaturesInfo, _LockedDbInfoCollector, group.Id, logName);
				BackupScheduleWatchers.Add(group.Id, watcher);
				watcher.Start();
			}
		}

		/// <summary>
		/// For example, a group with id 12 whose first schedule is named Nightly gives
		/// "Nightly_12".
		/// </summary>
		private string _GetLogNameFromGroup(ScheduleGroup group)
		{
			return string.Format("{0}_{1}", group.Schedules[0].Name, group.Id);
		}

		/// <summary>
		/// The group's log name is passed through CorrectFileName before it goes into a name such
		/// as "BackupScheduler_Nightly_12.log".
		/// </summary>
		private IErrorManager GetBackupErrorManager(string serverName)
		{
			string logFile = string.Format("BackupScheduler_{0}.log", 
				RepositoryBLL.Utils.IoWorker.CorrectFileName(serverName));

			return _ErrorManagerContext.CreateErrorManager(logFile, true);
		}

		// Notifies backup scheduler threads about the change in one of the backup schedules
		public void NotifyBackupWatcherAboutChanges(int groupId, bool remove)
		{
			// Group id 0 is ignored.
			if (groupId == 0)
			{
				return;
			}

			if (remove)
			{
				// Removing a group that has no watcher does nothing.
				if (BackupScheduleWatchers.ContainsKey(groupId))
				{
					BackupScheduleWatchers[groupId].Stop();
					BackupScheduleWatchers.Remove(groupId);
				}
			}
			else
			{
				if (BackupScheduleWatchers.ContainsKey(groupId))
				{
					BackupScheduleWatchers[groupId].Reset();
				}
				else
				{
					// A group that is not yet watched gets a new watcher only if it can be found
					// in the store. Unlike at startup, its instance is not checked here.
					var group = Settings.Schedules.SelectScheduleGroupById(groupId);
					if (group == null)
						return;
					if (_LockedDbInfoCollector == null)
						throw new NullReferenceException("LockedDbInfoCollector");
					var logName = _GetLogNameFromGroup(@group);
					var watcher = new BackupWatcher(Settings, GetBackupErrorManager(logName), FeaturesInfo, _LockedDbInfoCollector, group.Id, logName);
					BackupScheduleWatchers.Add(groupId, watcher);
					watcher.Start();
				}
			}
		}

		public void NotifyAllBackupWatcherAboutChanges()
		{
			foreach (var watcher in BackupScheduleWatchers.Values)
			{
				watcher.Reset();
			}
		}

		// Stops all backup scheduler threads
		public void StopThreads()
		{
			// Stops every watcher but leaves them in the dictionary, so GetNextRunDate can still
			// find them afterwards.
			foreach (var watcher in BackupScheduleWatchers.Values)
			{
				watcher.Stop();
			}
		}


		/// <summary>
		/// Returns null for a group with no watcher, or whose watcher has no next run (NextRunTime
		/// of MinValue). Otherwise the time is returned in UTC.
		/// </summary>
		public DateTime? GetNextRunDate(int scheduleGroupId)
		{
			if (BackupScheduleWatchers.ContainsKey(scheduleGroupId))
			{
				var watcher = BackupScheduleWatchers[scheduleGroupId];
				if (watcher.NextRunTime == DateTime.MinValue)
				{
					return null;
				}
				return watcher.NextRunTime.ToUniversalTime();
			}
			return null;
		}
	}
}

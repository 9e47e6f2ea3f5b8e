/*
 * Runs backups on demand, outside the watchers' timing, on background threads. One overload runs a
 * single prepared request and waits briefly for its error text; the other runs the full-backup
 * schedule of each chosen group in turn. Both go through RunScheduledBackupThreadFunc, which
 * builds a ScheduledTaskRunner around the runner's single ErrorManager. It collects the run's
 * errors through a temporary listener, and after a full backup that starts a new backup set it
 * resets that group's watcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TalreRix.AgentBLL.BackupDB;
using TalreRix.AgentBLL.OutputListeners;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.SharedLocalBLL.Utils;

namespace TalreRix.AgentBLL.Scheduling
{
	internal class InstantTaskRunner
	{
		private readonly IErrorManager ErrorManager;

		private readonly ServiceCore _Service;

		public InstantTaskRunner(ServiceCore service, IErrorManager errorManager)
		{
			_Service = service;
			ErrorManager = errorManager;
		}

		/// <summary>
		/// Rejects a null or empty database list before starting a thread.
		/// </summary>
		public ServiceQueryResult RunScheduledBackup(RunScheduledBackupSettings settings)
		{
			if (settings.Databases == null || settings.Databases.Length == 0)
			{
				return new ServiceQueryResult { Error = "Database list is empty." };
			}

			string sError = string.Empty;
			var thread = ThreadWorker.CreateBackgroundThread(() =>
			{
				sError = RunScheduledBackupThreadFunc(settings, null);
			});
			thread.Start();
			// Waits at most 3000 ms. If the backup is still running then, the result carries
			// whatever sError holds at that moment, which is empty until the thread finishes.
			thread.Join(3000);
			return new ServiceQueryResult { Error = sError };
		}

		/// <summary>
		/// Returns an empty result at once; errors from the background run reach only the
		/// ErrorManager.
		/// </summary>
		public ServiceQueryResult RunScheduledBackup(int[] scheduleGroupIds)
		{
			List<ScheduleGroup> scheduleGroups = _Service.Settings.Schedules.SelectScheduleGroups(true, true);

			var thread = ThreadWorker.CreateBackgroundThread(() =>
				{
					try
					{
						SqlServerInfo sqlServerInfo = null;
						foreach (ScheduleGroup group in scheduleGroups)
						{
							if (scheduleGroupIds.Contains(group.Id))
							{
								// Only a group's first Full schedule is run; groups without one
								// are skipped.
								var schedule = group.Schedules.Where(x => x.BackupType == StorageSharedTypes.RevBackupType.Full).FirstOrDefault();
								if (schedule != null)
								{
									// The instance is looked up again whenever a group belongs to
									// another server than the one before it.
									if (sqlServerInfo == null || sqlServerInfo.Id != schedule.InstanceId)
									{
										sqlServerInfo = _Service.Settings.SqlServers.GetSqlServerWithId(schedule.InstanceId);
									}

									var settings = new RunScheduledBackupSettings
									{
										ExecPreBackupScript = true,
										StartNewBackupset = true,
										Schedule = schedule,
										Databases = group.Databases
									};
									var sError = RunScheduledBackupThreadFunc(settings, sqlServerInfo);
									if (!string.IsNullOrEmpty(sError))
									{
										ErrorManager.AddError(ErrorSeverityType.Minor, "RunScheduledBackupForAllSchedules: {0}", sError);
										// The first failing group stops the loop, so later
										// selected groups are not run.
										break;
									}
								}
							}
						}
					}
					catch (Exception ex)
					{
						ErrorManager.AddError(ex);
					}
				});
			thread.Start();

			return new ServiceQueryResult();
		}

		/// <summary>
		/// When sqlServerInfo is null, the instance is looked up from the schedule. Returns an
		/// empty string on success, the listener's message when the run reported a non-success
		/// event, or the exception message if the run threw.
		/// </summary>
		private string RunScheduledBackupThreadFunc(RunScheduledBackupSettings settings, SqlServerInfo sqlServerInfo)
		{
			var errorListener = new BackupOperationErrorListener();
			// The ErrorManager is this runner's own; it is cleared and given this run's listener.
			ErrorManager.Clear();
			ErrorManager.AddListener(errorListener);

			string sError = string.Empty;
			try
			{
				var lockedDbInfoCollector = _Service.GetLockedDbInfoCollector();
				// An empty log name is passed to the runner for these on-demand runs.
				string logName = string.Empty;
				var runner = new ScheduledTaskRunner(_Service.Settings, ErrorManager, _Service.FeaturesInfo, lockedDbInfoCollector, logName)
				{ ShowWarningsOnSkip = true };

				if (sqlServerInfo == null)
				{
					int instanceId = settings.Schedule.InstanceId;
					sqlServerInfo = _Service.Settings.SqlServers.GetSqlServerWithId(instanceId);
				}
				var task = new ScheduledTask(
					settings.Schedule,
					sqlServerInfo,
					settings.Databases.ToList());

				runner.RunTask(task, settings.StartNewBackupset, settings.ExecPreBackupScript);
				// Errors the run reported without throwing are its result.
				EventsInfo runErrors = errorListener.GetEvents(null, DateTime.Now);
				if (runErrors.EventId != EventId.BackupSuccess)
					sError = runErrors.Message;
				// Only a full backup that starts a new backup set resets that group's watcher.
				if (settings.Schedule != null && settings.Schedule.BackupType == StorageSharedTypes.RevBackupType.Full && settings.StartNewBackupset)
				{
					_Service.NotifyBackupWatcherAboutChanges(settings.Schedule.GroupId, false);
				}
			}
			catch (Exception ex)
			{
				ErrorManager.AddError(ex);
				return ex.Message;
			}
			finally
			{
				// The listener is removed even when the run throws, so it does not collect the
				// next run's events.
				ErrorManager.RemoveListener(errorListener);
			}
			return sError;
		}
	}
}

/*
 * Runs a background loop that asks a SchedulePlanner for the next scheduled task of one group,
 * waits until that task's start time, and then hands it to a ScheduledTaskRunner. Stop and Reset
 * share one AutoResetEvent with the loop, and both signal it to cut a wait short. Stop also sets a
 * volatile flag that the loop checks on each pass. The handle exists only after Start, so earlier
 * calls to Stop or Reset only set the flag or do nothing. NextRunTime exposes the start time the
 * loop is currently waiting for.
 */
using System;
using System.Threading;
using TalreRix.AgentBLL.BackupDB;
using TalreRix.AgentBLL.ContinuousRestore;
using TalreRix.AgentBLL.DAL;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.SharedLocalBLL.Features;
using TalreRix.SharedLocalBLL.Utils;

namespace TalreRix.AgentBLL
{
    public class BackupWatcher
    {
        /// <summary>
        /// Number of seconds to wait before asking the planner again when it finds no task.
        /// </summary>
        private const int I_WAIT_TIMEOUT = 60;

        /// <summary>
        /// Volatile because the caller's thread writes it and the worker thread reads it on every
        /// pass.
        /// </summary>
        private volatile bool _WasStopped;
        /// <summary>
        /// Auto-reset, so a Set made while the loop is busy running a task is kept, and the next
        /// wait returns at once.
        /// </summary>
        private AutoResetEvent _WaitHandle;

        private Thread _Thread;

        private ScheduledTaskRunner _TaskRunner;

        private readonly int _GroupId;

        private SettingsStorage _Settings;

        private IErrorManager _ErrorManager;
        /// <summary>
        /// Stays DateTime.MinValue until the first task is found, and the loop uses that to switch
        /// the GUI state on the first find.
        /// </summary>
        public DateTime NextRunTime { get; private set; }

        public bool WasStopped
        {
            get { return _WasStopped; }
        }

        public BackupWatcher(SettingsStorage settings, IErrorManager errorManager, FeaturesManager features, LockedDbInfoCollector lockedDbInfoCollector, int groupId, string instanceName)
        {
            _GroupId = groupId;
            _Settings = settings;
            _ErrorManager = errorManager;
            _TaskRunner = new ScheduledTaskRunner(settings, errorManager, features, lockedDbInfoCollector, instanceName);
        }

        public void Start()
        {
            _WaitHandle = new AutoResetEvent(false);

            _Thread = ThreadWorker.CreateBackgroundThread(ThreadFunc);
            _Thread.Start();
        }

        public void Stop()
        {
            _WasStopped = true;
            // The handle is created in Start, so a call made before Start only records the stop
            // request.
            if (_WaitHandle != null)
                _WaitHandle.Set();
        }

        /// <summary>
        /// Wakes the loop so that it replans with wasWakedUp set, without stopping it.
        /// </summary>
        public void Reset()
        {
            if (_WaitHandle != null)
                _WaitHandle.Set();
        }

        private void ThreadFunc()
        {
            try
            {
                // Passed to the planner as true after a wait that a signal ended early, or after a
                // task actually ran.
                var wasWakedUp = false;
                
                var schedulePlanner = new SchedulePlanner(_GroupId, _Settings, _ErrorManager);

                while (!_WasStopped)
                {
                    ScheduledTask task = schedulePlanner.FindNextTask(DateTime.Now, wasWakedUp);
                    if (task == null)
                    {
                        // Ends early on Stop or Reset, and either way the outer loop rechecks the
                        // stop flag and replans.
                        _WaitHandle.WaitOne(TimeSpan.FromSeconds(I_WAIT_TIMEOUT), false);
                        continue;
                    }
                    
                    bool wasFirstFound = (NextRunTime == DateTime.MinValue);
                    NextRunTime = task.StartTime;
                    if (wasFirstFound)
                        // start timer
                        ServiceManager.InstGuiStateSaver.SetGuiState(EGuiState.WaitingForBackup);

                    wasWakedUp = false;

                    TimeSpan waitingTime = (task.StartTime - DateTime.Now);
                    while (waitingTime.Ticks > 0)
                    {
                        // WaitOne rejects timeouts above int.MaxValue milliseconds (about 24.8
                        // days), so longer waits are clamped and the loop recomputes the rest. For
                        // example, a task 30 days away takes two waits.
                        wasWakedUp = _WaitHandle.WaitOne(waitingTime.TotalMilliseconds > int.MaxValue ? TimeSpan.FromMilliseconds(int.MaxValue) : waitingTime, false);
                        if (wasWakedUp)
                            break;
                        waitingTime = task.StartTime - DateTime.Now;
                    }
                    // When Stop or Reset wakes the loop before the start time, this task is
                    // dropped and the loop replans from the current time.
                    if (wasWakedUp)
                        continue;
                    
                    // check for new notifications since waiting start
                    ScheduledTask newTask = schedulePlanner.FindNextTask(DateTime.Now, true);
                    if (newTask != null)
                    {
                        // NextRunTime is refreshed before the run, and if the planner finds
                        // nothing, the value stays at this task's start time.
                        NextRunTime = newTask.StartTime;
                    }

                    // backup part
                    bool wasTaskRan = _TaskRunner.RunTask(task, false, true);
                    // When a task actually ran, the next planning call gets true, just as after a
                    // wake-up.
                    if (wasTaskRan)
                        wasWakedUp = true;
                    
                    ServiceManager.InstGuiStateSaver.SetGuiState(EGuiState.WaitingForBackup);

                    // If the clock is still before StartTime after the run, the loop sleeps the
                    // rest plus one second through the error manager, so the next planning call
                    // comes after StartTime. For example, 0.4 s left gives a 1.4 s sleep.
                    waitingTime = task.StartTime - DateTime.Now;
                    while (waitingTime.Ticks > 0)
                    {
                        waitingTime = waitingTime.Add(TimeSpan.FromSeconds(1));
                        _ErrorManager.Sleep(waitingTime);
                        waitingTime = task.StartTime - DateTime.Now;
                    }
                }
                // Reached only after the loop has seen the flag set; an exception instead records
                // the error and ends the thread.
                _WasStopped = true;
            }
            catch (Exception err)
            {
                _ErrorManager.AddError(err);
            }
        }
    }
}

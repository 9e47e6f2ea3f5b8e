/*
 * Runs registered tasks at their scheduled times from one background thread. ThreadFunc repeatedly
 * asks FindNextTasks for the earliest next time across enabled tasks, sleeps until then, and
 * queues each due task to the thread pool, where ExecuteTask runs it and applies its result.
 * Adding a task or changing whether one is enabled restarts a started thread so that the next time
 * is recomputed.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using TalreRix.AgentBLL.DAL;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.SharedLocalBLL;
using TalreRix.SharedLocalBLL.Utils;

namespace TalreRix.AgentBLL.Scheduling
{
    public class UniversalScheduler
    {
        Thread _Thread;
        /// <summary>
        /// Holds at most one task per TaskId, a rule AddTask keeps.
        /// </summary>
        private readonly List<BaseScheduledTask> Tasks;
        readonly IErrorManager _ErrorManager;
        readonly SettingsStorage _Settings;

        public UniversalScheduler(SettingsStorage settings, IErrorManager errorManager)
        {
            _Settings = settings;
            _ErrorManager = errorManager;
            Tasks = new List<BaseScheduledTask>();
        }

        /// <summary>
        /// Adds new task
        /// </summary>
        public void AddTask(BaseScheduledTask task)
        {
            // A task with the same TaskId is replaced, and the new task goes to the end of the
            // list.
            BaseScheduledTask oldTask = null;

            // remove old task if present
            foreach (var item in Tasks)
            {
                if (task.TaskId == item.TaskId)
                {
                    oldTask = item;
                    break;
                }
            }
            if (oldTask != null)
            {
                Tasks.Remove(oldTask);
            }

            // add new task
            Tasks.Add(task);

            // Before Start is called, this only registers the task.
            if (_Thread != null)
            {
                // restart thread if it was started
                Stop();
                Start();
            }
        }

        /// <summary>
        /// Runs the scheduler worker
        /// </summary>
        public void Start()
        {
            // A new background thread is created on each call. Stop clears the reference.
            _Thread = ThreadWorker.CreateBackgroundThread(ThreadFunc);
            _Thread.Start();

            _ErrorManager.Log("Scheduler thread was started. Version {0}", AppInfo.Version);
        }

        /// <summary>
        /// Stops the scheduler worker
        /// </summary>
        public void Stop()
        {
            if (_Thread != null)
            {
                // Abort raises ThreadAbortException inside ThreadFunc, and ThreadFunc catches it
                // without logging.
                _Thread.Abort();
                _Thread = null;

                _ErrorManager.Log("Scheduler thread was stopped. Version {0}", AppInfo.Version);
            }
        }

        void ThreadFunc()
        {
            try
            {
                // Holds the date of the last run. If the recomputed next date is not later, for
                // example when a task still reports the time just handled, the loop waits 5
                // seconds and checks again instead of running the tasks twice.
                var prevDate = DateTime.MinValue;
                while (true)
                {
                    var currentDate = DateTime.Now;
                    var next = FindNextTasks(currentDate);

                    var tasks = new string[next.Tasks.Count];
                    for (var i = 0; i < tasks.Length; i++)
                    {
                        tasks[i] = next.Tasks[i].TaskName;
                    }
                    _ErrorManager.Log("Next run scheduled on {0}: {1}", next.Date, string.Join(", ", tasks));
                    if (next.Date > prevDate)
                    {
                        var date = next.Date;
                        var time = date - DateTime.Now;
                        while (time.TotalSeconds > 0)
                        {
                            // sleep until date is not passed yet
                            Thread.Sleep(time.TotalMilliseconds > int.MaxValue ? int.MaxValue : (int)time.TotalMilliseconds);
                            time = date - DateTime.Now;
                        }

                        // execute the tasks on time
                        foreach (var task in next.Tasks)
                        {
                            _ErrorManager.Log("The '{0}' task has been started", task.TaskName);
                            // Tasks run on pool threads, so a slow task does not delay the loop.
                            // The same task can be entered again while an earlier run is still
                            // going.
                            ThreadPool.QueueUserWorkItem(ExecuteTask, task);
                        }

                        prevDate = next.Date;
                    }
                    else
                    {
                        Thread.Sleep(5 * 1000);
                    }
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                _ErrorManager.AddError(ex);
            }
        }

        void ExecuteTask(object state)
        {
            var task = (BaseScheduledTask)state;
            // This is checked again at run time because a task can be disabled after it was
            // queued.
            if (!task.Enabled)
            {
                return;
            }
            while (true)
            {
                // reexecute task if requested
                try
                {
                    var execRes = task.Execute();
                    switch (execRes)
                    {
                        // ExecuteAgain reruns the task at once, and DisableTask makes
                        // FindNextTasks ignore it from then on. An unknown result throws, the
                        // exception is logged below, and the loop ends without a retry.
                        case ScheduledTaskResultType.ExecuteAgain:
                            continue;
                        case ScheduledTaskResultType.Sleep:
                            break;
                        case ScheduledTaskResultType.DisableTask:
                            task.Enabled = false;
                            break;
                        default:
                            throw new NotSupportedException("execution result: " + execRes);
                    }
                }
                catch (Exception ex)
                {
                    _ErrorManager.AddError(ex);
                }
                break;
            }
        }

        TaskSet FindNextTasks(DateTime currentDate)
        {
            // Search the next task and date when it must be executed
            var tasks = new List<BaseScheduledTask>();

            var nextDate = DateTime.MaxValue;
            foreach (var task in Tasks)
            {
                if (!task.Enabled)
                {
                    continue;
                }

                var next = task.Time.GetNextTimeForExecute(currentDate);
                // Tasks due at the same time are grouped, and an earlier time replaces the group.
                // For example, A at 10:00 with B and C at 09:00 gives {B, C} at 09:00.
                if (next == nextDate)
                {
                    tasks.Add(task);
                }
                else if (next < nextDate)
                {
                    tasks.Clear();
                    tasks.Add(task);
                    nextDate = next;
                }
            }

            // MaxValue remains only when no task is enabled. An empty set an hour ahead then makes
            // the loop log, queue nothing, and recompute.
            if (nextDate == DateTime.MaxValue)
            {
                // Tasklist is empty.
                // For avoid running 'unstopping' loops - we set next task check time late (as example in 1 hour)
                nextDate = DateTime.Now.AddHours(1);
            }

            return new TaskSet(nextDate, tasks);
        }

        public void EnableTask(ScheduledTaskId taskId)
        {
            ChangeTaskStatus(taskId, true);
        }

        public void DisableTask(ScheduledTaskId taskId)
        {
            ChangeTaskStatus(taskId, false);
        }

        /// <summary>
        /// Enabling an unknown id throws ArgumentException, while disabling one does nothing. If
        /// the state does not change, the method returns without restarting the thread.
        /// </summary>
        void ChangeTaskStatus(ScheduledTaskId taskId, bool enabled)
        {
            // search and deactivate the task
            BaseScheduledTask task = null;
            foreach (var item in Tasks)
            {
                if (item.TaskId == taskId)
                {
                    task = item;
                    break;
                }
            }
            if (task != null)
            {
                if (task.Enabled == enabled)
                {
                    // no change was made
                    return;
                }
                task.Enabled = enabled;
            }
            else
            {
                if (!enabled)
                {
                    // the task is not in active task list => it's already deactivated.
                    return;
                }
                throw new ArgumentException(string.Format("ChangeTaskStatus: taskId={0}, enabled={1}", taskId, enabled));
            }

            // The restart makes a loop that is already sleeping pick up the changed set.
            if (_Thread != null)
            {
                // restart thread if it was started
                Stop();
                Start();
            }
        }

        class TaskSet
        {
            public readonly DateTime Date;
            public List<BaseScheduledTask> Tasks;

            public TaskSet(DateTime date, List<BaseScheduledTask> tasks)
            {
                Date = date;
                Tasks = tasks;
            }
        }
    }
}

/*
 * Runs an IOperationExecutor repeatedly on a background thread with the lowest priority until the
 * loop is told to stop. Start creates that thread, or wakes it from its pause if it is already
 * active. Each loop pass calls Execute and acts on the returned SubsequentAction: Break ends the
 * thread, ExecuteNextAfterPause waits HowLongToWait or until woken, and any other value repeats at
 * once. The executor object also serves as the lock around Stopped and IsActive. An exception from
 * Execute is passed to the error manager and treated as a request to pause.
 */
using System;
using System.Threading;
using TalreRix.RepositoryBLL.Interfaces;

namespace TalreRix.RepositoryBLL.Services
{
    public class CommonUsedWatcher : IWatcher
    {
        private readonly string _ThreadName;
        public readonly IErrorManager ErrorManager;
        public readonly IOperationExecutor Executor;
        /// <summary>
        /// Reset before each Execute, so only a Start that arrives after that point cuts short the
        /// pause that follows.
        /// </summary>
        protected ManualResetEvent SleepManualResetEvent;
        private bool Stopped;
        /// <summary>
        /// Read afresh by HowLongToWait at every pause, so a change applies from the next pause on.
        /// </summary>
        public int WaitTimeInSeconds;

        public CommonUsedWatcher(string name, IOperationExecutor executor, IErrorManager errorManager, int waitTimeSec)
        {
            _ThreadName = name;
            ErrorManager = errorManager;
            SleepManualResetEvent = new ManualResetEvent(false);
            WaitTimeInSeconds = waitTimeSec;
            Executor = executor;
        }

        public bool IsActive { get; private set; }
        public Thread WorkingThread { get; private set; }

        public void Start()
        {
            lock (Executor)
            {
                // Clearing Stopped here means a Start issued before the loop has seen an earlier
                // Stop cancels that Stop.
                Stopped = false;
                if (IsActive)
                {
                    SleepManualResetEvent.Set();
                    return;
                }
                // The thread is created inside the lock and marked active at once, so concurrent
                // Start calls create only one thread.
                IsActive = true;
                WorkingThread = new Thread(ThreadFunc);
                WorkingThread.IsBackground = true;
                WorkingThread.Priority = ThreadPriority.Lowest;
                WorkingThread.Start();
            }
        }

        /// <summary>
        /// Aborts the thread, optionally waits for it to end, then logs the stop and marks the
        /// watcher inactive.
        /// </summary>
        public void Abort(bool join)
        {
            if (WorkingThread != null)
            {
                WorkingThread.Abort();
                if (join)
                    WorkingThread.Join();
            }
            LogOnStopping();
            IsActive = false;
        }

        protected virtual void LogOnStart()
        {
            ErrorManager.Log("{0} thread was started. Version {1}",_ThreadName, AppInfo.Version);
        }

        protected virtual void LogOnStopping()
        {
            ErrorManager.Log("{0} thread was stopped.",_ThreadName);
        }

        /// <summary>
        /// Does not signal SleepManualResetEvent, so a thread that is pausing only sees Stopped
        /// once the pause ends or Start wakes it.
        /// </summary>
        public void Stop()
        {
            Stopped = true;
            if (Executor != null)
                Executor.Stop();
        }

        private void ThreadFunc()
        {
            try
            {
                lock (Executor)
                    IsActive = true;
                LogOnStart();
                // The first Execute is delayed by HowLongToWaitOnStart, which is zero unless
                // overridden.
                Thread.Sleep(HowLongToWaitOnStart());
                while (true)
                {
                    lock (Executor)
                        if (Stopped)
                        {
                            LogOnStopping();
                            break;
                        }
                    
                    SleepManualResetEvent.Reset();

                    SubsequentAction subsequentAction;
                    try
                    {
                        subsequentAction = Executor.Execute();
                    }
                    catch (ThreadAbortException)
                    {
                        // Rethrown so that an abort reaches the outer handler and is not reported
                        // as an ordinary Execute failure.
                        throw;
                    }
                    catch (Exception exc)
                    {
                        subsequentAction = SubsequentAction.ExecuteNextAfterPause;
                        ErrorManager.AddError(exc);
                    }

                    if (subsequentAction == SubsequentAction.Break)
                    {
                        ErrorManager.Log("Thread '{0}' just finished.", _ThreadName);
                        break;
                    }
                    AfterExecute(subsequentAction);

                    if (subsequentAction == SubsequentAction.ExecuteNextAfterPause)
                    {
                        TimeSpan sleepDuration = HowLongToWait();
                        ErrorManager.Log("Засыпаем на {0}", sleepDuration);
                        SleepManualResetEvent.WaitOne(sleepDuration);
                    }

                }
            }
            catch (ThreadAbortException)
            {
            }
            finally
            {
                // IsActive is cleared on every exit path, so the next Start creates a new thread
                // instead of only signalling the event.
                lock (Executor)
                    IsActive = false;
            }
        }

        protected virtual void AfterExecute(SubsequentAction subsequentAction)
        {
        }

        protected virtual TimeSpan HowLongToWaitOnStart()
        {
            return new TimeSpan(0);
        }
        protected virtual TimeSpan HowLongToWait()
        {
            return TimeSpan.FromSeconds(WaitTimeInSeconds);
        }
    }
}

/*
 * Daily maintenance task for the scheduler: it deletes old history, refreshes the product state,
 * and after a five-minute pause asks the service core to reactivate its threads. A running flag,
 * guarded by a lock on the service core, keeps runs from overlapping. A second caller gets Sleep
 * at once. Failures are reported to the error manager and are never thrown out of Execute.
 */
using System.Threading;
using TalreRix.AgentBLL.DalServiceObjects;
using TalreRix.AgentBLL.DAL;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.Utils;
using TalreRix.SharedLocalBLL;
using TalreRix.SharedLocalBLL.DAL;

namespace TalreRix.AgentBLL.Scheduling
{
    class DailyScheduledTask : BaseScheduledTask
    {
        readonly FeaturesStateInfoUpdater _Updater;
        readonly IErrorManager _ErrorManager;
        readonly ServiceCore _ServiceCore;
        bool _IsRunning;

        public override ScheduledTaskId TaskId
        {
            get { return ScheduledTaskId.DailyMaintenance; }
        }

        public override string TaskName
        {
            get { return "Daily maintenance"; }
        }

        public DailyScheduledTask(ServiceCore service, FeaturesStateInfoUpdater updater, ScheduleTime time)
            : base(time)
        {
            _ServiceCore = service;
            _ErrorManager = service.CoreErrorManager;
            _Updater = updater;
        }

        public override ScheduledTaskResultType Execute()
        {
            lock (_ServiceCore)
            {
                // The flag is read and set under one lock, so only one caller gets past this point
                // until the finally block clears it.
                if (_IsRunning)
                {
                    return ScheduledTaskResultType.Sleep;
                }
                _IsRunning = true;
            }
            try
            {
                TryCleanHistory();

                UpdateAccountState(true);

                return ScheduledTaskResultType.Sleep;
            }
            finally
            {
                // Clearing the flag in finally means a thrown exception does not block later runs.
                lock (_ServiceCore)
                {
                    _IsRunning = false;
                }
            }
        }

        /// <summary>
        /// Удаление старой истории
        /// </summary>
        bool TryCleanHistory()
        {
            try
            {
                // Execute ignores the return value. A failure here is recorded but does not stop
                // the state update that follows.
                var historyProvider = new HistoryCleaner(_ErrorManager);
                historyProvider.DeleteOldHistoryIfNeed(_ServiceCore.Settings, _ServiceCore.GetScheduledRestoreSdfAdapter());
                return true;
            }
            catch (System.Exception exc)
            {
                _ErrorManager.AddError(exc);
            }
            return false;
        }


        /// <summary>
        /// Обновляет информацию о состоянии продукта
        /// </summary>
        public void UpdateAccountState(bool reactivateThreads)
        {
            FeaturesUpdateResult res;
            try
            {
                // The call to ReactivateThreads below runs only if this update does not throw.
                res = _Updater.UpdateProductStateInfo(true);

                if (reactivateThreads)
                {
                    // дадим перед стартом поработать текущим потокам
                    Thread.Sleep(5 /*min*/ * 60 * 1000);
                    _ServiceCore.ReactivateThreads();
                }
            }
            catch (System.Exception ex)
            {
                // The exception is turned into the result's Error text so that it goes through the
                // same logging path as errors the updater reports.
                res = new FeaturesUpdateResult { Error = ErrorManager.PrepareErrorText(ex, string.Empty) };
            }

            // The updater may return null, in which case nothing is logged or notified.
            if (res != null)
            {
                if (!string.IsNullOrEmpty(res.Error))
                {
                    _ErrorManager.Log(res.Error);
                }

                if (res.NeedUpdateBackupSchedules)
                {
                    _ServiceCore.NotifyAllBackupWatcherAboutChanges();
                }
            }
        }
    }
}

/*
 * A scheduled task reports the agent's schedule counts and version to the auth service's update
 * check. When the reply asks for details, it also fetches version applicability through UMS.
 * Execute builds the report, calls the service through an adapter from ServiceFactory, logs the
 * outcome and keeps the reply in Result. After a successful reply with NeedRetrieveDetails,
 * CheckVersionApplicability stores any returned data on the FeaturesManager and switches the GUI
 * state to Upgrading. Every return from Execute returns Sleep.
 */
using CloudBLL.BLL;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.SharedLocalBLL;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.SharedLocalBLL.Ums;
using TalreRix.SharedLocalBLL.UmsLight;
using System;
using TalreRix.AgentBLL.DAL;
using TalreRix.AgentBLL.DAL.Factories;
using TalreRix.AgentBLL.Scheduling;
using TalreRix.SharedLocalBLL.Features;
using UmsForAgent;

namespace TalreRix.AgentBLL.CheckUpdates
{
    internal class CheckUpdatesTask : BaseScheduledTask
    {
        /// <summary>
        /// The product identifier
        /// </summary>
        private const int ProductId = 256;

        /// <summary>
        /// The _ setttings storage
        /// </summary>
        private readonly SettingsStorage _SetttingsStorage;

        /// <summary>
        /// The _ error manager
        /// </summary>
        private readonly IErrorManager _ErrorManager;

        /// <summary>
        /// This receives VersionApplicabilityData, the property that BannerGenerator reads for its
        /// version banner.
        /// </summary>
        private readonly FeaturesManager Features;

        /// <summary>
        /// Gets the result.
        /// </summary>
        /// <value>
        /// The result.
        /// </value>
        public CheckUpdateResponse Result
        {
            // Result stays null until Execute reaches the service call. After that it holds the
            // latest reply.
            get;
            private set;
        }

        /// <summary>
        /// Gets the task id.
        /// </summary>
        /// <value>
        /// The task id.
        /// </value>
        public override ScheduledTaskId TaskId
        {
            get
            {
                return ScheduledTaskId.UpdatesChecking;
            }
        }

        /// <summary>
        /// Gets the name of the task.
        /// </summary>
        /// <value>
        /// The name of the task.
        /// </value>
        public override string TaskName
        {
            get { return "Updates checking"; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CheckUpdatesTask"/> class.
        /// </summary>
        /// <param name="errorManager">The error manager.</param>
        /// <param name="settings">The settings.</param>
        /// <param name="features">The features.</param>
        /// <param name="time">The time.</param>
        public CheckUpdatesTask(IErrorManager errorManager, SettingsStorage settings, FeaturesManager features, ScheduleTime time) : base(time)
        {
            _ErrorManager = errorManager;
            _SetttingsStorage = settings;
            this.Features = features;
        }

        /// <summary>
        /// Executes this instance.
        /// </summary>
        /// <returns>Sleep</returns>
        public override ScheduledTaskResultType Execute()
        {
            // Without settings, the task returns Sleep without contacting the service.
            if (_SetttingsStorage == null)
                return ScheduledTaskResultType.Sleep;

            SchedulesCountInfo info = null;
            // A failure to read schedule counts is only logged and does not stop the task. Both
            // counts are then sent as -1 to mark them as unknown.
            try
            {
                info = _SetttingsStorage.Schedules.GetSchedulesCount();
            }
            catch (Exception ex)
            {
                _ErrorManager.AddError(ex);
            }

            CheckUpdatesAgentInfo agent = new CheckUpdatesAgentInfo
                {
                    SchedulesCount = info != null ? info.SchedulesCount : -1,
                    ActiveSchedulesCount = info != null ? info.ActiveSchedulesCount : -1,
                    Version = TalreRix.RepositoryBLL.AppInfo.Version
                };
            
            var factory = new ServiceFactory();
            IAuthServiceAdapter communication = factory.CreateAuthServiceAdapter(_SetttingsStorage);
            // The request sends the stored AgentID, the fixed ProductId and the agent report built
            // above.
            this.Result = communication.CheckUpdates(_SetttingsStorage.AgentID, ProductId, agent);

            if (this.Result.Type != ResultType.Success)
            {
                _ErrorManager.Log("Check updates: fail, reason={0}.", this.Result.FailReason);
            }
            else
            {
                _ErrorManager.Log("Check updates: request successfully completed.");
            }

            // Details are fetched only after a successful reply that sets NeedRetrieveDetails. A
            // failed reply skips this step, even if it carries that flag.
            if (this.Result.Type == ResultType.Success && this.Result.NeedRetrieveDetails)
            {
                this.CheckVersionApplicability();
            }

            return ScheduledTaskResultType.Sleep;
        }

        private void CheckVersionApplicability()
        {
            this._ErrorManager.Log("CheckVersionApplicability, version={0}", TalreRix.SharedLocalBLL.AppInfo.Version);
            // DoAfterLogin gets the settings, the error manager and a lambda. The lambda calls
            // CheckVersionApplicability on the UMS client and uses RepoProxy2Common to convert the
            // proxy result to the shared OperationResult type.
            OperationResult<VersionApplicabilityString> result = BaseUmsWrapper.DoAfterLogin(
                ums =>
                {
                    OperationResultString2OfVersionApplicabilityString res = ums.CheckVersionApplicability(TalreRix.SharedLocalBLL.AppInfo.Version);
                    RepoProxy2Common converter = new RepoProxy2Common(this._ErrorManager);
                    return converter.ToSharedType<OperationResultString2OfVersionApplicabilityString, OperationResult<VersionApplicabilityString>>(res);
                },
                this._SetttingsStorage,
                this._ErrorManager);
            // On failure only the reason is logged. The existing VersionApplicabilityData and the
            // GUI state are left unchanged.
            if (result.Type != ResultType.Success)
            {
                this._ErrorManager.Log("Error: {0}", result.FailReason);
                return;
            }

            // A successful result with null data also leaves the feature data and the GUI state
            // untouched.
            if (result.Data != null)
            {
                this.Features.VersionApplicabilityData = result.Data;
                // The data is stored before the GUI state is switched to Upgrading.
                ServiceManager.InstGuiStateSaver.SetGuiState(EGuiState.Upgrading);
            }

        }

    }
}

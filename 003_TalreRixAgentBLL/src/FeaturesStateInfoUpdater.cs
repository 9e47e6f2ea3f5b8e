/*
 * Refreshes the agent's stored account and plan state from the UMS service, saves it and
 * reinitialises the features manager, then reports whether backup or restore schedules need
 * rework. UpdateProductStateInfo reads the stored state and calls GetUserInfoFromUms, which logs
 * in, retries on load balancing and may confirm the SLA. It then adjusts trial plans and saves
 * through SaveUpdatedState. ConfirmSLA marks the SLA locally before asking UMS, and
 * UpdateSqlServerInfo sends a server display name to UMS. All methods share the settings storage
 * and the features manager.
 */
using System;
using System.Threading;
using TalreRix.AgentBLL.DAL;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.SharedLocalBLL;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.SharedLocalBLL.Features;
using TalreRix.SharedLocalBLL.Ums;
using TalreRix.SharedLocalBLL.UmsLight;
using UmsForAgent;
using CloudBLL.BLL;
using SqlServerInfo = TalreRix.SharedLocalBLL.DAL.SqlServerInfo;

namespace TalreRix.AgentBLL
{
    public class FeaturesStateInfoUpdater
    {
        /// <summary>
        /// True once SaveUpdatedState has run during the current update, including saves made
        /// inside GetUserInfoFromUms.
        /// </summary>
        public bool WasChanges { get; private set; }

        /// <summary>
        /// Raised only on the last path of UpdateProductStateInfo after a save; the early returns
        /// never raise it.
        /// </summary>
        public event EventHandler StateWasChanged;
        
        readonly SettingsStorage _Settings;
        readonly FeaturesManager _FeaturesState;
        readonly IServiceFactory ServiceFactory;
        readonly IErrorManager _ErrorManager;

        public FeaturesStateInfoUpdater(FeaturesManager state, SettingsStorage settings, IServiceFactory serviceFactory, IErrorManager errorManager)
        {
            _FeaturesState = state;
            _Settings = settings;
            ServiceFactory = serviceFactory;
            _ErrorManager = errorManager;
        }

        /// <summary>
        /// Returns an empty string on success or when a lost session or removed agent was handled
        /// locally, else a short error text. stateInfoFromUms gets the UMS state or a default one,
        /// and may be left null on error.
        /// </summary>
        private string GetUserInfoFromUms(bool loadBalancingAllowed, AccountStateInfo stateInfoFromAgent, out AccountStateInfo stateInfoFromUms)
        {
            stateInfoFromUms = null;
            var auth = ServiceFactory.CreateAuthServiceAdapter(_ErrorManager, _Settings, 0);
            // attempts takes the values 2, 1 and 0, giving three tries; a load-balancing wait is
            // taken only while attempts is above zero, so a third load-balancing failure is
            // returned as an error.
            var attempts = 3;
            while (--attempts >= 0)
            {
                var result = auth.TryLoginAndHandshake(loadBalancingAllowed, AgentConnectionReason.UserInfoUpdated);
                if (result.Type == ResultType.Error)
				{
                    // A lost session or uninstalled agent is not an error for the caller: a
                    // default state carrying that status is saved if it differs from the stored
                    // one.
                    if (result.FailReason == UmsFailReason.SessionKeyDoesntExist)
                    {
                        stateInfoFromUms = AccountStateInfo.CreateDefault();
                        stateInfoFromUms.Status = AccountStatus.UmsSessionLost;
                        if (!stateInfoFromUms.EqualsTo(stateInfoFromAgent))
                        {
                            SaveUpdatedState(stateInfoFromUms);
                        }

						return string.Empty;
                    }
                    if (result.FailReason == UmsFailReason.AgentUninstalled)
                    {
                        stateInfoFromUms = AccountStateInfo.CreateDefault();
                        stateInfoFromUms.AgentStatus = EntityStatus.Deleted;
                        if (!stateInfoFromUms.EqualsTo(stateInfoFromAgent))
                        {
                            SaveUpdatedState(stateInfoFromUms);
                        }

						return string.Empty;
                    }
					if (result.FailReason == UmsFailReason.LoadBalancing && attempts > 0)
					{
						// Waits at least one minute even if the server asks for zero, then retries
						// from login; this blocks the calling thread.
						var minutes = Math.Max(result.MinutesToWait, 1);
						Thread.Sleep(TimeSpan.FromMinutes(minutes));
						continue;
					}
					return UmsResultManager.GetShortErrorMessage(result.FailReason);
                }

                var ums = ServiceFactory.CreateUmsService(auth.SessionKey, auth.UmsUrl);
                var handshakeUserResult = ums.GetUserInfo();

                if (handshakeUserResult.Type != ResultType.Success)
                {
                    // Same retry rule for the user info call; the next try starts again from
                    // login.
                    if (handshakeUserResult.FailReason == UmsFailReason.LoadBalancing && attempts > 0)
                    {
                        var minutes = Math.Max(handshakeUserResult.MinutesToWait, 1);
                        Thread.Sleep(TimeSpan.FromMinutes(minutes));
                        continue;
                    }
                    return UmsResultManager.GetShortErrorMessage(handshakeUserResult.FailReason);
                }
                
                stateInfoFromUms = new AccountStateInfo(handshakeUserResult.Data);

                // UMS still reports the SLA as unconfirmed while the stored state has moved on,
                // for example to WaitingForConfirm set by ConfirmSLA, so confirmation is sent
                // again here. On failure the error text makes the caller return before saving.
                if (stateInfoFromUms.SLAState == SLA_State.NotConfirmed 
                    && stateInfoFromAgent.SLAState != SLA_State.NotConfirmed)
				{
				    var confirmSlaResult = ums.ConfirmSLA();
                    if (confirmSlaResult.Type != ResultType.Success)
                    {
                        return UmsResultManager.GetShortErrorMessage(confirmSlaResult.FailReason);
                    }

                    stateInfoFromUms.SLAState = SLA_State.Confirmed;
								}

                return string.Empty;
                }
            return string.Empty;
			}

        public FeaturesUpdateResult UpdateProductStateInfo(bool loadBalancingAllowed)
        {

            // Reset so the flag and the event reflect only this call.
            WasChanges = false;
            
            _ErrorManager.Log("Account info update started...");

            var stateInfoFromAgent = _Settings.Configuration.GetProductStateInfo(_ErrorManager);
            var errorMessage = string.Empty;

            // Captured before any change, for comparison with the values after the save.
            var canDoBackup = _FeaturesState.CanDo(QuotaCanDo.CreateBackupsSchedule);
            var canDoRestore = _FeaturesState.CanDo(QuotaCanDo.CreateRestoreSchedule);

            // With no agent id, UMS is not contacted; the features manager is initialised from the
            // stored state.
            if (_Settings.Configuration.AgentID.GetValue() == Guid.Empty)
            {
                _FeaturesState.Init(_Settings.Configuration.AgentID.GetValue(), stateInfoFromAgent);
                // On this and the other early returns, a schedule is flagged for update exactly
                // when its action is currently not allowed.
                return new FeaturesUpdateResult
                       {
                           NeedUpdateBackupSchedules = !canDoBackup,
                           NeedUpdateRestoreSchedules = !canDoRestore,
                           Error = errorMessage
                        };
            }

            AccountStateInfo stateInfoFromUms;
            errorMessage = GetUserInfoFromUms(loadBalancingAllowed, stateInfoFromAgent, out stateInfoFromUms);
            if (!String.IsNullOrEmpty(errorMessage))
            {
                return new FeaturesUpdateResult
                       {
                           NeedUpdateBackupSchedules = !canDoBackup,
                           NeedUpdateRestoreSchedules = !canDoRestore,
                           Error = errorMessage
                       };
            }

            // A state without a plan or quotas is not saved.
            if (stateInfoFromUms == null || stateInfoFromUms.CurrentPlan == null || stateInfoFromUms.CurrentPlan.Quotas == null)
            {
                return new FeaturesUpdateResult
                       {
                           NeedUpdateBackupSchedules = !canDoBackup,
                           NeedUpdateRestoreSchedules = !canDoRestore,
                           Error = errorMessage
                       };
            }

            // Identical to the stored state, so nothing is saved.
            if (stateInfoFromUms.EqualsTo(stateInfoFromAgent))
            {
                return new FeaturesUpdateResult
                       {
                           NeedUpdateBackupSchedules = !canDoBackup,
                           NeedUpdateRestoreSchedules = !canDoRestore,
                           Error = errorMessage
                       };
            }

            // A trial previous plan marks the new state trial-over; otherwise a trial current plan
            // that UMS replaced with another plan id does.
            var prevUmsPlan = stateInfoFromAgent.PreviousPlan;
            if (prevUmsPlan.IsTrial)
            {
                stateInfoFromUms.SetTrialIsOverPlan(prevUmsPlan);
            }
            else
            {
                var currUmsPlan = stateInfoFromAgent.CurrentPlan;
                if (currUmsPlan.IsTrial && currUmsPlan.PlanId != stateInfoFromUms.CurrentPlan.PlanId)
                {
                    stateInfoFromUms.SetTrialIsOverPlan(currUmsPlan);
                }
            }

            SaveUpdatedState(stateInfoFromUms);

            // Read again after SaveUpdatedState reinitialised features; a schedule is flagged only
            // when its permission changed, e.g. allowed before and not after.
            var newCanDoBackup = _FeaturesState.CanDo(QuotaCanDo.CreateBackupsSchedule);
            var newCanDoRestore = _FeaturesState.CanDo(QuotaCanDo.CreateRestoreSchedule);
            if (WasChanges && StateWasChanged != null)
                StateWasChanged(this, EventArgs.Empty);
            return new FeaturesUpdateResult
                   {
                       NeedUpdateBackupSchedules = canDoBackup != newCanDoBackup,
                       NeedUpdateRestoreSchedules = canDoRestore != newCanDoRestore,
                       Error = errorMessage
                   };
        }

        /// <summary>
        /// Always writes: it persists the state XML, storage id and storage type, reinitialises
        /// features, sets WasChanges and sets the GUI state to online; callers decide whether the
        /// state differs.
        /// </summary>
        private void SaveUpdatedState(AccountStateInfo stateInfoFromUms)
        {
            _Settings.Configuration.ProductStateInfoXml.SetValue(stateInfoFromUms.ToXml());
            _Settings.Configuration.StorageId.SetValue(stateInfoFromUms.AgentStorageId);
            _Settings.Configuration.StorageType.SetValue(stateInfoFromUms.AgentStorageType.GetHashCode());
            _FeaturesState.Init(_Settings.Configuration.AgentID.GetValue(), stateInfoFromUms);
            WasChanges = true;

            _ErrorManager.Log("Account info has been successfully updated.");

            ServiceManager.InstGuiStateSaver.SetGuiState(EGuiState.NotificationServiceStatusOnline);
        }

        /// <summary>
        /// Saves WaitingForConfirm before contacting UMS, so if login or confirmation fails, the
        /// next UpdateProductStateInfo sends the confirmation from GetUserInfoFromUms.
        /// </summary>
        public void ConfirmSLA()
        {
            var stateInfoFromAgent = _Settings.Configuration.GetProductStateInfo(_ErrorManager);
            if (stateInfoFromAgent.SLAState == SLA_State.NotConfirmed)
                {
                    stateInfoFromAgent.SLAState = SLA_State.WaitingForConfirm;
                    _Settings.Configuration.ProductStateInfoXml.SetValue(stateInfoFromAgent.ToXml());
                    _FeaturesState.Init(_Settings.Configuration.AgentID.GetValue(), stateInfoFromAgent);
                }

            // Uses its own ServiceFactory rather than the injected one, and its login never allows
            // load balancing.
            var services = new ServiceFactory();
                var auth = services.CreateAuthServiceAdapter(_ErrorManager, _Settings, 0);
                var result = auth.TryLoginAndHandshake(false, AgentConnectionReason.UserInfoUpdated);
                if (result.Type == ResultType.Success)
                {
                    var ums = services.CreateUmsService(auth.SessionKey, auth.UmsUrl);
                    var confirmSlaResult = ums.ConfirmSLA();
                    // Only success sets Confirmed; failures are not reported to the caller.
                    if (confirmSlaResult.Type == ResultType.Success)
                    {
                        stateInfoFromAgent.SLAState = SLA_State.Confirmed;
                        _Settings.Configuration.ProductStateInfoXml.SetValue(stateInfoFromAgent.ToXml());
                        _FeaturesState.Init(_Settings.Configuration.AgentID.GetValue(), stateInfoFromAgent);
                }
                }
            }

        /// <summary>
        /// Sends the display name keyed by server name; returns an empty string on success, else a
        /// short error text from login or the update.
        /// </summary>
        public string UpdateSqlServerInfo(SqlServerInfo server)
        {
            var services = new ServiceFactory();
            var auth = services.CreateAuthServiceAdapter(_ErrorManager, _Settings, 0);
            var result = auth.TryLoginAndHandshake(false, AgentConnectionReason.UserInfoUpdated);
            if (result.Type != ResultType.Success)
            {
                return UmsResultManager.GetShortErrorMessage(result.FailReason);
            }

            var oUms = services.GetNativeUms(auth.SessionKey, auth.UmsUrl);
            var umsWrapper = new BaseUmsWrapper(_ErrorManager, 0, false);
            var properties = new[]
                                 {
                                   new NamedProperty {Name = "SqlServerDisplayName", Value = server.DisplayName}
                               };
            // The UMS call runs inside the wrapper's UmsDoIt, and its result is converted to the
            // shared OperationResult type before the check.
            var opr =
                umsWrapper.UmsDoIt(
                    () =>
                    {
                        var res = oUms.UpdateServerInfo(server.Name, properties);
                        var converter = new RepoProxy2Common(_ErrorManager);
                        return converter.ToSharedType<OperationResultString, OperationResult>(res);
                    });
            if (opr.Type != ResultType.Success)
            {
                return UmsResultManager.GetShortErrorMessage(opr.FailReason);
            }
            return string.Empty;
        }
    }
}

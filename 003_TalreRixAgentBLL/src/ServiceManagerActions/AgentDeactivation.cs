/*
 * Deactivates this agent: it logs in to the authentication service with the stored agent id and
 * token, wipes local account data when asked to, and then deactivates the agent on the service
 * with the new session key. A login failure other than ForceDisconnect stops everything with an
 * error. After ForceDisconnect the local wipe still runs, but the service call is skipped.
 * Failures come back as ServiceQueryResult values with FailReason NoConnectionWithDb and a short
 * message.
 */
using System;
using TalreRix.AgentBLL.DAL;
using TalreRix.SharedLocalBLL;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.SharedLocalBLL.Ums;
using TalreRix.SharedLocalBLL.UmsLight;
using UmsForAgent;
using CloudBLL.BLL;

namespace TalreRix.AgentBLL.ServiceManagerActions
{
    class AgentDeactivation
    {
        #region Fields (2)

        private readonly ServiceCore _Service;
        private readonly RepositoryBLL.Interfaces.ErrorManager ErrorManager;
        
        #endregion Fields

        #region Constructors (1)

        public AgentDeactivation(RepositoryBLL.Interfaces.ErrorManager errorManager, ServiceCore service)
        {
            ErrorManager = errorManager;
            _Service = service;
        }
        
        #endregion Constructors

        #region Methods (3)

        public ServiceQueryResult DeactivateAgent(DeactivationMethod method)
        {
            var factory = new ServiceFactory();
            IAuthService authService = factory.CreateAuthService(_Service.Settings.AuthenticationServiceURL, 0);
            LoginResult loginResult = authService.LoginByKeyEx(_Service.Settings.AgentID, AppInfo.Version, _Service.Settings.Token, false, AgentConnectionReason.NonBackup);
            var wasForceDisconnect = false;
            // ForceDisconnect is let through: the local wipe below still runs, and DeactivateInUms
            // is skipped.
            if (loginResult.Type == ResultType.Fail)
            {
                if (loginResult.FailReason == UmsFailReason.ForceDisconnect)
                {
                    wasForceDisconnect = true;
                }
                else
                {
                    string error = UmsResultManager.GetShortErrorMessage(loginResult.FailReason);
                    return new ServiceQueryResult { FailReason = ServiceFailReason.NoConnectionWithDb, Error = error };
                }
            }
            // Only AgentDelete wipes local data, and the wipe runs before the remote call, so
            // local data is gone even if that call then fails.
            if (method == DeactivationMethod.AgentDelete)
            {
                ServiceQueryResult result = RemoveFromAccount();
                if (!String.IsNullOrEmpty(result.Error))
                {
                    return result;
                }
            }

            if (!wasForceDisconnect)
            {
                return DeactivateInUms(authService, loginResult.Token);
            }

            return new ServiceQueryResult();
        }

        private ServiceQueryResult DeactivateInUms(IAuthService authService, Guid sessionKey)
        {
            // The session key from the login above authenticates the deactivation call.
            authService.AuthHeaderValue = new AuthHeader { SessionKey = sessionKey };
            OperationResult result = authService.DeactivateAgent();
            if (result.Type == ResultType.Fail)
            {
                string error = UmsResultManager.GetShortErrorMessage(result.FailReason);
                return new ServiceQueryResult { FailReason = ServiceFailReason.NoConnectionWithDb, Error = error };
            }

            return new ServiceQueryResult();
        }

        private ServiceQueryResult RemoveFromAccount()
        {
            // The table deletes and the reinsertion of the default configuration rows share this
            // transaction and are committed together.
            using (var sqlCeTransaction = _Service.Settings.Connection.BeginTransaction())
            {
                // DeleteAllObjects takes no transaction, so this cleanup is not part of the
                // transaction above.
                var scheduledRestoreAdapter = _Service.GetScheduledRestoreSdfAdapter();
                scheduledRestoreAdapter.DeleteAllObjects();

                // "1=1" is true for every row, so each Delete empties its table.
                _Service.Settings.Rev2Locations.Delete("1=1", sqlCeTransaction);
                _Service.Settings.TaskQueue.Delete("1=1", sqlCeTransaction);
                _Service.Settings.MissedNotifications.Delete("1=1", sqlCeTransaction);
                using (var command = _Service.Settings.Connection.CreateCommand())
                {
                    command.Transaction = sqlCeTransaction;
                    command.CommandText = "DELETE FROM Error2Days";
                    command.ExecuteNonQuery();
                }

                _Service.Settings.LastErrors.Delete("1=1", sqlCeTransaction);
                _Service.Settings.Events.Delete("1=1", sqlCeTransaction);
                _Service.Settings.Revisions.Delete("1=1", sqlCeTransaction);
                _Service.Settings.Files.Delete("1=1", sqlCeTransaction);

                // Configuration rows are deleted and reinserted with defaults in the same
                // transaction, so a commit never leaves the table empty.
                _Service.Settings.Configuration.Delete("1=1", sqlCeTransaction);
                _Service.Settings.Configuration.InitDefaultConfigurationItems(sqlCeTransaction);

                sqlCeTransaction.Commit();
            }

            // Runs after Commit so that each configuration item's cached value is reset as well;
            // the reinserted rows alone do not touch those caches.
            _Service.Settings.Configuration.ResetAccountLinks();

            return new ServiceQueryResult();
        }
        
        #endregion Methods
    }
}

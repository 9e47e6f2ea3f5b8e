/*
 * Keeps a SignalR client connection to a cloud notification hub and raises RevisionWasUploaded
 * with a database id whenever the hub reports a new backup. The hub's name and URL come from the
 * download adapter after a login handshake, and the connection is built lazily on the first
 * Subscribe. DatabaseIds records every id subscribed so far. When the connection closes, the
 * Closed handler retries every 60 seconds and then resubscribes the whole list, while Unsubscribe
 * notifies the hub and drops ids from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNet.SignalR.Client;
using UmsForAgent;
using CloudBLL.BLL;
using TalreRix.RepositoryBLL.Interfaces;
using ErrorManager = TalreRix.RepositoryBLL.Interfaces.ErrorManager;
using TalreRix.SharedLocalBLL.Downloading;
using TalreRix.RepositoryBLL.Utils;

namespace TalreRix.AgentBLL.ContinuousRestore
{
    public class CloudNewBackupSubscriber
    {
        public event EventHandler<SharedLocalBLL.Args<int>> RevisionWasUploaded;
        
        private HubConnection _HubConnection;
        private IHubProxy _Hub;

        /// <summary>
        /// Ids are appended without de-duplication, so an id subscribed twice stays listed after
        /// one Unsubscribe, because List.Remove removes only the first match.
        /// </summary>
        private readonly List<int> DatabaseIds;

        private readonly IErrorManager _ErrorManager;
        private readonly IUmsDownloadAdapter _UmsAdapter;

        public CloudNewBackupSubscriber(IErrorManager errorManager, IUmsDownloadAdapter umsDownloadAdapter)
        {
            _ErrorManager = errorManager;
            _UmsAdapter = umsDownloadAdapter;
            DatabaseIds = new List<int>();
        }

        /// <summary>
        /// Подписывается на базы данных
        /// </summary>
        /// <param name="databaseIds"></param>
        /// <returns>Возвращает true в случае, если соединение с нотификационным сервером закрыто</returns>
        public bool Subscribe(int [] databaseIds)
        {
            // The ids are recorded before any connection attempt, so a later reconnect through the
            // Closed handler still subscribes them.
            DatabaseIds.AddRange(databaseIds);

            var result = true;
            // The result is false when the connection cannot be built. Otherwise it is the outcome
            // of connecting, which is true when the connection was already up. The outcome of the
            // subscribe call does not affect the result.
            if ((_Hub == null) || (_HubConnection == null))
            {
                result = TryCreateConnection();
                if (!result)
                    return false;
            }
            
            if (_HubConnection.State == ConnectionState.Disconnected)
                result = TryToConnect();

            TryToSubscribe(databaseIds);
            return result;
        }

        /// <summary>
        /// Отписывается от уведомлений о новом Backup'е для указанных БД
        /// </summary>
        /// <param name="databaseIds"></param>
        public void Unsubscribe(int [] databaseIds)
        {
            try
            {
                // Skips the server call when there is no live connection. The ids are removed
                // locally either way, so they are not resubscribed after a reconnect.
                if ((_HubConnection != null) && (_HubConnection.State != ConnectionState.Disconnected))
                {
                    _Hub.Invoke("UnsubscribeFromBackupNotifications", databaseIds);
                }
            }
            catch (InvalidOperationException ex)
            {
                string msgFail = ErrorManager.PrepareErrorText(ex, string.Empty);
                _ErrorManager.Log("CloudEvents: " + msgFail);
            }
            foreach (int dbId in databaseIds)
            {
                this.DatabaseIds.Remove(dbId);
            }
        }

        #region private methods

        private bool TryCreateConnection()
        {
            _ErrorManager.Log("CloudEvents: LoginAndHandshake");
            // Login must succeed before hub details are requested. Any failure in this method
            // leaves both fields null, so the next Subscribe tries to build the connection again.
            OperationResult loginResult = _UmsAdapter.LoginAndHandshake(AgentConnectionReason.Regular);

            if (loginResult.Type != ResultType.Success)
            {
                _ErrorManager.Log("LoginAndHandshake: ", loginResult.FailReason);
                return false;
            }

            _ErrorManager.Log("CloudEvents: GetNotificationHubDetails");
            OperationResult<HubDetailsString> hubResult = _UmsAdapter.GetNotificationHubDetails();
            if (hubResult.Type != ResultType.Success || (hubResult.Data == null))
            {
                _ErrorManager.Log("GetNotificationHubDetails: ", hubResult.FailReason);
                return false;
            }

            string hubName = hubResult.Data.Name;
            string hubUrl = hubResult.Data.Url;

            if (string.IsNullOrEmpty(hubName))
            {
                _ErrorManager.Log("CloudEvents: Hub name is empty");
                return false;
            }

            if (!UrlValidator.IsValidUrl(hubUrl))
            {
                _ErrorManager.Log("CloudEvents: Hub url is invalid: {0}", hubUrl);
                return false;
            }

            // The event handlers and the hub proxy with its NewBackupWasUploaded callback are set
            // up before Start, because the SignalR client needs proxies and handlers registered
            // before the connection starts.
            _HubConnection = new HubConnection(hubUrl);
            _HubConnection.Closed += hubConnection_Closed;
            _HubConnection.Error += _HubConnection_Error;

            _Hub = _HubConnection.CreateHubProxy(hubName);
            _Hub.On<int>("NewBackupWasUploaded", OnRevisionWasUploaded);

            return true;
        }

        private bool TryToConnect()
        {
            try
            {
                if (_HubConnection.State != ConnectionState.Disconnected)
                    return true;
                
                _ErrorManager.Log("CloudEvents: Trying to connect to cloud notification service...");
                // Wait blocks the caller until the start task finishes. A failure surfaces as an
                // exception, which is recorded and turned into false.
                _HubConnection.Start().Wait();
                _ErrorManager.Log("CloudEvents: Collection was established.");
                return true;
            }
            catch (Exception ex)
            {
                _ErrorManager.AddError(ex);
                return false;
            }
        }

        private bool TryToSubscribe(int [] databaseIds)
        {
            try
            {
                _ErrorManager.Log("CloudEvents: invoke SubscribeForNewBackupNotifications");
                _Hub.Invoke("SubscribeForNewBackupNotifications", databaseIds);
                return true;
            }
            catch (Exception ex)
            {
                _ErrorManager.AddError(ex);
                return false;
            }
        }

        void _HubConnection_Error(Exception ex)
        {
            _ErrorManager.AddError(ex, "CloudEvents");
        }

        void hubConnection_Closed()
        {
            _ErrorManager.Log("CloudEvents: Collection to notification service was broken.");

            // Retries indefinitely on the thread that raised Closed, pausing 60 seconds between
            // attempts, then resubscribes every id still tracked.
            while (!TryToConnect())
            {
                _ErrorManager.Sleep(TimeSpan.FromSeconds(60));
            }

            TryToSubscribe(this.DatabaseIds.ToArray());
        }

        private void OnRevisionWasUploaded(int databaseId)
        {
            _ErrorManager.Log("CloudEvents: New backup for database {0} was detected in cloud.", databaseId);
            if (RevisionWasUploaded != null)
                RevisionWasUploaded(this, new SharedLocalBLL.Args<int>(databaseId));
        }

        #endregion
    }
}

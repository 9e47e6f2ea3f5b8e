/*
 * Runs the agent as a Windows service. OnStart only extends the start timeout and hands startup to
 * a background thread. That thread builds the error manager around a file log writer, loads the
 * agent config and creates the ServiceCore. It then opens an HTTP remoting channel, upgrades the
 * local settings file if one exists, and starts the core's threads. _ErrorManager, _Channel and
 * _ServiceCore may be unset if startup fails, so the failure path and the stop path check each for
 * null and undo only what exists.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Http;
using System.ServiceProcess;
using System.Threading;
using TalreRix.AgentBLL;
using TalreRix.AgentBLL.DAL;
using TalreRix.AgentBLL.EventLogs;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.Services;
using TalreRix.SharedLocalBLL;
using AppInfo = TalreRix.RepositoryBLL.AppInfo;
using EventId = TalreRix.SharedLocalBLL.DAL.EventId;

namespace TalreRix.Agent
{
	public class AgentService : ServiceBase
	{
        ServiceCore _ServiceCore = null;
        IErrorManager _ErrorManager = null;
        HttpChannel _Channel = null;
        /// <summary>
        /// Set only by the session-ended handler on a system shutdown, before it asks the service
        /// to stop; OnStop then passes the value to StopService.
        /// </summary>
        Boolean _SystemShutdown = false;
        private IContainer components = null;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
				components.Dispose();
			base.Dispose(disposing);
		}

        private void InitializeComponent()
        {
            this.ServiceName = "GalviRen Backup Agent";
        }

        public AgentService()
        {
            InitializeComponent();
            Microsoft.Win32.SystemEvents.SessionEnded += new Microsoft.Win32.SessionEndedEventHandler(SystemEvents_SessionEnded);
        }

        private void SystemEvents_SessionEnded(object sender, Microsoft.Win32.SessionEndedEventArgs e)
        {
            if (e.Reason == Microsoft.Win32.SessionEndReasons.SystemShutdown)
            {
                _SystemShutdown = true;
                // Stopping through a ServiceController routes the request through the service
                // control manager, so OnStop runs as for any other stop; the Running check skips
                // the request when the service is already stopping or stopped.
                ServiceController sc = new ServiceController(this.ServiceName);
                if (sc.Status == ServiceControllerStatus.Running)
                    sc.Stop();
            }
        }

        public override EventLog EventLog
        {
            // Entries written through the base class's EventLog go to the agent's shared event log
            // instead of a log created from the service name.
            get { return AgentEventLog.Inst._BaseEventLog; }
        }
        
        protected override void OnStart(string[] args)
        {
            // Extra start time in milliseconds, read from the registry, with 60000 (one minute)
            // used when the variable is absent.
            int additionalTimeout = RegistryWorker.Instance.GetInternalVariable<int>("AdditionalStartTimeout", 60000);
            try
            {
                RequestAdditionalTime(additionalTimeout);
            }
            catch (NotImplementedException)
            {
                // Mono's service host has no start timeout to extend.
            }
            // Startup runs off the service control thread so OnStart returns at once; as a
            // background thread it does not keep the process alive, and _ThreadFunc catches its
            // exceptions itself.
            Thread thread = new Thread(new ThreadStart(_ThreadFunc));
            thread.IsBackground = true;
            thread.Start();
        }

        private void _ThreadFunc()
        {
            try
            {
                // The log file is Logs\Agent.log under the local application data folder; whether
                // it writes at all comes from the lightweight settings.
                WinServiceLogWriter wslw = new WinServiceLogWriter(
                    Path.Combine(AppInfo.AppDataLocal, "Logs"),
                    "Agent.log");
                wslw.Enabled = LightweightSettings.Inst.LoggingEnabled;
                _ErrorManager = new ErrorManager(new IErrorListener[] { wslw });
                AgentConfig cfg = new AgentConfig();
                cfg.Load();
                _ServiceCore = new ServiceCore(_ErrorManager, cfg);

                // The agent ID is read once and reused for the startup message and for tagging
                // error reports.
                Guid agentId = _ServiceCore.Settings.Configuration.AgentID.GetValue();
                _ErrorManager.Log("GalviRen Backup Agent service has started successfully.\r\nAgent Id {0}", agentId);

                OpenChannel(cfg.Port);

                // A false result means the upgrade failed and Stop has already been requested, so
                // the rest of startup is skipped.
                if (!TryUpgradeLocalStorage())
                    return;

                _ServiceCore.Settings.RevRegistrator.MarkIncompleteRevisionAsBackupFailed();

                bool sendReportsFromAgent = _ServiceCore.Settings.Configuration.SendReportsFromAgent.GetValue();
                if (sendReportsFromAgent)
                {
                    String aerAddress = _ServiceCore.Settings.Configuration.ErrorReportingServiceURL.GetValue();
                    // Reports go to the configured error reporting URL, tagged as coming from the
                    // agent with its ID and the application version.
                    SendingListener sl = new SendingListener(wslw, aerAddress,
                        ErrorSenderType.Agent, agentId, AppInfo.Version);

                    _ErrorManager.AddListener(sl);
                }

                // The static ServiceCore.Instance is set only after the threads start, so BLL code
                // reading it sees null until then, and always null after a failed start.
                _ServiceCore.StartAllThreads();
                
                //Sets public static ref. used in classes of BLL.
                ServiceCore.Instance = _ServiceCore;
            }
            catch (Exception ex)
            {
                // Cleanup runs in reverse order of setup, and its own failures are swallowed so
                // nothing escapes the background thread.
                RegisterException(ex);

                try
                {
                    if(_Channel != null)
                        ChannelServices.UnregisterChannel(_Channel);
                    if(_ServiceCore != null)
                        _ServiceCore.StopAllThreads();
                }
                catch { }
            }
        }

        /// <summary>
        /// Returns true when there is no settings file or it now matches CURRENT_SCHEMA_VERSION.
        /// With a file at version 3 and a current version of 5, success logs "from 3 to 5", while a
        /// file already at 5 logs nothing. On error it logs both versions, records the message and
        /// requests a stop.
        /// </summary>
        private bool TryUpgradeLocalStorage()
        {
            String path = SettingsStorage.GetDefaultFileName();
            if (File.Exists(path))
            {
                SettingsStorageUpgrader ssu = new SettingsStorageUpgrader(
                    _ErrorManager, path, new MainUpgradeStorage(), SettingsStorage.CURRENT_SCHEMA_VERSION);
                
                String error = ssu.TryUpgradeStructure().ErrorMessage;
                if (!String.IsNullOrEmpty(error))
                {
                    _ErrorManager.Log(
                        "An error occurred when updating local settings storage from version {0} to version {1}.",
                        ssu.PreviousVersion, SettingsStorage.CURRENT_SCHEMA_VERSION);
                    _ErrorManager.AddError(error);
                    Stop();
                    return false;
                }
                if (SettingsStorage.CURRENT_SCHEMA_VERSION > ssu.PreviousVersion)
                    _ErrorManager.Log(
                        "Local settings storage was successfully updated from version {0} to version {1}.",
                        ssu.PreviousVersion, SettingsStorage.CURRENT_SCHEMA_VERSION);
            }

            return true;
        }

        protected override void OnStop()
        {
            StopService(_SystemShutdown);
        }

        /// <summary>
        /// Each step goes through TryDo, so a failure while unregistering the channel still lets
        /// the core threads stop; the final message is logged only if startup got as far as
        /// creating the error manager.
        /// </summary>
        private void StopService(Boolean shutdown)
        {
            if (_Channel != null)
                TryDo(delegate()
                {
                    ChannelServices.UnregisterChannel(_Channel);
                });

            if (_ServiceCore != null)
                TryDo(delegate()
                {
                    _ServiceCore.StopAllThreads();
                });

            if (_ErrorManager != null)
                _ErrorManager.Log("GalviRen Backup Agent service has been stopped.");
        }

        private delegate void VoidDel();

        /// <summary>
        /// Runs the delegate and sends any exception to RegisterException instead of letting it
        /// propagate.
        /// </summary>
        private void TryDo(VoidDel del)
        {
            try
            {
                del();
            }
            catch (Exception ex)
            {
                RegisterException(ex);
            }
        }

        private void OpenChannel(int port)
        {
            // One HttpChannel on the configured port both listens for and sends remoting calls.
            _Channel = new HttpChannel(port);
            ChannelServices.RegisterChannel(_Channel, false);

            // Clients reach ServiceManager at the URI "ServiceManager" on this port; Singleton
            // mode serves every call from one shared instance.
            RemotingConfiguration.RegisterWellKnownServiceType(
                typeof(ServiceManager),
                "ServiceManager",
                WellKnownObjectMode.Singleton);
        }

        /// <summary>
        /// Always writes to the event log first. It then reports through the error manager if one
        /// exists; otherwise it appends directly to Agent.log in the root of the local application
        /// data folder. Thread aborts are ignored, and any failure while logging is swallowed.
        /// </summary>
        private void RegisterException(Exception ex)
        {
            if (ex is ThreadAbortException)
                return;

            try
            {
                AgentEventLog.Inst.WriteEntry(
                    ErrorManager.PrepareErrorText(ex, String.Empty),
                    EventLogEntryType.Error,
                    EventId.AgentException);

                if (_ErrorManager != null)
                {
                    _ErrorManager.AddError(ex);
                }
                else
                {
                    String fileName = Path.Combine(AppInfo.AppDataLocal, "Agent.log");
                    using (FileStream fs = new FileStream(fileName, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
                    using (StreamWriter sw = new StreamWriter(fs))
                    {
                        // Each line is a UTC timestamp, a tab, then the prepared error text.
                        sw.WriteLine("{0}\t{1}", DateTime.Now.ToUniversalTime(), ErrorManager.PrepareErrorText(ex, String.Empty));
                    }
                }
            }
            catch { }
        }
	}
}

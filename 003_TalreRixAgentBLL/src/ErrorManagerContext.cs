/*
 * Builds error managers that write to a log file in the Logs folder under local app data. When the
 * agent's configuration allows it, they also send reports through a SendingListener, which is kept
 * so SendReport can reach it later.
 */
using System;
using TalreRix.SharedLocalBLL;
using TalreRix.RepositoryBLL;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.AgentBLL.DAL;
using System.IO;


namespace TalreRix.AgentBLL
{
	public class ErrorManagerContext
	{
		private readonly SettingsStorage Settings;
		private SendingListener _ErrorSender;
		/// <summary>
		/// Supplied by the caller and only stored here; nothing in this class writes to it.
		/// </summary>
		public readonly IErrorManager MainErrorManager;//for native methods, for errors which should be reported and don't fit to current context

		public ErrorManagerContext(SettingsStorage settings, IErrorManager errorManager)
		{
			MainErrorManager = errorManager;
			Settings = settings;
		}

	    public ErrorManager CreateErrorManager(string logFile, bool writeDate = true)
	    {
	        var log = CreateLogger(logFile, writeDate);
	        var sender = new ErrorManager(log);
	        // Null settings count as reporting switched off, so no listener is made.
	        var sendReports = Settings != null && Settings.Configuration.SendReportsFromAgent.GetValue();
	        if (sendReports)
	        {
	            var serviceAddress = ConfigItems.DF_AER_SERVICE_URL;
	            var scSettingsPuid = Settings.AgentID;
	            var scExeVersion = SharedLocalBLL.AppInfo.Version;
	            // Each call reaching this line replaces the stored listener, so SendReport uses
	            // the one from the latest call.
	            _ErrorSender = new SendingListener(log, serviceAddress, ErrorSenderType.Agent, scSettingsPuid, scExeVersion);
	            sender.AddListener(_ErrorSender);
	        }
	        return sender;
	    }

	    public WinServiceLogWriter CreateLogger(string logFile, bool writeDate)
	    {
	        var logger =  new WinServiceLogWriter(Path.Combine(RepositoryBLL.AppInfo.AppDataLocal, "Logs"), logFile) {WriteDate = writeDate};
	        // Copied once here from the lightweight settings.
	        logger.Enabled = LightweightSettings.Inst.LoggingEnabled;
	        return logger;
	    }

	    public void SendReport(ErrorSeverityType severity, Exception ex)
	    {
	        // With no listener (reporting off, or CreateErrorManager not yet called) the report is
	        // silently dropped.
	        if(_ErrorSender != null)
            {
	            _ErrorSender.SendReport(severity, ex);
	        }
	    }
	}
}

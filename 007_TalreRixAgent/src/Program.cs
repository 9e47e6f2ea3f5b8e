/*
 * Hands one AgentService to the service host and installs a last-chance handler for exceptions
 * that no other code caught. The handler writes the error text to the agent event log and appends
 * it to Agent.log in the local application data folder. It ignores thread aborts and any failure
 * while logging.
 */
using System;
using System.ServiceProcess;
using TalreRix.AgentBLL.EventLogs;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL;
using System.IO;
using System.Diagnostics;
using System.Security.Principal;
using System.Threading;
using TalreRix.SharedLocalBLL;
using AppInfo = TalreRix.RepositoryBLL.AppInfo;
using EventId = TalreRix.SharedLocalBLL.DAL.EventId;

namespace TalreRix.Agent
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[] 
			{ 
				new AgentService() 
			};
            // The handler is registered before Run so exceptions on any thread during the
            // service's life are recorded; it only logs and does not keep the process from
            // terminating.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(ErrFunction);
            ServiceBase.Run(ServicesToRun);
        }

        static void ErrFunction(object o, UnhandledExceptionEventArgs e)
        {
            Exception exception = (Exception)e.ExceptionObject;

            if (exception is ThreadAbortException)
                return;

            try
            {
                String configAndEnviroment;
                configAndEnviroment = ErrorManager.PrepareErrorText(exception, String.Empty);

                AgentEventLog.Inst.WriteEntry(
                    configAndEnviroment,
                    EventLogEntryType.Error,
                    EventId.AgentException);

                String fileName = Path.Combine(AppInfo.AppDataLocal, "Agent.log");
                // Opening the file in append mode with FileShare.ReadWrite lets this write succeed
                // while other handles keep the file open.
                using (FileStream fs = new FileStream(fileName, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
                using (StreamWriter sw = new StreamWriter(fs))
                {
                    // Same line format as the service's fallback log: a UTC timestamp, a tab, then
                    // the error text.
                    sw.WriteLine("{0}\t{1}", DateTime.Now.ToUniversalTime(), configAndEnviroment);
                }
            }
            catch { }
        }
    }
}

/*
 * Gives the GUI a client for the agent service. The constructor calls
 * BinaryHttpClientChannel.Register, then builds a remoting proxy to IServiceManager on localhost
 * at the port in the agent config. Most IServiceManager methods pass the call to that proxy and
 * turn failures into result objects. A WebException runs DetectFailReason, which checks the
 * Windows service list and status and may update State, raising ServiceStateChanged. Other
 * exceptions become results only if IsKnowServerException recognises them; the rest are rethrown.
 * RunService and StopService start and stop the Windows service directly and set State themselves.
 */
using System;
using System.Reflection;
using System.ServiceProcess;
using TalreRix.AgentBLL;
using TalreRix.AgentBLL.BackupDB.Configurations;
using TalreRix.SharedLocalBLL;
using TalreRix.SharedLocalBLL.DAL;
using System.Security.Principal;
using System.IO;
using System.Net;

namespace TalreRix.GuiTool.Engine
{
	public class ServiceQueryExecutor : IServiceManager
	{
		/// <summary>
		/// Remoting proxy created once in the constructor and used by every forwarding method.
		/// Activator.GetObject does not contact the agent, so a missing agent shows up only on the
		/// first real call, as an exception.
		/// </summary>
		private IServiceManager _Service;

		/// <summary>
		/// Static, so one lock is shared by all instances. The State setter holds it while
		/// assigning and while the event handlers run.
		/// </summary>
		private readonly static object Synchronizer = new object();

		public event EventHandler ServiceStateChanged;

		/// <summary>
		/// The null check skips raising when there are no subscribers. Handlers run on the caller's
		/// thread, inside the lock taken by the State setter.
		/// </summary>
		private void OnServiceStateChanged()
		{
			if (ServiceStateChanged == null)
				return;

			ServiceStateChanged(this, EventArgs.Empty);
		}

		/// <summary>
		/// Starts as Unknown. Only the setter changes it, and it is called from DetectFailReason,
		/// RunService and StopService.
		/// </summary>
		private ServiceState _State = ServiceState.Unknown;
		public ServiceState State
		{
			get { return _State; }
			set
			{
				// An unchanged value returns early, so the event fires only on a real change. For
				// example, three failed queries in a row that each find the service not running
				// raise ServiceStateChanged once.
				if (_State == value)
					return;
				lock (Synchronizer)
				{
					_State = value;
					OnServiceStateChanged();
				}
			}
		}

		public ServiceQueryExecutor()
		{
			BinaryHttpClientChannel.Register();
			// The agent listens on the port of its sqlcba.cfg.
			AgentConfig config = new AgentConfig();
			config.Load();
			_Service = (IServiceManager)Activator.GetObject(typeof(IServiceManager),
				String.Format("http://localhost:{0}/ServiceManager", config.Port));
		}

		/// <summary>
		/// Reports whether a Windows service named ToolEnvironment.AgentServiceName exists.
		/// DetectFailReason uses it as its first check.
		/// </summary>
		public bool IsServiceInstalled()
		{
			ServiceController[] services;
			try
			{
				services = ServiceController.GetServices();
			}
			catch (NotImplementedException)
			{
				// Mono has no service list; the agent may still run there (mono-service), so it
				// counts as installed and a missing agent shows as not running.
				return true;
			}
			// Linear scan with ==, an ordinal, case-sensitive comparison, so the configured name
			// must match the registered service name exactly.
			foreach (ServiceController service in services)
			{
				if (service.ServiceName == ToolEnvironment.AgentServiceName)
					return true;
			}
			return false;
		}

		public bool IsServiceRunning()
		{
			try
			{
				// If no service has this name, reading Status throws InvalidOperationException.
				// The trailing catch-all turns that into false.
				ServiceController service = new ServiceController(ToolEnvironment.AgentServiceName);
				return service.Status == ServiceControllerStatus.Running;
			}
			catch (NotImplementedException)
			{
				// Mono has no service manager: the agent runs when it answers.
				try
				{
					// Any round trip that returns counts as running; only a WebException counts as
					// not running. Other exceptions from this probe are not caught here and reach
					// the caller, because the trailing catch covers only the outer try body.
					_Service.GetGuiState();
					return true;
				}
				catch (WebException)
				{
					return false;
				}
			}
			catch { return false; }
		}

		/// <summary>
		/// The checks run in a fixed order: a service that is not installed is never asked whether
		/// it runs. When both checks pass, the method returns Unknown and leaves State as it was,
		/// so a WebException while the service is running yields Unknown.
		/// </summary>
		private ServiceFailReason DetectFailReason()
		{
			ServiceFailReason reason;
			if (!IsServiceInstalled())
			{
				reason = ServiceFailReason.NotInstalled;
				State = ServiceState.NotInstalled;
			}
			else if (!IsServiceRunning())
			{
				reason = ServiceFailReason.NotRunning;
				State = ServiceState.NotRunning;
			}
			else
				reason = ServiceFailReason.Unknown;
			return reason;
		}

		public ServiceQueryResult SetWatchObject(SqlServersInfo instance)
		{
			// The anonymous method returns a ServiceQueryResult, so this call binds to the Do
			// overload that takes ServiceQueryDelegate.
			return Do(delegate()
			{
				return _Service.SetWatchObject(instance);
			});
		}

		public ServiceQueryResult SetWatchObject(DatabaseInfo db)
		{
			return Do(delegate()
			{
				return _Service.SetWatchObject(db);
			});
		}

		public ServiceQueryResult ResetGuiState()
		{
			return Do(delegate()
			{
				return _Service.ResetGuiState();
			});
		}

		public ServiceQueryResult SetGuiState(EGuiState state)
		{
			return Do(delegate()
			{
				return _Service.SetGuiState(state);
			});
		}

		public ServiceQueryResult ResetGuiState(EGuiState state)
		{
			return Do(delegate()
			{
				return _Service.ResetGuiState(state);
			});
		}

		/// <summary>
		/// Written out in full rather than through Do, because Do's overloads only construct
		/// ServiceQueryResult, RevisionListQueryResult and EventListQueryResult. The same inline
		/// pattern repeats in the other query methods with their own result types.
		/// </summary>
		public ServiceQueryEGuiStateResult GetGuiState()
		{
			try
			{
				return _Service.GetGuiState();
			}
			catch (WebException ex)
			{
				// May change State and fire ServiceStateChanged before the error result is
				// returned to the caller.
				ServiceFailReason reason = DetectFailReason();

				return new ServiceQueryEGuiStateResult
				{
					Error = ex.Message,
					FailReason = reason
				};
			}
			catch (Exception ex)
			{
				string message;
				if (IsKnowServerException(ex, out message))
					return new ServiceQueryEGuiStateResult
					{
						Error = message,
						FailReason = ServiceFailReason.Unknown
					};

				// not identified, rethrow
				throw ex;
			}
		}

		/// <summary>
		/// Unlike the other forwarders, every exception, including a connection failure, is
		/// returned as its message. DetectFailReason is not called, so State does not change on
		/// this path.
		/// </summary>
		public string Execute(BaseConfiguration args)
		{
			try
			{
				return _Service.Execute(args);
			}
			catch (Exception ex)
			{
				return ex.Message;
			}
		}

		public ServiceQueryResult Backup(string[] args, string passPhrase)
		{
			return Do(delegate()
			{
				return _Service.Backup(args, passPhrase);
			});
		}

		public ServiceQueryResult AddSqlServerInfo(SqlServersInfo server)
		{
			return Do(delegate()
			{
				return _Service.AddSqlServerInfo(server);
			});
		}

		public ServiceQueryResult UpdateSqlServerInfo(SqlServersInfo server)
		{
			return Do(delegate()
			{
				return _Service.UpdateSqlServerInfo(server);
			});
		}

		/// <summary>
		/// Each catch builds a ServersQueryResult carrying only Error and FailReason; no server
		/// data is set on failure.
		/// </summary>
		public ServersQueryResult GetSqlServers(bool extractSchedule)
		{
			try
			{
				return _Service.GetSqlServers(extractSchedule);
			}
			catch (WebException ex)
			{
				ServiceFailReason reason = DetectFailReason();

				return new ServersQueryResult
				{
					Error = ex.Message,
					FailReason = reason
				};
			}
			catch (Exception ex)
			{
				string message;
				if (IsKnowServerException(ex, out message))
					return new ServersQueryResult
					{
						Error = message,
						FailReason = ServiceFailReason.Unknown
					};

				// not identified, rethrow
				throw ex;
			}
		}

		public ServerQueryResult GetSqlServerByName(string instance)
		{
			try
			{
				return _Service.GetSqlServerByName(instance);
			}
			catch (WebException ex)
			{
				ServiceFailReason reason = DetectFailReason();

				return new ServerQueryResult
				{
					Error = ex.Message,
					FailReason = reason
				};
			}
			catch (Exception ex)
			{
				string message;
				if (IsKnowServerException(ex, out message))
					return new ServerQueryResult
					{
						Error = message,
						FailReason = ServiceFailReason.Unknown
					};

				// not identified, rethrow
				throw ex;
			}
		}

		public ServiceQueryResult AddDatabaseInfo(DatabaseInfo db)
		{
			return Do(delegate()
			{
				return _Service.AddDatabaseInfo(db);
			});
		}

		public ServiceQueryResult UpdateDatabaseInfo(DatabaseInfo db)
		{
			return Do(delegate()
			{
				return _Service.UpdateDatabaseInfo(db);
			});
		}

		public DatabasesQueryResult GetDatabases(SqlServersInfo server)
		{
			try
			{
				return _Service.GetDatabases(server);
			}
			catch (WebException ex)
			{
				ServiceFailReason reason = DetectFailReason();

				return new DatabasesQueryResult
				{
					Error = ex.Message,
					FailReason = reason
				};
			}
			catch (Exception ex)
			{
				string message;
				if (IsKnowServerException(ex, out message))
					return new DatabasesQueryResult
					{
						Error = message,
						FailReason = ServiceFailReason.Unknown
					};

				// not identified, rethrow
				throw ex;
			}
		}

		public DatabasesQueryResult GetAllDatabases()
		{
			try
			{
				return _Service.GetAllDatabases();
			}
			catch (WebException ex)
			{
				ServiceFailReason reason = DetectFailReason();

				return new DatabasesQueryResult
				{
					Error = ex.Message,
					FailReason = reason
				};
			}
			catch (Exception ex)
			{
				string message;
				if (IsKnowServerException(ex, out message))
					return new DatabasesQueryResult
					{
						Error = message,
						FailReason = ServiceFailReason.Unknown
					};

				// not identified, rethrow
				throw ex;
			}

		}

		public DatabaseQueryResult GetDatabaseBy(int instanceId, string dbName)
		{
			try
			{
				return _Service.GetDatabaseBy(instanceId, dbName);
			}
			catch (WebException ex)
			{
				ServiceFailReason reason = DetectFailReason();

				return new DatabaseQueryResult
				{
					Error = ex.Message,
					FailReason = reason
				};
			}
			catch (Exception ex)
			{
				string message;
				if (IsKnowServerException(ex, out message))
					return new DatabaseQueryResult
					{
						Error = message,
						FailReason = ServiceFailReason.Unknown
					};

				// not identified, rethrow
				throw ex;
			}
		}

		public ScheduleQueryResult GetSchedule(SqlServersInfo server)
		{
			try
			{
				return _Service.GetSchedule(server);
			}
			catch (WebException ex)
			{
				ServiceFailReason reason = DetectFailReason();

				return new ScheduleQueryResult
				{
					Error = ex.Message,
					FailReason = reason
				};
			}
			catch (Exception ex)
			{
				string message;
				if (IsKnowServerException(ex, out message))
					return new ScheduleQueryResult
					{
						Error = message,
						FailReason = ServiceFailReason.Unknown
					};

				// not identified, rethrow
				throw ex;
			}
		}

		public ServiceQueryResult SetSchedule(ScheduleInfo schedule, DatabaseInfo[] databases, bool recreate)
		{
			return Do(delegate()
			{
				return _Service.SetSchedule(schedule, databases, recreate);
			});
		}

		public ServiceQueryResult RemoveSchedule(SqlServersInfo server)
		{
			return Do(delegate()
			{
				return _Service.RemoveSchedule(server);
			});
		}

		public ServiceQueryResult ChangeScheduleStatus(ScheduleInfo schedule)
		{
			return Do(delegate()
			{
				return _Service.ChangeScheduleStatus(schedule);
			});
		}

		/// <summary>
		/// Returns a RevisionListQueryResult, so this call binds to the Do overload that takes
		/// RevisionsQueryDelegate.
		/// </summary>
		public RevisionListQueryResult GetHistoryRevisionsFor(
			SqlServersInfo instance, int pageSize, int pageNumber)
		{
			return Do(delegate()
			{ return _Service.GetHistoryRevisionsFor(instance, pageSize, pageNumber); });
		}

		public RevisionListQueryResult GetHistoryRevisionsFor(
			SqlServersInfo instance, DatabaseInfo db, int pageSize, int pageNumber)
		{
			return Do(delegate()
			{ return _Service.GetHistoryRevisionsFor(instance, db, pageSize, pageNumber); });
		}

		public RevisionListQueryResult GetHistoryRevisionsFor(
			SqlServersInfo instance, HistoryRange range)
		{
			return Do(delegate()
			{ return _Service.GetHistoryRevisionsFor(instance, range); });
		}

		public RevisionListQueryResult GetHistoryRevisionsFor(
			DatabaseInfo db, HistoryRange range)
		{
			return Do(delegate()
			{ return _Service.GetHistoryRevisionsFor(db, range); });
		}

		public ServiceQueryBoolResult HasNotUploadedRevision(SqlServersInfo instance)
		{
			try
			{
				return _Service.HasNotUploadedRevision(instance);
			}
			catch (WebException ex)
			{
				ServiceFailReason reason = DetectFailReason();

				return new ServiceQueryBoolResult
				{
					Error = ex.Message,
					FailReason = reason
				};
			}
			catch (Exception ex)
			{
				string message;
				if (IsKnowServerException(ex, out message))
					return new ServiceQueryBoolResult
					{
						Error = message,
						FailReason = ServiceFailReason.Unknown
					};

				// not identified, rethrow
				throw ex;
			}
		}

		public ServiceQueryResult UncheckNeedUploadRevisions(SqlServersInfo instance)
		{
			return Do(delegate()
			{ return _Service.UncheckNeedUploadRevisions(instance); });
		}

		/// <summary>
		/// Binds to the Do overload that takes ErrorsQueryDelegate and builds an
		/// EventListQueryResult on failure.
		/// </summary>
		public EventListQueryResult GetEventsFor(int revisionId)
		{
			return Do(delegate()
			{ return _Service.GetEventsFor(revisionId); });
		}

		public RevisionListQueryResult GetRevisionsBackupInProgress()
		{
			return Do(delegate()
			{ return _Service.GetRevisionsBackupInProgress(); });
		}

		public RevisionListQueryResult GetRevisionsUploadingInProgress()
		{
			return Do(delegate()
			{ return _Service.GetRevisionsUploadingInProgress(); });
		}

		public UploadProgressQueryResult GetUploadProgress()
		{
			try
			{
				return _Service.GetUploadProgress();
			}
			catch (WebException ex)
			{
				ServiceFailReason reason = DetectFailReason();

				return new UploadProgressQueryResult
				{
					Error = ex.Message,
					FailReason = reason
				};
			}
			catch (Exception ex)
			{
				string message;
				if (IsKnowServerException(ex, out message))
					return new UploadProgressQueryResult
					{
						Error = message,
						FailReason = ServiceFailReason.Unknown
					};

				// not identified, rethrow
				throw ex;
			}
		}

		public SummaryInfoQueryResult GetSummaryInfo(SqlServersInfo instance, DateTime beginDate)
		{
			try
			{
				return _Service.GetSummaryInfo(instance, beginDate);
			}
			catch (WebException ex)
			{
				ServiceFailReason reason = DetectFailReason();

				return new SummaryInfoQueryResult
				{
					Error = ex.Message,
					FailReason = reason
				};
			}
			catch (Exception ex)
			{
				string message;
				if (IsKnowServerException(ex, out message))
					return new SummaryInfoQueryResult
					{
						Error = message,
						FailReason = ServiceFailReason.Unknown
					};

				// not identified, rethrow
				throw ex;
			}
		}

		public SummaryInfoQueryResult GetSummaryInfo(DatabaseInfo db, DateTime beginDate)
		{
			try
			{
				return _Service.GetSummaryInfo(db, beginDate);
			}
			catch (WebException ex)
			{
				ServiceFailReason reason = DetectFailReason();

				return new SummaryInfoQueryResult
				{
					Error = ex.Message,
					FailReason = reason
				};
			}
			catch (Exception ex)
			{
				string message;
				if (IsKnowServerException(ex, out message))
					return new SummaryInfoQueryResult
					{
						Error = message,
						FailReason = ServiceFailReason.Unknown
					};

				// not identified, rethrow
				throw ex;
			}
		}

		/// <summary>
		/// Each delegate type fixes a return type. Overload resolution on the anonymous method's
		/// return type then picks the Do that builds the matching failure result.
		/// </summary>
		private delegate ServiceQueryResult ServiceQueryDelegate();

		/// <summary>
		/// Runs the delegate. On a WebException it returns Error plus the reason found by
		/// DetectFailReason. On a recognised server exception it returns that message with reason
		/// Unknown. Anything else is rethrown.
		/// </summary>
		private ServiceQueryResult Do(ServiceQueryDelegate del)
		{
			try
			{
				return del();
			}
			catch (WebException ex)
			{
				ServiceFailReason reason = DetectFailReason();

				return new ServiceQueryResult
				{
					Error = ex.Message,
					FailReason = reason
				}; ;
			}
			catch (Exception ex)
			{
				string message;
				if (IsKnowServerException(ex, out message))
					return new ServiceQueryResult
					{
						Error = message,
						FailReason = ServiceFailReason.Unknown
					};

				// not identified, rethrow
				throw ex;
			}
		}

		private delegate RevisionListQueryResult RevisionsQueryDelegate();

		private RevisionListQueryResult Do(RevisionsQueryDelegate del)
		{
			try
			{
				return del();
			}
			catch (WebException ex)
			{
				ServiceFailReason reason = DetectFailReason();

				return new RevisionListQueryResult
				{
					Error = ex.Message,
					FailReason = reason
				};
			}
			catch (Exception ex)
			{
				string message;
				if (IsKnowServerException(ex, out message))
					return new RevisionListQueryResult
					{
						Error = message,
						FailReason = ServiceFailReason.Unknown
					};

				// not identified, rethrow
				throw ex;
			}
		}

		private delegate EventListQueryResult ErrorsQueryDelegate();

		private EventListQueryResult Do(ErrorsQueryDelegate del)
		{
			try
			{
				return del();
			}
			catch (WebException ex)
			{
				ServiceFailReason reason = DetectFailReason();

				return new EventListQueryResult
				{
					Error = ex.Message,
					FailReason = reason
				};
			}
			catch (Exception ex)
			{
				string message;
				if (IsKnowServerException(ex, out message))
					return new EventListQueryResult
					{
						Error = message,
						FailReason = ServiceFailReason.Unknown
					};

				// not identified, rethrow
				throw ex;
			}
		}

		/// <summary>
		/// Starts ss service
		/// </summary>
		internal string RunService()
		{
			try
			{
				// Only a Stopped service is started. Any other status, such as Running,
				// StartPending or Paused, just sets State to Running.
				ServiceController service = new ServiceController(ToolEnvironment.AgentServiceName);
				if (service.Status == ServiceControllerStatus.Stopped)
				{
					// Start returns without waiting for the service to reach Running, so State is
					// set to Running while the service may still be starting.
					service.Start();
					State = ServiceState.Running;
					return String.Empty;
				}
				else
				{
					State = ServiceState.Running;
					return String.Empty;
				}
			}
			catch (InvalidOperationException ex)
			{
				// Runs when the service controller throws InvalidOperationException.
				// Non-administrators get a fixed permission message; administrators get the
				// exception text. A service name that does not exist also lands here, through
				// Status.
				WindowsIdentity identity = WindowsIdentity.GetCurrent();
				WindowsPrincipal currentUser = new WindowsPrincipal(identity);
				bool isAdmin = currentUser.IsInRole(WindowsBuiltInRole.Administrator);
				if (!isAdmin)
					return "You don’t have permissions to start/stop a service.";
				return ex.Message;
			}
			catch (Exception ex)
			{
				// Any other failure is passed to ExceptionManager.TrySendReport and its message is
				// returned. An empty string is returned only on success.
				ExceptionManager
					.TrySendReport(ex, false);
				return ex.Message;
			}
		}

		/// <summary>
		/// Stop ss service
		/// </summary>
		internal string StopService()
		{
			try
			{
				ServiceController service = new ServiceController(ToolEnvironment.AgentServiceName);
				// Stop is called only when the service is Running. In every status that does not
				// throw, including Paused or StartPending, State still becomes NotRunning.
				if (service.Status == ServiceControllerStatus.Running)
				{
					service.Stop();
				}
				State = ServiceState.NotRunning;
				return String.Empty;
			}
			catch (InvalidOperationException ex)
			{
				WindowsIdentity identity = WindowsIdentity.GetCurrent();
				WindowsPrincipal currentUser = new WindowsPrincipal(identity);
				bool isAdmin = currentUser.IsInRole(WindowsBuiltInRole.Administrator);
				if (!isAdmin)
					return "You don’t have permissions to start/stop a service.";
				return ex.Message;
			}
			catch (Exception ex)
			{
				ExceptionManager
					.TrySendReport(ex, false);
				return ex.Message;
			}
		}

		/// <summary>
		/// Goes through the ServiceQueryDelegate overload of Do, so the compiler requires the
		/// agent's result type to derive from ServiceQueryResult. On success the agent's string
		/// result is cast back. On failure Do builds a plain ServiceQueryResult, whose Error and
		/// FailReason are copied into a new ServiceQueryStringResult.
		/// </summary>
		public ServiceQueryStringResult GetOption(int itemId)
		{
			ServiceQueryResult res = Do(delegate()
			{
				return _Service.GetOption(itemId);
			});
			if (res is ServiceQueryStringResult)
				return (ServiceQueryStringResult)res;
			return new ServiceQueryStringResult()
			{
				Error = res.Error,
				FailReason = res.FailReason
			};
		}

		public ServiceQueryResult SetOption(int itemId, string value)
		{
			return Do(delegate()
			{
				return _Service.SetOption(itemId, value);
			});
		}

		public ServiceQueryBoolResult IsServiceHasSaPermission(string instance)
		{
			try
			{
				return _Service.IsServiceHasSaPermission(instance);
			}
			catch (WebException ex)
			{
				ServiceFailReason reason = DetectFailReason();

				return new ServiceQueryBoolResult()
				{
					Error = ex.Message,
					FailReason = reason
				};
			}
			catch (Exception ex)
			{
				string message;
				if (IsKnowServerException(ex, out message))
					return new ServiceQueryBoolResult()
					{
						Error = message,
						FailReason = ServiceFailReason.Unknown
					};

				// not identified, rethrow
				throw ex;
			}
		}

		/// <summary>
		/// Recognises two exception shapes, each requiring an inner exception. When it returns
		/// false, message stays empty.
		/// </summary>
		private bool IsKnowServerException(Exception ex, out string message)
		{
			message = String.Empty;
			if (ex is IOException && ex.InnerException != null)
			{
				// The text "Server stack trace:" in either the outer or inner stack trace marks
				// the exception as coming from the agent side. In that case the inner exception's
				// message is shown to the user.
				if (ex.StackTrace.Contains("Server stack trace:") ||
					ex.InnerException.StackTrace.Contains("Server stack trace:"))
				{
					message = ex.InnerException.Message;
					return true;
				}
			}
			if (ex is TargetInvocationException && ex.InnerException != null)
			{
				// Besides the stack-trace marker, an inner message equal to "ServiceCore.Instance"
				// also matches. The comparison ignores case, so "servicecore.instance" matches
				// too.
				if (ex.StackTrace.Contains("Server stack trace:") ||
					ex.InnerException.StackTrace.Contains("Server stack trace:") ||
					String.Compare(ex.InnerException.Message, "ServiceCore.Instance", true) == 0)
				{
					// Every TargetInvocationException that matches gets this same fixed text; the
					// inner message is not passed on.
					message = "Service not responding.";
					return true;
				}
			}
			return false;
		}
	}
}

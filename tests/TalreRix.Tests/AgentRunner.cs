using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using TalreRix.Agent;
using TalreRix.AgentBLL;
using TalreRix.AgentBLL.DAL;
using Xunit;
using AppInfo = TalreRix.RepositoryBLL.AppInfo;

namespace TalreRix.Tests
{
	/// <summary>
	/// Starts and stops the agent as the service host does (AgentService.OnStart/OnStop), in this
	/// process, with its data folder under the test run's own AppData and on a free port.
	/// </summary>
	public sealed class AgentRunner : IDisposable
	{
		public readonly int Port;
		public readonly CloudServicesRunner Cloud = new CloudServicesRunner();
		/// <summary>
		/// The machine's SQL Server, on the default port: the agent keeps one default instance and
		/// its servers without a port.
		/// </summary>
		public readonly SqlServerRunner Sql = new SqlServerRunner();
		private readonly AgentService _Service = new AgentService();

		public AgentRunner()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			Port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			File.WriteAllText(Path.Combine(AppInfo.AppDataLocal, "sqlcba.cfg"),
				String.Format("<?xml version=\"1.0\" encoding=\"utf-8\"?><config version=\"2\"><Port>{0}</Port></config>", Port));
			// the vendor's services (sign-in, error reports) are the stand-in's
			using (var settings = new SettingsStorage(SettingsStorage.GetDefaultFileName()))
			{
				settings.Configuration.SetOption(1, Cloud.AuthenticationServiceUrl);
				settings.Configuration.SetOption(28, Cloud.Url + "/ErrorReportingService.asmx");
			}
			// The GUI's client channel comes first, as in the GUI's own process; the agent's
			// HttpChannel would also serve as a (SOAP) client channel in this one.
			TalreRix.GuiTool.Engine.BinaryHttpClientChannel.Register();
			// the upload threads look for work every second (the machine's internal variable)
			TalreRix.SharedLocalBLL.RegistryWorker.Instance.InternalVariables.UploadErrorTimeout = 1;
			Call("OnStart", new object[] { new string[0] });
			// it starts on a thread of its own: its threads are up once its task queue is made
			for (int attempt = 0; (ServiceCore.Instance == null || ServiceCore.Instance.QueueManager == null) && attempt < 300; attempt++)
				Thread.Sleep(200);
			WaitFor(() => ((ServiceManager)Activator.GetObject(typeof(ServiceManager), Url)).GetVersions());
		}

		public string Url
		{
			get { return String.Format("http://localhost:{0}/ServiceManager", Port); }
		}

		/// <summary>
		/// Calls the agent until it answers: it opens its channel on a thread of its own.
		/// </summary>
		public T WaitFor<T>(Func<T> call)
		{
			for (int attempt = 0; ; attempt++)
			{
				try
				{
					return call();
				}
				catch (WebException)
				{
					if (attempt > 300)
						throw;
					Thread.Sleep(200);
				}
			}
		}

		/// <summary>
		/// Activates the agent as the GUI's dialog does and has it take the account's plan: a paid
		/// one with these quotas that the stand-in gives. Disposed, the agent is as it started: not
		/// activated, on the free plan.
		/// </summary>
		public IDisposable Activate(params CloudBLL.BLL.QuotaCode[] quotas)
		{
			using (var form = new TalreRix.GuiTool.Forms.ActivationForm(new TalreRix.GuiTool.Engine.ServiceQueryExecutor()))
				Assert.Null(form.Activate(CloudServicesRunner.Email, CloudServicesRunner.Password));
			Cloud.SetPlan(quotas);
			return new Activation(this);
		}

		private sealed class Activation : IDisposable
		{
			private readonly AgentRunner _Agent;

			public Activation(AgentRunner agent)
			{
				_Agent = agent;
				UpdateProductState();
			}

			/// <summary>
			/// The agent's own manager: its results cross Remoting, but the call is the same.
			/// </summary>
			private static void UpdateProductState()
			{
				Assert.True(String.IsNullOrEmpty(new ServiceManager().UpdateProductState().Error));
			}

			public void Dispose()
			{
				_Agent.Cloud.SetPlan();
				ServiceCore.Instance.Settings.Configuration.ResetAccountLinks();
				UpdateProductState();
			}
		}

		public static string ReadLog()
		{
			string file = Directory.GetFiles(AppInfo.AppLogFolder, "Agent-*.log").Single();
			using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			using (var reader = new StreamReader(stream))
				return reader.ReadToEnd();
		}

		private void Call(string method, object[] args)
		{
			typeof(AgentService).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(_Service, args);
		}

		public void Dispose()
		{
			Call("OnStop", new object[0]);
			Cloud.Dispose();
			Sql.Dispose();
		}
	}
}

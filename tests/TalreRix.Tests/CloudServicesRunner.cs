using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Linq;
using System.Xml.Serialization;
using CloudBLL.BLL;
using UmsForAgent;

namespace TalreRix.Tests
{
	/// <summary>
	/// Runs the stand-in for the vendor's services (stubs/CloudServices) on a free loopback port,
	/// with its data in a temporary folder and one account, until disposed.
	/// </summary>
	public sealed class CloudServicesRunner : IDisposable
	{
		public const string Email = "user@example.com";
		public const string Password = "secret";
		public readonly string Url;
		public readonly string DataFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
		private readonly Process _Process;

		public CloudServicesRunner(params string[] arguments)
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			Url = String.Format("http://127.0.0.1:{0}", port);
			string exe = Path.Combine(Path.GetDirectoryName(typeof(CloudServicesRunner).Assembly.Location), "CloudServices.exe");
			_Process = Process.Start(new ProcessStartInfo("mono", String.Format("\"{0}\" --port {1} --data \"{2}\" --account {3}:{4} {5}", exe, port, DataFolder, Email, Password, String.Join(" ", arguments)))
			{
				UseShellExecute = false,
				RedirectStandardOutput = true
			});
			// it tells its address once it listens
			_Process.StandardOutput.ReadLine();
		}

		public string AuthenticationServiceUrl
		{
			get { return Url + "/AuthenticationService.asmx"; }
		}

		/// <summary>
		/// The stand-in's own call that gives the account a paid plan with these quotas (100 each),
		/// or the free plan again with none.
		/// </summary>
		public void SetPlan(params QuotaCode[] quotas)
		{
			var body = new StringWriter();
			if (quotas.Length > 0)
				new XmlSerializer(typeof(PlanForAgentString)).Serialize(body, new PlanForAgentString
				{
					PlanId = 7, PlanName = "Paid", PaymentType = "Subscription",
					Quotas = quotas.Select(q => new QuotaValuesInfoLiteString { QuotaCode = q.ToString(), QuotaName = q.ToString(), QuotaSize = 100, QuotaSizeType = "Day" }).ToList()
				});
			using (var client = new WebClient())
				client.UploadString(Url + "/admin/plan?email=" + Email, body.ToString());
		}

		public void Dispose()
		{
			_Process.Kill();
			_Process.WaitForExit();
			Directory.Delete(DataFolder, true);
		}
	}
}

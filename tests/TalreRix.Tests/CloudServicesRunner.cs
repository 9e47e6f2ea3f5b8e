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
	/// with its data in a temporary folder and one account, and Azurite for its blobs, until
	/// disposed.
	/// </summary>
	public sealed class CloudServicesRunner : IDisposable
	{
		public const string Email = "user@example.com";
		public const string Password = "secret";
		public readonly string Url;
		public readonly string DataFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
		private readonly Process _Process, _Azurite;

		public static int FreePort()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		public CloudServicesRunner(params string[] arguments)
		{
			int port = FreePort(), blobPort = FreePort();
			Url = String.Format("http://127.0.0.1:{0}", port);
			Directory.CreateDirectory(Path.Combine(DataFolder, "azurite"));
			// Azurite on https (the agent downloads blobs only from https links), with a
			// certificate for 127.0.0.1 that Mono's store of this user trusts; each runner's has
			// a subject of its own, as the store keeps certificates by subject
			string cert = Path.Combine(DataFolder, "cert.pem"), key = Path.Combine(DataFolder, "key.pem");
			Run("openssl", String.Format("req -x509 -newkey rsa:2048 -nodes -days 2 -subj /CN=127.0.0.1/O={0} -addext subjectAltName=IP:127.0.0.1 -keyout \"{1}\" -out \"{2}\"", Path.GetFileName(DataFolder), key, cert));
			Run("cert-sync", String.Format("--quiet --user \"{0}\"", cert));
			_Azurite = Process.Start(new ProcessStartInfo("azurite-blob", String.Format("--blobHost 127.0.0.1 --blobPort {0} --location \"{1}\" --cert \"{2}\" --key \"{3}\" --skipApiVersionCheck --loose --silent --disableTelemetry", blobPort, Path.Combine(DataFolder, "azurite"), cert, key))
			{
				UseShellExecute = false,
				RedirectStandardOutput = true
			});
			// it tells when it listens
			while (!_Azurite.StandardOutput.ReadLine().Contains("successfully listens"))
			{
			}
			string exe = Path.Combine(Path.GetDirectoryName(typeof(CloudServicesRunner).Assembly.Location), "CloudServices.exe");
			_Process = Process.Start(new ProcessStartInfo("mono", String.Format("\"{0}\" --port {1} --data \"{2}\" --account {3}:{4} --blob https://127.0.0.1:{5}/devstoreaccount1 {6}", exe, port, DataFolder, Email, Password, blobPort, String.Join(" ", arguments)))
			{
				UseShellExecute = false,
				RedirectStandardOutput = true
			});
			// it tells its address once it listens
			_Process.StandardOutput.ReadLine();
		}

		private static void Run(string program, string arguments)
		{
			using (Process process = Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true }))
			{
				process.StandardOutput.ReadToEnd();
				process.StandardError.ReadToEnd();
				process.WaitForExit();
			}
		}

		public string AuthenticationServiceUrl
		{
			get { return Url + "/AuthenticationService.asmx"; }
		}

		/// <summary>
		/// The stand-in's own call that gives the account a paid plan with these quotas (2^32 each),
		/// or the free plan again with none.
		/// </summary>
		public void SetPlan(params QuotaCode[] quotas)
		{
			var body = new StringWriter();
			if (quotas.Length > 0)
				new XmlSerializer(typeof(PlanForAgentString)).Serialize(body, new PlanForAgentString
				{
					PlanId = 7, PlanName = "Paid", PaymentType = "Subscription",
					Quotas = quotas.Select(q => new QuotaValuesInfoLiteString { QuotaCode = q.ToString(), QuotaName = q.ToString(), QuotaSize = 1L << 32, QuotaSizeType = "Unknown" }).ToList()
				});
			using (var client = new WebClient())
				client.UploadString(Url + "/admin/plan?email=" + Email, body.ToString());
		}

		public void Dispose()
		{
			_Process.Kill();
			_Process.WaitForExit();
			_Azurite.Kill();
			_Azurite.WaitForExit();
			Directory.Delete(DataFolder, true);
		}
	}
}

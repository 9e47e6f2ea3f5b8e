// Stand-in for the vendor's web services, in one program on a loopback port: the authentication
// service, the user management service, the error-reporting service and the SignalR hub. Blob
// storage is Azurite's. Usage:
//   CloudServices.exe --port PORT --data FOLDER --account EMAIL:PASSWORD
//       [--blob http://127.0.0.1:10000/devstoreaccount1] [--new-version VERSION --new-version-url URL]
// A test may give an account a paid plan: POST /admin/plan?email=EMAIL with a PlanForAgentString
// (XmlSerializer) as the body; an empty body sets the free plan again.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using System.Xml.Serialization;
using TalreRix.ErrorReporter;
using UmsForAgent;

namespace CloudServices
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			var options = new Dictionary<string, List<string>>();
			for (int i = 0; i + 1 < args.Length; i += 2)
			{
				if (!options.ContainsKey(args[i]))
					options[args[i]] = new List<string>();
				options[args[i]].Add(args[i + 1]);
			}
			if (!options.ContainsKey("--port") || !options.ContainsKey("--data"))
			{
				Console.Error.WriteLine("usage: CloudServices.exe --port PORT --data FOLDER --account EMAIL:PASSWORD [--blob URL] [--new-version VERSION --new-version-url URL]");
				return 2;
			}
			string baseUrl = "http://127.0.0.1:" + options["--port"][0];
			string data = Directory.CreateDirectory(options["--data"][0]).FullName;
			var blobs = new Blobs(options.ContainsKey("--blob") ? options["--blob"][0] : "http://127.0.0.1:10000/devstoreaccount1");
			var cloud = new Cloud(baseUrl, data, blobs);
			if (options.ContainsKey("--new-version"))
			{
				cloud.NewVersion = options["--new-version"][0];
				cloud.NewVersionUrl = options.ContainsKey("--new-version-url") ? options["--new-version-url"][0] : null;
			}
			foreach (string account in options.ContainsKey("--account") ? options["--account"] : new List<string>())
				AddAccount(cloud.Catalogue, account.Substring(0, account.IndexOf(':')), account.Substring(account.IndexOf(':') + 1));
			if (cloud.Catalogue.Storages.Count == 0)
			{
				int id = cloud.Catalogue.NewId();
				cloud.Catalogue.Storages.Add(new Storage { Id = id, Name = "Azurite", Container = "storage" + id });
			}
			cloud.Catalogue.Save();
			string[] containers = cloud.Catalogue.Storages.Select(s => s.Container).ToArray();
			new Thread(() => blobs.CreateContainers(containers)) { IsBackground = true }.Start();

			var ums = new UserManagementService(cloud);
			var signalR = new SignalR();
			ums.RevisionCommitted += signalR.Announce;
			var soap = new Soap();
			soap.Serve(typeof(ClientAuthentication), new AuthenticationService(cloud));
			soap.Serve(typeof(ClientUserManagementService), ums);
			soap.Serve(typeof(ErrorReportSender), new ErrorReportingService(Path.Combine(data, "reports")));

			ThreadPool.SetMinThreads(32, 32);
			var listener = new HttpListener();
			listener.Prefixes.Add(baseUrl + "/");
			listener.Prefixes.Add("http://localhost:" + options["--port"][0] + "/");
			listener.Start();
			Console.WriteLine("Services at {0}/AuthenticationService.asmx, data in {1}", baseUrl, data);
			while (true)
			{
				HttpListenerContext context = listener.GetContext();
				ThreadPool.QueueUserWorkItem(state => Answer(context, cloud, soap, signalR));
			}
		}

		private static void AddAccount(Catalogue catalogue, string email, string password)
		{
			Account account = catalogue.Accounts.FirstOrDefault(a => String.Equals(a.Email, email, StringComparison.OrdinalIgnoreCase));
			if (account == null)
				catalogue.Accounts.Add(account = new Account { Id = catalogue.NewId(), Email = email, TimeStamp = DateTime.UtcNow });
			account.Password = password;
		}

		private static void Answer(HttpListenerContext context, Cloud cloud, Soap soap, SignalR signalR)
		{
			HttpListenerRequest request = context.Request;
			string path = request.Url.AbsolutePath;
			int status = 200;
			string contentType = "application/json; charset=utf-8";
			string answer;
			try
			{
				if (path.StartsWith("/signalr/"))
				{
					string form = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
					answer = signalR.Handle(path.Substring("/signalr/".Length), request.QueryString, HttpUtility.ParseQueryString(form));
					if (answer == null)
						status = 400;
				}
				else if (path == "/admin/plan" && request.HttpMethod == "POST")
				{
					string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
					lock (cloud.Lock)
					{
						Account account = cloud.Catalogue.Accounts.Single(a => a.Email == request.QueryString["email"]);
						account.PaidPlan = body.Length == 0 ? null : (PlanForAgentString)new XmlSerializer(typeof(PlanForAgentString)).Deserialize(new StringReader(body));
						account.TimeStamp = DateTime.UtcNow;
						cloud.Catalogue.Save();
					}
					answer = String.Empty;
				}
				else if (path.EndsWith(".asmx") && request.HttpMethod == "POST")
				{
					contentType = "text/xml; charset=utf-8";
					try
					{
						answer = soap.Handle(request.Headers["SOAPAction"] ?? String.Empty, request.InputStream);
					}
					catch (InvalidOperationException ex)
					{
						Console.Error.WriteLine("{0}: {1}", request.Headers["SOAPAction"], ex);
						status = 500;
						answer = Soap.Fault(ex.Message);
					}
				}
				else
				{
					status = 404;
					answer = String.Empty;
				}
			}
			catch (Exception ex)
			{
				Console.Error.WriteLine(ex);
				status = 500;
				answer = ex.Message;
			}
			try
			{
				byte[] bytes = Encoding.UTF8.GetBytes(answer ?? String.Empty);
				context.Response.StatusCode = status;
				context.Response.ContentType = contentType;
				context.Response.ContentLength64 = bytes.Length;
				context.Response.OutputStream.Write(bytes, 0, bytes.Length);
				context.Response.Close();
			}
			catch (HttpListenerException)
			{
			}
		}
	}
}

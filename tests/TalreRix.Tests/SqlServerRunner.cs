using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace TalreRix.Tests
{
	/// <summary>
	/// Runs the SQL Server stand-in (stubs/SqlServer) on a free port with a data folder of its own,
	/// in a temporary folder that also takes the test's backup files.
	/// </summary>
	public sealed class SqlServerRunner : IDisposable
	{
		public const string Login = "sa", Password = "Stand-in1";
		public readonly string Folder = Path.Combine(Path.GetTempPath(), "trx-sql-" + Guid.NewGuid().ToString("N"));
		public readonly int Port;
		private readonly Process _Process;

		public SqlServerRunner()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			Port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TalreRix.SqlServer.exe");
			_Process = Process.Start(new ProcessStartInfo("mono", String.Format("\"{0}\" --data \"{1}\" --login {2} --password {3} --port {4}", exe, DataFolder, Login, Password, Port))
			{
				UseShellExecute = false,
				RedirectStandardOutput = true
			});
			// it tells when it listens
			_Process.StandardOutput.ReadLine();
		}

		public string Instance
		{
			get { return "127.0.0.1," + Port; }
		}

		public string DataFolder
		{
			get { return Path.Combine(Folder, "data"); }
		}

		public string Data(string file)
		{
			return Path.Combine(DataFolder, file);
		}

		public void Dispose()
		{
			_Process.Kill();
			_Process.WaitForExit();
			Directory.Delete(Folder, true);
		}
	}
}

using System;
using System.Diagnostics;
using System.IO;

namespace TalreRix.Tests
{
	/// <summary>
	/// Runs the SQL Server stand-in (stubs/SqlServer) as the machine's default instance (port
	/// 1433: the agent keeps its servers without a port) with a data folder of its own, in a
	/// temporary folder that also takes the tests' backup files.
	/// </summary>
	public sealed class SqlServerRunner : IDisposable
	{
		public const string Login = "sa", Password = "Stand-in1";
		public const string Instance = "127.0.0.1";
		public readonly string Folder = Path.Combine(Path.GetTempPath(), "trx-sql-" + Guid.NewGuid().ToString("N"));
		private readonly Process _Process;

		public SqlServerRunner()
		{
			string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TalreRix.SqlServer.exe");
			_Process = Process.Start(new ProcessStartInfo("mono", String.Format("\"{0}\" --data \"{1}\" --login {2} --password {3} --port 1433", exe, DataFolder, Login, Password))
			{
				UseShellExecute = false,
				RedirectStandardOutput = true
			});
			// it tells when it listens
			_Process.StandardOutput.ReadLine();
		}

		public string DataFolder
		{
			get { return Path.Combine(Folder, "data"); }
		}

		public string Data(string file)
		{
			return Path.Combine(DataFolder, file);
		}

		/// <summary>Puts a database into the data folder: its data file and its log file.</summary>
		public byte[][] PutDatabase(string name)
		{
			var files = new[] { new byte[300000], new byte[40000] };
			var random = new Random(name.Length);
			foreach (byte[] file in files)
				random.NextBytes(file);
			File.WriteAllBytes(Data(name + ".mdf"), files[0]);
			File.WriteAllBytes(Data(name + "_log.ldf"), files[1]);
			return files;
		}

		public void Dispose()
		{
			_Process.Kill();
			_Process.WaitForExit();
			Directory.Delete(Folder, true);
		}
	}
}

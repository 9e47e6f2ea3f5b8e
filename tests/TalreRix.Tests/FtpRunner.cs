using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace TalreRix.Tests
{
	/// <summary>
	/// Runs Debian's pyftpdlib on a free loopback port with one user and a temporary folder.
	/// </summary>
	public sealed class FtpRunner : IDisposable
	{
		public const string Login = "backup", Password = "ftp-secret";
		public readonly string Folder = Path.Combine(Path.GetTempPath(), "trx-ftp-" + Guid.NewGuid().ToString("N"));
		public readonly int Port = CloudServicesRunner.FreePort();
		private readonly Process _Process;

		public FtpRunner()
		{
			Directory.CreateDirectory(Folder);
			_Process = Process.Start(new ProcessStartInfo("/usr/bin/python3", String.Format("-m pyftpdlib -i 127.0.0.1 -p {0} -u {1} -P {2} -d \"{3}\" -w", Port, Login, Password, Folder))
			{
				UseShellExecute = false,
				RedirectStandardError = true
			});
			var started = new ManualResetEvent(false);
			// it logs each command: read on, tell when it listens
			_Process.ErrorDataReceived += (sender, e) => { if (e.Data != null && e.Data.Contains("starting FTP server")) started.Set(); };
			_Process.BeginErrorReadLine();
			started.WaitOne(TimeSpan.FromSeconds(30));
		}

		public void Dispose()
		{
			_Process.Kill();
			_Process.WaitForExit();
			Directory.Delete(Folder, true);
		}
	}
}

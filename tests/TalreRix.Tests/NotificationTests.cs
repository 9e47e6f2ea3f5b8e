/*
 * Starts a local SMTP server for each test, points the agent's e-mail settings at it and reads
 * what it stores to check the mail the agent sends. The constructor picks a free loopback port and
 * launches Python's aiosmtpd with a Mailbox handler on a new temporary folder. Dispose kills that
 * process and deletes the folder. Smtp builds the settings both tests apply, and Messages polls
 * the mailbox until the expected number of messages is there.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using TalreRix.AgentBLL;
using TalreRix.GuiTool.Engine;
using TalreRix.SharedLocalBLL.DAL;
using Xunit;

namespace TalreRix.Tests
{
	/// <summary>
	/// E-mail notifications through an SMTP server: Debian's aiosmtpd on a free port, keeping each
	/// message in a mailbox folder.
	/// </summary>
	[Collection("Agent")]
	public class NotificationTests : IDisposable
	{
		private readonly int _Port;
		private readonly string _Mailbox = Path.Combine(Path.GetTempPath(), "trx-mail-" + Guid.NewGuid().ToString("N"));
		private readonly Process _Smtp;

		private readonly AgentRunner _Agent;

		public NotificationTests(AgentRunner agent)
		{
			_Agent = agent;
			// Binding port 0 lets the OS pick a free port; the listener is stopped straight away
			// so aiosmtpd can bind that port itself.
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			_Port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			_Smtp = Process.Start(new ProcessStartInfo("/usr/bin/python3", String.Format("-m aiosmtpd -n -l 127.0.0.1:{0} -c aiosmtpd.handlers.Mailbox {1}", _Port, _Mailbox)) { UseShellExecute = false });
			// Waits up to about 10 seconds (100 × 100 ms) for the mailbox folder to appear as the
			// sign that the server is up, then goes on regardless.
			for (int attempt = 0; attempt < 100 && !Directory.Exists(_Mailbox); attempt++)
				Thread.Sleep(100);
		}

		public void Dispose()
		{
			// The process is killed and awaited before the delete, so it no longer writes into the
			// mailbox being removed.
			_Smtp.Kill();
			_Smtp.WaitForExit();
			Directory.Delete(_Mailbox, true);
		}

		private TransEmailSettings Smtp()
		{
			return new TransEmailSettings
			{
				DeliveryMode = (int)NotificationDeliveryMode.Smtp,
				SmtpSettings = String.Format("<root><Host>127.0.0.1</Host><Port>{0}</Port><FromEmail>agent@example.com</FromEmail><DisplayName>Agent</DisplayName></root>", _Port)
			};
		}

		private string[] Messages(int count)
		{
			string folder = Path.Combine(_Mailbox, "new");
			// Each message is a file under new; this polls up to 10 seconds for count files, then
			// returns all that are there, so a caller's Single fails on too few or too many.
			for (int attempt = 0; attempt < 100 && Directory.GetFiles(folder).Length < count; attempt++)
				Thread.Sleep(100);
			return Directory.GetFiles(folder).Select(File.ReadAllText).ToArray();
		}

		[Fact]
		public void ATestMessageReachesTheSmtpServer()
		{
			var manager = new ServiceManager();
			Assert.True(String.IsNullOrEmpty(manager.ApplyEmailSettings(Smtp()).Error));
			Assert.True(String.IsNullOrEmpty(manager.SendTestMessage(manager.GetEmailSettings().Value, "admin@example.com").Error));
			string message = Messages(1).Single();
			Assert.Contains("To: admin@example.com", message);
			Assert.Contains("test message", message);
		}

		[Fact]
		public void AFailedBackupIsReportedByMail()
		{
			var manager = new ServiceManager();
			Assert.True(String.IsNullOrEmpty(manager.ApplyNotificationSettings(new TransNotificationSettings
			{
				Status = 1, SendErrorReports = true, ErrorReportsSpecifiedEmailList = "dba@example.com", EmailSettings = Smtp()
			}).Error));
			// The finally restores default notification settings, so error reports aren't left
			// switched on for later tests in the collection.
			try
			{
				SqlServerRunner server = _Agent.Sql;
				// a database the server does not have
				new ServiceQueryExecutor().Backup(new[] { "backup", Path.Combine(server.Folder, "None.talrerix"), "/server:" + SqlServerRunner.Instance, "/db:None",
					"/login:" + SqlServerRunner.Login, "/pwd:" + SqlServerRunner.Password, "/noencrypt", "/sync" }, null);
				// The backup of the missing database fails, and its report has to reach the
				// configured list and name the database.
				string message = Messages(1).Single();
				Assert.Contains("To: dba@example.com", message);
				Assert.Contains("None", message);
			}
			finally
			{
				manager.ApplyNotificationSettings(new TransNotificationSettings());
			}
		}
	}
}

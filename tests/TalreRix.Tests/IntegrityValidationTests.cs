/*
 * Backs up a database through the running agent, flips one byte of its stored pages inside the
 * backup file, then waits for the agent's background validation to mark that revision as corrupted
 * and broken. xUnit supplies the AgentRunner shared by the "Agent" collection. That runner
 * provides the SQL Server runner, and ServiceCore's revision history is where every result is
 * observed. WaitFor and Revision poll that history, so each check is made by polling, not by a
 * callback.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using TalreRix.AgentBLL;
using TalreRix.GuiTool.Engine;
using TalreRix.SharedLocalBLL.DAL;
using Xunit;

namespace TalreRix.Tests
{
	/// <summary>
	/// The agent's integrity-validation thread over the revisions its backups left.
	/// </summary>
	[Collection("Agent")]
	public class IntegrityValidationTests
	{
		private readonly AgentRunner _Agent;

		public IntegrityValidationTests(AgentRunner agent)
		{
			_Agent = agent;
		}

		[Fact]
		public void TheValidationThreadFlagsADamagedBackupFile()
		{
			SqlServerRunner server = _Agent.Sql;
			// PutDatabase returns byte arrays; the first one is kept as the reference whose bytes
			// are searched for in the backup file below.
			byte[] data = server.PutDatabase("Ledger")[0];
			string file = Path.Combine(server.Folder, "Ledger.talrerix");
			var executor = new ServiceQueryExecutor();
			Assert.True(String.IsNullOrEmpty(executor.Backup(new[] { "backup", file, "/server:" + SqlServerRunner.Instance, "/db:Ledger",
				"/login:" + SqlServerRunner.Login, "/pwd:" + SqlServerRunner.Password, "/nocompress", "/noencrypt", "/sync" }, null).Error));
			LocalRevisionInfo revision = WaitFor(() => Revision(file), r => r != null && r.BackupStatus == TalreRix.SharedLocalBLL.BackupStatus.Success);

			// a byte of the stored database pages changes on disk
			byte[] content = File.ReadAllBytes(file);
			// Finds the first offset where 64 bytes equal data from offset 100000 on. The range
			// stops 64 short of the end, so content[i + k] stays inside the array. First throws
			// when no such run exists, which fails the test.
			int at = Enumerable.Range(0, content.Length - 64).First(i => Enumerable.Range(0, 64).All(k => content[i + k] == data[100000 + k]));
			content[at + 10] ^= 0xFF;
			File.WriteAllBytes(file, content);

			// turning validation off and on again wakes the thread for the next revision at once
			revision = WaitFor(() =>
			{
				// Option 9 is set to 0 and then 1 on every poll, not once, so the thread is woken
				// again on each attempt until the status leaves Initial.
				Assert.True(String.IsNullOrEmpty(executor.SetOption(9, "0").Error));
				Assert.True(String.IsNullOrEmpty(executor.SetOption(9, "1").Error));
				return Revision(file);
			}, r => r.ValidationStatus != ValidationStatus.Initial);
			// the history shows the revision broken
			Assert.Equal(ValidationStatus.Corrupted, revision.ValidationStatus);
			Assert.Equal(TalreRix.SharedLocalBLL.BackupStatus.Broken, revision.BackupStatus);
		}

		private static LocalRevisionInfo Revision(string file)
		{
			// SingleOrDefault returns null while the backup has no revision yet, and throws if two
			// revisions share the file name.
			return ServiceCore.Instance.Settings.Revisions.GetRevisions(false).SingleOrDefault(r => r.FileName == file);
		}

		private static T WaitFor<T>(Func<T> get, Func<T, bool> done)
		{
			// 300 attempts 200 ms apart give the agent about a minute before TimeoutException
			// fails the test.
			for (int attempt = 0; attempt < 300; attempt++)
			{
				T value = get();
				if (done(value))
					return value;
				Thread.Sleep(200);
			}
			throw new TimeoutException();
		}
	}
}

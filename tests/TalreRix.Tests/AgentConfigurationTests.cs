using System;
using System.IO;
using System.Linq;
using TalreRix.AgentBLL;
using TalreRix.GuiTool.Engine;
using TalreRix.SharedLocalBLL.DAL;
using Xunit;

namespace TalreRix.Tests
{
	/// <summary>
	/// The agent's configuration: its options over Remoting, its port in sqlcba.cfg, and the
	/// folders it lets a client browse.
	/// </summary>
	[Collection("Agent")]
	public class AgentConfigurationTests
	{
		private readonly AgentRunner _Agent;

		public AgentConfigurationTests(AgentRunner agent)
		{
			_Agent = agent;
		}

		[Fact]
		public void TheAgentKeepsItsOptionsAndBrowsesItsFolders()
		{
			// an option set over Remoting is read back (months of history kept)
			var executor = new ServiceQueryExecutor();
			Assert.True(String.IsNullOrEmpty(executor.SetOption(26, "3").Error));
			Assert.Equal("3", executor.GetOption(26).Value);
			Assert.Equal(3, ServiceCore.Instance.Settings.Configuration.StoredHistoryLengthInMonths.GetValue());

			// a new port waits for the agent's restart
			var manager = new ServiceManager();
			Assert.True(String.IsNullOrEmpty(manager.SetConfigSettings(new AgentConfigSettings { Port = _Agent.Port + 1, OnlyLocalConnection = true }).Error));
			Assert.Equal(_Agent.Port + 1, ServiceCore.Instance.NewConfigSettings.Port);

			string folder = Path.Combine(Path.GetTempPath(), "trx-browse-" + Guid.NewGuid().ToString("N"));
			try
			{
				Assert.True(String.IsNullOrEmpty(manager.CreateNewFolder(Path.Combine(folder, "Backups")).Error));
				File.WriteAllText(Path.Combine(folder, "Sales.talrerix"), "x");
				TransFolderContent content = manager.GetFolderContent(folder, TransFileSystemItemType.Folder | TransFileSystemItemType.File, "*.talrerix", false).Value;
				Assert.Equal(folder, content.Folder);
				Assert.Equal(new[] { "Backups", "Sales.talrerix" }, content.Items.Select(i => i.Name));
				Assert.True(manager.CanWriteToFolder(folder).Value);
			}
			finally
			{
				executor.SetOption(26, "6");
				ServiceCore.Instance.NewConfigSettings = null;
				Directory.Delete(folder, true);
			}
		}
	}
}

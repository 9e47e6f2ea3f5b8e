using System;
using TalreRix.AgentBLL;
using TalreRix.SharedLocalBLL.DAL;
using Xunit;

namespace TalreRix.Tests
{
	[CollectionDefinition("Agent")]
	public class AgentCollection
	{
	}

	[Collection("Agent")]
	public class AgentStartTests
	{
		[Fact]
		public void TheAgentStartsServesItsRemotingEndpointAndStops()
		{
			using (var agent = new AgentRunner())
			{
				var manager = (ServiceManager)Activator.GetObject(typeof(ServiceManager), agent.Url);
				VersionQueryResult versions = agent.WaitFor(() => manager.GetVersions());
				Assert.Equal(TalreRix.RepositoryBLL.AppInfo.Version, versions.Version);
				Assert.True(versions.InterfaceVersion > 0);
				Assert.Contains("Agent service has started successfully", AgentRunner.ReadLog());
			}
			Assert.Contains("Agent service has been stopped", AgentRunner.ReadLog());
		}
	}
}

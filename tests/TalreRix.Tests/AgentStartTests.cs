using System;
using TalreRix.AgentBLL;
using TalreRix.SharedLocalBLL.DAL;
using Xunit;

// The product keeps process-wide state (its AppData folder, registry values, Remoting), so the
// test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TalreRix.Tests
{
	/// <summary>
	/// One agent for the tests that need it: Remoting keeps the well-known "ServiceManager" of a
	/// process, so the agent starts once per process, as it does as a service.
	/// </summary>
	[CollectionDefinition("Agent")]
	public class AgentCollection : ICollectionFixture<AgentRunner>
	{
	}

	[Collection("Agent")]
	public class AgentStartTests
	{
		private readonly AgentRunner _Agent;

		public AgentStartTests(AgentRunner agent)
		{
			_Agent = agent;
		}

		[Fact]
		public void TheStartedAgentServesItsRemotingEndpoint()
		{
			var manager = (ServiceManager)Activator.GetObject(typeof(ServiceManager), _Agent.Url);
			VersionQueryResult versions = _Agent.WaitFor(() => manager.GetVersions());
			Assert.Equal(TalreRix.RepositoryBLL.AppInfo.Version, versions.Version);
			Assert.True(versions.InterfaceVersion > 0);
			Assert.Contains("Agent service has started successfully", AgentRunner.ReadLog());
		}
	}
}

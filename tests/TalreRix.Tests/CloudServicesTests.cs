/*
 * Runs the GUI's activation, update-check and error-report paths against the agent that the shared
 * "Agent" collection provides through the constructor. The activation test changes the
 * process-wide ServiceCore account settings and resets its account links in finally. The update
 * test points an executor option at a second services runner's URL and always restores it
 * afterwards. All tests in the collection share one agent and its data folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using CloudBLL.BLL;
using TalreRix.AgentBLL;
using TalreRix.GuiTool.CheckUpdates;
using TalreRix.GuiTool.Engine;
using TalreRix.GuiTool.Forms;
using TalreRix.SharedLocalBLL.Features;
using Xunit;

namespace TalreRix.Tests
{
	/// <summary>
	/// The agent of the test run, pointed at the services stand-in (AgentRunner), and the GUI's
	/// calls to the vendor's services.
	/// </summary>
	[Collection("Agent")]
	public class CloudServicesTests
	{
		private readonly AgentRunner _Agent;

		public CloudServicesTests(AgentRunner agent)
		{
			_Agent = agent;
		}

		[Fact]
		public void TheAgentActivatedThroughTheDialogSignsInAndKeepsTheFreePlan()
		{
			var executor = new ServiceQueryExecutor();
			ServiceCore core = ServiceCore.Instance;
			try
			{
				using (var form = new ActivationForm(executor))
					Assert.True(String.IsNullOrEmpty(form.Activate(CloudServicesRunner.Email, CloudServicesRunner.Password)));
				Assert.NotEqual(Guid.Empty, new Guid(executor.GetOption(0).Value));

				// the account update the agent runs at its start: token fetched, the free plan stored
				Assert.Equal(String.Empty, core.FeaturesUpdater.UpdateProductStateInfo(false).Error);
				Assert.NotEqual(String.Empty, core.Settings.Configuration.Token.GetValue());
				AccountStateInfo state = core.Settings.Configuration.GetProductStateInfo(core.CoreErrorManager);
				Assert.Equal(CloudServicesRunner.Email, state.Email);
				Assert.Equal(PaymentType.Free, state.CurrentPlan.PaymentType);
				Assert.False(core.FeaturesInfo.CanDo(QuotaCanDo.CreateBackupsSchedule));
				Assert.Contains("Account info has been successfully updated.", AgentRunner.ReadLog());
			}
			finally
			{
				// This runs even when an assert fails, so later tests in the collection do not
				// start with this account linked.
				core.Settings.Configuration.ResetAccountLinks();
			}
		}

		[Fact]
		public void AWrongPasswordIsRefusedWithTheCodesMessage()
		{
			using (var form = new ActivationForm(new ServiceQueryExecutor()))
				Assert.Equal("Login and password do not match.", form.Activate(CloudServicesRunner.Email, "wrong"));
		}

		[Fact]
		public void TheGuiUpdateCheckTellsTheVersionTheServiceOffers()
		{
			var executor = new ServiceQueryExecutor();
			var checker = new UpdateChecker(ECheckUpdateFrequency.Daily, executor);
			checker.DoIt(true);
			// The fixture's services offer no newer version.
			Assert.False(checker.NeedUpdate);

			// A second runner is started with a higher version and a setup URL, and its services
			// are used for one check only.
			using (var offering = new CloudServicesRunner("--new-version", "99.0.0.0", "--new-version-url", "http://localhost/setup.zip"))
			{
				try
				{
					executor.SetOption(1, offering.AuthenticationServiceUrl);
					checker.DoIt(true);
				}
				finally
				{
					// The option is restored in finally, before the runner is disposed, so the
					// other tests keep using the fixture's services.
					executor.SetOption(1, _Agent.Cloud.AuthenticationServiceUrl);
				}
			}
			Assert.True(checker.NeedUpdate);
			Assert.Equal("99.0.0.0", checker.UpdateInfo.NewAgentVersion);
		}

		[Fact]
		public void AnErrorInTheAgentIsReportedToTheService()
		{
			string marker = Guid.NewGuid().ToString();
			ServiceCore.Instance.CoreErrorManager.AddError(new InvalidOperationException(marker));
			string reports = Path.Combine(_Agent.Cloud.DataFolder, "reports");
			// The check runs with no wait, so the report must already be in the reports folder
			// when AddError returns. The GUID marker picks out this test's report among earlier
			// ones.
			Assert.Contains(Directory.GetFiles(reports), file => File.ReadAllText(file).Contains(marker));
		}
	}
}

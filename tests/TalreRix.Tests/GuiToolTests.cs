/*
 * Exercises the GUI against the agent shared through the "Agent" collection: server and schedule
 * queries through the executor, the backup wizard's source control, menu state, schedule text and
 * two schedule wizard controls. Controls are driven directly, and their private fields are reached
 * through Field<T>, which reads a non-public instance field by name by reflection. Renaming such a
 * field therefore breaks a test at run time, not at compile time. Loops with short sleeps wait for
 * asynchronous answers instead of using fixed delays.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using TalreRix.AgentBLL;
using TalreRix.GuiTool;
using TalreRix.GuiTool.Engine;
using TalreRix.GuiTool.UserControls;
using TalreRix.GuiTool.Utils;
using TalreRix.SharedLocalBLL;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.StorageSharedTypes;
using Xunit;

namespace TalreRix.Tests
{
	[Collection("Agent")]
	public class GuiToolTests
	{
		private readonly AgentRunner _Agent;

		public GuiToolTests(AgentRunner agent)
		{
			_Agent = agent;
		}

		private static string DailySchedule()
		{
			// The schedule runs daily at 02:00 and is serialized to the XML form that
			// ScheduleInfo.Schedule holds.
			return new ScheduleTime { Type = ScheduleTime.ScheduleType.Daily, Time = TimeSpan.FromHours(2) }.ToXml();
		}

		[Fact]
		public void TheGuiGetsTheSqlServersAndSchedulesTheAgentHolds()
		{
			{
				var executor = new ServiceQueryExecutor();
				ServersQueryResult servers = executor.GetSqlServers(false);
				// Polls up to 300 times at 200 ms, about a minute, until the agent answers without
				// an error.
				for (int attempt = 0; servers.Error != null && attempt < 300; attempt++)
				{
					Thread.Sleep(200);
					servers = executor.GetSqlServers(false);
				}
				Assert.Null(servers.Error);
				// no service manager under Mono: the answering agent counts as running
				Assert.True(executor.IsServiceRunning());

				// the agent's own factories hold a server and its schedule
				var settings = ServiceCore.Instance.Settings;
				// The server and schedule are written through the agent's own settings in this
				// process, then read back through the executor to check the GUI's query path.
				settings.SqlServers.AddSqlServer(new SqlServerInfo { Name = "HOST\\SQL02", DisplayName = "SQL02", WinAuth = true });
				int serverId = settings.SqlServers.SelectAllSqlServers(false).Single(s => s.DisplayName == "SQL02").Id;
				var schedule = new ScheduleInfo
				{
					Name = "Nightly", InstanceId = serverId, BackupType = RevBackupType.Full, BackupRootPath = "/backups",
					BackupLogin = string.Empty, BackupPwd = string.Empty, BackupFileTemplate = "{0}", CryptoProvider = string.Empty,
					PassPhrase = string.Empty, Schedule = DailySchedule(), StartDate = DateTime.Today, Status = CommonStatus.Enabled
				};
				// One schedule is applied with one linked database, Sales, on the new server's Id.
				settings.Schedules.Apply(new ScheduleGroup(0, new[] { schedule }, new[] { new DatabaseToScheduleInfo { DatabaseName = "Sales", SqlServerId = serverId } }), false, false);

				servers = executor.GetSqlServers(true);
				Assert.Null(servers.Error);
				// Single also fails the test if SQL02 is listed twice.
				SqlServersInfo server = servers.Instanses.Single(s => s.DisplayName == "SQL02");
				ScheduleQueryResult stored = executor.GetSchedule(server);
				Assert.Null(stored.Error);
				Assert.Equal("/backups", stored.Schedule.BackupRootPath);
				Assert.Equal("Sales", executor.GetDatabases(server).Databases.Single().Name);
			}
		}

		private static T Field<T>(object control, string name)
		{
			// If no such field exists on the control's runtime type, GetField returns null and
			// GetValue throws NullReferenceException.
			return (T)control.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(control);
		}

		[Fact]
		public void TheBackupWizardListsTheLocalInstanceAndItsDatabases()
		{
			// The database is created on the fixture's SQL instance so the dropdown has a known
			// entry to wait for.
			_Agent.Sql.PutDatabase("Ledger");
			Assert.Contains(Environment.MachineName, SqlAdapter.GetLocalInstances());
			using (var form = new System.Windows.Forms.Form())
			{
				var control = new SqlSourceDbControl();
				form.Controls.Add(control);
				form.Show();
				Assert.Equal(Environment.MachineName, control.InstanceName);
				// SQL authentication with the fixture's login is chosen so the database list is
				// fetched with those credentials.
				Field<System.Windows.Forms.RadioButton>(control, "radioSql").Checked = true;
				Field<System.Windows.Forms.TextBox>(control, "textLogin").Text = SqlServerRunner.Login;
				Field<System.Windows.Forms.TextBox>(control, "textPassword").Text = SqlServerRunner.Password;
				// the user drops the Database list down
				var databases = Field<System.Windows.Forms.ComboBox>(control, "comboDbs");
				// OnDropDown is protected, so it is invoked by reflection to raise the DropDown
				// event as a user's click would.
				typeof(System.Windows.Forms.ComboBox).GetMethod("OnDropDown", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(databases, new object[] { EventArgs.Empty });
				// The list fills asynchronously: up to 100 waits of 100 ms, pumping messages with
				// DoEvents so that updates posted to the UI thread run.
				for (int attempt = 0; attempt < 100 && !databases.Items.Contains("Ledger"); attempt++)
				{
					Thread.Sleep(100);
					System.Windows.Forms.Application.DoEvents();
				}
				Assert.Contains("Ledger", databases.Items.Cast<string>());
				Assert.Contains("master", databases.Items.Cast<string>());

				// a server name typed in drops the other server's databases
				Field<System.Windows.Forms.ComboBox>(control, "comboInstance").Text = "OtherServer";
				// The list must be empty at once, with no wait, after another server name is
				// typed.
				Assert.Empty(databases.Items);
			}
		}

		[Fact]
		public void TheMenusFollowTheServiceState()
		{
			using (var form = new MainForm(0, 0))
			{
				var executor = new ServiceQueryExecutor();
				var changer = new UIStateChanger(form, executor);

				// With the service not running, Start is enabled, Stop and Backup are disabled,
				// and Restore stays available.
				executor.State = ServiceState.NotRunning;
				changer.UpdateGuiState();
				Assert.True(form.menuItemStartService.Enabled);
				Assert.False(form.menuItemStopService.Enabled);
				Assert.False(form.barButtonBackup.Enabled);
				Assert.True(form.barButtonRestore.Enabled);

				// running, but the account is not activated: only restore and the service commands
				executor.State = ServiceState.Running;
				changer.UpdateGuiState();
				Assert.False(form.menuItemStartService.Enabled);
				Assert.True(form.menuItemStopService.Enabled);
				Assert.True(form.menuItemActivate.Enabled);
				Assert.False(form.menuItemBackup.Enabled);
			}
		}

		[Fact]
		public void TheScheduleTextNamesTheDatabasesTheFrequencyAndTheFolder()
		{
			var schedule = new ScheduleInfo { Schedule = DailySchedule(), BackupRootPath = "/backups" };
			string one = DataFormater.GetHTMLFormatScheduleInfo(schedule, new[] { new DatabaseInfo { Name = "Sales", NeedUpload = true } });
			Assert.Contains("The following databases <nobr>Sales</nobr><br>is backed up daily<br>to the /backups", one);
			Assert.Contains("is uploaded to the cloud", one);

			// Two custom times, 01:00 and 13:00, give the "2 times a day" wording checked below.
			schedule.Schedule = new ScheduleTime { Type = ScheduleTime.ScheduleType.Custom, CustomTimes = { TimeSpan.FromHours(1), TimeSpan.FromHours(13) } }.ToXml();
			// Four databases turn the text into a comma-separated list in a padded div, with the
			// plural "are backed up".
			var many = Enumerable.Range(1, 4).Select(i => new DatabaseInfo { Name = "Db" + i }).ToArray();
			string four = DataFormater.GetHTMLFormatScheduleInfo(schedule, many);
			Assert.Contains("padding-left:35px;'><nobr>Db1</nobr>, <nobr>Db2</nobr>, <nobr>Db3</nobr>, <nobr>Db4</nobr> </div>are backed up 2 times a day", four);
		}

		[Fact]
		public void TheRunsToUploadCanBePickedWhenThePlanDoesNotTakeThemAll()
		{
			using (var control = new FrequencyUploadControl())
			{
				// With two runs a day and null as the second argument, both lists are enabled so
				// the user can pick which runs to upload.
				control.Init(new ScheduleTime { Type = ScheduleTime.ScheduleType.Custom, CustomTimes = { TimeSpan.FromHours(1), TimeSpan.FromHours(13) } }, null);
				Assert.True(Field<System.Windows.Forms.ListBox>(control, "listAvailableRevisions").Enabled);
				Assert.True(Field<System.Windows.Forms.ListBox>(control, "listUploadRevisions").Enabled);
			}
		}

		[Fact]
		public void TheScheduleWizardsNewFileChoicesAreTheAgentsPeriods()
		{
			using (var control = new ScheduleBackupOptionControl())
			{
				var combo = (System.Windows.Forms.ComboBox)typeof(ScheduleBackupOptionControl).GetField("comboNewFileCreateType", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(control);
				// Each item's text must equal what EnumConvertor gives for the value the control
				// reports once that item is selected, which ties the item order to the period
				// values.
				for (int i = 0; i < combo.Items.Count; i++)
				{
					combo.SelectedIndex = i;
					Assert.Equal(combo.Items[i], EnumConvertor.TypeCreateNewStorageFileToString(control.WhenCreateNewStorageFile));
				}
			}
		}
	}
}

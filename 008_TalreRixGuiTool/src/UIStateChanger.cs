/*
 * Sets which commands on the main form can be used, based on the service state from
 * ServiceQueryExecutor and on whether the tool is activated. UpdateGuiState reads the state and
 * calls one of four setter methods. Each setter sets the whole group of menu items, toolbar
 * buttons and the schedule link, so the result does not depend on what an earlier call left
 * behind. Restore stays enabled in every branch.
 */
using TalreRix.GuiTool.Engine;

namespace TalreRix.GuiTool
{
	internal class UIStateChanger
	{
		/// <summary>
		/// The form whose controls are changed; the schedule link and instance selection are
		/// reached through its MA member.
		/// </summary>
		readonly MainForm P;
		/// <summary>
		/// Its State is only read here, never refreshed, so the result reflects whatever state it
		/// last recorded.
		/// </summary>
		readonly ServiceQueryExecutor _ServiceStateKeeper;

		public UIStateChanger( MainForm p, ServiceQueryExecutor serviceStateKeeper )
		{
			P = p;
			_ServiceStateKeeper = serviceStateKeeper;
		}

		/// <summary>
		/// Call this again whenever the service state, activation or instance selection changes,
		/// because nothing here watches for those changes.
		/// </summary>
		public void UpdateGuiState()
		{
			switch( _ServiceStateKeeper.State )
			{
				case ServiceState.Running:
					// Only the Running state is split by activation: a running service on an
					// unactivated tool gets the restricted layout.
					if( AppActivationInfo.WasActivated )
						SetNormalState();
					else
						SetToolNotActivated();
					break;
				case ServiceState.NotRunning:
					SetServiceNotRunning();
					break;
				case ServiceState.NotInstalled:
					SetServiceNotInstalled();
					break;
				// Any other state leaves every control exactly as the previous call set it.
				default:
					break;
			}
		}

		/// <summary>
		/// Service running but tool not activated: only Restore, Stop Service and Activate can be
		/// used, and Start is off because the service is already up.
		/// </summary>
		private void SetToolNotActivated()
		{
			P.menuItemAddInstance.Enabled = false;
			P.menuItemBackup.Enabled = false;
			P.menuItemRestore.Enabled = true;
			P.menuItemTest.Enabled = false;
			P.menuItemSchedule.Enabled = false;
			P.menuItemStartService.Enabled = false;
			P.menuItemStopService.Enabled = true;
			P.menuItemOptions.Enabled = false;
			P.menuItemActivate.Visible = true;
			P.menuItemActivate.Enabled = true;
			P.barButtonAddSqlServer.Enabled = false;
			P.barButtonBackup.Enabled = false;
			P.barButtonRestore.Enabled = true;
			P.barButtonTest.Enabled = false;
			P.barButtonSchedule.Enabled = false;

			// ReSharper disable PossibleNullReferenceException
			P.MA.PM.linkSchedule.Enabled = false;
			// ReSharper restore PossibleNullReferenceException
		}

		/// <summary>
		/// Service stopped: Start Service is the only service command offered, and Activate is
		/// shown but cannot be clicked until the service runs.
		/// </summary>
		private void SetServiceNotRunning()
		{
			P.menuItemAddInstance.Enabled = false;
			P.menuItemBackup.Enabled = false;
			P.menuItemRestore.Enabled = true;
			P.menuItemTest.Enabled = false;
			P.menuItemSchedule.Enabled = false;
			P.menuItemStartService.Enabled = true;
			P.menuItemStopService.Enabled = false;
			P.menuItemOptions.Enabled = false;
			P.menuItemActivate.Visible = true;
			P.menuItemActivate.Enabled = false;
			P.barButtonAddSqlServer.Enabled = false;
			P.barButtonBackup.Enabled = false;
			P.barButtonRestore.Enabled = true;
			P.barButtonTest.Enabled = false;
			P.barButtonSchedule.Enabled = false;

			// ReSharper disable PossibleNullReferenceException
			P.MA.PM.linkSchedule.Enabled = false;
			// ReSharper restore PossibleNullReferenceException
		}

		/// <summary>
		/// Service not installed: neither Start nor Stop can work, so Restore is the only usable
		/// command.
		/// </summary>
		private void SetServiceNotInstalled()
		{
			P.menuItemAddInstance.Enabled = false;
			P.menuItemBackup.Enabled = false;
			P.menuItemRestore.Enabled = true;
			P.menuItemTest.Enabled = false;
			P.menuItemSchedule.Enabled = false;
			P.menuItemStartService.Enabled = false;
			P.menuItemStopService.Enabled = false;
			P.menuItemOptions.Enabled = false;
			P.menuItemActivate.Visible = true;
			P.menuItemActivate.Enabled = false;
			P.barButtonAddSqlServer.Enabled = false;
			P.barButtonBackup.Enabled = false;
			P.barButtonRestore.Enabled = true;
			P.barButtonTest.Enabled = false;
			P.barButtonSchedule.Enabled = false;

			// ReSharper disable PossibleNullReferenceException
			P.MA.PM.linkSchedule.Enabled = false;
			// ReSharper restore PossibleNullReferenceException
		}

		/// <summary>
		/// Full access: Activate is hidden rather than disabled, so its Enabled flag is left as the
		/// last state set it.
		/// </summary>
		private void SetNormalState()
		{
			P.menuItemAddInstance.Enabled = true;
			P.menuItemBackup.Enabled = true;
			P.menuItemRestore.Enabled = true;
			P.menuItemTest.Enabled = true;
			// Schedule commands need an instance or database selected; the link below uses a
			// looser test, where any selected tree node is enough.
			P.menuItemSchedule.Enabled = P.MA.instancesControl.IsInstanceOrDbSelected;
			P.menuItemStartService.Enabled = true;
			P.menuItemStopService.Enabled = true;
			P.menuItemOptions.Enabled = true;
			P.menuItemActivate.Visible = false;
			P.barButtonAddSqlServer.Enabled = true;
			P.barButtonBackup.Enabled = true;
			P.barButtonRestore.Enabled = true;
			P.barButtonTest.Enabled = true;
			P.barButtonSchedule.Enabled = P.MA.instancesControl.IsInstanceOrDbSelected;

			// ReSharper disable PossibleNullReferenceException
			P.MA.PM.linkSchedule.Enabled = ( P.MA.instancesControl.treeInstances.SelectedNode != null );
			// ReSharper restore PossibleNullReferenceException
		}
	}
}

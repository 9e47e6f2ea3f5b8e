/*
 * Wraps the backup wizard's choice of credentials: three radio buttons pick the schedule's
 * account, the service's account, or an SQL Server login with a password. Callers set choices
 * through the properties, fill the logins with FillLogins and call ValidateFields before reading
 * Login and Password. One shared handler enables the login inputs only for the SQL Server login
 * choice.
 */
using System;
using System.Windows.Forms;

namespace TalreRix.GuiTool.UserControls
{
  public partial class BackupWizardCredentialsControl : UserControl
  {
    public bool UseScheduleCredentials
    {
      get { return radioUseScheduleCredentials.Checked; }
      set { radioUseScheduleCredentials.Checked = value; }
    }

    public bool UseServiceCredentials
    {
      get { return radioUseServiceCredentials.Checked; }
      set { radioUseServiceCredentials.Checked = value; }
    }

    public bool UseExistsLogin
    {
      get { return radioUseExistsLogin.Checked; }
      set { radioUseExistsLogin.Checked = value; }
    }

    public bool CanUseScheduleCredentials
    {
      get { return radioUseScheduleCredentials.Enabled; }
      set { radioUseScheduleCredentials.Enabled = value; }
    }

    public bool CanUseServiceCredentials
    {
      get { return radioUseServiceCredentials.Enabled; }
      set { radioUseServiceCredentials.Enabled = value; }
    }

    /// <summary>
    /// Because the combo is a drop-down list, this is the selected item's text, or empty when
    /// nothing is selected.
    /// </summary>
    public string Login
    {
      get { return comboLogins.Text; }
    }

    public string Password
    {
      get { return textPassword.Text; }
    }

    public BackupWizardCredentialsControl()
    {
      InitializeComponent();

      LinkHandlers();
    }

    private void LinkHandlers()
    {
      radioUseScheduleCredentials.CheckedChanged += radioCredentials_CheckedChanged;
      radioUseServiceCredentials.CheckedChanged += radioCredentials_CheckedChanged;
      radioUseExistsLogin.CheckedChanged += radioCredentials_CheckedChanged;
    }

    /// <summary>
    /// Both the button losing its check and the one gaining it raise this event, so only the newly
    /// checked one decides whether the inputs are enabled.
    /// </summary>
    private void radioCredentials_CheckedChanged(object sender, EventArgs e)
    {
      RadioButton button = (RadioButton)sender;
      if (!button.Checked)
        return;

      bool useExistingLogin = (button == radioUseExistsLogin);
      comboLogins.Enabled = useExistingLogin;
      textPassword.Enabled = useExistingLogin;
    }

    /// <summary>
    /// Login is checked before password, so only the first missing field is reported.
    /// </summary>
    public bool ValidateFields()
    {
      if (!UseExistsLogin)
        return true;

      string errorMessage = string.Empty;
      if (string.IsNullOrEmpty(Login))
        errorMessage = "Login cannot be empty.";
      else if (string.IsNullOrEmpty(Password))
        errorMessage = "Password cannot be empty.";

      if (!string.IsNullOrEmpty(errorMessage))
      {
        MsgBox.ShowInformation(ParentForm, errorMessage);
        return false;
      }

      return true;
    }

    public void FillLogins(string[] logins)
    {
      comboLogins.Items.Clear();

      // With null or an empty array the list stays empty, so Login reads as empty and
      // ValidateFields rejects it.
      if ((logins != null) && (logins.Length > 0))
      {
        comboLogins.Items.AddRange(logins);
        comboLogins.SelectedIndex = 0;
      }
    }
  }
}

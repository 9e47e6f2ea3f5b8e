namespace TalreRix.GuiTool.UserControls
{
  partial class BackupWizardCredentialsControl
  {
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Component Designer generated code

    /// <summary> 
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.radioUseScheduleCredentials = new System.Windows.Forms.RadioButton();
      this.radioUseServiceCredentials = new System.Windows.Forms.RadioButton();
      this.radioUseExistsLogin = new System.Windows.Forms.RadioButton();
      this.textPassword = new System.Windows.Forms.TextBox();
      this.labelPassword = new System.Windows.Forms.Label();
      this.labelLogin = new System.Windows.Forms.Label();
      this.comboLogins = new System.Windows.Forms.ComboBox();
      this.SuspendLayout();
      // 
      // radioUseScheduleCredentials
      // 
      this.radioUseScheduleCredentials.AutoSize = true;
      this.radioUseScheduleCredentials.Location = new System.Drawing.Point(3, 3);
      this.radioUseScheduleCredentials.Name = "radioUseScheduleCredentials";
      this.radioUseScheduleCredentials.Size = new System.Drawing.Size(283, 17);
      this.radioUseScheduleCredentials.TabIndex = 0;
      this.radioUseScheduleCredentials.TabStop = true;
      this.radioUseScheduleCredentials.Text = "&The same account as specified in the backup schedule";
      this.radioUseScheduleCredentials.UseVisualStyleBackColor = true;
      // 
      // radioUseServiceCredentials
      // 
      this.radioUseServiceCredentials.AutoSize = true;
      this.radioUseServiceCredentials.Location = new System.Drawing.Point(3, 26);
      this.radioUseServiceCredentials.Name = "radioUseServiceCredentials";
      this.radioUseServiceCredentials.Size = new System.Drawing.Size(309, 17);
      this.radioUseServiceCredentials.TabIndex = 1;
      this.radioUseServiceCredentials.TabStop = true;
      this.radioUseServiceCredentials.Text = "The same account as &GalviRen Backup service uses to run";
      this.radioUseServiceCredentials.UseVisualStyleBackColor = true;
      // 
      // radioUseExistsLogin
      // 
      this.radioUseExistsLogin.AutoSize = true;
      this.radioUseExistsLogin.Location = new System.Drawing.Point(3, 49);
      this.radioUseExistsLogin.Name = "radioUseExistsLogin";
      this.radioUseExistsLogin.Size = new System.Drawing.Size(144, 17);
      this.radioUseExistsLogin.TabIndex = 2;
      this.radioUseExistsLogin.TabStop = true;
      this.radioUseExistsLogin.Text = "&Existing SQL Server login";
      this.radioUseExistsLogin.UseVisualStyleBackColor = true;
      // 
      // textPassword
      // 
      this.textPassword.Enabled = false;
      this.textPassword.Location = new System.Drawing.Point(83, 99);
      this.textPassword.Name = "textPassword";
      this.textPassword.PasswordChar = '*';
      this.textPassword.Size = new System.Drawing.Size(199, 21);
      this.textPassword.TabIndex = 6;
      // 
      // labelPassword
      // 
      this.labelPassword.AutoSize = true;
      this.labelPassword.Location = new System.Drawing.Point(21, 102);
      this.labelPassword.Name = "labelPassword";
      this.labelPassword.Size = new System.Drawing.Size(53, 13);
      this.labelPassword.TabIndex = 5;
      this.labelPassword.Text = "&Password";
      // 
      // labelLogin
      // 
      this.labelLogin.AutoSize = true;
      this.labelLogin.Location = new System.Drawing.Point(21, 75);
      this.labelLogin.Name = "labelLogin";
      this.labelLogin.Size = new System.Drawing.Size(32, 13);
      this.labelLogin.TabIndex = 3;
      this.labelLogin.Text = "&Login";
      // 
      // comboLogins
      // 
      this.comboLogins.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.comboLogins.FormattingEnabled = true;
      this.comboLogins.Location = new System.Drawing.Point(83, 72);
      this.comboLogins.Name = "comboLogins";
      this.comboLogins.Size = new System.Drawing.Size(199, 21);
      this.comboLogins.TabIndex = 4;
      // 
      // BackupWizardCredentialsControl
      // 
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
      this.Controls.Add(this.comboLogins);
      this.Controls.Add(this.textPassword);
      this.Controls.Add(this.labelPassword);
      this.Controls.Add(this.labelLogin);
      this.Controls.Add(this.radioUseExistsLogin);
      this.Controls.Add(this.radioUseServiceCredentials);
      this.Controls.Add(this.radioUseScheduleCredentials);
      this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
      this.Name = "BackupWizardCredentialsControl";
      this.Size = new System.Drawing.Size(313, 127);
      this.ResumeLayout(false);
      this.PerformLayout();

    }

    #endregion

    private System.Windows.Forms.RadioButton radioUseScheduleCredentials;
    private System.Windows.Forms.RadioButton radioUseServiceCredentials;
    private System.Windows.Forms.RadioButton radioUseExistsLogin;
    private System.Windows.Forms.TextBox textPassword;
    private System.Windows.Forms.Label labelPassword;
    private System.Windows.Forms.Label labelLogin;
    private System.Windows.Forms.ComboBox comboLogins;
  }
}

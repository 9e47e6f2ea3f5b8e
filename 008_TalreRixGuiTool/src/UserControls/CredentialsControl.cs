/*
 * A WinForms control that collects SQL Server credentials in one of three mutually exclusive
 * modes: the backup service's own account, an existing login picked from a list, or a new login
 * entered with a password confirmation. The constructor builds the controls and wires one
 * CheckedChanged handler to all three radios, which enables only the fields of the checked mode. A
 * host loads the login list through SetExistsLogins and may preset a mode with PrepareToShow. It
 * then calls ValidateFields and reads Login, Password and the mode flags.
 */
using System;
using System.Windows.Forms;

namespace TalreRix.GuiTool.UserControls
{
    public class CredentialsControl : UserControl
    {
        private Label labelLogin;
        private TextBox textExistsPassword;
        private Label labelPassword;
        private RadioButton radioGrantPrivForUserService;
        private RadioButton radioUseExistsAccount;
        private RadioButton radioCreateNewUser;
        private ComboBox comboExistsLogins;
        private TextBox textNewPassword;
        private Label labelNewPassword;
        private Label labelNewLogin;
        private TextBox textConfirmPassword;
        private Label labelConfirm;
        private TextBox textNewLogin;
        private CheckBox checkEnforcePasswordPolicy;
        private System.ComponentModel.IContainer components = null;

        #region Component Designer generated code
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.labelLogin = new System.Windows.Forms.Label();
            this.textExistsPassword = new System.Windows.Forms.TextBox();
            this.labelPassword = new System.Windows.Forms.Label();
            this.radioGrantPrivForUserService = new System.Windows.Forms.RadioButton();
            this.radioUseExistsAccount = new System.Windows.Forms.RadioButton();
            this.radioCreateNewUser = new System.Windows.Forms.RadioButton();
            this.comboExistsLogins = new System.Windows.Forms.ComboBox();
            this.textNewPassword = new System.Windows.Forms.TextBox();
            this.labelNewPassword = new System.Windows.Forms.Label();
            this.labelNewLogin = new System.Windows.Forms.Label();
            this.textConfirmPassword = new System.Windows.Forms.TextBox();
            this.labelConfirm = new System.Windows.Forms.Label();
            this.textNewLogin = new System.Windows.Forms.TextBox();
            this.checkEnforcePasswordPolicy = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // labelLogin
            // 
            this.labelLogin.AutoSize = true;
            this.labelLogin.Location = new System.Drawing.Point(21, 51);
            this.labelLogin.Name = "labelLogin";
            this.labelLogin.Size = new System.Drawing.Size(32, 13);
            this.labelLogin.TabIndex = 2;
            this.labelLogin.Text = "&Login";
            // 
            // textExistsPassword
            // 
            this.textExistsPassword.Location = new System.Drawing.Point(80, 75);
            this.textExistsPassword.Name = "textExistsPassword";
            this.textExistsPassword.PasswordChar = '*';
            this.textExistsPassword.Size = new System.Drawing.Size(205, 21);
            this.textExistsPassword.TabIndex = 5;
            // 
            // labelPassword
            // 
            this.labelPassword.AutoSize = true;
            this.labelPassword.Location = new System.Drawing.Point(21, 78);
            this.labelPassword.Name = "labelPassword";
            this.labelPassword.Size = new System.Drawing.Size(53, 13);
            this.labelPassword.TabIndex = 4;
            this.labelPassword.Text = "&Password";
            // 
            // radioGrantPrivForUserService
            // 
            this.radioGrantPrivForUserService.AutoSize = true;
            this.radioGrantPrivForUserService.Location = new System.Drawing.Point(3, 3);
            this.radioGrantPrivForUserService.Name = "radioGrantPrivForUserService";
            this.radioGrantPrivForUserService.Size = new System.Drawing.Size(309, 17);
            this.radioGrantPrivForUserService.TabIndex = 0;
            this.radioGrantPrivForUserService.TabStop = true;
            this.radioGrantPrivForUserService.Text = "&The same account as GalviRen Backup service uses to run";
            this.radioGrantPrivForUserService.UseVisualStyleBackColor = true;
            // 
            // radioUseExistsAccount
            // 
            this.radioUseExistsAccount.AutoSize = true;
            this.radioUseExistsAccount.Location = new System.Drawing.Point(3, 26);
            this.radioUseExistsAccount.Name = "radioUseExistsAccount";
            this.radioUseExistsAccount.Size = new System.Drawing.Size(144, 17);
            this.radioUseExistsAccount.TabIndex = 1;
            this.radioUseExistsAccount.Text = "&Existing SQL Server login";
            this.radioUseExistsAccount.UseVisualStyleBackColor = true;
            // 
            // radioCreateNewUser
            // 
            this.radioCreateNewUser.AutoSize = true;
            this.radioCreateNewUser.Location = new System.Drawing.Point(3, 105);
            this.radioCreateNewUser.Name = "radioCreateNewUser";
            this.radioCreateNewUser.Size = new System.Drawing.Size(163, 17);
            this.radioCreateNewUser.TabIndex = 6;
            this.radioCreateNewUser.Text = "&Create new SQL Server login";
            this.radioCreateNewUser.UseVisualStyleBackColor = true;
            // 
            // comboExistsLogins
            // 
            this.comboExistsLogins.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboExistsLogins.FormattingEnabled = true;
            this.comboExistsLogins.Location = new System.Drawing.Point(80, 48);
            this.comboExistsLogins.Name = "comboExistsLogins";
            this.comboExistsLogins.Size = new System.Drawing.Size(205, 21);
            this.comboExistsLogins.TabIndex = 3;
            // 
            // textNewPassword
            // 
            this.textNewPassword.Location = new System.Drawing.Point(80, 155);
            this.textNewPassword.Name = "textNewPassword";
            this.textNewPassword.PasswordChar = '*';
            this.textNewPassword.Size = new System.Drawing.Size(205, 21);
            this.textNewPassword.TabIndex = 10;
            // 
            // labelNewPassword
            // 
            this.labelNewPassword.AutoSize = true;
            this.labelNewPassword.Location = new System.Drawing.Point(21, 158);
            this.labelNewPassword.Name = "labelNewPassword";
            this.labelNewPassword.Size = new System.Drawing.Size(53, 13);
            this.labelNewPassword.TabIndex = 9;
            this.labelNewPassword.Text = "P&assword";
            // 
            // labelNewLogin
            // 
            this.labelNewLogin.AutoSize = true;
            this.labelNewLogin.Location = new System.Drawing.Point(21, 131);
            this.labelNewLogin.Name = "labelNewLogin";
            this.labelNewLogin.Size = new System.Drawing.Size(32, 13);
            this.labelNewLogin.TabIndex = 7;
            this.labelNewLogin.Text = "Lo&gin";
            // 
            // textConfirmPassword
            // 
            this.textConfirmPassword.Location = new System.Drawing.Point(80, 182);
            this.textConfirmPassword.Name = "textConfirmPassword";
            this.textConfirmPassword.PasswordChar = '*';
            this.textConfirmPassword.Size = new System.Drawing.Size(205, 21);
            this.textConfirmPassword.TabIndex = 12;
            // 
            // labelConfirm
            // 
            this.labelConfirm.AutoSize = true;
            this.labelConfirm.Location = new System.Drawing.Point(21, 185);
            this.labelConfirm.Name = "labelConfirm";
            this.labelConfirm.Size = new System.Drawing.Size(44, 13);
            this.labelConfirm.TabIndex = 11;
            this.labelConfirm.Text = "Confir&m";
            // 
            // textNewLogin
            // 
            this.textNewLogin.Location = new System.Drawing.Point(80, 128);
            this.textNewLogin.Name = "textNewLogin";
            this.textNewLogin.Size = new System.Drawing.Size(205, 21);
            this.textNewLogin.TabIndex = 8;
            // 
            // checkEnforcePasswordPolicy
            // 
            this.checkEnforcePasswordPolicy.AutoSize = true;
            this.checkEnforcePasswordPolicy.Location = new System.Drawing.Point(24, 209);
            this.checkEnforcePasswordPolicy.Name = "checkEnforcePasswordPolicy";
            this.checkEnforcePasswordPolicy.Size = new System.Drawing.Size(142, 17);
            this.checkEnforcePasswordPolicy.TabIndex = 13;
            this.checkEnforcePasswordPolicy.Text = "Enf&orce password policy";
            this.checkEnforcePasswordPolicy.UseVisualStyleBackColor = true;
            // 
            // CredentialsControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this.checkEnforcePasswordPolicy);
            this.Controls.Add(this.textNewLogin);
            this.Controls.Add(this.textConfirmPassword);
            this.Controls.Add(this.labelConfirm);
            this.Controls.Add(this.textNewPassword);
            this.Controls.Add(this.labelNewPassword);
            this.Controls.Add(this.labelNewLogin);
            this.Controls.Add(this.comboExistsLogins);
            this.Controls.Add(this.radioCreateNewUser);
            this.Controls.Add(this.radioUseExistsAccount);
            this.Controls.Add(this.radioGrantPrivForUserService);
            this.Controls.Add(this.textExistsPassword);
            this.Controls.Add(this.labelPassword);
            this.Controls.Add(this.labelLogin);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.MinimumSize = new System.Drawing.Size(395, 230);
            this.Name = "CredentialsControl";
            this.Size = new System.Drawing.Size(395, 231);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        public CredentialsControl()
        {
            InitializeComponent();
            LinkHandlers();
            // Set after LinkHandlers so that this change raises the shared handler and disables
            // both field groups. No radio is checked in the designer, so this makes
            // service-account mode the starting state.
            radioGrantPrivForUserService.Checked = true;
        }

        /// <summary>
        /// The three radios are direct children of this control, so they form one group. Checking
        /// one unchecks the others, and each switch raises CheckedChanged on both buttons.
        /// </summary>
        private void LinkHandlers()
        {
            radioGrantPrivForUserService.CheckedChanged += radioUseAccount_CheckedChanged;
            radioUseExistsAccount.CheckedChanged += radioUseAccount_CheckedChanged;
            radioCreateNewUser.CheckedChanged += radioUseAccount_CheckedChanged;
        }

        private void radioUseAccount_CheckedChanged(object sender, EventArgs e)
        {
            var obj = (RadioButton) sender;
            // The button being unchecked also raises the event, so skipping it leaves the enable
            // states to the newly checked button alone.
            if (!obj.Checked)
            {
                return;
            }
            // Each branch sets all five input fields, so the result depends only on the checked
            // mode and not on the previous one. The policy checkbox is not touched here.
            if (obj == radioGrantPrivForUserService)
            {
                comboExistsLogins.Enabled = false;
                textExistsPassword.Enabled = false;

                textNewLogin.Enabled = false;
                textNewPassword.Enabled = false;
                textConfirmPassword.Enabled = false;
            }
            else if (obj == radioUseExistsAccount)
            {
                comboExistsLogins.Enabled = true;
                textExistsPassword.Enabled = true;

                textNewLogin.Enabled = false;
                textNewPassword.Enabled = false;
                textConfirmPassword.Enabled = false;
            }
            else if (obj == radioCreateNewUser)
            {
                comboExistsLogins.Enabled = false;
                textExistsPassword.Enabled = false;

                textNewLogin.Enabled = true;
                textNewPassword.Enabled = true;
                textConfirmPassword.Enabled = true;
            }
        }

        /// <summary>
        /// Should be called once before adding control to collection of another caller control
        /// </summary>
        /// <param name="winAuth">selects option 1</param>
        /// <param name="login">selects option 2 and populates with this value</param>
        /// <param name="password">populates password, if any</param>
        public void PrepareToShow(bool winAuth, string login, string password)
        {
            // Checking a radio runs the shared handler, which sets the field enable states for
            // that mode. The new-login mode is never chosen here.
            if (winAuth)
            {
                radioGrantPrivForUserService.Checked = true;
            }
            else
            {
                radioUseExistsAccount.Checked = true;
                // The combo is a drop-down list, so this text takes effect by matching an item
                // already loaded through SetExistsLogins.
                comboExistsLogins.Text = login;
                textExistsPassword.Text = password;
            }
        }

        /// <summary>
        /// Returns the same value as UseServiceAccount.
        /// </summary>
        public bool WinAuth
        {
            get
            {
                return radioGrantPrivForUserService.Checked;
            }
        }

        public string Login
        {
            get
            {
                // Reads the fields of whichever mode is checked. In service-account mode, for
                // example after PrepareToShow(true, ...), both Login and Password return an empty
                // string.
                if (radioUseExistsAccount.Checked)
                {
                    return comboExistsLogins.Text;
                }
                if (radioCreateNewUser.Checked)
                {
                    return textNewLogin.Text;
                }
                return String.Empty;
            }
        }

        public string Password
        {
            get
            {
                if (radioUseExistsAccount.Checked)
                {
                    return textExistsPassword.Text;
                }
                if (radioCreateNewUser.Checked)
                {
                    return textNewPassword.Text;
                }
                return String.Empty;
            }
        }

        public bool CanUseCreateNewUser
        {
            // Disabling the radio does not uncheck it, so if it is already checked,
            // UseCreateNewUser stays true.
            get { return radioCreateNewUser.Enabled; }
            set { radioCreateNewUser.Enabled = value; }
        }

        public bool UseCreateNewUser
        {
            get { return radioCreateNewUser.Checked; }
        }

        public bool UseServiceAccount
        {
            get { return radioGrantPrivForUserService.Checked; }
        }

        public bool UseExistsLogin
        {
            get { return radioUseExistsAccount.Checked; }
        }

        public bool EnforcePasswordPolicy
        {
            get { return checkEnforcePasswordPolicy.Checked; }
        }

        /// <summary>
        /// Validate all fields on the form and return error message
        /// </summary>
        internal string ValidateFields()
        {
            // Returns the first failing check as a message, or an empty string when valid.
            // Service-account mode has nothing to check and always passes.
            if (radioUseExistsAccount.Checked)
            {
                if (String.IsNullOrEmpty(comboExistsLogins.Text))
                {
                    return "Login cannot be empty.";
                }
                if (String.IsNullOrEmpty(textExistsPassword.Text))
                {
                    return "Password cannot be empty.";
                }
                return String.Empty;
            }
            
            if (radioCreateNewUser.Checked)
            {
                if (String.IsNullOrEmpty(textNewLogin.Text))
                {
                    return "Login cannot be empty.";
                }
                if (String.IsNullOrEmpty(textNewPassword.Text))
                {
                    return "Password cannot be empty.";
                }
                // Compared only after both earlier checks pass, using exact, case-sensitive
                // equality: "Abc" against "abc" fails here.
                if (textNewPassword.Text != textConfirmPassword.Text)
                {
                    return "The password and password confirmation are not match. Please correct.";
                }
                return String.Empty;
            }

            return String.Empty;
        }

        public void SetExistsLogins(string[] logins)
        {
            // Clearing first makes each call replace the list rather than append to it. A null or
            // empty array leaves the combo empty with no selection.
            comboExistsLogins.Items.Clear();
            if (logins == null || logins.Length == 0)
            {
                return;
            }
            comboExistsLogins.Items.AddRange(logins);
            // Preselects the first login so the combo is not blank whenever logins exist.
            comboExistsLogins.SelectedIndex = 0;
        }
    }
}

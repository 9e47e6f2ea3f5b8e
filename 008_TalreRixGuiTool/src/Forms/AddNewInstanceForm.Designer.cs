using TalreRix.SharedLocalBLL;

namespace TalreRix.GuiTool.Forms
{
    partial class AddNewInstanceForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.Panel panelContainer;
        private System.Windows.Forms.Label labelInstance;
        private System.Windows.Forms.TextBox textPassword;
        private System.Windows.Forms.Label labelPassword;
        private System.Windows.Forms.TextBox textLogin;
        private System.Windows.Forms.Label labelLogin;
        private System.Windows.Forms.RadioButton radioSql;
        private System.Windows.Forms.RadioButton radioWin;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.ComboBox comboInstance;
        private System.Windows.Forms.CheckBox checkRunWizard;
        private UserControls.WaitingSplash _WaitingSplash;
        private System.Windows.Forms.TextBox textDisplayName;
        private System.Windows.Forms.Label labelDisplayName;
        private System.Windows.Forms.Button buttonTestConnection;
        private System.Windows.Forms.Label labelHeader;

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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.panelContainer = new System.Windows.Forms.Panel();
            this.checkRunWizard = new System.Windows.Forms.CheckBox();
            this.textDisplayName = new System.Windows.Forms.TextBox();
            this.labelDisplayName = new System.Windows.Forms.Label();
            this.comboInstance = new System.Windows.Forms.ComboBox();
            this.textPassword = new System.Windows.Forms.TextBox();
            this.labelPassword = new System.Windows.Forms.Label();
            this.textLogin = new System.Windows.Forms.TextBox();
            this.labelLogin = new System.Windows.Forms.Label();
            this.radioSql = new System.Windows.Forms.RadioButton();
            this.radioWin = new System.Windows.Forms.RadioButton();
            this.labelInstance = new System.Windows.Forms.Label();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonTestConnection = new System.Windows.Forms.Button();
            this.labelHeader = new System.Windows.Forms.Label();
            this._WaitingSplash = new TalreRix.GuiTool.UserControls.WaitingSplash(this.components);
            this.panelContainer.SuspendLayout();
            this.SuspendLayout();
            // 
            // panelContainer
            // 
            this.panelContainer.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panelContainer.Controls.Add(this.checkRunWizard);
            this.panelContainer.Controls.Add(this.textDisplayName);
            this.panelContainer.Controls.Add(this.labelDisplayName);
            this.panelContainer.Controls.Add(this.comboInstance);
            this.panelContainer.Controls.Add(this.textPassword);
            this.panelContainer.Controls.Add(this.labelPassword);
            this.panelContainer.Controls.Add(this.textLogin);
            this.panelContainer.Controls.Add(this.labelLogin);
            this.panelContainer.Controls.Add(this.radioSql);
            this.panelContainer.Controls.Add(this.radioWin);
            this.panelContainer.Controls.Add(this.labelInstance);
            this.panelContainer.Location = new System.Drawing.Point(10, 24);
            this.panelContainer.Name = "panelContainer";
            this.panelContainer.Size = new System.Drawing.Size(284, 201);
            this.panelContainer.TabIndex = 0;
            // 
            // checkRunWizard
            // 
            this.checkRunWizard.AutoSize = true;
            this.checkRunWizard.Location = new System.Drawing.Point(1, 180);
            this.checkRunWizard.Name = "checkRunWizard";
            this.checkRunWizard.Size = new System.Drawing.Size(127, 17);
            this.checkRunWizard.TabIndex = 10;
            this.checkRunWizard.Text = "Run Schedule Wizard";
            this.checkRunWizard.UseVisualStyleBackColor = true;
            // 
            // textDisplayName
            // 
            this.textDisplayName.Location = new System.Drawing.Point(65, 37);
            this.textDisplayName.Name = "textDisplayName";
            this.textDisplayName.Size = new System.Drawing.Size(214, 21);
            this.textDisplayName.TabIndex = 3;
            // 
            // labelDisplayName
            // 
            this.labelDisplayName.AutoSize = true;
            this.labelDisplayName.Location = new System.Drawing.Point(0, 40);
            this.labelDisplayName.Name = "labelDisplayName";
            this.labelDisplayName.Size = new System.Drawing.Size(55, 13);
            this.labelDisplayName.TabIndex = 2;
            this.labelDisplayName.Text = "&Display as";
            // 
            // comboInstance
            // 
            this.comboInstance.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.comboInstance.FormattingEnabled = true;
            this.comboInstance.Location = new System.Drawing.Point(65, 10);
            this.comboInstance.Name = "comboInstance";
            this.comboInstance.Size = new System.Drawing.Size(214, 21);
            this.comboInstance.TabIndex = 1;
            // 
            // textPassword
            // 
            this.textPassword.Enabled = false;
            this.textPassword.Location = new System.Drawing.Point(95, 147);
            this.textPassword.Name = "textPassword";
            this.textPassword.PasswordChar = '*';
            this.textPassword.Size = new System.Drawing.Size(184, 21);
            this.textPassword.TabIndex = 9;
            // 
            // labelPassword
            // 
            this.labelPassword.AutoSize = true;
            this.labelPassword.Location = new System.Drawing.Point(33, 150);
            this.labelPassword.Name = "labelPassword";
            this.labelPassword.Size = new System.Drawing.Size(53, 13);
            this.labelPassword.TabIndex = 8;
            this.labelPassword.Text = "&Password";
            // 
            // textLogin
            // 
            this.textLogin.Enabled = false;
            this.textLogin.Location = new System.Drawing.Point(95, 120);
            this.textLogin.Name = "textLogin";
            this.textLogin.Size = new System.Drawing.Size(184, 21);
            this.textLogin.TabIndex = 7;
            // 
            // labelLogin
            // 
            this.labelLogin.AutoSize = true;
            this.labelLogin.Location = new System.Drawing.Point(33, 123);
            this.labelLogin.Name = "labelLogin";
            this.labelLogin.Size = new System.Drawing.Size(32, 13);
            this.labelLogin.TabIndex = 6;
            this.labelLogin.Text = "&Login";
            // 
            // radioSql
            // 
            this.radioSql.AutoSize = true;
            this.radioSql.Location = new System.Drawing.Point(1, 97);
            this.radioSql.Name = "radioSql";
            this.radioSql.Size = new System.Drawing.Size(151, 17);
            this.radioSql.TabIndex = 5;
            this.radioSql.Text = "&SQL Server authentication";
            this.radioSql.UseVisualStyleBackColor = true;
            // 
            // radioWin
            // 
            this.radioWin.AutoSize = true;
            this.radioWin.Checked = true;
            this.radioWin.Location = new System.Drawing.Point(1, 74);
            this.radioWin.Name = "radioWin";
            this.radioWin.Size = new System.Drawing.Size(140, 17);
            this.radioWin.TabIndex = 4;
            this.radioWin.TabStop = true;
            this.radioWin.Text = "&Windows authentication";
            this.radioWin.UseVisualStyleBackColor = true;
            // 
            // labelInstance
            // 
            this.labelInstance.AutoSize = true;
            this.labelInstance.Location = new System.Drawing.Point(0, 13);
            this.labelInstance.Name = "labelInstance";
            this.labelInstance.Size = new System.Drawing.Size(49, 13);
            this.labelInstance.TabIndex = 0;
            this.labelInstance.Text = "&Instance";
            // 
            // buttonOK
            // 
            this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonOK.Location = new System.Drawing.Point(135, 232);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.TabIndex = 12;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(216, 232);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 13;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // buttonTestConnection
            // 
            this.buttonTestConnection.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonTestConnection.Location = new System.Drawing.Point(10, 232);
            this.buttonTestConnection.Name = "buttonTestConnection";
            this.buttonTestConnection.Size = new System.Drawing.Size(100, 23);
            this.buttonTestConnection.TabIndex = 11;
            this.buttonTestConnection.Text = "Test Connection";
            this.buttonTestConnection.UseVisualStyleBackColor = true;
            // 
            // labelHeader
            // 
            this.labelHeader.AutoSize = true;
            this.labelHeader.Location = new System.Drawing.Point(10, 10);
            this.labelHeader.Name = "labelHeader";
            this.labelHeader.Size = new System.Drawing.Size(284, 13);
            this.labelHeader.TabIndex = 0;
            this.labelHeader.Text = "Only local SQL Servers can be added.";
            // 
            // AddNewInstanceForm
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(308, 268);
            this.Controls.Add(this.labelHeader);
            this.Controls.Add(this.buttonTestConnection);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.panelContainer);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AddNewInstanceForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Add Instance";
            this.panelContainer.ResumeLayout(false);
            this.panelContainer.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

    }
}

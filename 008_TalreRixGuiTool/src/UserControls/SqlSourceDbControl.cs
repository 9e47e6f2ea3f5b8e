/*
 * A WinForms control that collects a SQL Server instance, a database name and the authentication
 * mode with its credentials. At construction it fills the instance list with local instances. Any
 * change to the instance marks the database list stale, and the next time the database dropdown
 * opens, a worker thread connects and loads the names. Results come back to the UI thread through
 * ParentForm.Invoke. Two validation methods check the fields in the same order: one shows a
 * message box and the other returns the message text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

using TalreRix.RepositoryBLL.Utils;
using TalreRix.SharedLocalBLL;

namespace TalreRix.GuiTool.UserControls
{
    public class SqlSourceDbControl : UserControl
    {
        #region Business properties
        public string InstanceName
        {
            get
            {
                return comboInstance.Text;
            }
        }

        public string DatabaseName
        {
            get
            {
                return comboDbs.Text;
            }
        }

        public bool WinAuth
        {
            get { return radioWin.Checked; }
        }

        /// <summary>
        /// Under Windows authentication, Login and Password return empty strings whatever the text
        /// boxes hold, so the SQL Server credentials are neither passed on nor validated.
        /// </summary>
        public string Login
        {
            get
            {
                if (WinAuth)
                    return string.Empty;

                return textLogin.Text;
            }
        }

        public string Password
        {
            get
            {
                if (WinAuth)
                    return string.Empty;

                return textPassword.Text;
            }
        }

        public ComboBoxStyle ComboInstanceStyle
        {
            get
            {
                return comboInstance.DropDownStyle;
            }
            set
            {
                comboInstance.DropDownStyle = value;
            }
        }

        public ComboBoxStyle ComboDbStyle
        {
            get
            {
                return comboDbs.DropDownStyle;
            }
            set
            {
                comboDbs.DropDownStyle = value;
            }
        }
        #endregion

        #region Form properties
        /// <summary>
        /// Set by any instance change and cleared only in OnSuccess, so a failed load is tried
        /// again the next time the dropdown opens.
        /// </summary>
        private bool _NeedRefreshDbList = false;
        #endregion

        #region Visual editor code
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.comboDbs = new System.Windows.Forms.ComboBox();
            this.labelDatabases = new System.Windows.Forms.Label();
            this.comboInstance = new System.Windows.Forms.ComboBox();
            this.textPassword = new System.Windows.Forms.TextBox();
            this.labelPassword = new System.Windows.Forms.Label();
            this.textLogin = new System.Windows.Forms.TextBox();
            this.labelLogin = new System.Windows.Forms.Label();
            this.radioSql = new System.Windows.Forms.RadioButton();
            this.radioWin = new System.Windows.Forms.RadioButton();
            this.labelInstance = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // comboDbs
            // 
            this.comboDbs.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)); ;
            this.comboDbs.FormattingEnabled = true;
            this.comboDbs.Location = new System.Drawing.Point(66, 134);
            this.comboDbs.Name = "comboDbs";
            this.comboDbs.Size = new System.Drawing.Size(229, 21);
            this.comboDbs.TabIndex = 9;
            // 
            // labelDatabases
            // 
            this.labelDatabases.AutoSize = true;
            this.labelDatabases.Location = new System.Drawing.Point(4, 137);
            this.labelDatabases.Name = "labelDatabases";
            this.labelDatabases.Size = new System.Drawing.Size(53, 13);
            this.labelDatabases.TabIndex = 8;
            this.labelDatabases.Text = "&Database";
            // 
            // comboInstance
            // 
            this.comboInstance.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right));
            this.comboInstance.FormattingEnabled = true;
            this.comboInstance.Location = new System.Drawing.Point(66, 3);
            this.comboInstance.Name = "comboInstance";
            this.comboInstance.Size = new System.Drawing.Size(229, 21);
            this.comboInstance.TabIndex = 1;
            // 
            // textPassword
            // 
            this.textPassword.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right));
            this.textPassword.Enabled = false;
            this.textPassword.Location = new System.Drawing.Point(96, 103);
            this.textPassword.Name = "textPassword";
            this.textPassword.PasswordChar = '*';
            this.textPassword.Size = new System.Drawing.Size(199, 21);
            this.textPassword.TabIndex = 7;
            // 
            // labelPassword
            // 
            this.labelPassword.AutoSize = true;
            this.labelPassword.Location = new System.Drawing.Point(34, 106);
            this.labelPassword.Name = "labelPassword";
            this.labelPassword.Size = new System.Drawing.Size(53, 13);
            this.labelPassword.TabIndex = 6;
            this.labelPassword.Text = "&Password";
            // 
            // textLogin
            // 
            this.textLogin.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)); 
            this.textLogin.Enabled = false;
            this.textLogin.Location = new System.Drawing.Point(96, 76);
            this.textLogin.Name = "textLogin";
            this.textLogin.Size = new System.Drawing.Size(199, 21);
            this.textLogin.TabIndex = 5;
            // 
            // labelLogin
            // 
            this.labelLogin.AutoSize = true;
            this.labelLogin.Location = new System.Drawing.Point(34, 79);
            this.labelLogin.Name = "labelLogin";
            this.labelLogin.Size = new System.Drawing.Size(32, 13);
            this.labelLogin.TabIndex = 4;
            this.labelLogin.Text = "&Login";
            // 
            // radioSql
            // 
            this.radioSql.AutoSize = true;
            this.radioSql.Location = new System.Drawing.Point(7, 53);
            this.radioSql.Name = "radioSql";
            this.radioSql.Size = new System.Drawing.Size(151, 17);
            this.radioSql.TabIndex = 3;
            this.radioSql.Text = "S&QL Server authentication";
            this.radioSql.UseVisualStyleBackColor = true;
            // 
            // radioWin
            // 
            this.radioWin.AutoSize = true;
            this.radioWin.Checked = true;
            this.radioWin.Location = new System.Drawing.Point(7, 30);
            this.radioWin.Name = "radioWin";
            this.radioWin.Size = new System.Drawing.Size(140, 17);
            this.radioWin.TabIndex = 2;
            this.radioWin.TabStop = true;
            this.radioWin.Text = "&Windows authentication";
            this.radioWin.UseVisualStyleBackColor = true;
            // 
            // labelInstance
            // 
            this.labelInstance.AutoSize = true;
            this.labelInstance.Location = new System.Drawing.Point(4, 6);
            this.labelInstance.Name = "labelInstance";
            this.labelInstance.Size = new System.Drawing.Size(61, 13);
            this.labelInstance.TabIndex = 0;
            this.labelInstance.Text = "&SQL Server";
            // 
            // SqlSourceDbControl
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this.comboDbs);
            this.Controls.Add(this.labelDatabases);
            this.Controls.Add(this.comboInstance);
            this.Controls.Add(this.textPassword);
            this.Controls.Add(this.labelPassword);
            this.Controls.Add(this.textLogin);
            this.Controls.Add(this.labelLogin);
            this.Controls.Add(this.radioSql);
            this.Controls.Add(this.radioWin);
            this.Controls.Add(this.labelInstance);
            this.DoubleBuffered = true;
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.Name = "SqlSourceDbControl";
            this.Size = new System.Drawing.Size(298, 160);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private ComboBox comboDbs;
        private Label labelDatabases;
        private ComboBox comboInstance;
        private TextBox textPassword;
        private Label labelPassword;
        private TextBox textLogin;
        private Label labelLogin;
        private RadioButton radioSql;
        private RadioButton radioWin;
        private Label labelInstance;
        private IContainer components;
        #endregion

        public SqlSourceDbControl()
        {
            InitializeComponent();
            LinkHandlers();

            // LinkHandlers has already run, so setting SelectedIndex to 0 raises the instance
            // handler and marks the database list stale from the start.
            var instances = SqlAdapter.GetLocalInstances();
            if (instances.Count > 0)
            {
                comboInstance.Items.AddRange(instances.ToArray());
                comboInstance.SelectedIndex = 0;
            }
        }

        void LinkHandlers()
        {
            radioWin.CheckedChanged += radioConnectionMode_CheckedChanged;
            radioSql.CheckedChanged += radioConnectionMode_CheckedChanged;
            comboInstance.SelectedIndexChanged += comboInstances_SelectedIndexChanged;
            // Text typed into the instance box also makes the database list stale, not just a
            // choice from the list.
            comboInstance.TextChanged += comboInstances_SelectedIndexChanged;
            comboDbs.DropDown += comboDbs_DropDown;
        }

        /// <summary>
        /// Clearing the selection before assigning Text stores the instance as free text, and both
        /// changes raise the handler that empties the database list. The database is assigned after
        /// that, and only as text, so it is set only when a non-empty value is given.
        /// </summary>
        internal void SetInstance(string instance, string db)
        {
            if (!string.IsNullOrEmpty(instance))
            {
                comboInstance.SelectedIndex = -1;
                comboInstance.Text = instance;
            }

            if (!string.IsNullOrEmpty(db))
                comboDbs.Text = db;
        }

        /// <summary>
        /// Both radio buttons share this handler. The event from the button being unchecked is
        /// ignored, so only the newly checked button decides: picking radioSql enables both
        /// credential boxes, and picking radioWin disables them.
        /// </summary>
        void radioConnectionMode_CheckedChanged(object sender, EventArgs e)
        {
            var radioButton = (RadioButton) sender;
            if (!radioButton.Checked)
                return;

            bool isSql = radioButton == radioSql;
            textLogin.Enabled = isSql;
            textPassword.Enabled = isSql;
        }

        void comboInstances_SelectedIndexChanged(object sender, EventArgs e)
        {
            comboDbs.Items.Clear();
            _NeedRefreshDbList = true;
        }

        void comboDbs_DropDown(object sender, EventArgs e)
        {
            // Once a load has succeeded, opening the dropdown again does not query the server
            // until the instance changes.
            if (_NeedRefreshDbList)
                RefreshDbList(InstanceName, Login, Password);
        }
        
        /// <summary>
        /// The connection values are read on the UI thread before the thread starts, because the
        /// worker must not touch the controls directly.
        /// </summary>
        void RefreshDbList(string instance, string login, string password)
        {
            Thread watchThread = new Thread(
                    () =>
                    {
                        try
                        {
                            var oAdapter = new SqlAdapter(ConnectionStringBuilder.GetConnectionString(instance, login, password));
                            oAdapter.Open();
                            var databases = oAdapter.GetDbNames();

                            // The parent form is checked before calling Invoke, which cannot
                            // marshal to a form that is disposed or has no window handle yet.
                            if (ParentForm == null || ParentForm.IsDisposed || !ParentForm.IsHandleCreated)
                                return;
                            
                            ParentForm.Invoke(
                                new MethodInvoker(
                                    () =>
                                    {
                                        // This runs on the UI thread and compares the captured
                                        // instance with the current one, so results are dropped if
                                        // the user changed the instance while the query ran.
                                        if (instance == InstanceName)
                                            OnSuccess(databases);
                                    }
                                )
                             );
                        }
                        catch (System.Data.SqlClient.SqlException oEx)
                        {
                            // Turns the SqlException into a message for the user and a flag that
                            // says whether to send a report.
                            ExceptionResult oResult = ExceptionProcessing.GetFriendlyMessage(oEx);

                            // Errors flagged for reporting are reported, then shown to the user.
                            if (oResult.NeedSendReport)
                                TalreRix.GuiTool.Engine.ExceptionManager.TrySendReport(oEx, false);

                            if (ParentForm == null || ParentForm.IsDisposed || !ParentForm.IsHandleCreated)
                                return;
                            
                            ParentForm.Invoke(new MethodInvoker(() => OnFail(oResult.Message)));
                        }
                    }
            );

            watchThread.Start();
        }

        /// <summary>
        /// The names arrive after the DropDown event has already fired, so the list is opened again
        /// here to show them.
        /// </summary>
        void OnSuccess(List<string> databases)
        {
            comboDbs.Items.Clear();
            comboDbs.Items.AddRange(databases.ToArray());

            if (!comboDbs.DroppedDown)
                comboDbs.DroppedDown = true;
            
            _NeedRefreshDbList = false;
        }

        void OnFail(string message)
        {
            MsgBox.ShowError(ParentForm, message);
        }

        /// <summary>
        /// If a check fails it shows that message in an information box and returns false. The
        /// first failing check wins, in this order: instance, database, then login and password,
        /// which are checked only under SQL Server authentication.
        /// </summary>
        public bool ValidateFields()
        {
            string message = string.Empty;

            if (string.IsNullOrEmpty(InstanceName))
                message = "Please specify a SQL Server.";
            else if (string.IsNullOrEmpty(DatabaseName))
                message = "Please specify a database.";
            else if (!WinAuth)
            {
                if (string.IsNullOrEmpty(Login))
                    message = "Login cannot be empty.";
                else if (string.IsNullOrEmpty(Password))
                    message = "Password cannot be empty.";
            }

            if (!string.IsNullOrEmpty(message))
            {
                MsgBox.ShowInformation(ParentForm, message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Uses the same checks in the same order, but returns the first message or an empty string
        /// and shows nothing.
        /// </summary>
        public string ValidateFieldsMsg()
        {
            if (string.IsNullOrEmpty(InstanceName))
                return "Please specify a SQL Server.";
            
            if (string.IsNullOrEmpty(DatabaseName))
                return "Please specify a database.";
            
            if (!WinAuth)
            {
                if (string.IsNullOrEmpty(Login))
                    return "Login cannot be empty.";
                
                if (string.IsNullOrEmpty(Password))
                    return "Password cannot be empty.";
            }

            return string.Empty;
        }
    }
}

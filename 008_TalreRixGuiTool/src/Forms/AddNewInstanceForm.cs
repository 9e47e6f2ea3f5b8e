/*
 * A dialog that collects a SQL Server instance name, display name and authentication choice, then
 * checks and saves it through an IServiceManager. Built with an existing SqlServersInfo it edits
 * that entry; built without one it adds a new entry and fills the instance list with local
 * instances when first shown. OK and Test Connection validate the fields and build a
 * SqlServersInfo snapshot on the UI thread. They then run the service and connection calls on a
 * background thread kept in threadWork and marshal results back with Invoke, while _WaitingSplash
 * disables the panel and buttons. ProccessQueryResult closes the form with DialogResult.OK on an
 * empty error, and FormClosed copies the edited values back into the passed-in object.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Threading;

using TalreRix.SharedLocalBLL;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.RepositoryBLL.Utils;


namespace TalreRix.GuiTool.Forms
{
    public partial class AddNewInstanceForm : Form
    {
        #region Fields (3) 

        /// <summary>
        /// Non-null means edit mode; on an OK close, FormClosed writes the edited fields back into
        /// this same object, so the caller sees the changes through its own reference.
        /// </summary>
        private SqlServersInfo EditInstance;
        /// <summary>
        /// Holds the latest worker thread so FormClosed can stop it if the dialog is cancelled
        /// while work is still running.
        /// </summary>
        private Thread threadWork;
        private IServiceManager ServiceWrapper;
      
        #endregion Fields 

        #region Constructors (2) 

        public AddNewInstanceForm(IServiceManager service)
            : this(null, service)
        { }

        public AddNewInstanceForm(SqlServersInfo instance, IServiceManager service)
        {
            InitializeComponent();
            // The splash disables these controls while active; Cancel is not in the list, so the
            // user can still close the dialog during a slow call.
            _WaitingSplash.SetDisabledControls(new Control[] { panelContainer, buttonTestConnection, buttonOK });

            this.ServiceWrapper = service;
            // Handlers are attached before the edit values are loaded, so checking radioSql below
            // raises radioAuth_CheckedChanged and enables the login and password boxes.
            LinkHandlers();

            this.EditInstance = instance;
            if (EditMode)
            {
                // Setting the combo text raises comboInstance_TextChanged, which copies the name
                // into textDisplayName; the next assignment then replaces it with the stored
                // display name, so this order matters.
                this.comboInstance.Text = instance.Name;
                this.comboInstance.Enabled = false;
                this.textDisplayName.Text = instance.DisplayName;
                
                if (instance.WinAuth)
                {
                    this.radioWin.Checked = true;
                }
                else
                {
                    this.radioSql.Checked = true;
                    this.textLogin.Text = instance.Login;
                    this.textPassword.Text = instance.Password;
                }
                this.checkRunWizard.Checked = false;
                this.checkRunWizard.Visible = false;
                this.Text = "Edit SQL Server";
                // Shrinks the dialog by 20 pixels in edit mode, where the wizard check box is
                // hidden.
                this.Size = new System.Drawing.Size(this.Width, this.Height - 20);
            }
            else
            {
                this.Text = "Add SQL Server";
            }
        }

        #endregion Constructors 

        #region Properties (1) 


        /// <summary>
        /// Always false in edit mode, because the constructor unchecks and hides the box.
        /// </summary>
        public bool NeedRunScheduleWizard { 
            get { return checkRunWizard.Checked; } 
        }

        /// <summary>
        /// Set only on the add path, just before AddSqlServerInfo is called; it stays null in edit
        /// mode.
        /// </summary>
        public string InstanceName { get; private set; }

        #endregion Properties 

        #region Methods (18) 

        private bool EditMode
        {
            get {return (this.EditInstance != null);}
        }

        private void LinkHandlers()
        {
            this.Shown += new EventHandler(this.AddNewInstanceForm_Shown);
            this.radioWin.CheckedChanged += new EventHandler(radioAuth_CheckedChanged);
            this.radioSql.CheckedChanged += radioAuth_CheckedChanged;
            this.buttonOK.Click += new EventHandler(buttonOK_Click);
            this.buttonTestConnection.Click += new EventHandler(buttonTestConnection_Click);
            this.comboInstance.TextChanged += new EventHandler(comboInstance_TextChanged);
            this.FormClosed += new FormClosedEventHandler(AddNewInstanceForm_FormClosed);
        }

        /// <summary>
        /// Every change to the instance text, whether typed or picked, overwrites the display name,
        /// so a custom display name must be entered after the instance is chosen.
        /// </summary>
        private void comboInstance_TextChanged(object sender, EventArgs e)
        {
            this.textDisplayName.Text = this.comboInstance.Text;
        }

        private void radioAuth_CheckedChanged(object sender, EventArgs e)
        {
            this.textLogin.Enabled = radioSql.Checked;
            this.textPassword.Enabled = radioSql.Checked;
        }

        /// <summary>
        /// In edit mode the combo is disabled and the local list is not loaded. Selecting index 0
        /// also fills the display name through TextChanged.
        /// </summary>
        private void AddNewInstanceForm_Shown(object sender, EventArgs e)
        {
            if (EditMode) return;
            var names = SqlAdapter.GetLocalInstances();
            if(names.Count > 0)
            {
                this.comboInstance.Items.AddRange(names.ToArray());
                this.comboInstance.SelectedIndex = 0;
            }
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            // The snapshot is taken here on the UI thread, so the worker threads never read the
            // controls.
            if (!ValidateFields()) return;
            var oInstance = GetInstanceInfo();
            if (EditMode)
            {
                // Edit path: a single service update; the handle check skips Invoke when the form
                // is closing or its handle does not exist.
                threadWork = new Thread(() =>
                {
                    var result = ServiceWrapper.UpdateSqlServerInfo(oInstance);
                    if (this.Disposing || !this.IsHandleCreated) return;
                    Invoke(new MethodInvoker(() => ProccessQueryResult(result.Error)));               
                });
            }
            else
            {
                threadWork = new Thread(() =>
                {
                    MethodInvoker nonUserCompleteMethod = null;
                    // The add path first loads the servers already registered; a non-empty Error
                    // ends the work and is shown by ProccessQueryResult.
                    var instancesResult = ServiceWrapper.GetSqlServers(false);
                    if (!string.IsNullOrEmpty(instancesResult.Error))
                    {
                        if (nonUserCompleteMethod == null)
                        {
                            nonUserCompleteMethod = () => ProccessQueryResult(instancesResult.Error);
                        }

                        Invoke(nonUserCompleteMethod);
                        return;
                    }

                    if (instancesResult.Instanses != null)
                    {
                        foreach (var item in instancesResult.Instanses)
                        {
                            // Case-insensitive match on the processed name, e.g. "PC\SQLEXPRESS"
                            // matches an entry "pc\sqlexpress" and is rejected as a duplicate.
                            if (string.Compare(item.Name, oInstance.Name, true) == 0)
                            {
                                var result1 = new ServiceQueryResult()
                                {
                                    Error = "The selected SQL Server was already added.",
                                    FailReason = ServiceFailReason.None
                                };

                                Invoke(new MethodInvoker(() => ProccessQueryResult(result1.Error)));
                                return;
                            }
                        }
                    }

                    bool bUserIsSA;
                    // The connection is opened on the worker thread; the rest runs on the UI
                    // thread because it may show a Yes/No prompt.
                    var sError = ValidateConnection(oInstance, out bUserIsSA);
                    Invoke(new MethodInvoker(() =>
                    {
                        if (!string.IsNullOrEmpty(sError))
                        {
                            ProccessQueryResult(sError);
                            return;
                        }

                        if (!bUserIsSA)
                        {
                            // Answering No leaves the dialog open and only hides the splash, so
                            // the user can change the credentials and try again.
                            DialogResult result = MsgBox.ShowYesNo(this, "Insufficient permissions. Continue anyway?");
                            if (result != DialogResult.Yes)
                            {
                                this._WaitingSplash.Deactivate();
                                return;
                            }
                        }

                        InstanceName = oInstance.Name;
                        // AddSqlServerInfo runs inside Invoke, so this call executes on the UI
                        // thread.
                        var r = ServiceWrapper.AddSqlServerInfo(oInstance);
                        ProccessQueryResult(r.Error);                        
                    }));                    
                });                           
            }

            _WaitingSplash.Activate(this, "Please wait. Working.");
            threadWork.Start();
        }

        private void buttonTestConnection_Click(object sender, EventArgs e)
        {
            if (!ValidateFields()) return;
            var oInstance = GetInstanceInfo();
            this.threadWork = new Thread(new ThreadStart(() => {
                bool bUserSa = false;
                var sError = ValidateConnection(oInstance, out bUserSa);
                if (this.Disposing || !this.IsHandleCreated) return;
                this.Invoke(new MethodInvoker(() =>
                {
                    // Unlike the OK path, a test never closes the form; it always hides the splash
                    // and reports the outcome.
                    _WaitingSplash.Deactivate();

                    if (string.IsNullOrEmpty(sError))
                    {
                        if (bUserSa)
                        {
                            MsgBox.ShowInformation(this, "Connection established.");
                        }
                        else
                        {
                            MsgBox.ShowInformation(this, "Connection established, but you don’t have sysadmin permissions.");
                        }
                    }
                    else
                    {
                        MsgBox.ShowInformation(this, sError);
                    }
                }));                
            }));
            this._WaitingSplash.Activate(this, "Please wait. Working.");
            this.threadWork.Start();
        }

        private void AddNewInstanceForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            try
            {
                // Only a cancelled close stops a worker that is still running; other close reasons
                // leave it alone.
                if ((this.DialogResult == System.Windows.Forms.DialogResult.Cancel) && (threadWork != null) && threadWork.IsAlive)
                {
                    threadWork.Abort();
                }
                // Nothing is written back unless the form closed with OK, which is set only by
                // ProccessQueryResult on success.
                if (this.DialogResult != System.Windows.Forms.DialogResult.OK) return;
                
                if (EditMode)
                {
                    // An empty display name falls back to the instance name.
                    this.EditInstance.DisplayName = string.IsNullOrEmpty(this.textDisplayName.Text) ? this.EditInstance.Name : this.textDisplayName.Text;
                    this.EditInstance.WinAuth = this.radioWin.Checked;
                    this.EditInstance.Login = this.textLogin.Text;
                    this.EditInstance.Password = this.textPassword.Text;                   
                }          
            }
            catch {}
        }

        private SqlServersInfo GetInstanceInfo()
        {
            // The name stored and compared is the one returned by InstanceNameWorker, not the raw
            // combo text.
            var name = InstanceNameWorker.GetProccessedLongInstanceName(this.comboInstance.Text);
            // The Id of the edited entry is kept so the update targets it; new entries use 0.
            var oInstance = new SqlServersInfo()
            {
                Id = EditMode ? this.EditInstance.Id : 0,
                Name = name,
                WinAuth = this.radioWin.Checked,
                Login = this.textLogin.Text,
                Password = this.textPassword.Text,
                DisplayName = this.textDisplayName.Text,
            };
            return oInstance;
        }

        private bool ValidateFields()
        {
            string sError = string.Empty;
            if (string.IsNullOrEmpty(this.comboInstance.Text))
            {
                sError = "Please specify the SQL Server instance.";
            }
            else
            {
                if (radioSql.Checked && string.IsNullOrEmpty(textLogin.Text))
                {
                    sError = "Login cannot be empty.";
                }
            }

            // The server part is the text before the first backslash, e.g. "localhost\SQL2019"
            // gives "localhost" and passes, while "SRV01\SQL2019" fails unless the machine is
            // named SRV01. Text with no backslash, or starting with one (xi is 0), skips this
            // check. This check runs and reports before any pending empty-field error.
            var xi = this.comboInstance.Text.IndexOf('\\');
            if (xi > 0)
            {
                var n = this.comboInstance.Text.Substring(0, xi);
                if (string.Compare(n, ".", true) != 0 && 
                    string.Compare(n, "(local)", true) != 0 && 
                    string.Compare(n, "localhost", true) != 0 &&
                    string.Compare(n, Environment.MachineName, true) != 0)
                {
                    MsgBox.ShowInformation(this, "You can add only local instances with GalviRen Backup Free.");
                    return false;
                }
            }

            if (!string.IsNullOrEmpty(sError))
            {
                MsgBox.ShowInformation(this, sError);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns an empty string on success and sets userIsSA from CanBackupAndRestore; only
        /// SqlException becomes a message, other exceptions propagate to the caller.
        /// </summary>
        private string ValidateConnection(SqlServersInfo instance, out bool userIsSA)
        {
            using (SqlAdapter sqlAdapter = new SqlAdapter(instance))
            {
                try
                {
                    sqlAdapter.Open();
                    userIsSA = sqlAdapter.CanBackupAndRestore();
                    return string.Empty;
                }
                catch (SqlException ex)
                {
                    userIsSA = false;
                    var r = ExceptionProcessing.GetFriendlyMessage(ex);
                    // When the helper flags the error as needing a report, the raw exception text
                    // is shown instead of the friendly message.
                    var s = r.NeedSendReport ? ex.Message : r.Message;
                    return s;                   
                }      
            } 
        }

        /// <summary>
        /// Must run on the UI thread; the worker threads reach it through Invoke.
        /// </summary>
        private void ProccessQueryResult(string error) 
        {
            _WaitingSplash.Deactivate();
            if (string.IsNullOrEmpty(error))
            {
                DialogResult = DialogResult.OK;
                Close();
            }
            else
            {
                MessageBox.Show(this, error, AppInfo.Name, MessageBoxButtons.OK, MessageBoxIcon.Error);                      
            }
        }

        #endregion Methods 
    }
}

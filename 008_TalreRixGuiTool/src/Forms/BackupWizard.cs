/*
 * Runs a four-step dialog that backs up one SQL Server database: pick the instance and database,
 * set the backup file options, optionally supply credentials, then review and start. Next and Back
 * move through the WizardStep values, and each assignment to Step refreshes the header, the
 * visible panel and the buttons through ShowStep. The connection check, the credential check and
 * the backup itself run on worker threads behind the waiting splash. Their After* handlers are
 * invoked on the UI thread to advance the step or show an error. The first step's result, kept in
 * _NeedCredentialsStep, decides whether the credentials step appears and which login the backup
 * command carries.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Threading;
using System.IO;
using System.Drawing;
using TalreRix.GuiTool.UserControls;
using TalreRix.SharedLocalBLL;
using TalreRix.SharedLocalBLL.DAL;
using System.Web.Services.Protocols;
using System.ServiceProcess;
using TalreRix.GuiTool.Utils;
using TalreRix.RepositoryBLL.Utils;

namespace TalreRix.GuiTool.Forms
{
    /// <summary>
    /// Callers should use the ShowDialog declared in this class, not Form's, so that the saved
    /// window size is applied and stored.
    /// </summary>
    public class BackupWizard : Form
    {
        /// <summary>
        /// Used from the worker threads to look up the server, its schedule and its permission for
        /// service credentials, and to run the backup itself.
        /// </summary>
        private IServiceManager ServiceWrapper;
        /// <summary>
        /// Set by AfterValidateConnection after every connection check, even one that failed. It
        /// routes Next from BackupOptions and Back from Summary, and it picks the login in
        /// BuildBackupCommand.
        /// </summary>
        private bool _NeedCredentialsStep = false;
        /// <summary>
        /// Schedule found for the instance during the connection check. Its BackupLogin and
        /// BackupPwd go into the command when the schedule credentials option is chosen.
        /// </summary>
        private ScheduleInfo _ExistsSchedule;

        /// <summary>
        /// Backing field only; assign through Step so that the header, the panel and the buttons
        /// are refreshed.
        /// </summary>
        private WizardStep _Step;

        /// <summary>
        /// Current selection in the database panel, which the caller can read after the dialog
        /// closes.
        /// </summary>
        public string Instance
        {
            get { return SourceDb.InstanceName; }
        }

        public string Database
        {
            get { return SourceDb.DatabaseName; }
        }

        private WizardStep Step
        {
            get
            {
                return _Step;
            }
            set
            {
                _Step = value;
                ShowStep();
            }
        }

        /// <summary>
        /// Rebuilds the whole visible state for _Step. The summary text is regenerated each time
        /// Summary is entered, so option changes made after going Back are shown. Back is hidden
        /// only on the first step, and on Summary the Next button becomes the Back up button; the
        /// &amp; in &amp;Next makes Alt+N its shortcut.
        /// </summary>
        private void ShowStep()
        {
            wizardHeader.SetText(GetStepTitle(), GetStepDescription());
            ShowNeedPanel();

            if (_Step == WizardStep.Summary)
            {
                Summary.SetSummaryText(BuildSummaryInfo());
            }

            buttonBack.Visible = (_Step != WizardStep.SelectDb);
            buttonNext.Text = (_Step == WizardStep.Summary) ? "Back up" : "&Next";
        }

        /// <summary>
        /// A value outside the four cases throws, with the step's numeric value as the message.
        /// </summary>
        private string GetStepTitle()
        {
            switch (_Step)
            {
                case WizardStep.SelectDb:
                    return "Database";

                case WizardStep.Credentials:
                    return "Credentials";

                case WizardStep.BackupOptions:
                    return "Backup file";

                case WizardStep.Summary:
                    return "Summary";
            }
            throw new NotImplementedException(((int) _Step).ToString());
        }

        private string GetStepDescription()
        {
            switch (_Step)
            {
                case WizardStep.SelectDb:
                    return "Select a database you want to back up.";

                case WizardStep.Credentials:
                    return "Please specify credentials you want GalviRen Backup to use when connect to SQL Server. Please note, only members of sysadmin server role can run backups.";

                case WizardStep.BackupOptions:
                    return "Configure backup settings.";

                case WizardStep.Summary:
                    return "Please review the summary and run backup.";
            }
            throw new NotImplementedException(((int)_Step).ToString());
        }

        /// <summary>
        /// The four panels fill the same area of panelGeneral, so each case hides the other three
        /// and raises the chosen one to the front before showing it.
        /// </summary>
        private void ShowNeedPanel()
        {
            switch (_Step)
            {
                case WizardStep.SelectDb:
                    Credentials.Visible = false;
                    Options.Visible = false;
                    Summary.Visible = false;
                    
                    SourceDb.BringToFront();
                    SourceDb.Visible = true;
                    break;

                case WizardStep.Credentials:
                    SourceDb.Visible = false;
                    Options.Visible = false;
                    Summary.Visible = false;

                    Credentials.BringToFront();
                    Credentials.Visible = true;
                    break;

                case WizardStep.BackupOptions:
                    SourceDb.Visible = false;
                    Credentials.Visible = false;
                    Summary.Visible = false;

                    Options.BringToFront();
                    Options.Visible = true;
                    break;

                case WizardStep.Summary:
                    SourceDb.Visible = false;
                    Credentials.Visible = false;
                    Options.Visible = false;

                    Summary.BringToFront();
                    Summary.Visible = true;
                    break;

                default:
                    throw new NotImplementedException(((int)_Step).ToString());
            }
        }

        /// <summary>
        /// Produces three CRLF-terminated lines. For example, instance SQL1, database Sales,
        /// encryption off and upload on give "Backup database SQL1.Sales to file ...", "Encryption
        /// - Disabled." and "Upload To Cloud - Yes.".
        /// </summary>
        private string BuildSummaryInfo()
        {
            StringBuilder oBuilder = new StringBuilder();

            oBuilder.AppendFormat("Backup database {0}.{1} to file {2}.\r\n", SourceDb.InstanceName, SourceDb.DatabaseName, Options.FileName);
            oBuilder.AppendFormat("Encryption - {0}.\r\n", Options.Encrypt ? "Enabled" : "Disabled");
            oBuilder.AppendFormat("Upload To Cloud - {0}.\r\n", Options.NeedUpload ? "Yes" : "No");

            return oBuilder.ToString();
        }

        #region InitializeComponent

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

        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Button buttonNext;
        private System.Windows.Forms.Button buttonBack;
        private System.Windows.Forms.GroupBox bevelBottom;
        private WizardHeaderControl wizardHeader;
        private Panel panelGeneral;
        /// <summary>
        /// The four step panels below all sit inside panelGeneral, and only one of them is visible
        /// at a time.
        /// </summary>
        private SqlSourceDbControl SourceDb;
        private BackupWizardCredentialsControl Credentials;
        private BackupWizardOptionsControl Options;
        private ConfirmStepControl Summary;
        /// <summary>
        /// Overlay shown during background work. The constructor gives it the step panel, Back and
        /// Next as the controls to disable; Cancel is not in that list.
        /// </summary>
        private WaitingSplash waitingSplash;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Designer layout. Cancel carries DialogResult.Cancel and is the form's CancelButton, so
        /// Escape closes the wizard. Next is the AcceptButton, so Enter runs the same step logic as
        /// a click. The Credentials panel starts with every Use* option off.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonNext = new System.Windows.Forms.Button();
            this.buttonBack = new System.Windows.Forms.Button();
            this.bevelBottom = new System.Windows.Forms.GroupBox();
            this.panelGeneral = new System.Windows.Forms.Panel();
            this.Summary = new TalreRix.GuiTool.UserControls.ConfirmStepControl();
            this.Options = new TalreRix.GuiTool.UserControls.BackupWizardOptionsControl();
            this.Credentials = new TalreRix.GuiTool.UserControls.BackupWizardCredentialsControl();
            this.SourceDb = new TalreRix.GuiTool.UserControls.SqlSourceDbControl();
            this.wizardHeader = new TalreRix.GuiTool.UserControls.WizardHeaderControl();
            this.waitingSplash = new TalreRix.GuiTool.UserControls.WaitingSplash(this.components);
            this.panelGeneral.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(397, 328);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 20;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // buttonNext
            // 
            this.buttonNext.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonNext.Location = new System.Drawing.Point(316, 328);
            this.buttonNext.Name = "buttonNext";
            this.buttonNext.Size = new System.Drawing.Size(75, 23);
            this.buttonNext.TabIndex = 19;
            this.buttonNext.Text = "Next";
            this.buttonNext.UseVisualStyleBackColor = true;
            // 
            // buttonBack
            // 
            this.buttonBack.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonBack.Location = new System.Drawing.Point(235, 328);
            this.buttonBack.Name = "buttonBack";
            this.buttonBack.Size = new System.Drawing.Size(75, 23);
            this.buttonBack.TabIndex = 18;
            this.buttonBack.Text = "Back";
            this.buttonBack.UseVisualStyleBackColor = true;
            // 
            // bevelBottom
            // 
            this.bevelBottom.Anchor = ((System.Windows.Forms.AnchorStyles) (((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.bevelBottom.Location = new System.Drawing.Point(-6, 309);
            this.bevelBottom.Name = "bevelBottom";
            this.bevelBottom.Size = new System.Drawing.Size(492, 5);
            this.bevelBottom.TabIndex = 17;
            this.bevelBottom.TabStop = false;
            // 
            // panelGeneral
            // 
            this.panelGeneral.Anchor = ((System.Windows.Forms.AnchorStyles) ((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panelGeneral.Controls.Add(this.Summary);
            this.panelGeneral.Controls.Add(this.Options);
            this.panelGeneral.Controls.Add(this.Credentials);
            this.panelGeneral.Controls.Add(this.SourceDb);
            this.panelGeneral.Location = new System.Drawing.Point(12, 71);
            this.panelGeneral.Name = "panelGeneral";
            this.panelGeneral.Size = new System.Drawing.Size(460, 232);
            this.panelGeneral.TabIndex = 22;
            // 
            // Summary
            // 
            this.Summary.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Summary.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte) (204)));
            this.Summary.Location = new System.Drawing.Point(0, 0);
            this.Summary.Name = "Summary";
            this.Summary.Size = new System.Drawing.Size(460, 232);
            this.Summary.TabIndex = 3;
            // 
            // Options
            // 
            this.Options.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Options.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte) (204)));
            this.Options.Location = new System.Drawing.Point(0, 0);
            this.Options.Name = "Options";
            this.Options.Size = new System.Drawing.Size(460, 232);
            this.Options.TabIndex = 2;
            // 
            // Credentials
            // 
            this.Credentials.CanUseScheduleCredentials = true;
            this.Credentials.CanUseServiceCredentials = true;
            this.Credentials.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Credentials.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte) (204)));
            this.Credentials.Location = new System.Drawing.Point(0, 0);
            this.Credentials.Name = "Credentials";
            this.Credentials.Size = new System.Drawing.Size(460, 232);
            this.Credentials.TabIndex = 1;
            this.Credentials.UseExistsLogin = false;
            this.Credentials.UseScheduleCredentials = false;
            this.Credentials.UseServiceCredentials = false;
            // 
            // SourceDb
            // 
            this.SourceDb.Anchor = ((System.Windows.Forms.AnchorStyles) (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.SourceDb.ComboDbStyle = System.Windows.Forms.ComboBoxStyle.DropDown;
            this.SourceDb.ComboInstanceStyle = System.Windows.Forms.ComboBoxStyle.DropDown;
            this.SourceDb.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte) (204)));
            this.SourceDb.Location = new System.Drawing.Point(0, 0);
            this.SourceDb.Name = "SourceDb";
            this.SourceDb.Size = new System.Drawing.Size(460, 232);
            this.SourceDb.TabIndex = 0;
            // 
            // wizardHeader
            // 
            this.wizardHeader.BackColor = System.Drawing.Color.White;
            this.wizardHeader.Description = "Description";
            this.wizardHeader.DescriptionLocation = new System.Drawing.Point(45, 24);
            this.wizardHeader.Dock = System.Windows.Forms.DockStyle.Top;
            this.wizardHeader.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte) (204)));
            this.wizardHeader.Location = new System.Drawing.Point(0, 0);
            this.wizardHeader.MinimumSize = new System.Drawing.Size(0, 65);
            this.wizardHeader.Name = "wizardHeader";
            this.wizardHeader.Size = new System.Drawing.Size(484, 65);
            this.wizardHeader.TabIndex = 21;
            this.wizardHeader.TabStop = false;
            this.wizardHeader.Title = "Title";
            this.wizardHeader.TitleFont = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte) (204)));
            this.wizardHeader.TitleLocation = new System.Drawing.Point(30, 10);
            // 
            // BackupWizard
            // 
            this.AcceptButton = this.buttonNext;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(484, 362);
            this.Controls.Add(this.panelGeneral);
            this.Controls.Add(this.wizardHeader);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonNext);
            this.Controls.Add(this.buttonBack);
            this.Controls.Add(this.bevelBottom);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte) (204)));
            this.MaximizeBox = false;
            this.MinimumSize = new System.Drawing.Size(500, 400);
            this.Name = "BackupWizard";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Backup Database";
            this.panelGeneral.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        /// <summary>
        /// Handlers are linked before the first step is shown, and showing that step touches only
        /// controls, so it can happen before the service is stored. When an instance is given it is
        /// preselected, together with the database name, or an empty name when db is null.
        /// </summary>
        public BackupWizard(SqlServersInfo instance, DatabaseInfo db, IServiceManager service)
        {
            InitializeComponent();
            LinkHandlers();

            Step = WizardStep.SelectDb;


            ServiceWrapper = service;
            waitingSplash.SetDisabledControls(new Control[] { panelGeneral, buttonBack, buttonNext });

            // Initial selection
            if (instance != null)
            {
                SourceDb.SetInstance(instance.Name, (db != null) ? db.Name : string.Empty);
            }
        }

        /// <summary>
        /// Only Next and Back are wired here; Cancel closes the dialog through its DialogResult.
        /// </summary>
        private void LinkHandlers()
        {
            buttonNext.Click += new EventHandler(buttonNext_Click);
            buttonBack.Click += new EventHandler(buttonBack_Click);
        }

        /// <summary>
        /// Because it hides Form.ShowDialog with new, the size is restored and saved under
        /// "BackupWizard" only when the call goes through a BackupWizard reference. The size is
        /// saved after the modal loop ends, whatever the result.
        /// </summary>
        public new DialogResult ShowDialog()
        {
            SizeSaver.Instance.LoadSize(this, "BackupWizard");
            DialogResult dr = base.ShowDialog();
            SizeSaver.Instance.SaveSize(this, "BackupWizard");

            return dr;
        }

        #region NextBack click
        /// <summary>
        /// CanGoNextStep returns true only on Summary, and on Credentials when no entered login has
        /// to be checked. Every other step either failed or advances itself from a handler. On
        /// Summary, true starts the backup. Otherwise the enum value is incremented, which takes
        /// Credentials to Summary.
        /// </summary>
        private void buttonNext_Click(object sender, EventArgs e)
        {
            if (!CanGoNextStep())
                return;

            if (Step == WizardStep.Summary)
            {
                StartBackup();
            }
            else
            {
                Step = (WizardStep)Step + 1;
            }
        }

        /// <summary>
        /// From Summary it returns to whichever step came before it on the way forward. Otherwise
        /// the enum value is decremented: Credentials goes to BackupOptions, and BackupOptions goes
        /// to SelectDb.
        /// </summary>
        private void buttonBack_Click(object sender, EventArgs e)
        {
            if (Step == WizardStep.SelectDb)
                return;

            if (Step == WizardStep.Summary)
            {
                Step = _NeedCredentialsStep ? WizardStep.Credentials : WizardStep.BackupOptions;
            }
            else
            {
                Step = (WizardStep)Step - 1;
            }
        }

        /// <summary>
        /// False means either the step failed validation or it will advance on its own. The
        /// connection check and the login check finish on worker threads and set Step from their
        /// After* handlers.
        /// </summary>
        private bool CanGoNextStep()
        {
            switch (_Step)
            {
                case WizardStep.SelectDb:
                    if (!SourceDb.ValidateFields() ||
                        !ValidateConnection(SourceDb.InstanceName, SourceDb.DatabaseName, SourceDb.Login, SourceDb.Password))
                    {
                        return false;
                    }
                    break;

                case WizardStep.Credentials:
                    if (!ValidateCredentials())
                    {
                        return false;
                    }
                    break;

                case WizardStep.BackupOptions:
                    // Passes the selected instance and database to the options panel before it
                    // validates its fields.
                    Options.SetVerifyParams(SourceDb.InstanceName, SourceDb.DatabaseName);

                    if (!Options.ValidateFields())
                    {
                        return false;
                    }
                    // The credentials step follows only when the first step found it needed.
                    AfterBackupOptions();
                    // False stops buttonNext_Click from incrementing the step again after
                    // AfterBackupOptions has already set it.
                    return false;

                case WizardStep.Summary:
                    return true;

                default:
                    throw new NotImplementedException(((int)_Step).ToString());
            }

            return true;
        }
        #endregion

        #region Step1
        /// <summary>
        /// Work runs on a new thread so the UI stays responsive, and the method always returns
        /// false; the outcome arrives later in AfterValidateConnection. Only SqlException is caught
        /// and turned into a message.
        /// </summary>
        private bool ValidateConnection(string instance, string db, string login, string password)
        {
            Thread oThread = new Thread(delegate()
            {
                string sError = string.Empty;
                bool bNeedCredentialsStep = false;
                ScheduleInfo oSchedule = null;
                bool bCanServiceCredentials = false;
                string[] oLogins = null;
                
                try
                {
                    SqlAdapter da = new SqlAdapter(ConnectionStringBuilder.GetConnectionString(instance, login, password));
                    da.Open();

                    // The credentials step is needed when no login was entered or the login lacks
                    // the privilege CanBackupAndRestore checks. Logins are read only in that case;
                    // otherwise the array is empty, never null.
                    bNeedCredentialsStep = string.IsNullOrEmpty(login) || !da.CanBackupAndRestore();
                    oLogins = (bNeedCredentialsStep ) ? da.GetSqlLogins().ToArray() : new string[0];
                    if(bNeedCredentialsStep)
                    {
                        // The service lookups feed the options of the credentials step. A server
                        // lookup error skips the schedule and permission queries, and an instance
                        // unknown to the service simply has no schedule.
                        ServerQueryResult oServerRes = ServiceWrapper.GetSqlServerByName(instance);
                        if(!string.IsNullOrEmpty(oServerRes.Error))
                            sError = oServerRes.Error;
                        else
                        {
                            if(oServerRes.Instanse != null)
                            {
                                ScheduleQueryResult scheduleRes = ServiceWrapper.GetSchedule(oServerRes.Instanse);
                                if(!string.IsNullOrEmpty(scheduleRes.Error))
                                    sError = scheduleRes.Error;
                                oSchedule = scheduleRes.Schedule;
                            }
                            else
                                oSchedule = null;
                            // The permission query is skipped once an earlier lookup has failed.
                            if(string.IsNullOrEmpty(sError))
                            {
                                ServiceQueryBoolResult oLicenseRes = ServiceWrapper.IsServiceHasSaPermission(instance);
                                if(!string.IsNullOrEmpty(oLicenseRes.Error))
                                    sError = oLicenseRes.Error;
                                else
                                    bCanServiceCredentials = oLicenseRes.Value;
                            }
                        }
                    }
                }
                catch (SqlException ex)
                {
                    // Converts the exception into a display message and sends a report when the
                    // helper asks for one. The message then travels in sError, like a service
                    // error.
                    ExceptionResult exResult = ExceptionProcessing.GetFriendlyMessage(ex);
                    if (exResult.NeedSendReport)
                        TalreRix.GuiTool.Engine.ExceptionManager.TrySendReport(ex, false);
                    sError = exResult.Message;
                }

                // The user may have closed the wizard while the thread ran. Invoke on a disposed
                // form or on one without a handle would throw, so the result is dropped.
                if (IsDisposed || !IsHandleCreated)
                    return;

                // Marshals the results to the UI thread, where every control access has to happen.
                Invoke(new MethodInvoker(delegate() {
                    AfterValidateConnection(sError, bNeedCredentialsStep, oLogins, oSchedule,bCanServiceCredentials);
                }));
            });

            // The splash is activated before the thread starts, so the panel and the buttons are
            // disabled before any result can arrive.
            waitingSplash.Activate(this, "Please wait. Working.");
            oThread.Start();

            return false;   // Allways return false in background
        }

        /// <summary>
        /// Runs on the UI thread. On success it fills the credentials panel and preselects one
        /// option, in this order of preference: the existing schedule, then service credentials,
        /// then an entered login. The wizard then always moves to BackupOptions, and the
        /// credentials step comes after it.
        /// </summary>
        private void AfterValidateConnection(string message, bool needCredentialsStep, string[] logins, ScheduleInfo schedule, bool canUseServiceCredentials)
        {
            waitingSplash.Deactivate();
            // Focus goes back to Next so that Enter can be pressed again.
            if (buttonNext.CanFocus)
                buttonNext.Focus();

            // Stored before the error check, so it reflects the latest attempt even when that
            // attempt failed and the wizard stays on SelectDb.
            _NeedCredentialsStep = needCredentialsStep;

            if (!string.IsNullOrEmpty(message))
            {
                MsgBox.ShowError(this, message);
                return;
            }

            if(needCredentialsStep)
            {
                Credentials.FillLogins(logins);
                _ExistsSchedule = schedule;
                Credentials.CanUseScheduleCredentials = (_ExistsSchedule != null);
                Credentials.CanUseServiceCredentials = canUseServiceCredentials;
                if (Credentials.CanUseScheduleCredentials)
                    Credentials.UseScheduleCredentials = true;
                else if (Credentials.CanUseServiceCredentials)
                    Credentials.UseServiceCredentials = true;
                else
                    Credentials.UseExistsLogin = true;
            }

            Step = WizardStep.BackupOptions;
        }
        #endregion

        /// <summary>
        /// Only the entered-login option needs a check against the server. The schedule and service
        /// options return true at once, and buttonNext_Click moves to Summary. Otherwise the login
        /// is checked on a worker thread and false is returned.
        /// </summary>
        private bool ValidateCredentials()
        {
            if (!Credentials.UseExistsLogin)
                return true;

            // The values are read here on the UI thread because the worker must not touch
            // controls.
            string instance = SourceDb.InstanceName;
            string login = Credentials.Login;
            string password = Credentials.Password;

            Thread oThread = new Thread(delegate()
            {
                string sError = string.Empty;

                try
                {
                    SqlAdapter da = new SqlAdapter(ConnectionStringBuilder.GetConnectionString(instance, login, password));
                    da.Open();

                    // A login that connects but fails CanBackupAndRestore is rejected with a
                    // message instead of an exception.
                    bool needCredentialsStep = !da.CanBackupAndRestore();

                    sError = needCredentialsStep ? "Selected account does not have permissions to back up databases." : string.Empty;
                }
                catch(SqlException ex)
                {
                    ExceptionResult exResult = ExceptionProcessing.GetFriendlyMessage(ex);
                    if(exResult.NeedSendReport)
                        TalreRix.GuiTool.Engine.ExceptionManager.TrySendReport(ex, false);
                    sError = exResult.Message;
                }

                if (IsDisposed || !IsHandleCreated)
                    return;

                Invoke(new MethodInvoker(delegate()
                {
                    AfterValidateCredentials(sError);
                }));
            });

            waitingSplash.Activate(this, "Please wait. Working.");
            oThread.Start();

            return false;
        }

        /// <summary>
        /// Success moves straight to Summary. A failure is shown as information and leaves the
        /// wizard on Credentials.
        /// </summary>
        private void AfterValidateCredentials(string message)
        {
            waitingSplash.Deactivate();
            if (buttonNext.CanFocus)
                buttonNext.Focus();

            if (string.IsNullOrEmpty(message))
            {
                Step = WizardStep.Summary;
            }
            else
            {
                MsgBox.ShowInformation(this, message);
            }
        }

        private void AfterBackupOptions()
        {
            if (_NeedCredentialsStep)
            {
                Step = WizardStep.Credentials;
            }
            else
            {
                Step = WizardStep.Summary;
            }
        }

        /// <summary>
        /// Builds the argument list handed to ServiceWrapper.Backup: the verb, the file, the server
        /// and the database, then an optional login and password, then switches. Example:
        /// compression on, encryption off, upload on, no credentials step and no service
        /// credentials give backup, file, /server:X, /db:Y, /login:L, /pwd:P, /noencrypt,
        /// /enqueueupload, /sync, /log.
        /// </summary>
        private string[] BuildBackupCommand()
        {
            List<string> oList = new List<string>();

            oList.Add("backup");
            oList.Add(Options.FileName);
            oList.Add(string.Format("/server:{0}", SourceDb.InstanceName));
            oList.Add(string.Format("/db:{0}", SourceDb.DatabaseName));


            // With service credentials, no /login or /pwd argument is added at all.
            if(!Credentials.UseServiceCredentials)
            {

                // Without the credentials step, the first step's login (checked there) backs up.
                string login = !_NeedCredentialsStep ? SourceDb.Login : (Credentials.UseScheduleCredentials) ? _ExistsSchedule.BackupLogin : Credentials.Login;
                // The schedule option uses the stored schedule's login and password.
                // AfterValidateConnection allows that option only when a schedule was found.
                string password = !_NeedCredentialsStep ? SourceDb.Password : (Credentials.UseScheduleCredentials) ? _ExistsSchedule.BackupPwd : Credentials.Password;

                oList.Add(string.Format("/login:{0}", login));
                oList.Add(string.Format("/pwd:{0}", password));
            }

            if (!Options.Compress)
                oList.Add("/nocompress");

            // Encryption is sent only together with compression. Turning compression off adds both
            // /nocompress and /noencrypt, even when Encrypt is set. When encryption is sent, the
            // passphrase goes inside the argument itself.
            if (!Options.Encrypt || !Options.Compress)
                oList.Add("/noencrypt");
            else
                oList.Add(string.Format("/encryptionkey:{0}", Options.Passphrase));

            if (Options.NeedUpload)
                oList.Add("/enqueueupload");

            // These two switches are always appended last.
            oList.Add("/sync");
            oList.Add("/log");

            return oList.ToArray();
        }

        /// <summary>
        /// Thread that runs the current backup call; a new one replaces it on each start.
        /// </summary>
        Thread threadBackup;
        /// <summary>
        /// The command is built before any file is deleted. With overwrite on, an existing file is
        /// deleted first. An I/O or access error is shown and the backup still starts; any other
        /// exception propagates.
        /// </summary>
        private void StartBackup()
        {
            string[] oCmd = BuildBackupCommand();

            // --- Delete file if exists.
            if (Options.IsOverwrite && File.Exists(Options.FileName))
            {
                try
                {
                    File.Delete(Options.FileName);
                }
                catch (Exception ex)
                {
                    if (ex is IOException || ex is UnauthorizedAccessException)
                        MsgBox.ShowError(this, ex.Message);
                    else
                        throw ex;
                }
            }

            // --- Backup            
            threadBackup = new Thread(delegate()
            {
                // Options.Passphrase is also passed on its own, whatever the encryption setting.
                ServiceQueryResult oResult = ServiceWrapper.Backup(oCmd, Options.Passphrase);

                if (IsDisposed || !IsHandleCreated)
                    return;

                Invoke(new MethodInvoker(delegate()
                {
                    AfterBackup(oResult);
                }));
            });

            waitingSplash.Activate(this, "Please wait. Working.");
            threadBackup.Start();
        }

        /// <summary>
        /// On error the message is shown and the wizard stays on Summary, so the user can retry or
        /// go back. On success the dialog closes with OK.
        /// </summary>
        private void AfterBackup(ServiceQueryResult result)
        {
            waitingSplash.Deactivate();

            if (!string.IsNullOrEmpty(result.Error))
            {
                MsgBox.ShowError(this, result.Error);
            }
            else
            {
                this.DialogResult = DialogResult.OK;
                Close();
            }
        }

        #region Enums

        /// <summary>
        /// The order matters because Next and Back add or subtract one. The forward path SelectDb,
        /// BackupOptions, Credentials, Summary depends on these positions, and reordering them
        /// changes where the buttons lead.
        /// </summary>
        private enum WizardStep
        {
            SelectDb,
            BackupOptions,
            Credentials,
            Summary
        }

        #endregion
    }
}

/*
 * Runs a four-step modal wizard that restores a backup file either into a SQL Server database or
 * into another file. Next and Back change a step value whose setter redraws the header, shows one
 * of four stacked panels and relabels the buttons. For a database target, the move to the options
 * step runs on a background thread. It first reads the backup's file list with a BackupWorker,
 * then checks the server connection and permissions, handing each result back to the UI thread
 * with Invoke while a waiting splash blocks input. The restore reuses that worker and its
 * ExceptionStorage on another thread. It reports either a thrown exception or the errors the
 * worker recorded.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Threading;
using TenTec.Windows.iGridLib;

using TalreRix.RepositoryBLL;
using TalreRix.SharedLocalBLL;
using TalreRix.SharedLocalBLL.DAL;

using TalreRix.RepositoryBLL.Utils;
using TalreRix.RepositoryBLL.Interfaces;
using TalreRix.RepositoryBLL.RepoSections;

using TalreRix.AgentBLL.BackupDB;
using TalreRix.AgentBLL.BackupDB.Configurations;

using TalreRix.GuiTool.Engine;

using TalreRix.GuiTool.UserControls;

namespace TalreRix.GuiTool.Forms
{
    public class RestoreWizard : Form
    {
        /// <summary>
        /// The numeric values matter: Back and Next step by adding or subtracting 1, so the order
        /// here is the default order of the wizard pages.
        /// </summary>
        private enum WizardStep
        {
            SelectSourceFile = 0,

            SelectDestination = 1,

            RestoreOptions = 2,

            Summary = 3
        }

        /// <summary>
        /// Backing field; assign through Step instead so the screen is redrawn.
        /// </summary>
        private WizardStep _Step;

        /// <summary>
        /// Written by the connection check with the result of IsDbExists for the chosen database.
        /// </summary>
        private bool _DbExists = false;

        /// <summary>
        /// Receives errors the worker records instead of throwing. It is replaced each time a new
        /// BackupWorker is created, so it always belongs to the current _RestoreWorker.
        /// </summary>
        private ExceptionStorage _ErrorManager;

        #region protected controls
        private GroupBox bevelBottom;
        private Button buttonBack;
        private Button buttonNext;
        private Button buttonCancel;
        private Panel panelGeneral;
        private RestoreDestinationControl restoreDestinationControl;
        private RestoreFileControl restoreFileControl;
        private WaitingSplash waitingSplash;
        private RestoreOptionsControl restoreOptionsControl;
        private ConfirmStepControl summaryControl;
        private WizardHeaderControl wizardHeader;
        #endregion

        /// <summary>
        /// Every assignment, even to the same value, calls ShowStep, so changing the step is also
        /// how the page is refreshed.
        /// </summary>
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

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Besides the designer container, this holds the threads and worker state shared between
        /// the UI thread and the background work.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Runs the restore or merge so the dialog stays responsive; its result comes back through
        /// AfterRestore.
        /// </summary>
        private Thread _ThreadRestore;
        /// <summary>
        /// True once the current backup file's file list has been read and handed to the options
        /// page. A file change resets it, so the list is read again on the next pass to the options
        /// step.
        /// </summary>
        private bool _FileListWasExtracted;
        /// <summary>
        /// Created either by GetFileList (database target) or by StartRestore (file target). For a
        /// database target its FileList carries the Restore As paths edited on the options page.
        /// </summary>
        private BackupWorker _RestoreWorker;
        /// <summary>
        /// Reads the file list and then validates the connection before the options step is shown.
        /// </summary>
        private Thread _threadGoOptions;

        /// <summary>
        /// All four step controls are docked to fill the same panel, so ShowNeedPanel decides which
        /// one the user sees by visibility and z-order.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.bevelBottom = new System.Windows.Forms.GroupBox();
            this.buttonBack = new System.Windows.Forms.Button();
            this.buttonNext = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.panelGeneral = new System.Windows.Forms.Panel();
            this.summaryControl = new TalreRix.GuiTool.UserControls.ConfirmStepControl();
            this.restoreOptionsControl = new TalreRix.GuiTool.UserControls.RestoreOptionsControl();
            this.restoreFileControl = new TalreRix.GuiTool.UserControls.RestoreFileControl();
            this.restoreDestinationControl = new TalreRix.GuiTool.UserControls.RestoreDestinationControl();
            this.wizardHeader = new TalreRix.GuiTool.UserControls.WizardHeaderControl();
            this.waitingSplash = new TalreRix.GuiTool.UserControls.WaitingSplash(this.components);
            this.panelGeneral.SuspendLayout();
            this.SuspendLayout();
            // 
            // bevelBottom
            // 
            this.bevelBottom.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
            this.bevelBottom.Location = new System.Drawing.Point(-38, 362);
            this.bevelBottom.Name = "bevelBottom";
            this.bevelBottom.Size = new System.Drawing.Size(729, 5);
            this.bevelBottom.TabIndex = 0;
            this.bevelBottom.TabStop = false;
            // 
            // buttonBack
            // 
            this.buttonBack.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonBack.Location = new System.Drawing.Point(405, 377);
            this.buttonBack.Name = "buttonBack";
            this.buttonBack.Size = new System.Drawing.Size(75, 23);
            this.buttonBack.TabIndex = 14;
            this.buttonBack.Text = "Back";
            this.buttonBack.UseVisualStyleBackColor = true;
            // 
            // buttonNext
            // 
            this.buttonNext.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonNext.Location = new System.Drawing.Point(486, 377);
            this.buttonNext.Name = "buttonNext";
            this.buttonNext.Size = new System.Drawing.Size(75, 23);
            this.buttonNext.TabIndex = 15;
            this.buttonNext.Text = "Next";
            this.buttonNext.UseVisualStyleBackColor = true;
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(567, 377);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 16;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // panelGeneral
            // 
            this.panelGeneral.Anchor = ((System.Windows.Forms.AnchorStyles) ((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panelGeneral.Controls.Add(this.summaryControl);
            this.panelGeneral.Controls.Add(this.restoreOptionsControl);
            this.panelGeneral.Controls.Add(this.restoreFileControl);
            this.panelGeneral.Controls.Add(this.restoreDestinationControl);
            this.panelGeneral.Location = new System.Drawing.Point(12, 78);
            this.panelGeneral.Name = "panelGeneral";
            this.panelGeneral.Size = new System.Drawing.Size(630, 274);
            this.panelGeneral.TabIndex = 17;
            // 
            // summaryControl
            // 
            this.summaryControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.summaryControl.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte) (204)));
            this.summaryControl.Location = new System.Drawing.Point(0, 0);
            this.summaryControl.Name = "summaryControl";
            this.summaryControl.Size = new System.Drawing.Size(630, 274);
            this.summaryControl.TabIndex = 3;
            // 
            // restoreOptionsControl
            // 
            this.restoreOptionsControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.restoreOptionsControl.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte) (204)));
            this.restoreOptionsControl.Location = new System.Drawing.Point(0, 0);
            this.restoreOptionsControl.Name = "restoreOptionsControl";
            this.restoreOptionsControl.Size = new System.Drawing.Size(630, 274);
            this.restoreOptionsControl.TabIndex = 2;
            // 
            // restoreFileControl
            // 
            this.restoreFileControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.restoreFileControl.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte) (204)));
            this.restoreFileControl.Location = new System.Drawing.Point(0, 0);
            this.restoreFileControl.Name = "restoreFileControl";
            this.restoreFileControl.Size = new System.Drawing.Size(630, 274);
            this.restoreFileControl.TabIndex = 1;
            // 
            // restoreDestinationControl
            // 
            this.restoreDestinationControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.restoreDestinationControl.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte) (204)));
            this.restoreDestinationControl.Location = new System.Drawing.Point(0, 0);
            this.restoreDestinationControl.Name = "restoreDestinationControl";
            this.restoreDestinationControl.Size = new System.Drawing.Size(630, 274);
            this.restoreDestinationControl.TabIndex = 0;
            // 
            // wizardHeader
            // 
            this.wizardHeader.BackColor = System.Drawing.SystemColors.Window;
            this.wizardHeader.Description = "Description";
            this.wizardHeader.DescriptionLocation = new System.Drawing.Point(45, 25);
            this.wizardHeader.Dock = System.Windows.Forms.DockStyle.Top;
            this.wizardHeader.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte) (204)));
            this.wizardHeader.Location = new System.Drawing.Point(0, 0);
            this.wizardHeader.MinimumSize = new System.Drawing.Size(0, 60);
            this.wizardHeader.Name = "wizardHeader";
            this.wizardHeader.Size = new System.Drawing.Size(654, 65);
            this.wizardHeader.TabIndex = 0;
            this.wizardHeader.TabStop = false;
            this.wizardHeader.Title = "Title";
            this.wizardHeader.TitleFont = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte) (204)));
            this.wizardHeader.TitleLocation = new System.Drawing.Point(30, 10);
            // 
            // RestoreWizard
            // 
            this.AcceptButton = this.buttonNext;
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(654, 412);
            this.Controls.Add(this.wizardHeader);
            this.Controls.Add(this.panelGeneral);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonNext);
            this.Controls.Add(this.buttonBack);
            this.Controls.Add(this.bevelBottom);
            this.DoubleBuffered = true;
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte) (204)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(660, 440);
            this.Name = "RestoreWizard";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Restore Database";
            this.panelGeneral.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        public RestoreWizard(string instance, string db)
        {
            InitializeComponent();
            // Handlers are linked before the first Step assignment so the wizard is fully wired
            // when the first page appears.
            LinkHandlers();

            // Prefills the destination page with the instance and database the wizard was opened
            // for.
            restoreDestinationControl.SourceDb.SetInstance(instance, db);
            // Assigning the step last triggers ShowStep, which fills the header and shows the
            // source-file page.
            Step = WizardStep.SelectSourceFile;
        }

        private void LinkHandlers()
        {
            buttonBack.Click += buttonBack_Click;
            buttonNext.Click += buttonNext_Click;
            restoreFileControl.FileWasChanged += restoreFileControl_FileWasChanged;
        }

        #region Public

        /// <summary>
        /// Hides Form.ShowDialog with a version that just returns the base result; OK is set only
        /// by AfterRestore after a successful restore.
        /// </summary>
        public new DialogResult ShowDialog()
        {
            var result = base.ShowDialog();
            return result;
        }
        #endregion Public

        /// <summary>
        /// Redraws everything that depends on the step: header text, visible panel, summary text,
        /// Back visibility and the Next caption.
        /// </summary>
        private void ShowStep()
        {
            wizardHeader.SetText(GetStepTitle(), GetStepDescription());
            ShowNeedPanel();

            if (_Step == WizardStep.Summary)
            {
                // Rebuilt on each visit so the summary reflects the latest file and destination
                // choices.
                summaryControl.SetSummaryText(BuildSummaryInfo());
            }

            buttonBack.Visible = !(_Step == WizardStep.SelectSourceFile);
            // On the last page Next becomes the Restore button; the ampersand sets the keyboard
            // mnemonic.
            buttonNext.Text = (_Step == WizardStep.Summary) ? "&Restore" : "&Next";
        }

        #region Step title

        private string GetStepTitle()
        {
            switch (_Step)
            {
                case WizardStep.SelectDestination:
                    return "Destination database";
                case WizardStep.SelectSourceFile:
                    return "Source";
                case WizardStep.RestoreOptions:
                    return "Restore options";
                case WizardStep.Summary:
                    return "Confirmation";
                default:
                    // Reached only if the step holds a value outside the enum.
                    throw new NotImplementedException(((int) _Step).ToString());
            }
        }
        #endregion Step title

        #region Description

        private string GetStepDescription()
        {
            switch (_Step)
            {
                case WizardStep.SelectDestination:
                    return "Specify a SQL Server and destination database you want to restore to.";
                case WizardStep.SelectSourceFile:
                    return "Select a backup file you want to restore the database from.";
                case WizardStep.RestoreOptions:
                    return "Configure the options to restore the database.";
                case WizardStep.Summary:
                    return "Please review the Summary and click Restore.";
                default:
                    throw new NotImplementedException(((int) _Step).ToString());
            }
        }
        #endregion Description

        #region Show need panel

        /// <summary>
        /// Hides the other three panels and brings the current one to the front, since all four
        /// occupy the same area.
        /// </summary>
        private void ShowNeedPanel()
        {
            switch (_Step)
            {
                case WizardStep.SelectSourceFile:
                    summaryControl.Visible = false;
                    restoreOptionsControl.Visible = false;
                    restoreDestinationControl.Visible = false;

                    restoreFileControl.BringToFront();
                    restoreFileControl.Visible = true;
                    break;
                case WizardStep.SelectDestination:
                    summaryControl.Visible = false;
                    restoreOptionsControl.Visible = false;
                    restoreFileControl.Visible = false;

                    restoreDestinationControl.BringToFront();
                    restoreDestinationControl.Visible = true;
                    break;
                case WizardStep.RestoreOptions:
                    summaryControl.Visible = false;
                    restoreDestinationControl.Visible = false;
                    restoreFileControl.Visible = false;

                    restoreOptionsControl.BringToFront();
                    restoreOptionsControl.Visible = true;
                    break;
                case WizardStep.Summary:
                    restoreOptionsControl.Visible = false;
                    restoreDestinationControl.Visible = false;
                    restoreFileControl.Visible = false;

                    summaryControl.BringToFront();
                    summaryControl.Visible = true;
                    break;
                default:
                    throw new NotImplementedException(((int) _Step).ToString());
            }
        }
        #endregion Show need panel

        /// <summary>
        /// Validates the current page before Next moves on. For a database destination it starts
        /// the asynchronous file-list read and connection check and returns false, so this click
        /// does not advance. The move to the options page comes later from AfterValidateConnection
        /// once the check succeeds.
        /// </summary>
        private bool CanGoNextStep()
        {
            switch (_Step)
            {
                case WizardStep.SelectSourceFile:
                    if (!restoreFileControl.ValidateFields())
                    {
                        return false;
                    }
                    return true;
                case WizardStep.SelectDestination:
                    if (!restoreDestinationControl.ValidateFields())
                    {
                        return false;
                    }

                    // A file destination needs no server, so no connection check is made.
                    if (!restoreDestinationControl.ToDatabase)
                    {
                        return true;
                    }
                    return BeforeGoToOptions(restoreDestinationControl.SourceDb.InstanceName, restoreDestinationControl.SourceDb.Login, restoreDestinationControl.SourceDb.Password, restoreDestinationControl.SourceDb.DatabaseName);
                case WizardStep.RestoreOptions:
                case WizardStep.Summary:
                    return true;
                default:
                    throw new NotImplementedException(((int)_Step).ToString());
            }
        }

        #region Buttons

        /// <summary>
        /// Back from the summary must respect the branch taken going forward. A file target skipped
        /// the options page, so it returns to the destination page. Other pages step back by one,
        /// e.g. RestoreOptions (2) goes to SelectDestination (1).
        /// </summary>
        private void buttonBack_Click(object sender, EventArgs e)
        {
            if (Step == WizardStep.SelectSourceFile)
            {
                return;
            }

            if (_Step == WizardStep.Summary)
            {
                if (restoreDestinationControl.ToDatabase)
                {
                    Step = WizardStep.RestoreOptions;
                }
                else
                {
                    Step = WizardStep.SelectDestination;
                }
                return;
            }

            Step = (WizardStep)((int)Step - 1);
        }

        /// <summary>
        /// Next either starts the restore on the summary page, branches at the destination page, or
        /// steps forward by one, e.g. SelectSourceFile (0) goes to SelectDestination (1).
        /// </summary>
        private void buttonNext_Click(object sender, EventArgs e)
        {
            if (!CanGoNextStep())
            {
                return;
            }

            if (_Step == WizardStep.SelectDestination)
            {
                if (restoreDestinationControl.ToDatabase)
                {
                    Step = WizardStep.RestoreOptions;
                } else
                {
                    // A file target goes straight to the summary, skipping the options page.
                    Step = WizardStep.Summary;
                }

                summaryControl.SetSummaryText(BuildSummaryInfo());
                return;
            }

            if (Step == WizardStep.Summary)
            {
                StartRestore();
                return;
            }

            // Only SelectSourceFile and RestoreOptions get here, since the destination and summary
            // pages return above.
            Step = (WizardStep)((int)Step + 1);
        }
        #endregion Buttons

        private void restoreFileControl_FileWasChanged(object sender, EventArgs e)
        {
            // A different file has a different file list, so the options page must be refilled
            // from it before it is shown again.
            _FileListWasExtracted = false;
        }

        /// <summary>
        /// Checks login, restore permission and database existence on a background thread, keeping
        /// the page disabled meanwhile. It always returns false at once; the outcome arrives
        /// through AfterValidateConnection on the UI thread.
        /// </summary>
        private bool ValidateConnection(string instance, string login, string password, string db)
        {
            // Invoke on a closed form or one without a handle would throw, so nothing is started
            // in that state.
            if (IsDisposed || !IsHandleCreated)
            {
                return false;
            }

            waitingSplash.SetDisabledControls(panelGeneral, buttonBack, buttonNext);

            Thread threadCheckConnection = new Thread(() =>
            {
                try
                {
                    // Connection string is built from the instance and credentials only; the
                    // database name is checked separately with IsDbExists.
                    SqlAdapter sqlAdapter = new SqlAdapter(ConnectionStringBuilder.GetConnectionString(instance, login, password));
                    sqlAdapter.Open();
                                        
                    bool hasSaPrivilege = sqlAdapter.CanBackupAndRestore();
                    // A missing permission is turned into a message rather than an exception, so
                    // it follows the same failure path as a connection error.
                    string sError = hasSaPrivilege ? string.Empty : "The specified account doesn’t have enough permissions to restore a database.";

                    bool bDbExists = sqlAdapter.IsDbExists(db);

                    // Checked again after the slow server calls because the user may have closed
                    // the wizard meanwhile.
                    if (IsDisposed || !IsHandleCreated)
                    {
                        return;
                    }

                    Invoke(new MethodInvoker(() =>
                    {
                        AfterValidateConnection(sError);
                        _DbExists = bDbExists;
                    }));
                }
                catch (SqlException ex)
                {
                    ExceptionResult oResult = ExceptionProcessing.GetFriendlyMessage(ex);
                    if (oResult.NeedSendReport)
                    {
                        // Reported, then shown like any other failure. Exceptions other than
                        // SqlException are not caught here at all.
                        ExceptionManager.TrySendReport(ex, false);
                    }

                    if (IsDisposed || !IsHandleCreated)
                    {
                        return;
                    }

                    Invoke(new MethodInvoker(() => AfterValidateConnection(oResult.Message)));
                    return;
                }
            });

            waitingSplash.Activate(this, "Please wait. Working.");
            threadCheckConnection.Start();

            return false;
        }

        /// <summary>
        /// Runs on the UI thread. It ends the splash, and an empty message counts as success and
        /// moves to the options page. Any other message is shown and the wizard stays on the
        /// destination page.
        /// </summary>
        private void AfterValidateConnection(string message)
        {
            waitingSplash.Deactivate();
            if (buttonNext.CanFocus)
            {
                buttonNext.Focus();
            }

            if (string.IsNullOrEmpty(message)) // ok
            {
                Step = WizardStep.RestoreOptions;
                return;
            }
            MsgBox.ShowError(this, message);
        }

        #region Build summary text

        /// <summary>
        /// Example: revision date D, file backup.bak, instance SRV1 and database Sales give
        /// "Restore revision(D) from backup.bak to SRV1.Sales". For a file target the destination
        /// file name replaces SRV1.Sales.
        /// </summary>
        private string BuildSummaryInfo()
        {
            return string.Format("Restore revision({0}) from {1} to {2}",
                restoreFileControl.RevisionDate,
                restoreFileControl.FileName,
                restoreDestinationControl.ToDatabase ? restoreDestinationControl.SourceDb.InstanceName + "." + restoreDestinationControl.SourceDb.DatabaseName : restoreDestinationControl.FileName);
        }
        #endregion Build summary text

        #region Restore

        /// <summary>
        /// Collects the source file, revision, passphrase, destination connection and replace
        /// choice into one configuration. It is used both to read the file list and to run the
        /// restore.
        /// </summary>
        private ConfigurationRestore BuildRestoreCommand()
        {
            // A restore to a file reads only the backup file and needs no server. With Windows
            // authentication (OwnAuth) no credentials are passed.
            ConnectionSettings connection = new ConnectionSettings();
            if (restoreDestinationControl.ToDatabase)
            {
                connection.Instance = restoreDestinationControl.SourceDb.InstanceName;
                connection.Database = restoreDestinationControl.SourceDb.DatabaseName;
                connection.OwnAuth = restoreDestinationControl.SourceDb.WinAuth;
                connection.Login = restoreDestinationControl.SourceDb.Login;
                connection.Password = restoreDestinationControl.SourceDb.Password;
            }

            // The data files keep the "Restore As" paths set in the options step on the file list
            // of the worker that read it (RESTORE ... MOVE).
            RestoringSettings settings = new RestoringSettings();
            settings.Replace = restoreOptionsControl.ReplaceDb;
            // When no worker exists yet, as on the first pass through BeforeGoToOptions, null is
            // passed in place of a file list.
            settings.DataFiles = BackupFileInfoForRestore.ConvertOrCopyArray(_RestoreWorker != null ? _RestoreWorker.FileList : null, string.Empty, string.Empty);

            // Without a passphrase the file is read without decryption.
            ConfigurationRestore cfg = ConfigurationRestore.CreateRestoreConfiguration(restoreFileControl.FileName, restoreFileControl.RevisionId, Guid.Empty,
                restoreFileControl.NeedDecrypt ? restoreFileControl.Passphrase : null, connection, settings);
            cfg.NeedLogging = true;
            return cfg;
        }

        /// <summary>
        /// A file target gets a new worker and error store here. A database target reuses the ones
        /// created while reading the file list, so the options edited on that worker's FileList
        /// take part in the restore.
        /// </summary>
        private void StartRestore()
        {
            var restoreCmd = BuildRestoreCommand();

            bool bRestoreToFile = false;
            if (!restoreDestinationControl.ToDatabase)
            {
                _ErrorManager = new ExceptionStorage();
                _RestoreWorker = new BackupWorker(_ErrorManager);
                bRestoreToFile = true;
            }

            // Drops errors left from the file-list read so only errors of this restore are judged
            // in AfterRestore.
            _ErrorManager.Clear();

            _ThreadRestore = new Thread(() =>
            {
                string sError = string.Empty;
                try
                {
                    // A file target merges the chosen revision into the destination file instead
                    // of restoring into a server.
                    if (bRestoreToFile)
                    {
                        _RestoreWorker.Merge(restoreCmd.StorageFile, restoreCmd.RevisionId, restoreDestinationControl.FileName, restoreCmd.PassPhrase, false);
                    }
                    else
                    {
                        _RestoreWorker.BackupOrRestore(restoreCmd);    
                    }
                }
                #region catch
                catch (Exception ex)
                {
                    ExceptionResult oResult = ExceptionProcessing.GetFriendlyMessage(ex);
                    if (oResult.NeedSendReport)
                    {
                        ExceptionManager.TrySendReport(ex, false);
                    }
                    sError = oResult.Message;
                }
                #endregion catch

                // The restore may outlast the dialog; if the form is gone, the result is dropped
                // rather than invoking on a dead window.
                if (IsDisposed || !IsHandleCreated)
                {
                    return;
                }

                Invoke(new MethodInvoker(() => AfterRestore(sError)));
                return;
            });

            waitingSplash.Activate(this, "Please wait. Restoring.");
            _ThreadRestore.Start();
        }

        /// <summary>
        /// Two failure channels are checked in order: an exception thrown out of the worker, then
        /// errors the worker only recorded. Only when both are empty is the dialog closed with OK.
        /// </summary>
        private void AfterRestore(string error)
        {
            waitingSplash.Deactivate();

            if (!string.IsNullOrEmpty(error))
            {
                MsgBox.ShowError(this, error);
                return;
            }

            if (_ErrorManager.HasErrors)
            {
                // The first recorded exception decides how to react. If it needs a report, all
                // recorded exceptions are sent and the wizard closes without OK; otherwise its
                // message is shown and the wizard stays open.
                ExceptionResult oResult = ExceptionProcessing.GetFriendlyMessage(_ErrorManager.Exceptions[0]);
                if (oResult.NeedSendReport)
                {
                    ExceptionManager.TrySendReport(_ErrorManager.Exceptions, false, string.Empty);
                    Close();
                } else
                {
                    MsgBox.ShowError(this, oResult.Message);
                }
                return;
            }

            DialogResult = DialogResult.OK;
            Close();
        }
        #endregion Restore

        #region Get file list
        /// <summary>
        /// Runs on the background thread. It replaces the worker and error store and makes the
        /// worker only list the data files inside the backup. The list stays on the worker for the
        /// options page and the later restore.
        /// </summary>
        private void GetFileList(ConfigurationRestore cfg)
        {
            _ErrorManager = new ExceptionStorage();
            _RestoreWorker = new BackupWorker(_ErrorManager);

            // Changes only this freshly built configuration; StartRestore builds its own for the
            // real restore.
            cfg.OperationType = OperationType.RestoreFileListOnly;

            _ErrorManager.Clear();
            _RestoreWorker.BackupOrRestore(cfg);
        }

        /// <summary>
        /// Runs on the UI thread through Invoke. On failure it ends the splash itself, because no
        /// connection check will follow. On success the splash stays up for ValidateConnection, and
        /// the options page is filled from the list just read.
        /// </summary>
        private bool AfterGetFileList()
        {
            if (_ErrorManager.HasErrors)
            {
                waitingSplash.Deactivate();
                ExceptionResult oResult = ExceptionProcessing.GetFriendlyMessage(_ErrorManager.Exceptions[0]);
                if (oResult.NeedSendReport)
                {
                    ExceptionManager.TrySendReport(_ErrorManager.Exceptions, false, string.Empty);
                    return false;
                }

                MsgBox.ShowError(this, oResult.Message);
                return false;
            }

            _FileListWasExtracted = true;
            restoreOptionsControl.InitOptions(_RestoreWorker.FileList);
            return true;
        }
        #endregion Get file list

        /// <summary>
        /// Chains the two slow checks before the options page: read the file list if this file's
        /// list is not yet known, then validate the connection. It returns false in every case; the
        /// page change happens in AfterValidateConnection.
        /// </summary>
        private bool BeforeGoToOptions(string instance, string login, string password, string db)
        {
            if (_FileListWasExtracted)
            {
                return ValidateConnection(instance, login, password, db);
            }

            var cmd = BuildRestoreCommand();
            _threadGoOptions = new Thread(delegate()
            {
                GetFileList(cmd);

                bool bSuccess = false;
                if (IsDisposed || !IsHandleCreated)
                {
                    return;
                }

                // Invoke waits until the delegate has run on the UI thread, so bSuccess holds its
                // result when read on the next line.
                Invoke(new MethodInvoker(() => bSuccess = AfterGetFileList()));

                if (!bSuccess)
                {
                    return;
                }

                if (IsDisposed || !IsHandleCreated)
                {
                    return;
                }

                // Invoked on the UI thread because ValidateConnection touches controls before
                // starting its own thread.
                Invoke(new MethodInvoker(() => ValidateConnection(instance, login, password,db)));
            });

            waitingSplash.Activate(this, "Please wait. Working.");
            _threadGoOptions.Start();
            return false;
        }
    }

    #region ExceptionStorage class

    /// <summary>
    /// Collects the exceptions a BackupWorker records so the wizard can inspect them after the call
    /// returns. Only exceptions are stored; message-only errors, logging, sleep and listeners have
    /// no effect here, so they never make HasErrors true.
    /// </summary>
    class ExceptionStorage : IErrorManager
    {
        public List<Exception> Exceptions { get; private set; }

        public ExceptionStorage()
        {
            Exceptions = new List<Exception>();
            DataCollector = new TalreRix.RepositoryBLL.ErrorListeners.AdditionalDataCollector();
        }

        /// <summary>
        /// The worker writes its trace here; the wizard reads only the exceptions.
        /// </summary>
        public TalreRix.RepositoryBLL.ErrorListeners.AdditionalDataCollector DataCollector { get; private set; }

        public bool HasErrors { get { return Exceptions.Count > 0; } }

        public void AddError(Exception exception)
        {
            // A TargetInvocationException is not stored through this overload, so it alone never
            // fails the restore.
            if (exception is System.Reflection.TargetInvocationException)
            {
                return;
            }
            Exceptions.Add(exception);
        }

        /// <summary>
        /// The extra text is not kept, and unlike the single-argument overload this one stores
        /// every exception type.
        /// </summary>
        public void AddError(Exception exception, string additionalInfo)
        {
            Exceptions.Add(exception);
        }

        /// <summary>
        /// The severity is not kept: every exception counts as an error of the restore.
        /// </summary>
        public void AddError(ErrorSeverityType severity, Exception exception)
        {
            AddError(exception);
        }

        public void AddError(ErrorSeverityType severity, string format, params object[] args)
        {
        }

        public void AddError(string format, params object[] args)
        {

        }

        public void Log(string format, params object[] args)
        {
        }

        /// <summary>
        /// Empties only the exception list; DataCollector keeps its contents.
        /// </summary>
        public void Clear()
        {
            Exceptions.Clear();
        }

        public void Sleep(TimeSpan timeSpan) { }

        public void AddListener(IErrorListener listener) { }

        public void RemoveListener(IErrorListener listener) { }
    }            
    
    #endregion ExceptionStorage class
}

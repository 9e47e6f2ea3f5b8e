using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace TalreRix.GuiTool.Forms
{
	internal class NewScheduleWizard : Form
	{
        private const string PleaseWaitString = "Please wait. Working.";

        private TalreRix.GuiTool.Engine.ToolEnvironment Environment;
        private IContainer components;
        private GroupBox bevelBottom;
        private Button buttonNext;
        private Button buttonBack;
        private Button buttonCancel;
        private Panel panelCredentials;
        private UserControls.SelectDatabasesControl selectDatabasesControl;

        protected override void Dispose(bool disposing)
        {
            if (_Adapter != null)
                _Adapter.Dispose();

            if (disposing && components != null)
                components.Dispose();

            base.Dispose(disposing);
        }

        private void InitializeComponent()
		{
            this.bevelBottom = new System.Windows.Forms.GroupBox();
            this.buttonNext = new System.Windows.Forms.Button();
            this.buttonBack = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.panelCredentials = new System.Windows.Forms.Panel();
            this.wizardHeader = new TalreRix.GuiTool.UserControls.WizardHeaderControl();
            this.frequencyUploadControl = new TalreRix.GuiTool.UserControls.FrequencyUploadControl();
            this.scheduleActionControl = new TalreRix.GuiTool.UserControls.ScheduleActionControl();
            this.confirmStepControl = new TalreRix.GuiTool.UserControls.ConfirmStepControl();
            this.credentialsControl = new TalreRix.GuiTool.UserControls.CredentialsControl();
            this.uploadingDatabaseControl = new TalreRix.GuiTool.UserControls.UploadingDatabaseControl();
            this.scheduleControl = new TalreRix.GuiTool.UserControls.ScheduleControl();
            this.backupOptionControl = new TalreRix.GuiTool.UserControls.ScheduleBackupOptionControl();
            this.selectDatabasesControl = new TalreRix.GuiTool.UserControls.SelectDatabasesControl();
            this.panelCredentials.SuspendLayout();
            this.SuspendLayout();
            // 
            // bevelBottom
            // 
            this.bevelBottom.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.bevelBottom.Location = new System.Drawing.Point(-10, 394);
            this.bevelBottom.Name = "bevelBottom";
            this.bevelBottom.Size = new System.Drawing.Size(656, 5);
            this.bevelBottom.TabIndex = 12;
            this.bevelBottom.TabStop = false;
            // 
            // buttonNext
            // 
            this.buttonNext.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonNext.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonNext.Location = new System.Drawing.Point(471, 407);
            this.buttonNext.Name = "buttonNext";
            this.buttonNext.Size = new System.Drawing.Size(75, 23);
            this.buttonNext.TabIndex = 14;
            this.buttonNext.Text = "&Next";
            // 
            // buttonBack
            // 
            this.buttonBack.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonBack.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonBack.Location = new System.Drawing.Point(390, 407);
            this.buttonBack.Name = "buttonBack";
            this.buttonBack.Size = new System.Drawing.Size(75, 23);
            this.buttonBack.TabIndex = 13;
            this.buttonBack.Text = "&Back";
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonCancel.Location = new System.Drawing.Point(552, 407);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 15;
            this.buttonCancel.Text = "Cancel";
            // 
            // panelCredentials
            // 
            this.panelCredentials.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panelCredentials.Controls.Add(this.frequencyUploadControl);
            this.panelCredentials.Controls.Add(this.scheduleActionControl);
            this.panelCredentials.Controls.Add(this.confirmStepControl);
            this.panelCredentials.Controls.Add(this.credentialsControl);
            this.panelCredentials.Controls.Add(this.uploadingDatabaseControl);
            this.panelCredentials.Controls.Add(this.scheduleControl);
            this.panelCredentials.Controls.Add(this.backupOptionControl);
            this.panelCredentials.Controls.Add(this.selectDatabasesControl);
            this.panelCredentials.Location = new System.Drawing.Point(0, 68);
            this.panelCredentials.Name = "panelCredentials";
            this.panelCredentials.Size = new System.Drawing.Size(640, 320);
            this.panelCredentials.TabIndex = 16;
            // 
            // wizardHeader
            // 
            this.wizardHeader.BackColor = System.Drawing.SystemColors.Window;
            this.wizardHeader.Description = "Description";
            this.wizardHeader.DescriptionLocation = new System.Drawing.Point(45, 25);
            this.wizardHeader.Dock = System.Windows.Forms.DockStyle.Top;
            this.wizardHeader.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.wizardHeader.Location = new System.Drawing.Point(0, 0);
            this.wizardHeader.MinimumSize = new System.Drawing.Size(0, 60);
            this.wizardHeader.Name = "wizardHeader";
            this.wizardHeader.Size = new System.Drawing.Size(639, 65);
            this.wizardHeader.TabIndex = 17;
            this.wizardHeader.TabStop = false;
            this.wizardHeader.Title = "Title";
            this.wizardHeader.TitleFont = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.wizardHeader.TitleLocation = new System.Drawing.Point(30, 10);
            // 
            // frequencyUploadControl
            // 
            this.frequencyUploadControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.frequencyUploadControl.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.frequencyUploadControl.Location = new System.Drawing.Point(20, 3);
            this.frequencyUploadControl.Name = "frequencyUploadControl";
            this.frequencyUploadControl.Size = new System.Drawing.Size(600, 317);
            this.frequencyUploadControl.TabIndex = 8;
            // 
            // scheduleActionControl
            // 
            this.scheduleActionControl.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.scheduleActionControl.Location = new System.Drawing.Point(20, 19);
            this.scheduleActionControl.MinimumSize = new System.Drawing.Size(380, 150);
            this.scheduleActionControl.Mode = TalreRix.GuiTool.UserControls.ScheduleActionControl.EditMode.EditActiveSchedule;
            this.scheduleActionControl.Name = "scheduleActionControl";
            this.scheduleActionControl.Size = new System.Drawing.Size(380, 150);
            this.scheduleActionControl.TabIndex = 7;
            // 
            // confirmStepControl
            // 
            this.confirmStepControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.confirmStepControl.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.confirmStepControl.Location = new System.Drawing.Point(20, 0);
            this.confirmStepControl.Name = "confirmStepControl";
            this.confirmStepControl.Size = new System.Drawing.Size(600, 317);
            this.confirmStepControl.TabIndex = 6;
            // 
            // credentialsControl
            // 
            this.credentialsControl.CanUseCreateNewUser = true;
            this.credentialsControl.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.credentialsControl.Location = new System.Drawing.Point(20, 0);
            this.credentialsControl.MinimumSize = new System.Drawing.Size(395, 210);
            this.credentialsControl.Name = "credentialsControl";
            this.credentialsControl.Size = new System.Drawing.Size(600, 305);
            this.credentialsControl.TabIndex = 5;
            // 
            // uploadingDatabaseControl
            // 
            this.uploadingDatabaseControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.uploadingDatabaseControl.CanModifyPassphrase = true;
            this.uploadingDatabaseControl.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.uploadingDatabaseControl.Location = new System.Drawing.Point(20, 0);
            this.uploadingDatabaseControl.Name = "uploadingDatabaseControl";
            this.uploadingDatabaseControl.Passphrase = "";
            this.uploadingDatabaseControl.Size = new System.Drawing.Size(600, 320);
            this.uploadingDatabaseControl.TabIndex = 4;
            // 
            // scheduleControl
            // 
            this.scheduleControl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.scheduleControl.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.scheduleControl.Location = new System.Drawing.Point(20, 3);
            this.scheduleControl.MinimumSize = new System.Drawing.Size(392, 300);
            this.scheduleControl.Name = "scheduleControl";
            this.scheduleControl.Size = new System.Drawing.Size(392, 317);
            this.scheduleControl.TabIndex = 3;
            // 
            // backupOptionControl
            // 
            this.backupOptionControl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.backupOptionControl.BackupRootFolder = "";
            this.backupOptionControl.CanModifyCompressEncrypt = true;
            this.backupOptionControl.Compress = true;
            this.backupOptionControl.CreateSubFolderForDb = false;
            this.backupOptionControl.Encrypt = false;
            this.backupOptionControl.FileNameTemplate = "%db_%YYYY%MM%DD_%HH%mm.talrerix";
            this.backupOptionControl.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.backupOptionControl.Location = new System.Drawing.Point(11, 0);
            this.backupOptionControl.Name = "backupOptionControl";
            this.backupOptionControl.Passphrase = "";
            this.backupOptionControl.SavedFilesCount = 1;
            this.backupOptionControl.Size = new System.Drawing.Size(616, 238);
            this.backupOptionControl.TabIndex = 2;
            this.backupOptionControl.WhenCreateNewStorageFile = TalreRix.SharedLocalBLL.DAL.TypeCreateNewStorageFile.Never;
            // 
            // selectDatabasesControl
            // 
            this.selectDatabasesControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.selectDatabasesControl.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.selectDatabasesControl.Location = new System.Drawing.Point(20, 19);
            this.selectDatabasesControl.Name = "selectDatabasesControl";
            this.selectDatabasesControl.Size = new System.Drawing.Size(600, 288);
            this.selectDatabasesControl.TabIndex = 1;
            // 
            // NewScheduleWizard
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(639, 442);
            this.Controls.Add(this.wizardHeader);
            this.Controls.Add(this.panelCredentials);
            this.Controls.Add(this.bevelBottom);
            this.Controls.Add(this.buttonNext);
            this.Controls.Add(this.buttonBack);
            this.Controls.Add(this.buttonCancel);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(640, 480);
            this.Name = "NewScheduleWizard";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Schedule Backup";
            this.panelCredentials.ResumeLayout(false);
            this.ResumeLayout(false);

		}

        #region Wizard Variables and Controls

        private enum WizardStep
        {
            ScheduleAction = 1,
            SelectDb,
            BackupOption,
            Schedule,
            Uploading,
            FrequencyUploading,
            Credentials,
            Confirm
        }

        private WizardStep Step
        {
            get { return _Step; }
            set
            {
                _Step = value;
                ShowStep();
            }
        }

        private bool ScheduleExists
        {
            get { return Schedule != null; }
        }
        #endregion

        #region Wizard Methods

        private void ShowStep()
        {
            wizardHeader.SetText(GetStepTitle(), GetStepDescription());

            ShowNeedPanel();

            if (!ScheduleExists)
            {
                buttonBack.Visible = Step != WizardStep.SelectDb;
            }
            else
            {
                buttonBack.Visible = Step != WizardStep.ScheduleAction;
            }

            buttonNext.Text = (_Step == WizardStep.Confirm) ? "&Finish" : "&Next";


            if (Step == WizardStep.Uploading)
            {
                this.Databases = selectDatabasesControl.GetChangedDbList();
                uploadingDatabaseControl.Init(Databases);

                if (!ScheduleExists)
                {
                    uploadingDatabaseControl.CanModifyPassphrase = (!backupOptionControl.Encrypt);

                    if (backupOptionControl.Encrypt)
                        uploadingDatabaseControl.Passphrase = backupOptionControl.Passphrase;
                }
                else
                {
                    uploadingDatabaseControl.CanModifyPassphrase = false;
                }
            }
            else if (Step == WizardStep.Confirm)
            {
                confirmStepControl.SetSummaryText(BuildSummaryInfo());
            }
        }

        private string GetStepTitle()
        {
            switch (_Step)
            {
                case WizardStep.ScheduleAction:
                    return "Modify schedule";
                case WizardStep.Credentials:
                    return "Credentials";
                case WizardStep.SelectDb:
                    return "Select databases";
                case WizardStep.BackupOption:
                    return "Backup destination";
                case WizardStep.Schedule:
                    return "Schedule";
                case WizardStep.Uploading:
                    return "Upload to the Cloud";
                case WizardStep.FrequencyUploading:
                    return "Select revisions to upload";
                case WizardStep.Confirm:
                    return "Summary";
                default:
                    throw new NotImplementedException(((int)_Step).ToString());
            }
        }

        private string GetStepDescription()
        {
            switch (_Step)
            {
                case WizardStep.ScheduleAction:
                    return "How do you want to modify the configured backup schedule?";
                case WizardStep.Credentials:
                    return "Please specify credentials you want GalviRen Backup to use when connect to SQL Server. Please note, only members of sysadmin server role can run backups.";
                case WizardStep.SelectDb:
                    return "What databases do you back up by the schedule?";
                case WizardStep.BackupOption:
                    return "Where do you want to store database backups?";
                case WizardStep.Schedule:
                    return "How often do you want to run the backup?";
                case WizardStep.Uploading:
                    return "What databases do you want to upload to the cloud backup storage?";
                case WizardStep.FrequencyUploading:
                    return "What revisions do you want to upload to the cloud backup storage?";
                case WizardStep.Confirm:
                    return "Please review the summary";
                default:
                    throw new NotImplementedException(((int)_Step).ToString());
            }
        }

        private void ShowNeedPanel()
        {
            switch (_Step)
            {
                case WizardStep.ScheduleAction:
                    scheduleActionControl.BringToFront();
                    scheduleActionControl.Visible = true;

                    credentialsControl.Visible = false;
                    selectDatabasesControl.Visible = false;
                    backupOptionControl.Visible = false;
                    scheduleControl.Visible = false;
                    uploadingDatabaseControl.Visible = false;
                    frequencyUploadControl.Visible = false;
                    confirmStepControl.Visible = false;
                    break;

                case WizardStep.Credentials:
                    credentialsControl.BringToFront();
                    credentialsControl.Visible = true;

                    scheduleActionControl.Visible = false;
                    selectDatabasesControl.Visible = false;
                    backupOptionControl.Visible = false;
                    scheduleControl.Visible = false;
                    uploadingDatabaseControl.Visible = false;
                    frequencyUploadControl.Visible = false;
                    confirmStepControl.Visible = false;
                    break;

                case WizardStep.SelectDb:
                    selectDatabasesControl.BringToFront();
                    selectDatabasesControl.Visible = true;

                    scheduleActionControl.Visible = false;
                    backupOptionControl.Visible = false;
                    scheduleControl.Visible = false;
                    uploadingDatabaseControl.Visible = false;
                    frequencyUploadControl.Visible = false;
                    credentialsControl.Visible = false;
                    confirmStepControl.Visible = false;
                    break;

                case WizardStep.BackupOption:
                    backupOptionControl.BringToFront();
                    backupOptionControl.Visible = true;

                    scheduleActionControl.Visible = false;
                    selectDatabasesControl.Visible = false;
                    scheduleControl.Visible = false;
                    uploadingDatabaseControl.Visible = false;
                    frequencyUploadControl.Visible = false;
                    credentialsControl.Visible = false;
                    confirmStepControl.Visible = false;
                    break;

                case WizardStep.Schedule:
                    scheduleControl.BringToFront();
                    scheduleControl.Visible = true;

                    scheduleActionControl.Visible = false;
                    selectDatabasesControl.Visible = false;
                    backupOptionControl.Visible = false;
                    uploadingDatabaseControl.Visible = false;
                    frequencyUploadControl.Visible = false;
                    credentialsControl.Visible = false;
                    confirmStepControl.Visible = false;
                    break;

                case WizardStep.Uploading:
                    uploadingDatabaseControl.BringToFront();
                    uploadingDatabaseControl.Visible = true;

                    scheduleActionControl.Visible = false;
                    scheduleControl.Visible = false;
                    backupOptionControl.Visible = false;
                    selectDatabasesControl.Visible = false;
                    frequencyUploadControl.Visible = false;
                    credentialsControl.Visible = false;
                    confirmStepControl.Visible = false;
                    break;

                case WizardStep.FrequencyUploading:
                    uploadingDatabaseControl.Visible = false;
                    scheduleActionControl.Visible = false;
                    scheduleControl.Visible = false;
                    backupOptionControl.Visible = false;
                    selectDatabasesControl.Visible = false;
                    credentialsControl.Visible = false;
                    confirmStepControl.Visible = false;

                    frequencyUploadControl.BringToFront();
                    frequencyUploadControl.Visible = true;
                    break;

                case WizardStep.Confirm:
                    confirmStepControl.BringToFront();
                    confirmStepControl.Visible = true;

                    scheduleActionControl.Visible = false;
                    selectDatabasesControl.Visible = false;
                    backupOptionControl.Visible = false;
                    scheduleControl.Visible = false;
                    uploadingDatabaseControl.Visible = false;
                    frequencyUploadControl.Visible = false;
                    credentialsControl.Visible = false;

                    break;

                default:
                    throw new NotImplementedException(((int)_Step).ToString());
            }
        }

        private string CanUploadSoMuchDbs()
        {
            if (_State == null)
                return string.Empty;

            Dictionary<int, int> instanceIdList = new Dictionary<int, int>();
            Dictionary<int, int> dbIdList = new Dictionary<int, int>();

            if (_AllDatabases != null)
            {
                foreach (TalreRix.SharedLocalBLL.DAL.DatabaseInfo db in _AllDatabases)
                {
                    if (db.NeedUpload && InstanceInfo.Id != db.InstanceId)
                    {
                        if (!instanceIdList.ContainsKey(db.InstanceId))
                            instanceIdList.Add(db.InstanceId, db.InstanceId);

                        if (!dbIdList.ContainsKey(db.Id))
                            dbIdList.Add(db.Id, db.Id);
                    }
                }
            }

            int instCount = instanceIdList.Count + 1;
            int dbCount = dbIdList.Count;

            foreach (TalreRix.SharedLocalBLL.DAL.DatabaseInfo db in Databases)
            {
                if (db.NeedUpload) dbCount++;
            }

            long qta = _State.MaxSqlServerCount;
            if (qta > 0 && instCount > qta)
                return String.Format("Quota exceeded. Only {0} servers allowed.", qta);

            qta = _State.MaxDbCount;
            if (qta > 0 && dbCount > qta)
                return String.Format("Quota exceeded. Only {0} databases allowed.", qta);

            return string.Empty;
        }

        private bool CanGoNextStep()
        {
            string validationMessage = String.Empty;

            if (Step == WizardStep.SelectDb)
            {
                validationMessage = selectDatabasesControl.ValidateFields();

            }
            else if (Step == WizardStep.BackupOption)
            {
                if (!backupOptionControl.ValidateFields())
                    return false;

            }
            else if (Step == WizardStep.Schedule)
            {
                validationMessage = scheduleControl.ValidateFields();
            }
            else if (Step == WizardStep.Uploading)
            {
                if (!uploadingDatabaseControl.ValidateFields())
                    return false;

                validationMessage = CanUploadSoMuchDbs();
            }
            else if (Step == WizardStep.FrequencyUploading)
            {
                if (!frequencyUploadControl.ValidateFields())
                    return false;

                TimeSpan[] times = frequencyUploadControl.GetUploadTimes();
                if (this._State != null && this._State.MaxRevFrequency > 0)
                {
                    if (this._State.FrequencyMeasure == CloudBLL.BLL.QuotaSizeType.Day)
                    {
                        if (times.Length > this._State.MaxRevFrequency)
                        {
                            validationMessage = String.Format("Quota exceeded. Only {0} uploads per day allowed.", this._State.MaxRevFrequency);
                        }
                    }
                    else if (this._State.FrequencyMeasure == CloudBLL.BLL.QuotaSizeType.Hour)
                    {
                        for (int step = 1; step < times.Length; step++)
                        {
                            TimeSpan interval = times[step].Subtract(times[step - 1]);
                            if (interval.TotalHours < 1)
                            {
                                validationMessage = String.Format("Quota exceeded. Only {0} uploads per hour allowed.", this._State.MaxRevFrequency);
                                break;
                            }
                        }
                    }
                }

                if (String.IsNullOrEmpty(validationMessage))
                {
                    this._ScheduleTime.UploadTimes.Clear();
                    this._ScheduleTime.UploadTimes.AddRange(times);
                }
            }
            else if (Step == WizardStep.Credentials)
            {
                validationMessage = credentialsControl.ValidateFields();
                if (!String.IsNullOrEmpty(validationMessage))
                {
                    MsgBox.ShowInformation(this, validationMessage);
                    return false;
                }
                else if (!credentialsControl.UseServiceAccount && _IsIntegratedSecurityOnly)
                {
                    validationMessage = "SQL Server authentication is not allowed on the selected SQL Server. Only Integrated Windows authentication allowed.";
                }
                else
                {
                    return ValidateCredentials();
                }
            }

            if (!String.IsNullOrEmpty(validationMessage))
            {
                MsgBox.ShowInformation(this, validationMessage);
                return false;
            }

            return true;
        }

        private bool ValidateCredentials()
        {
            if (credentialsControl.UseServiceAccount)
            {
                string sInstanceName = InstanceInfo.Name;
                threadValidateCredentials = new Thread(
                    delegate()
                    {
                        TalreRix.SharedLocalBLL.DAL.ServiceQueryBoolResult oPermissionResult = Environment.ServiceWrapper.IsServiceHasSaPermission(sInstanceName);

                        if (this.Disposing || !this.IsHandleCreated)
                            return;

                        Invoke(new MethodInvoker(
                             delegate() { AfterValidateCredentials(oPermissionResult.Error, oPermissionResult.Value); }
                            ));
                    });
            }
            else if (credentialsControl.UseExistsLogin)
            {
                TalreRix.SharedLocalBLL.DAL.SqlServersInfo oInstance =
                    new SharedLocalBLL.DAL.SqlServersInfo()
                    {
                        Name = InstanceInfo.Name,
                        Login = credentialsControl.Login,
                        Password = credentialsControl.Password
                    };

                threadValidateCredentials = new Thread(
                    delegate()
                    {
                        bool bHasSaPermission = false;
                        string sPermissionError = string.Empty;
                        try
                        {
                            using (SharedLocalBLL.SqlAdapter oSqlAdapter = new SharedLocalBLL.SqlAdapter(oInstance))
                            {
                                oSqlAdapter.Open();
                                bHasSaPermission = oSqlAdapter.CanBackupAndRestore();
                            }
                        }
                        catch (System.Data.SqlClient.SqlException ex)
                        {
                            TalreRix.RepositoryBLL.Utils.ExceptionResult fr = TalreRix.RepositoryBLL.Utils.ExceptionProcessing.GetFriendlyMessage(ex);
                            if (fr.NeedSendReport)
                            {
                                TalreRix.GuiTool.Engine.ExceptionManager.TrySendReport(ex, false);
                                sPermissionError = ex.Message;
                            }
                            else
                                sPermissionError = ex.Message;
                        }

                        if (this.Disposing || !this.IsHandleCreated)
                            return;

                        Invoke(new MethodInvoker(
                             delegate() { AfterValidateCredentials(sPermissionError, bHasSaPermission); }
                            ));
                    });
            }
            else
            {
                threadValidateCredentials = null;
                _NeedGrantSA = true;
                AfterValidateCredentials(null, true);
            }

            if (threadValidateCredentials != null)
            {
                _WaitingSplash.Activate(this, PleaseWaitString);
                threadValidateCredentials.Start();
            }

            return false;
        }

        private void AfterValidateCredentials(string error, bool userHasSaPermissions)
        {
            _WaitingSplash.Deactivate();

            if (!String.IsNullOrEmpty(error))
            {
                MsgBox.ShowError(this, error);
            }
            else
            {
                bool bContinueWizard;
                if (userHasSaPermissions)
                {
                    bContinueWizard = true;
                }
                else if (_HasSA_Priv)
                {
                    DialogResult dr = MsgBox.ShowYesNo(this, "The specified account doesn’t have permissions to run a backup. Do you want to grant required permissions?", MessageBoxDefaultButton.Button1);
                    _NeedGrantSA = dr == DialogResult.Yes;
                    bContinueWizard = _NeedGrantSA;
                }
                else
                {
                    DialogResult dr = MsgBox.ShowYesNo(this, "You don’t have permissions to assign permissions to run a backup. Do you want to continue?", MessageBoxDefaultButton.Button1);
                    bContinueWizard = dr == DialogResult.Yes;
                }

                if (bContinueWizard)
                    Step++;
            }
        }
        #endregion

		public NewScheduleWizard(
            TalreRix.SharedLocalBLL.DAL.SqlServersInfo instance, 
            TalreRix.GuiTool.ServiceObjects.AppState state,
            TalreRix.GuiTool.ServiceObjects.StateExtractor stateExtractor,
            TalreRix.GuiTool.Engine.ToolEnvironment environment)
        {
            InstanceInfo = instance;
            _Adapter = new TalreRix.SharedLocalBLL.SqlAdapter(InstanceInfo);
            _State = state;
            _StateExtractor = stateExtractor;
            Environment = environment;

			InitializeComponent();

            backupOptionControl.FileNameTemplate = "%db_%YYYY%MM%DD_%HH%mm." + TalreRix.RepositoryBLL.AppInfo.Extension;

            if (components == null)
                components = new Container();

            if (_WaitingSplash == null)
            {
                _WaitingSplash = new UserControls.WaitingSplash(components);
                _WaitingSplash.SetBounds(266, 68);
                _WaitingSplash.SetDisabledControls(new Control[] { this });
            }

            LinkHandlers();
        }

        
        private NewScheduleWizard.WizardStep _Step;

        private UserControls.ScheduleBackupOptionControl backupOptionControl;
        private UserControls.ScheduleControl scheduleControl;
        private UserControls.UploadingDatabaseControl uploadingDatabaseControl;
        private UserControls.CredentialsControl credentialsControl;
        private UserControls.ConfirmStepControl confirmStepControl;
        private TalreRix.GuiTool.ServiceObjects.AppState _State;
        private readonly TalreRix.GuiTool.ServiceObjects.StateExtractor _StateExtractor;
        private TalreRix.SharedLocalBLL.DAL.SqlServersInfo InstanceInfo;
        private TalreRix.SharedLocalBLL.DAL.ScheduleInfo Schedule;
        private List<TalreRix.SharedLocalBLL.DAL.DatabaseInfo> Databases;
        private TalreRix.SharedLocalBLL.DAL.DatabaseInfo[] _AllDatabases;
        private TalreRix.SharedLocalBLL.SqlAdapter _Adapter;
        private bool _HasSA_Priv;
        private bool _NeedGrantSA;
        private bool _IsIntegratedSecurityOnly;
        private UserControls.ScheduleActionControl scheduleActionControl;
        private UserControls.WaitingSplash _WaitingSplash;
        private bool _DatabasesWasExtracted;
        private UserControls.FrequencyUploadControl frequencyUploadControl;
        private bool _LoginsWasExtracted;
        private bool _HasFrequencyStep;
        private UserControls.WizardHeaderControl wizardHeader;
        private TalreRix.SharedLocalBLL.DAL.ScheduleTime _ScheduleTime;
        private Thread threadValidateCredentials;

        private Thread _ThreadPrepareWizard;

        private void LinkHandlers() 
        {
            this.Shown += new EventHandler(NewScheduleWizard_Shown);

            buttonNext.Click += new EventHandler(buttonNext_Click);
            buttonBack.Click += new EventHandler(buttonBack_Click);

            scheduleActionControl.ActionOnChanged += new EventHandler(scheduleActionControl_ActionOnChanged);
            FormClosed += new FormClosedEventHandler(NewScheduleWizard_FormClosed);
        }

        public new DialogResult ShowDialog()
        {
            Utils.SizeSaver.Instance.LoadSize(this, "ScheduleWizard");

            DialogResult res = base.ShowDialog();

            Utils.SizeSaver.Instance.SaveSize(this, "ScheduleWizard");
            return res;
        }

        private void NewScheduleWizard_FormClosed(object sender, FormClosedEventArgs e)
        {
            if (_ThreadPrepareWizard != null && _ThreadPrepareWizard.IsAlive)
            {
                _ThreadPrepareWizard.Abort();
            }

            if (threadValidateCredentials != null && threadValidateCredentials.IsAlive)
            {
                threadValidateCredentials.Abort();
            }
        }

        private void scheduleActionControl_ActionOnChanged(Object sender, EventArgs e)
        {
            UserControls.ScheduleActionControl scc = (UserControls.ScheduleActionControl)sender;

            buttonNext.Text = (scc.Action == TalreRix.GuiTool.UserControls.ScheduleActionControl.ScheduleAction.Edit) ? "&Next" : "&Finish";
            PrepareUserControlsByActionMode();
        }

        private void NewScheduleWizard_Shown(object sender, EventArgs e)
        {
            GoToScheduleActionWizardStep();
        }

        private void buttonNext_Click(object sender, EventArgs e)
        {
            if (!CanGoNextStep())
                return;

            if (Step == WizardStep.ScheduleAction)
            {
                LoadScheduleParamsToControl();
                if (scheduleActionControl.Action != UserControls.ScheduleActionControl.ScheduleAction.Edit)
                {
                    Schedule.Status = (scheduleActionControl.Action == GuiTool.UserControls.ScheduleActionControl.ScheduleAction.Activate)
                        ? SharedLocalBLL.DAL.CommonStatus.Enabled : SharedLocalBLL.DAL.CommonStatus.Disabled;

                    Thread appTread = new Thread(
                        delegate()
                        {
                            this.Invoke((MethodInvoker)
                                delegate()
                                {
                                    ApplayScheduleCompleted(ChangeScheduleStatus());
                                });
                        });

                    _WaitingSplash.Activate(this, PleaseWaitString);
                    appTread.Start();
                }
                else
                {
                    GoToSelectDatabasesStep();
                }
            }
            else if (Step == WizardStep.Schedule)
            {
                uploadingDatabaseControl.Initialize(_StateExtractor);
                Step++;
            }
            else if (Step == WizardStep.Uploading)
            {
                TalreRix.SharedLocalBLL.DAL.ScheduleTime t = scheduleControl.GetScheduleTime();
                if (this._ScheduleTime == null)
                {
                    this._ScheduleTime = t;
                }
                else
                {
                    bool notChanged = this._ScheduleTime.Compare(t);
                    if (!notChanged)
                    {
                        List<TimeSpan> tList = new List<TimeSpan>(t.GetExecutionTimesForDay());
                        for (int step = this._ScheduleTime.UploadTimes.Count - 1; step >= 0; step--)
                        {
                            if (!tList.Contains(this._ScheduleTime.UploadTimes[step]))
                            {
                                this._ScheduleTime.UploadTimes.RemoveAt(step);
                            }
                        }
                        t.CopyTo(this._ScheduleTime);
                    }
                }

                if (!uploadingDatabaseControl.HasNeedUploadDb)
                {
                    this._HasFrequencyStep = false;
                    GoToCredentialsStep();
                }
                else
                {
                    this._HasFrequencyStep = true;
                    frequencyUploadControl.Init(this._ScheduleTime, this._State);
                    Step = WizardStep.FrequencyUploading;
                }


            }
            else if (Step == WizardStep.FrequencyUploading)
            {
                GoToCredentialsStep();
            }
            else if (Step == WizardStep.Confirm)
            {
                TalreRix.SharedLocalBLL.DAL.ScheduleInfo oSchedule = GetCurrentSchedule();

                Thread appTread = new Thread(
                    delegate()
                    {
                        this.Invoke((MethodInvoker)
                            delegate()
                            {
                                ApplayScheduleCompleted(ApplaySchedule(oSchedule));
                            });
                    });

                _WaitingSplash.Activate(this, PleaseWaitString);
                appTread.Start();
            }
            else
            {
                Step++;
            }
        }

        private bool NeedShowFrequencyUplodingStep()
        {
            if (!uploadingDatabaseControl.HasNeedUploadDb || this._State == null || this._State.MaxRevFrequency < 1)
                return false;

            TimeSpan[] times = this._ScheduleTime.GetExecutionTimesForDay();
            if (this._State.FrequencyMeasure == CloudBLL.BLL.QuotaSizeType.Day)
            {
                return times.Length > this._State.MaxRevFrequency;
            }
            else if (this._State.FrequencyMeasure == CloudBLL.BLL.QuotaSizeType.Hour)
            {
                for (int step = 1; step < times.Length; step++)
                {
                    TimeSpan interval = times[step] - times[step-1];
                    if (interval.TotalHours < 1)
                        return true;
                }
            }
            return false;
        }


        private void buttonBack_Click(object sender, EventArgs e)
        {
            if (Step == NewScheduleWizard.WizardStep.Credentials)
                Step = (_HasFrequencyStep ? NewScheduleWizard.WizardStep.FrequencyUploading : NewScheduleWizard.WizardStep.Uploading);
            else
                Step--;
        }

        private void LoadScheduleParamsToControl()
        {
            if (ScheduleExists && scheduleActionControl.Action == TalreRix.GuiTool.UserControls.ScheduleActionControl.ScheduleAction.Edit)
            {
                backupOptionControl.BackupRootFolder =	Schedule.BackupRootPath;
                backupOptionControl.FileNameTemplate =	Schedule.BackupFileTemplate;
                backupOptionControl.CreateSubFolderForDb = Schedule.CreateSubFolder;
                backupOptionControl.Compress =			Schedule.Compress;
                backupOptionControl.Encrypt =			Schedule.Encrypt;
                backupOptionControl.Passphrase =		Schedule.PassPhrase;
                backupOptionControl.CanModifyCompressEncrypt = false;
                backupOptionControl.WhenCreateNewStorageFile = Schedule.StorageRecreationPeriod;
                backupOptionControl.SavedFilesCount = Schedule.StoredBackupsetCount;
                
                uploadingDatabaseControl.Passphrase = Schedule.PassPhrase;
                uploadingDatabaseControl.CanModifyPassphrase = false;

                credentialsControl.PrepareToShow(Schedule.WinAuth, Schedule.BackupLogin, Schedule.BackupPwd);
                _ScheduleTime = TalreRix.SharedLocalBLL.DAL.ScheduleTime.LoadFromXml(Schedule.Schedule);
                scheduleControl.SetScheduleTime(_ScheduleTime);
                frequencyUploadControl.Init(_ScheduleTime, this._State);

            }
            else
            {
                backupOptionControl.CanModifyCompressEncrypt = true;
                uploadingDatabaseControl.CanModifyPassphrase = true;
            }
        }

        private void PrepareUserControlsByActionMode()
        {
            if (ScheduleExists && scheduleActionControl.Action == TalreRix.GuiTool.UserControls.ScheduleActionControl.ScheduleAction.Edit)
            {
                backupOptionControl.Compress = Schedule.Compress;
                backupOptionControl.Encrypt = Schedule.Encrypt;
                backupOptionControl.Passphrase = Schedule.PassPhrase;
                backupOptionControl.CanModifyCompressEncrypt = false;

                uploadingDatabaseControl.Passphrase = Schedule.PassPhrase;
                uploadingDatabaseControl.CanModifyPassphrase = false;
            }
            else
            {
                backupOptionControl.CanModifyCompressEncrypt = true;
                uploadingDatabaseControl.CanModifyPassphrase = true;
            }
        }

        private TalreRix.SharedLocalBLL.DAL.ScheduleInfo GetCurrentSchedule()
        {
            TalreRix.SharedLocalBLL.DAL.ScheduleInfo s;
            if (!ScheduleExists)
            {
                s = new TalreRix.SharedLocalBLL.DAL.ScheduleInfo
                {
                    InstanceId = InstanceInfo.Id,
                    Compress = backupOptionControl.Compress,
                    Encrypt = backupOptionControl.Encrypt
                };
                s.CryptoProvider = "Microsoft Enhanced RSA and AES Cryptographic Provider";
                s.CryptoProviderType = 24;
                s.CryptoAlgorithmId = 26126;
                s.HashAlgorithmId = 32772;

                s.PassPhrase = s.Encrypt ? backupOptionControl.Passphrase : uploadingDatabaseControl.Passphrase;
            }
            else
            {
                s = Schedule;
            }

            s.WinAuth	= credentialsControl.WinAuth;
            s.BackupLogin = credentialsControl.Login;
            s.BackupPwd	= credentialsControl.Password;

            s.BackupRootPath = backupOptionControl.BackupRootFolder;
            s.CreateSubFolder = backupOptionControl.CreateSubFolderForDb;
            s.BackupFileTemplate = backupOptionControl.FileNameTemplate;

            s.StorageRecreationPeriod = backupOptionControl.WhenCreateNewStorageFile;
            s.StoredBackupsetCount = backupOptionControl.SavedFilesCount;

            s.Schedule = TalreRix.SharedLocalBLL.DAL.ScheduleTime.ToXml(_ScheduleTime);
            s.StartDate = scheduleControl.StartDate;

            s.Status = SharedLocalBLL.DAL.CommonStatus.Enabled;
            return s;
        }

        private string ChangeScheduleStatus()
        {
            TalreRix.SharedLocalBLL.DAL.ServiceQueryBoolResult revisionStatus;

            if (Schedule.Status == TalreRix.SharedLocalBLL.DAL.CommonStatus.Disabled)
            {
                revisionStatus = Environment.ServiceWrapper.HasNotUploadedRevision(InstanceInfo);
                if (!String.IsNullOrEmpty(revisionStatus.Error))
                {
                    return revisionStatus.Error;
                }

                if (revisionStatus.Value)
                {
                    DialogResult dr = MsgBox.ShowYesNo(this, "There are some backups in the upload queue. Do you want to upload these backups?", MessageBoxDefaultButton.Button1);
                    if (dr == DialogResult.No)
                    {
                        TalreRix.SharedLocalBLL.DAL.ServiceQueryResult srs = Environment.ServiceWrapper.UncheckNeedUploadRevisions(InstanceInfo);
                        if (!String.IsNullOrEmpty(srs.Error))
                        {
                            return srs.Error;
                        }
                    }
                }
            }

            string error;
            if (scheduleActionControl.Action == TalreRix.GuiTool.UserControls.ScheduleActionControl.ScheduleAction.Delete)
            {
                error = Environment.ServiceWrapper.RemoveSchedule(InstanceInfo).Error;
            }
            else
            {
                error = Environment.ServiceWrapper.ChangeScheduleStatus(Schedule).Error;
            }

            if (String.IsNullOrEmpty(error))
                InstanceInfo.Schedule.Status = Schedule.Status;

            return error;
        }

        private string ApplaySchedule(TalreRix.SharedLocalBLL.DAL.ScheduleInfo schedule)
        {
            try
            {
                if (credentialsControl.UseCreateNewUser)
                {
                    _Adapter.CreateSA_SqlUser(credentialsControl.Login, credentialsControl.Password, credentialsControl.EnforcePasswordPolicy);
                }
                else if (_NeedGrantSA && _HasSA_Priv)
                {
                    if (credentialsControl.UseServiceAccount)
                    {
                        string loginForAdd = TalreRix.GuiTool.Engine.ToolEnvironment.GetSqlCBA_ServiceUser();
                        if (!_Adapter.ExistsLogin(loginForAdd))
                        {
                            _Adapter.CreateSA_WinUser(loginForAdd);
                        }
                        else
                        {
                            _Adapter.GrantSA_Privs(loginForAdd);
                        }
                    }
                    else
                    {
                        _Adapter.GrantSA_Privs(credentialsControl.Login);
                    }
                }

                TalreRix.SharedLocalBLL.DAL.ServiceQueryResult res = Environment.ServiceWrapper.SetSchedule(schedule, this.Databases.ToArray(), false);

                if (!String.IsNullOrEmpty(res.Error))
                {
                    return res.Error;
                }

                InstanceInfo.BackupDatabases = this.Databases.ToArray();
                InstanceInfo.Schedule = schedule;

                return string.Empty;
            }
            catch (System.Data.SqlClient.SqlException ex)
            {
                TalreRix.RepositoryBLL.Utils.ExceptionResult fr = TalreRix.RepositoryBLL.Utils.ExceptionProcessing.GetFriendlyMessage(ex);
                if (fr.NeedSendReport)
                {
                    TalreRix.GuiTool.Engine.ExceptionManager.TrySendReport(ex, false);
                    return ex.Message;
                }
                else
                    return fr.Message;
            }
        }

        private void ApplayScheduleCompleted(string error)
        {
            _WaitingSplash.Deactivate();

            if (!String.IsNullOrEmpty(error))
            {
                MsgBox.ShowError(this, error);
            }
            else
            {
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
        }

        private void GoToScheduleActionWizardStep()
        {
            Step = NewScheduleWizard.WizardStep.ScheduleAction;

            buttonBack.Visible = false;
            buttonNext.Enabled = false;

            _ThreadPrepareWizard = new Thread(
                delegate()
                {
                    TalreRix.SharedLocalBLL.DAL.ScheduleQueryResult oResult = Environment.ServiceWrapper.GetSchedule(InstanceInfo);

                    TalreRix.GuiTool.ServiceObjects.AppState oState = null;

                    if (_State == null)
                        oState = _StateExtractor.GetAppState();

                    if (this.Disposing || !this.IsHandleCreated)
                        return;

                    Invoke(new MethodInvoker(
                        delegate()
                        {
                            if (oState != null) _State = oState;
                            AfterPrepareWizard(oResult);
                        }
                        ));
                });

            _WaitingSplash.SetDisabledControls(new Control[] { this.panelCredentials, this.buttonNext });
            _WaitingSplash.Activate(this, PleaseWaitString);
            _ThreadPrepareWizard.Start();
        }

        private void AfterPrepareWizard(TalreRix.SharedLocalBLL.DAL.ScheduleQueryResult result)
        {
            _WaitingSplash.Deactivate();
            _WaitingSplash.SetDisabledControls(new Control[] { this });

            if (!String.IsNullOrEmpty(result.Error))
            {
                MsgBox.ShowError(this, result.Error);
                buttonNext.Enabled = false;
            }
            else
            {
                Schedule = result.Schedule;
                if (ScheduleExists)
                {
                    scheduleActionControl.Mode = (Schedule.Status == TalreRix.SharedLocalBLL.DAL.CommonStatus.Enabled) ?
                            UserControls.ScheduleActionControl.EditMode.EditActiveSchedule : UserControls.ScheduleActionControl.EditMode.EditInactiveSchedule;
                }
                else
                {
                    GoToSelectDatabasesStep();
                }

                buttonNext.Enabled = true;
                buttonNext.Focus();
            }
        }

        private void GoToSelectDatabasesStep()
        {
            if (!_DatabasesWasExtracted)
            {
                Thread t = new Thread(
                    delegate()
                    {
                        TalreRix.SharedLocalBLL.DAL.DatabasesQueryResult dbr = Environment.ServiceWrapper.GetAllDatabases();

                        this.Invoke(
                            (MethodInvoker)delegate()
                            {
                                _AllDatabases = dbr.Databases;
                            });

                        dbr = Environment.GetDatabases(InstanceInfo);

                        if (!String.IsNullOrEmpty(dbr.Error))
                        {
                            this.Invoke(
                                (MethodInvoker)delegate()
                                {
                                    ProcessResult(dbr);
                                });
                            return;
                        }

                        this.Invoke(
                            (MethodInvoker)delegate()
                            {
                                AfterRetriveDatabases(dbr);
                            });
                    });

                _WaitingSplash.Activate(this, PleaseWaitString);
                t.Start();
            }
            else
            {
                Step = NewScheduleWizard.WizardStep.SelectDb;
            }
        }

        private void AfterRetriveDatabases(TalreRix.SharedLocalBLL.DAL.DatabasesQueryResult result)
        {
            if (this.Disposing || !this.IsHandleCreated)
                return;

            if (!String.IsNullOrEmpty(result.Error))
            {
                ProcessResult(result);
                return;
            }

            selectDatabasesControl.FillDatabases(result.Databases);
            _DatabasesWasExtracted = true;
            _WaitingSplash.Deactivate();

            Step = NewScheduleWizard.WizardStep.SelectDb;
        }

        private void GoToCredentialsStep()
        {
            if (!_LoginsWasExtracted)
            {
                Thread t = new Thread(
                    delegate()
                    {

                        string[] logins;
                        string error = RetriveLogins(out logins);
                        if (!String.IsNullOrEmpty(error))
                        {
                            this.Invoke(
                                (MethodInvoker)delegate()
                                {
                                    ProcessResult(error);
                                });
                            return;
                        }

                        this.Invoke(
                            (MethodInvoker)delegate()
                            {
                                AfterRetriveLogins(logins);
                            });
                    });

                _WaitingSplash.Activate(this, PleaseWaitString);
                t.Start();
            }
            else
            {
                Step = NewScheduleWizard.WizardStep.Credentials;
            }
        }

        private string RetriveLogins(out string[] logins)
        {
            try
            {
                _Adapter.Open();
                _HasSA_Priv = _Adapter.CanBackupAndRestore();
                logins = _Adapter.GetSqlLogins().ToArray();
                _IsIntegratedSecurityOnly = _Adapter.IsIntegratedSecurityOnly();

                return string.Empty;
            }
            catch (System.Data.SqlClient.SqlException ex)
            {
                TalreRix.RepositoryBLL.Utils.ExceptionResult fr = TalreRix.RepositoryBLL.Utils.ExceptionProcessing.GetFriendlyMessage(ex);
                if (fr.NeedSendReport)
                {
                    TalreRix.GuiTool.Engine.ExceptionManager.TrySendReport(ex, false);
                    logins = new string[0];
                    return ex.Message;
                }

                logins = new string[0];
                return fr.Message;
            }
        }

        private void AfterRetriveLogins(string[] logins)
        {
            if (this.Disposing || !this.IsHandleCreated)
                return;

            credentialsControl.CanUseCreateNewUser = _HasSA_Priv;
            credentialsControl.SetExistsLogins(logins);

            _LoginsWasExtracted = true;
            if (ScheduleExists)
            {
                credentialsControl.PrepareToShow(Schedule.WinAuth, Schedule.BackupLogin, Schedule.BackupPwd);
            }

            Step = NewScheduleWizard.WizardStep.Credentials;
            _WaitingSplash.Deactivate();
        }

        private void ProcessResult(TalreRix.SharedLocalBLL.DAL.ServiceQueryResult result)
        {
            _WaitingSplash.Deactivate();

            if (!String.IsNullOrEmpty(result.Error))
            {
                MsgBox.ShowError(this, result.Error);
                buttonNext.Enabled = false;
            }
        }

        private void ProcessResult(string error)
        {
            _WaitingSplash.Deactivate();

            if (!String.IsNullOrEmpty(error))
            {
                MsgBox.ShowError(this, error);
                buttonNext.Enabled = false;
            }
        }

        private string BuildSummaryInfo()
        {
            TalreRix.SharedLocalBLL.DAL.ScheduleInfo oSchedule = GetCurrentSchedule();

            StringBuilder builder = new StringBuilder();
            builder.AppendFormat("Schedule for instance {0}.\r\n", InstanceInfo.Name);

            
            builder.Append("\r\nBackedup Databases: ");
            foreach (TalreRix.SharedLocalBLL.DAL.DatabaseInfo db in Databases)
            {
                if (db.NeedBackup)
                {
                    builder.AppendFormat("{0}, ", db.Name);
                }
            }
            builder.Length -= 2;
            builder.AppendLine();
            builder.AppendLine();

            builder.AppendFormat("Backup Root Folder - {0}.\r\n", oSchedule.BackupRootPath);
            builder.AppendFormat("Create subfolder - {0}.\r\n", oSchedule.CreateSubFolder ? "Yes" : "No");
            builder.AppendFormat("FileName Template - {0}.\r\n", oSchedule.BackupFileTemplate);
            builder.AppendFormat("Encryption - {0}.\r\n", oSchedule.Encrypt ? "Enabled" : "Disabled");
            builder.AppendFormat("\r\nSchedule Times - {0}.\r\n", scheduleControl.TimeDescription());

            builder.Append("\r\nUploading Databases: ");
            foreach (TalreRix.SharedLocalBLL.DAL.DatabaseInfo db in Databases)
            {
                if (db.NeedUpload)
                {
                    builder.AppendFormat("{0}, ",db.Name);
                }
            }
            if (builder[builder.Length - 1] == ' ' && builder[builder.Length - 2] == ',')
            {
                builder.Length -= 2;
            }
            builder.AppendLine();

            builder.AppendLine();

            return builder.ToString();
        }
	}
}

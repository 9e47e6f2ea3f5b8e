/*
 * A WinForms control for editing how scheduled backups are stored: the root folder, an optional
 * per-database subfolder, a file name template with a live preview, an encryption passphrase, and
 * how often a new storage file is started and how many old files are kept. Handlers are linked
 * before any defaults are set, so setting the template and the combo selection in the constructor
 * already updates the preview and the counter's enabled state. The host sets and reads values
 * through properties and calls ValidateFields, which shows its own message boxes and returns only
 * a boolean.
 */
using System;
using System.Windows.Forms;
using TalreRix.AgentBLL.BackupDB;
using TalreRix.GuiTool.Engine;
using TalreRix.RepositoryBLL;
using TalreRix.SharedLocalBLL;
using TalreRix.SharedLocalBLL.DAL;

namespace TalreRix.GuiTool.UserControls
{
    public class ScheduleBackupOptionControl : UserControl
    {
        private Label labelPath;
        private TextBox textRootPath;
        private Button buttonBrowse;
        private CheckBox checkEncrypt;
        private CheckBox checkCreateSubFolder;
        private Label labelFileNameTemplate;
        private TextBox textTemplate;
        private TextBox textPassphrase;
        private Label labelPassPhrase;
        private Label labelCreateNewStorageFile;
        private ComboBox comboNewFileCreateType;
        private Label labelSavedFileCount;
        private NumericUpDown upDownFileCount;
        private Label labelSeparator;
        private TextBox textPreview;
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
            this.labelPath = new System.Windows.Forms.Label();
            this.textRootPath = new System.Windows.Forms.TextBox();
            this.buttonBrowse = new System.Windows.Forms.Button();
            this.checkEncrypt = new System.Windows.Forms.CheckBox();
            this.checkCreateSubFolder = new System.Windows.Forms.CheckBox();
            this.labelFileNameTemplate = new System.Windows.Forms.Label();
            this.textTemplate = new System.Windows.Forms.TextBox();
            this.textPassphrase = new System.Windows.Forms.TextBox();
            this.labelPassPhrase = new System.Windows.Forms.Label();
            this.labelCreateNewStorageFile = new System.Windows.Forms.Label();
            this.comboNewFileCreateType = new System.Windows.Forms.ComboBox();
            this.labelSavedFileCount = new System.Windows.Forms.Label();
            this.upDownFileCount = new System.Windows.Forms.NumericUpDown();
            this.labelSeparator = new System.Windows.Forms.Label();
            this.textPreview = new System.Windows.Forms.TextBox();
            ((System.ComponentModel.ISupportInitialize)(this.upDownFileCount)).BeginInit();
            this.SuspendLayout();
            // 
            // labelPath
            // 
            this.labelPath.AutoSize = true;
            this.labelPath.Location = new System.Drawing.Point(18, 11);
            this.labelPath.Name = "labelPath";
            this.labelPath.Size = new System.Drawing.Size(29, 13);
            this.labelPath.TabIndex = 0;
            this.labelPath.Text = "&Path";
            // 
            // textRootPath
            // 
            this.textRootPath.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textRootPath.Location = new System.Drawing.Point(53, 8);
            this.textRootPath.Name = "textRootPath";
            this.textRootPath.Size = new System.Drawing.Size(261, 21);
            this.textRootPath.TabIndex = 1;
            // 
            // buttonBrowse
            // 
            this.buttonBrowse.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonBrowse.Location = new System.Drawing.Point(331, 6);
            this.buttonBrowse.Name = "buttonBrowse";
            this.buttonBrowse.Size = new System.Drawing.Size(75, 23);
            this.buttonBrowse.TabIndex = 2;
            this.buttonBrowse.Text = "Bro&wse";
            this.buttonBrowse.UseVisualStyleBackColor = true;
            // 
            // checkEncrypt
            // 
            this.checkEncrypt.AutoSize = true;
            this.checkEncrypt.Location = new System.Drawing.Point(21, 111);
            this.checkEncrypt.Name = "checkEncrypt";
            this.checkEncrypt.Size = new System.Drawing.Size(63, 17);
            this.checkEncrypt.TabIndex = 7;
            this.checkEncrypt.Text = "&Encrypt";
            this.checkEncrypt.UseVisualStyleBackColor = true;
            // 
            // checkCreateSubFolder
            // 
            this.checkCreateSubFolder.AutoSize = true;
            this.checkCreateSubFolder.Location = new System.Drawing.Point(21, 35);
            this.checkCreateSubFolder.Name = "checkCreateSubFolder";
            this.checkCreateSubFolder.Size = new System.Drawing.Size(196, 17);
            this.checkCreateSubFolder.TabIndex = 3;
            this.checkCreateSubFolder.Text = "&Create directory for each database";
            this.checkCreateSubFolder.UseVisualStyleBackColor = true;
            // 
            // labelFileNameTemplate
            // 
            this.labelFileNameTemplate.AutoSize = true;
            this.labelFileNameTemplate.Location = new System.Drawing.Point(18, 61);
            this.labelFileNameTemplate.Name = "labelFileNameTemplate";
            this.labelFileNameTemplate.Size = new System.Drawing.Size(96, 13);
            this.labelFileNameTemplate.TabIndex = 4;
            this.labelFileNameTemplate.Text = "Filename &Template";
            // 
            // textTemplate
            // 
            this.textTemplate.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textTemplate.Location = new System.Drawing.Point(120, 58);
            this.textTemplate.Name = "textTemplate";
            this.textTemplate.Size = new System.Drawing.Size(194, 21);
            this.textTemplate.TabIndex = 5;
            // 
            // textPassphrase
            // 
            this.textPassphrase.Enabled = false;
            this.textPassphrase.Location = new System.Drawing.Point(120, 130);
            this.textPassphrase.Name = "textPassphrase";
            this.textPassphrase.Size = new System.Drawing.Size(194, 21);
            this.textPassphrase.TabIndex = 9;
            // 
            // labelPassPhrase
            // 
            this.labelPassPhrase.AutoSize = true;
            this.labelPassPhrase.Location = new System.Drawing.Point(37, 133);
            this.labelPassPhrase.Name = "labelPassPhrase";
            this.labelPassPhrase.Size = new System.Drawing.Size(62, 13);
            this.labelPassPhrase.TabIndex = 8;
            this.labelPassPhrase.Text = "P&assphrase";
            // 
            // labelCreateNewStorageFile
            // 
            this.labelCreateNewStorageFile.AutoSize = true;
            this.labelCreateNewStorageFile.Location = new System.Drawing.Point(18, 166);
            this.labelCreateNewStorageFile.Name = "labelCreateNewStorageFile";
            this.labelCreateNewStorageFile.Size = new System.Drawing.Size(80, 13);
            this.labelCreateNewStorageFile.TabIndex = 11;
            this.labelCreateNewStorageFile.Text = "Create new &file";
            // 
            // comboNewFileCreateType
            // 
            this.comboNewFileCreateType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboNewFileCreateType.FormattingEnabled = true;
            this.comboNewFileCreateType.Location = new System.Drawing.Point(226, 163);
            this.comboNewFileCreateType.Name = "comboNewFileCreateType";
            this.comboNewFileCreateType.Size = new System.Drawing.Size(88, 21);
            this.comboNewFileCreateType.TabIndex = 12;
            // 
            // labelSavedFileCount
            // 
            this.labelSavedFileCount.AutoSize = true;
            this.labelSavedFileCount.Location = new System.Drawing.Point(18, 191);
            this.labelSavedFileCount.Name = "labelSavedFileCount";
            this.labelSavedFileCount.Size = new System.Drawing.Size(173, 13);
            this.labelSavedFileCount.TabIndex = 13;
            this.labelSavedFileCount.Text = "&Store old files (except the current)";
            // 
            // upDownFileCount
            // 
            this.upDownFileCount.Location = new System.Drawing.Point(226, 189);
            this.upDownFileCount.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.upDownFileCount.Name = "upDownFileCount";
            this.upDownFileCount.Size = new System.Drawing.Size(88, 21);
            this.upDownFileCount.TabIndex = 14;
            this.upDownFileCount.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.upDownFileCount.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // labelSeparator
            // 
            this.labelSeparator.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelSeparator.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.labelSeparator.Location = new System.Drawing.Point(21, 156);
            this.labelSeparator.Name = "labelSeparator";
            this.labelSeparator.Size = new System.Drawing.Size(385, 2);
            this.labelSeparator.TabIndex = 10;
            // 
            // textPreview
            // 
            this.textPreview.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textPreview.Enabled = false;
            this.textPreview.Location = new System.Drawing.Point(120, 85);
            this.textPreview.Name = "textPreview";
            this.textPreview.Size = new System.Drawing.Size(194, 21);
            this.textPreview.TabIndex = 6;
            this.textPreview.TabStop = false;

            // 
            // ScheduleBackupOptionControl
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this.textPreview);
            this.Controls.Add(this.labelSeparator);
            this.Controls.Add(this.upDownFileCount);
            this.Controls.Add(this.labelSavedFileCount);
            this.Controls.Add(this.comboNewFileCreateType);
            this.Controls.Add(this.labelCreateNewStorageFile);
            this.Controls.Add(this.textPassphrase);
            this.Controls.Add(this.labelPassPhrase);
            this.Controls.Add(this.textTemplate);
            this.Controls.Add(this.labelFileNameTemplate);
            this.Controls.Add(this.checkCreateSubFolder);
            this.Controls.Add(this.checkEncrypt);
            this.Controls.Add(this.buttonBrowse);
            this.Controls.Add(this.textRootPath);
            this.Controls.Add(this.labelPath);
            this.DoubleBuffered = true;
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.Name = "ScheduleBackupOptionControl";
            this.Size = new System.Drawing.Size(418, 216);
            ((System.ComponentModel.ISupportInitialize)(this.upDownFileCount)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        public ScheduleBackupOptionControl()
        {
            InitializeComponent();
            LinkHandlers();
            // Assigning this raises TextChanged, so the preview is filled at once. The
            // placeholders are resolved by StorageFileManagement.GetFileNameWithTemplate.
            textTemplate.Text = "%db_%YYYY%MM%DD_%HH%mm." + RepositoryBLL.AppInfo.Extension;
            InitComboItems();
        }

        /// <summary>
        /// WhenCreateNewStorageFile casts the selected index straight to the enum, so this add
        /// order (NotCreate, Monthly, Weekly, Daily, Always) has to match the enum's numeric
        /// values.
        /// </summary>
        private void InitComboItems()
        {
            comboNewFileCreateType.Items.Add(
                EnumConvertor.TypeCreateNewStorageFileToString(TypeCreateNewStorageFile.NotCreate));
            comboNewFileCreateType.Items.Add(
                EnumConvertor.TypeCreateNewStorageFileToString(TypeCreateNewStorageFile.Monthly));
            comboNewFileCreateType.Items.Add(
                EnumConvertor.TypeCreateNewStorageFileToString(TypeCreateNewStorageFile.Weekly));
            comboNewFileCreateType.Items.Add(
                EnumConvertor.TypeCreateNewStorageFileToString(TypeCreateNewStorageFile.Daily));
            comboNewFileCreateType.Items.Add(
                EnumConvertor.TypeCreateNewStorageFileToString(TypeCreateNewStorageFile.Always));
            // Selecting index 0 (NotCreate) disables the kept-files counter through
            // comboNewFileCreateType_SelectedIndexChanged.
            comboNewFileCreateType.SelectedIndex = 0;
        }

        private void LinkHandlers()
        {
            buttonBrowse.Click += buttonBrowse_Click;
            checkEncrypt.CheckedChanged += checkEncrypt_CheckedChanged;
            comboNewFileCreateType.SelectedIndexChanged += comboNewFileCreateType_SelectedIndexChanged;
            textTemplate.TextChanged += textTemplate_TextChanged;
        }


        /// <summary>
        /// Recomputed on every keystroke with a fixed sample instance, a fixed database name and
        /// the current time, so the preview shows an example name rather than a real file.
        /// </summary>
        private void textTemplate_TextChanged(object sender, EventArgs e)
        {
            textPreview.Text = StorageFileManagement.GetFileNameWithTemplate(
                "instance", "YourDatabaseName", textTemplate.Text, DateTime.Now);
        }

        private void buttonBrowse_Click(object sender, EventArgs e)
        {
            using (var dialog = new FolderBrowserDialog())
            {
                var res = dialog.ShowDialog();
                // A cancelled dialog leaves the current path unchanged. The using block disposes
                // the dialog on either path.
                if (res != DialogResult.OK)
                {
                    return;
                }
                textRootPath.Text = dialog.SelectedPath;
            }
        }

        private void checkEncrypt_CheckedChanged(object sender, EventArgs e)
        {
            // The passphrase box starts disabled in the designer and is enabled only while
            // encryption is both allowed and checked.
            textPassphrase.Enabled = (checkEncrypt.Enabled && checkEncrypt.Checked);
        }

        private void comboNewFileCreateType_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Any choice but the first item enables the counter; for example, Weekly at index 2
            // enables it.
            upDownFileCount.Enabled = (comboNewFileCreateType.SelectedIndex != 0);
        }

        #region Properties

        public string BackupRootFolder
        {
            get { return textRootPath.Text; }
            set { textRootPath.Text = value; }
        }

        public bool CreateSubFolderForDb
        {
            get { return checkCreateSubFolder.Checked; }
            set { checkCreateSubFolder.Checked = value; }
        }

        public string FileNameTemplate
        {
            get { return textTemplate.Text; }
            set { textTemplate.Text = value; }
        }

        public bool Compress
        {
            // always true
            get { return true; }
            set { }
        }

        public bool Encrypt
        {
            // Compress is fixed at true, so this reduces to the checkbox's Checked state, which is
            // read even while the checkbox is disabled.
            get { return checkEncrypt.Checked && Compress; }
            set { checkEncrypt.Checked = value; }
        }

        public bool CanModifyCompressEncrypt
        {
            get { return checkEncrypt.Enabled; }
            set
            {
                // Because Compress is fixed at true, the checkbox's Enabled state simply follows
                // value. The passphrase box is disabled when value is false; otherwise it follows
                // Encrypt.
                checkEncrypt.Enabled = value && Compress;
                if (!value)
                {
                    textPassphrase.Enabled = false;
                }
                else
                {
                    textPassphrase.Enabled = Encrypt;
                }
            }
        }

        public string Passphrase
        {
            get { return textPassphrase.Text; }
            set { textPassphrase.Text = value; }
        }

        public TypeCreateNewStorageFile WhenCreateNewStorageFile
        {
            get
            {
                // SelectedIndex is -1 when nothing is selected, which maps to NotCreate instead of
                // an out-of-range cast.
                if (comboNewFileCreateType.SelectedIndex >= 0)
                {
                    return (TypeCreateNewStorageFile)comboNewFileCreateType.SelectedIndex;
                }
                return TypeCreateNewStorageFile.NotCreate;
            }
            set
            {
                var index = (int) value;
                // Values outside the loaded items are ignored and leave the current selection;
                // with five items, for example, a value of 5 does nothing.
                if (index >= 0 && index < comboNewFileCreateType.Items.Count)
                {
                    comboNewFileCreateType.SelectedIndex = index;
                }
            }
        }

        public int SavedFilesCount
        {
            get { return (int) upDownFileCount.Value; }
            set
            {
                // NumericUpDown.Value throws outside Minimum..Maximum, so input is clamped
                // instead. The designer sets Minimum to 1 and leaves Maximum at its default of
                // 100, so 0 becomes 1 and 250 becomes 100.
                if (value < upDownFileCount.Minimum)
                {
                    upDownFileCount.Value = upDownFileCount.Minimum;
                    return;
                }
                if (value > upDownFileCount.Maximum)
                {
                    upDownFileCount.Value = upDownFileCount.Maximum;
                    return;
                }
                upDownFileCount.Value = value;
            }
        }
        #endregion
        /// <summary>
        /// Validate all fields on the form and show error message
        /// </summary>
        internal bool ValidateFields()
        {
            // Checks run in the order path, template, passphrase, and only the first failure is
            // reported. The passphrase is checked only when Encrypt is true.
            var error = String.Empty;
            if (String.IsNullOrEmpty(textRootPath.Text))
            {
                error = "Please specify a folder where you want to store database backups.";
            }
            else if (String.IsNullOrEmpty(textTemplate.Text))
            {
                error = "Please specify a file name template.";
            }
            else if (Encrypt)
            {
                if (String.IsNullOrEmpty(Passphrase))
                {
                    error = "Please specify a passphrase.";
                }
                else
                {
                    // A very weak or weak passphrase is not an outright error. The user is asked,
                    // and the answer is returned at once, so Yes accepts the form and No rejects
                    // it without the information box below.
                    var strength = PasswordStrengthChecker.Verify(Passphrase);
                    if (strength == PasswordStrength.VeryWeak || strength == PasswordStrength.Weak)
                    {
                        error = "The password you specified is not strong. Do you want to continue?";
                        var res = MsgBox.ShowYesNo(ParentForm, error, MessageBoxIcon.Question);
                        return (res == DialogResult.Yes);
                    }
                }
            }
            // Reached when the path, template or required passphrase is missing, or when every
            // check passed.
            if (!string.IsNullOrEmpty(error))
            {
                MsgBox.ShowInformation(ParentForm, error);
                return false;
            }
            return true;
        }
    }
}

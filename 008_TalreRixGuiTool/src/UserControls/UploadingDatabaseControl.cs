namespace TalreRix.GuiTool.UserControls
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using TalreRix.GuiTool.Engine;
    using TalreRix.GuiTool.ServiceObjects;
    using TalreRix.SharedLocalBLL.DAL;

    /// <summary>
    /// Schedule wizard step: which of the backed-up databases are uploaded to the cloud backup
    /// storage, and the passphrase their uploads are encrypted with. Checking a row sets
    /// NeedUpload on its DatabaseInfo.
    /// </summary>
    public class UploadingDatabaseControl : UserControl
    {
        private const int I_COL_CHECK = 0;
        private const int I_COL_DATABASE = 1;

        private System.Windows.Forms.Label labelPlain;
        internal TenTec.Windows.iGridLib.iGrid gridDatabases;
        private TenTec.Windows.iGridLib.iGCellStyleDesign iGCellStyleDesign1;
        private System.Windows.Forms.Label labelPassphrase;
        private System.Windows.Forms.TextBox textPassphrase;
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
            TenTec.Windows.iGridLib.iGColPattern iGColPattern1 = new TenTec.Windows.iGridLib.iGColPattern();
            TenTec.Windows.iGridLib.iGColPattern iGColPattern2 = new TenTec.Windows.iGridLib.iGColPattern();
            this.iGCellStyleDesign1 = new TenTec.Windows.iGridLib.iGCellStyleDesign();
            this.labelPlain = new System.Windows.Forms.Label();
            this.gridDatabases = new TenTec.Windows.iGridLib.iGrid("IGRID_LICENSE_KEY_PLACEHOLDER");
            this.labelPassphrase = new System.Windows.Forms.Label();
            this.textPassphrase = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // iGCellStyleDesign1
            // 
            this.iGCellStyleDesign1.ImageAlign = TenTec.Windows.iGridLib.iGContentAlignment.MiddleCenter;
            this.iGCellStyleDesign1.TextAlign = TenTec.Windows.iGridLib.iGContentAlignment.MiddleCenter;
            this.iGCellStyleDesign1.Type = TenTec.Windows.iGridLib.iGCellType.Check;
            // 
            // labelPlain
            // 
            this.labelPlain.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelPlain.Location = new System.Drawing.Point(0, 3);
            this.labelPlain.Name = "labelPlain";
            this.labelPlain.Size = new System.Drawing.Size(600, 13);
            this.labelPlain.TabIndex = 0;
            // 
            // gridDatabases
            // 
            this.gridDatabases.Redraw = false;
            this.gridDatabases.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.gridDatabases.AutoResizeCols = true;
            this.gridDatabases.BorderStyle = TenTec.Windows.iGridLib.iGBorderStyle.SystemDefault;
            iGColPattern1.AllowGrouping = false;
            iGColPattern1.AllowMoving = false;
            iGColPattern1.AllowSizing = false;
            iGColPattern1.CellStyle = this.iGCellStyleDesign1;
            iGColPattern1.SortOrder = TenTec.Windows.iGridLib.iGSortOrder.None;
            iGColPattern1.Width = 20;
            iGColPattern2.AllowGrouping = false;
            iGColPattern2.AllowMoving = false;
            iGColPattern2.SortOrder = TenTec.Windows.iGridLib.iGSortOrder.None;
            iGColPattern2.Text = "Database";
            iGColPattern2.Width = 490;
            this.gridDatabases.Cols.AddRange(new TenTec.Windows.iGridLib.iGColPattern[] { iGColPattern1, iGColPattern2 });
            this.gridDatabases.DefaultRow.Height = 18;
            this.gridDatabases.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.gridDatabases.GridLines.ExtendMode = TenTec.Windows.iGridLib.iGGridLinesMode.Horizontal;
            this.gridDatabases.GridLines.Horizontal = new TenTec.Windows.iGridLib.iGPenStyle(System.Drawing.SystemColors.Control, 1, System.Drawing.Drawing2D.DashStyle.Solid);
            this.gridDatabases.GridLines.HorizontalExtended = new TenTec.Windows.iGridLib.iGPenStyle(System.Drawing.SystemColors.Control, 1, System.Drawing.Drawing2D.DashStyle.Solid);
            this.gridDatabases.GridLines.HorizontalLastRow = new TenTec.Windows.iGridLib.iGPenStyle(System.Drawing.SystemColors.Control, 1, System.Drawing.Drawing2D.DashStyle.Solid);
            this.gridDatabases.GridLines.Mode = TenTec.Windows.iGridLib.iGGridLinesMode.Horizontal;
            this.gridDatabases.Header.AllowPress = false;
            this.gridDatabases.Header.Height = 20;
            this.gridDatabases.Location = new System.Drawing.Point(0, 22);
            this.gridDatabases.Name = "gridDatabases";
            this.gridDatabases.ReadOnly = true;
            this.gridDatabases.RowMode = true;
            this.gridDatabases.Size = new System.Drawing.Size(600, 258);
            this.gridDatabases.TabIndex = 1;
            this.gridDatabases.Redraw = true;
            // 
            // labelPassphrase
            // 
            this.labelPassphrase.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.labelPassphrase.AutoSize = true;
            this.labelPassphrase.Location = new System.Drawing.Point(0, 292);
            this.labelPassphrase.Name = "labelPassphrase";
            this.labelPassphrase.Size = new System.Drawing.Size(62, 13);
            this.labelPassphrase.TabIndex = 2;
            this.labelPassphrase.Text = "&Passphrase";
            // 
            // textPassphrase
            // 
            this.textPassphrase.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.textPassphrase.Location = new System.Drawing.Point(80, 289);
            this.textPassphrase.Name = "textPassphrase";
            this.textPassphrase.PasswordChar = '*';
            this.textPassphrase.Size = new System.Drawing.Size(210, 21);
            this.textPassphrase.TabIndex = 3;
            // 
            // UploadingDatabaseControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this.labelPlain);
            this.Controls.Add(this.gridDatabases);
            this.Controls.Add(this.labelPassphrase);
            this.Controls.Add(this.textPassphrase);
            this.DoubleBuffered = true;
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.Name = "UploadingDatabaseControl";
            this.Size = new System.Drawing.Size(600, 320);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        public UploadingDatabaseControl()
        {
            InitializeComponent();
            gridDatabases.CellClick += new TenTec.Windows.iGridLib.iGCellClickEventHandler(gridDatabases_CellClick);
        }

        public string Passphrase
        {
            get { return textPassphrase.Text; }
            set { textPassphrase.Text = value; }
        }

        /// <summary>
        /// False when the passphrase is fixed: by an existing schedule, or by the encryption
        /// passphrase of the backup files.
        /// </summary>
        public bool CanModifyPassphrase
        {
            get { return textPassphrase.Enabled; }
            set { textPassphrase.Enabled = value; }
        }

        public bool HasNeedUploadDb
        {
            get
            {
                foreach (TenTec.Windows.iGridLib.iGRow r in gridDatabases.Rows)
                {
                    DatabaseInfo dbi = r.Cells[I_COL_DATABASE].AuxValue as DatabaseInfo;
                    if (dbi != null && dbi.NeedUpload)
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Lists the databases that are backed up. A database taken out of the backup is not
        /// uploaded either.
        /// </summary>
        public void Init(List<DatabaseInfo> databases)
        {
            gridDatabases.Rows.Clear();
            foreach (DatabaseInfo dbi in databases)
            {
                if (!dbi.NeedBackup)
                {
                    dbi.NeedUpload = false;
                    continue;
                }

                TenTec.Windows.iGridLib.iGRow r = gridDatabases.Rows.Add();
                r.Cells[I_COL_CHECK].Value = dbi.NeedUpload;
                r.Cells[I_COL_DATABASE].AuxValue = dbi;
                r.Cells[I_COL_DATABASE].Value = dbi.Name;
            }
        }

        /// <summary>
        /// Shows the plan's database limit. Without an account state the text stays empty.
        /// </summary>
        public void Initialize(StateExtractor stateExtractor)
        {
            AppState state = stateExtractor.GetAppState();
            if (state == null || state.MaxDbCount <= 0)
            {
                labelPlain.Text = "Select the databases you want to upload to the cloud backup storage.";
                return;
            }
            labelPlain.Text = String.Format("Your plan allows you to upload up to {0} database(s) to the cloud backup storage.", state.MaxDbCount);
        }

        private void gridDatabases_CellClick(object sender, TenTec.Windows.iGridLib.iGCellClickEventArgs e)
        {
            if (e.ColIndex != I_COL_CHECK || e.RowIndex < 0)
                return;

            TenTec.Windows.iGridLib.iGRow row = gridDatabases.Rows[e.RowIndex];
            DatabaseInfo dbi = row.Cells[I_COL_DATABASE].AuxValue as DatabaseInfo;
            if (dbi == null)
                return;

            dbi.NeedUpload = !dbi.NeedUpload;
            row.Cells[I_COL_CHECK].Value = dbi.NeedUpload;
        }

        /// <summary>
        /// Shows its own message and returns false on the first failed check. A passphrase is
        /// needed only when some database is uploaded.
        /// </summary>
        internal bool ValidateFields()
        {
            if (!HasNeedUploadDb)
                return true;

            if (String.IsNullOrEmpty(Passphrase))
            {
                MsgBox.ShowInformation(ParentForm, "Please specify a passphrase.");
                return false;
            }

            if (CanModifyPassphrase)
            {
                PasswordStrength strength = PasswordStrengthChecker.Verify(Passphrase);
                if (strength == PasswordStrength.VeryWeak || strength == PasswordStrength.Weak)
                {
                    DialogResult res = MsgBox.ShowYesNo(ParentForm, "The password you specified is not strong. Do you want to continue?", MessageBoxIcon.Question);
                    return (res == DialogResult.Yes);
                }
            }
            return true;
        }
    }
}

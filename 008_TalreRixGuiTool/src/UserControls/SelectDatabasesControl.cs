/*
 * Shows a list of DatabaseInfo objects in a two-column grid, one column of check boxes and one of
 * names, with a header check box that sets or clears every row at once. Each row keeps its
 * DatabaseInfo in the name cell's AuxValue, and ticking a row writes the same flag into that
 * object's NeedBackup, so the objects carry the selection. After a row click or a refill, the
 * header box is recomputed as checked, unchecked or indeterminate. Callers fill the grid with
 * FillDatabases, then read the result through ValidateFields and GetChangedDbList.
 */
namespace TalreRix.GuiTool.UserControls
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using TalreRix.SharedLocalBLL.DAL;

    public class SelectDatabasesControl : UserControl
    {
        /// <summary>
        /// Several methods read Cells[0] and Cells[1] directly, so these indexes must match the
        /// column order set in InitializeComponent.
        /// </summary>
        private const int I_COL_CHECK = 0;
        private const int I_COL_DATABASE = 1;

        private System.Windows.Forms.CheckBox checkAll;
        internal TenTec.Windows.iGridLib.iGrid gridDatabases;
        private TenTec.Windows.iGridLib.iGCellStyleDesign iGCellStyleDesign1;
        private System.ComponentModel.IContainer components;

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
            this.checkAll = new System.Windows.Forms.CheckBox();
            this.gridDatabases = new TenTec.Windows.iGridLib.iGrid("IGRID_LICENSE_KEY_PLACEHOLDER");
            this.SuspendLayout();
            // 
            // iGCellStyleDesign1
            // 
            this.iGCellStyleDesign1.ImageAlign = TenTec.Windows.iGridLib.iGContentAlignment.MiddleCenter;
            this.iGCellStyleDesign1.TextAlign = TenTec.Windows.iGridLib.iGContentAlignment.MiddleCenter;
            this.iGCellStyleDesign1.Type = TenTec.Windows.iGridLib.iGCellType.Check;
            // 
            // checkAll
            // 
            this.checkAll.AutoSize = true;
            this.checkAll.Location = new System.Drawing.Point(3, 3);
            this.checkAll.Name = "checkAll";
            this.checkAll.Size = new System.Drawing.Size(15, 14);
            this.checkAll.TabIndex = 1;
            this.checkAll.UseVisualStyleBackColor = true;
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
            this.gridDatabases.GridLines.GroupRows = new TenTec.Windows.iGridLib.iGPenStyle(System.Drawing.SystemColors.Control, 1, System.Drawing.Drawing2D.DashStyle.Solid);
            this.gridDatabases.GridLines.Horizontal = new TenTec.Windows.iGridLib.iGPenStyle(System.Drawing.SystemColors.Control, 1, System.Drawing.Drawing2D.DashStyle.Solid);
            this.gridDatabases.GridLines.HorizontalExtended = new TenTec.Windows.iGridLib.iGPenStyle(System.Drawing.SystemColors.Control, 1, System.Drawing.Drawing2D.DashStyle.Solid);
            this.gridDatabases.GridLines.HorizontalLastRow = new TenTec.Windows.iGridLib.iGPenStyle(System.Drawing.SystemColors.Control, 1, System.Drawing.Drawing2D.DashStyle.Solid);
            this.gridDatabases.GridLines.Mode = TenTec.Windows.iGridLib.iGGridLinesMode.Horizontal;
            this.gridDatabases.Header.AllowPress = false;
            this.gridDatabases.Header.Height = 20;
            this.gridDatabases.Location = new System.Drawing.Point(0, 0);
            this.gridDatabases.Name = "gridDatabases";
            this.gridDatabases.ReadOnly = true;
            this.gridDatabases.RowMode = true;
            this.gridDatabases.Size = new System.Drawing.Size(512, 299);
            this.gridDatabases.TabIndex = 17;
            this.gridDatabases.Redraw = true;
            // 
            // SelectDatabasesControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this.checkAll);
            this.Controls.Add(this.gridDatabases);
            this.DoubleBuffered = true;
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.Name = "SelectDatabasesControl";
            this.Size = new System.Drawing.Size(512, 299);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        #region Initialization
        public SelectDatabasesControl()
        {
            InitializeComponent();

            LinkHandlers();

            // Must run after InitializeComponent, because it reads the grid's column and header
            // sizes to centre the header box over the check column.
            LocateCheckBox();
        }

        private void LinkHandlers()
        {
            checkAll.CheckedChanged += new EventHandler(checkAll_CheckedChanged);
            gridDatabases.CellClick += new TenTec.Windows.iGridLib.iGCellClickEventHandler(gridDatabases_CellClick);
        }

        private void gridDatabases_CellClick(object sender, TenTec.Windows.iGridLib.iGCellClickEventArgs e)
        {
            // The new value is the inverse of the row's current check cell, but checkCell ignores
            // clicks outside the check column; CheckCommonCell still runs either way.
            checkCell(e.ColIndex, e.RowIndex, !(bool)gridDatabases.Rows[e.RowIndex].Cells[0].Value);                       
            CheckCommonCell();
        }

        private void CheckCommonCell()
        {
            // The handler is detached so that setting CheckState here does not fire
            // checkAll_CheckedChanged and overwrite every row with the summary state.
            checkAll.CheckedChanged -= new EventHandler(checkAll_CheckedChanged);
            int checks = 0;
            foreach (TenTec.Windows.iGridLib.iGRow r in gridDatabases.Rows)
            {
                if ((bool)r.Cells[0].Value)
                {
                    checks++;
                }
            }
            // For example, 1 ticked row out of 3 gives Indeterminate; an empty grid counts 0 and
            // gives Unchecked.
            if (checks == 0)
            {
                checkAll.CheckState = CheckState.Unchecked;
            }
            else
            {
                if (checks == gridDatabases.Rows.Count)
                {
                    checkAll.CheckState = CheckState.Checked;
                }
                else
                {
                    checkAll.CheckState = CheckState.Indeterminate;
                }
            }
            checkAll.CheckedChanged += new EventHandler(checkAll_CheckedChanged);
        }

        private void checkCell(int colIndex, int rowIndex, bool check)
        {
            if (colIndex != I_COL_CHECK) return;

            TenTec.Windows.iGridLib.iGRow row = gridDatabases.Rows[rowIndex];
            TalreRix.SharedLocalBLL.DAL.DatabaseInfo dbi = row.Cells[I_COL_DATABASE].AuxValue as TalreRix.SharedLocalBLL.DAL.DatabaseInfo;
            // Rows with no DatabaseInfo behind them are left unchanged.
            if (dbi == null) return;

            // The cell and NeedBackup are set together so the grid and the objects stay in step.
            row.Cells[I_COL_CHECK].Value = check;
            dbi.NeedBackup = check;
        }

        private void checkAll_CheckedChanged(object sender, EventArgs e)
        {
            bool newState = checkAll.Checked;
            foreach (TenTec.Windows.iGridLib.iGRow r in gridDatabases.Rows)
            {
                // The value is also set here directly, so rows that checkCell skips for lacking a
                // DatabaseInfo still show the new state.
                r.Cells[0].Value = newState;
                checkCell(I_COL_CHECK, r.Index, newState);
            }
        }
        #endregion Initialization

        #region Helpers

        internal List<DatabaseInfo> GetChangedDbList()
        {
            List<TalreRix.SharedLocalBLL.DAL.DatabaseInfo> oldDatabaseInfoList = new List<TalreRix.SharedLocalBLL.DAL.DatabaseInfo>();

            foreach (TenTec.Windows.iGridLib.iGRow r in gridDatabases.Rows)
            {
                TalreRix.SharedLocalBLL.DAL.DatabaseInfo dbi = r.Cells[1].AuxValue as TalreRix.SharedLocalBLL.DAL.DatabaseInfo;
                if (dbi != null)
                {
                    // Unticked rows are kept when their Id is 1 or more, so a row with Id 5 is
                    // returned even when cleared, while an unticked row with Id 0 is dropped.
                    if (dbi.NeedBackup || dbi.Id >= 1)
                    {
                        oldDatabaseInfoList.Add(dbi);
                    }
                }
            }
            return oldDatabaseInfoList;
        }

        internal string ValidateFields()
        {
            int checks = 0;
            foreach (TenTec.Windows.iGridLib.iGRow r in gridDatabases.Rows)
            {
                if ((bool)r.Cells[0].Value)
                {
                    checks++;
                }
            }

            // An empty grid also fails, since no row is counted.
            if (checks == 0)
            {
                return "Please specify at least 1 database to backup.";
            }

            return string.Empty;
        }

        /// <summary>
        /// Fill the database list with databases (resetting the list to new)
        /// </summary>
        internal void FillDatabases(TalreRix.SharedLocalBLL.DAL.DatabaseInfo[] listDbs)
        {
            if (gridDatabases == null)
            {
                return;
            }

            // Earlier rows are discarded; each new row's tick comes from that object's NeedBackup.
            gridDatabases.Rows.Clear();
            foreach (TalreRix.SharedLocalBLL.DAL.DatabaseInfo dbi in listDbs)
            {
                TenTec.Windows.iGridLib.iGRow r = gridDatabases.Rows.Add();
                r.Cells[0].Value = dbi.NeedBackup;
                r.Cells[1].AuxValue = dbi;
                r.Cells[1].Value = dbi.Name;
            }

            CheckCommonCell();
        }

        private void LocateCheckBox()
        {
            if (gridDatabases == null || gridDatabases.Cols == null || gridDatabases.Cols.Count == 0)
            {
                return;
            }

            // With the grid at left 0, the check column at X 0 and width 20, and a header 20 high,
            // the centre is (10, 10); the 15 by 14 box then lands at (3, 3), the same point set in
            // the designer code.
            int l = gridDatabases.Left + gridDatabases.Cols[0].X + gridDatabases.Cols[0].Width / 2;
            int t = gridDatabases.Top + gridDatabases.Header.Height / 2;
            checkAll.Left = l - checkAll.Width / 2;
            checkAll.Top = t - checkAll.Height / 2;
        }
        #endregion Helpers
    }
}

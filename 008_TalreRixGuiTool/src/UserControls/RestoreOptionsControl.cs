/*
 * A restore options panel with a WITH REPLACE checkbox and a grid of the database files in a
 * backup, each with a "Restore As" target path. InitOptions adds one row per BackupFileInfo and
 * keeps that object in the row's Tag. A path typed into the Restore As column, or picked through
 * the button column's save dialog, is written back to that object's PhysicalName. This means the
 * caller's list holds the new paths once the user is done.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using TalreRix.RepositoryBLL.RepoSections;
using TenTec.Windows.iGridLib;

namespace TalreRix.GuiTool.UserControls
{
	// Well, at a certain point I decided that having this UserControl is more useful than a general-purpose function.
    public class RestoreOptionsControl : UserControl
    {
        #region Fileds

        private CheckBox checkOverwriteDb;
        internal iGrid gridFiles;
        private Label labelRestoreFiles;
        private iGCellStyle gridFilesCol0CellStyle;
        private iGColHdrStyle gridFilesCol0ColHdrStyle;
        private iGCellStyle gridFilesCol1CellStyle;
        private iGColHdrStyle gridFilesCol1ColHdrStyle;
        private iGCellStyle gridFilesCol2CellStyle;
        private iGColHdrStyle gridFilesCol2ColHdrStyle;
        private iGCellStyle gridFilesCol3CellStyle;
        private iGColHdrStyle gridFilesCol3ColHdrStyle;
        /// <summary>
        /// These indices must match the order in which InitializeComponent adds the columns.
        /// </summary>
        private const int I_COL_ORIGINAL_FILENAME = 0;
        private const int I_COL_TYPE = 1;
        private const int I_COL_NEW_FILENAME = 2;
        private const int I_COL_BUTTON = 3;
        private System.ComponentModel.IContainer components;
        
        #endregion

        #region Properties

        /// <summary>
        /// Read at the moment it is needed; it reflects the checkbox as it is then.
        /// </summary>
        public bool ReplaceDb
        {
            get { return checkOverwriteDb.Checked; }
        }

        #endregion

        #region Destructor

        protected override void Dispose( bool disposing )
        {
            if( disposing && (components != null) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        #endregion

        #region InitializeComponent
        /// <summary>
        /// The sample row added here has no Tag and is removed by the first InitOptions call, which
        /// clears all rows.
        /// </summary>
        private void InitializeComponent()
        {
            iGColPattern iGridLibColPattern1 = new iGColPattern();
            iGColPattern iGridLibColPattern2 = new iGColPattern();
            iGColPattern iGridLibColPattern3 = new iGColPattern();
            iGColPattern iGridLibColPattern4 = new iGColPattern();
            iGRowPattern iGridLibRowPattern1 = new iGRowPattern();
            iGCellPattern iGridLibCellPattern1 = new iGCellPattern();
            iGCellPattern iGridLibCellPattern2 = new iGCellPattern();
            iGCellPattern iGridLibCellPattern3 = new iGCellPattern();
            iGCellPattern iGridLibCellPattern4 = new iGCellPattern();
            iGCellPattern iGridLibCellPattern5 = new iGCellPattern();
            this.gridFilesCol0CellStyle = new iGCellStyle( true );
            this.gridFilesCol0ColHdrStyle = new iGColHdrStyle( true );
            this.gridFilesCol1CellStyle = new iGCellStyle( true );
            this.gridFilesCol1ColHdrStyle = new iGColHdrStyle( true );
            this.gridFilesCol2CellStyle = new iGCellStyle( true );
            this.gridFilesCol2ColHdrStyle = new iGColHdrStyle( true );
            this.gridFilesCol3CellStyle = new iGCellStyle( true );
            this.gridFilesCol3ColHdrStyle = new iGColHdrStyle( true );
            this.checkOverwriteDb = new CheckBox();
            this.gridFiles = new iGrid( "IGRID_LICENSE_KEY_PLACEHOLDER" );
            this.labelRestoreFiles = new Label();
            this.SuspendLayout();
            // 
            // gridFiles.Cols[0].CellStyle
            // 
            this.gridFilesCol0CellStyle.ReadOnly = TenTec.Windows.iGridLib.iGBool.False;
            // 
            // gridFiles.Cols[1].CellStyle
            // 
            this.gridFilesCol1CellStyle.ReadOnly = TenTec.Windows.iGridLib.iGBool.False;
            // 
            // gridFiles.Cols[2].CellStyle
            // 
            this.gridFilesCol2CellStyle.ReadOnly = TenTec.Windows.iGridLib.iGBool.False;
            // 
            // gridFiles.Cols[3].CellStyle
            // 
            this.gridFilesCol3CellStyle.Selectable = TenTec.Windows.iGridLib.iGBool.True;
            this.gridFilesCol3CellStyle.SingleClickEdit = TenTec.Windows.iGridLib.iGBool.False;
            this.gridFilesCol3CellStyle.TypeFlags = iGCellTypeFlags.HasButton;
            // 
            // checkOverwriteDb
            // 
            this.checkOverwriteDb.AutoSize = true;
            this.checkOverwriteDb.Location = new System.Drawing.Point( 3, 3 );
            this.checkOverwriteDb.Name = "checkOverwriteDb";
            this.checkOverwriteDb.Size = new System.Drawing.Size( 266, 17 );
            this.checkOverwriteDb.TabIndex = 0;
            this.checkOverwriteDb.Text = "&Overwrite the existing database (WITH REPLACE)";
            this.checkOverwriteDb.UseVisualStyleBackColor = true;
            // 
            // gridFiles
            // 
            this.gridFiles.Redraw = false;
            this.gridFiles.Anchor = ((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left) | AnchorStyles.Right;
            this.gridFiles.AutoResizeCols = true;
            this.gridFiles.BorderStyle = TenTec.Windows.iGridLib.iGBorderStyle.Flat;
            iGridLibColPattern1.CellStyle = this.gridFilesCol0CellStyle;
            iGridLibColPattern1.ColHdrStyle = this.gridFilesCol0ColHdrStyle;
            iGridLibColPattern1.Text = "Original File Name";
            iGridLibColPattern1.Width = 111;
            iGridLibColPattern2.CellStyle = this.gridFilesCol1CellStyle;
            iGridLibColPattern2.ColHdrStyle = this.gridFilesCol1ColHdrStyle;
            iGridLibColPattern2.Text = "File Type";
            iGridLibColPattern2.Width = 73;
            iGridLibColPattern3.CellStyle = this.gridFilesCol2CellStyle;
            iGridLibColPattern3.ColHdrStyle = this.gridFilesCol2ColHdrStyle;
            iGridLibColPattern3.Text = "Restore As";
            iGridLibColPattern3.Width = 228;
            iGridLibColPattern4.AllowMoving = false;
            iGridLibColPattern4.AllowSizing = false;
            iGridLibColPattern4.CellStyle = this.gridFilesCol3CellStyle;
            iGridLibColPattern4.ColHdrStyle = this.gridFilesCol3ColHdrStyle;
            iGridLibColPattern4.Width = 17;
            this.gridFiles.Cols.AddRange( new iGColPattern[] {
            iGridLibColPattern1,
            iGridLibColPattern2,
            iGridLibColPattern3,
            iGridLibColPattern4} );
            this.gridFiles.DefaultRow.Height = 18;
            this.gridFiles.Header.Height = 20;
            this.gridFiles.Location = new System.Drawing.Point( 3, 54 );
            this.gridFiles.Name = "gridFiles";
            iGridLibRowPattern1.Height = 18;
            iGridLibCellPattern2.Value = "c:\\file1.mdf";
            iGridLibCellPattern3.Value = "Row Data";
            iGridLibCellPattern4.Value = "c:\\newname.bak";
            this.gridFiles.Rows.AddRange( new iGRowPattern[] {
            iGridLibRowPattern1}, new iGCellPattern[] {
            iGridLibCellPattern1,
            iGridLibCellPattern2,
            iGridLibCellPattern3,
            iGridLibCellPattern4,
            iGridLibCellPattern5} );
            this.gridFiles.Size = new System.Drawing.Size( 431, 165 );
            this.gridFiles.TabIndex = 2;
            this.gridFiles.Redraw = true;
            // 
            // labelRestoreFiles
            // 
            this.labelRestoreFiles.AutoSize = true;
            this.labelRestoreFiles.Location = new System.Drawing.Point( 3, 38 );
            this.labelRestoreFiles.Name = "labelRestoreFiles";
            this.labelRestoreFiles.Size = new System.Drawing.Size( 152, 13 );
            this.labelRestoreFiles.TabIndex = 1;
            this.labelRestoreFiles.Text = "&Restore the database files as:";
            // 
            // RestoreOptionsControl
            // 
            this.AutoScaleMode = AutoScaleMode.Inherit;
            this.Controls.Add( this.labelRestoreFiles );
            this.Controls.Add( this.gridFiles );
            this.Controls.Add( this.checkOverwriteDb );
            this.Font = new System.Drawing.Font( "Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)) );
            this.Name = "RestoreOptionsControl";
            this.Size = new System.Drawing.Size( 437, 219 );
            this.ResumeLayout( false );
            this.PerformLayout();

        } 
        #endregion

        #region Constructor

        public RestoreOptionsControl()
        {
            InitializeComponent();
            // Handlers are attached after InitializeComponent because gridFiles only exists once
            // that has run.
            LinkHandlers();
        } 
        #endregion

        #region LinkHandlers
        private void LinkHandlers()
        {
            gridFiles.CellClick += gridFiles_CellClick;
            gridFiles.AfterCommitEdit += gridFiles_AfterCommitEdit;
        }

        private void gridFiles_AfterCommitEdit( object sender, iGAfterCommitEditEventArgs e )
        {
            var backupFileInfo = gridFiles.Rows[e.RowIndex].Tag as BackupFileInfo;
            // Edits in other columns, or on rows without a BackupFileInfo, are not copied
            // anywhere.
            if( e.ColIndex != I_COL_NEW_FILENAME || backupFileInfo == null )
            {
                return;
            }
            backupFileInfo.PhysicalName = (string)gridFiles.Rows[e.RowIndex].Cells[I_COL_NEW_FILENAME].Value;
        }

        #endregion

        private void gridFiles_CellClick( object sender, iGCellClickEventArgs e )
        {
            if( e.ColIndex != I_COL_BUTTON )
            {
                return;
            }
            using( var sfd = new SaveFileDialog() )
            {
                string newFilename = (string)gridFiles.Rows[e.RowIndex].Cells[I_COL_NEW_FILENAME].Value;

                // For "D:\Data\db1.mdf" the dialog opens in "D:\Data" with the filter
                // "(*.mdf)|*.mdf"; a path with no extension gets no filter.
                sfd.InitialDirectory = System.IO.Path.GetDirectoryName( newFilename );

                string ext = System.IO.Path.GetExtension( newFilename );
                if( !string.IsNullOrEmpty( ext ) )
                {
                    sfd.Filter = string.Format( "(*{0})|*{0}", ext );
                }

                sfd.FileName = newFilename;
                var dr = sfd.ShowDialog();
                // On cancel, both the cell and PhysicalName keep their previous values.
                if( dr != DialogResult.OK )
                {
                    return;
                }

                gridFiles.Rows[e.RowIndex].Cells[I_COL_NEW_FILENAME].Value = sfd.FileName;

                var backupFileInfo = (BackupFileInfo)gridFiles.Rows[e.RowIndex].Tag;

                // The cell and the BackupFileInfo are both updated, so the grid and the data stay
                // in step.
                backupFileInfo.PhysicalName = sfd.FileName;
            }
        }

        internal void InitOptions( List<BackupFileInfo> fileList )
        {
            // Rows are cleared first, so a null list leaves an empty grid rather than stale rows.
            gridFiles.Rows.Clear();

            if( fileList == null )
            {
                return;
            }

            foreach( var restoreFileInfo in fileList )
            {
                iGRow row = gridFiles.Rows.Add();
                row.Cells[I_COL_ORIGINAL_FILENAME].Value = restoreFileInfo.PhysicalName;
                row.Cells[I_COL_TYPE].Value = restoreFileInfo.Type;
                // Restore As starts equal to the original path, so a row the user never touches
                // restores to its original location.
                row.Cells[I_COL_NEW_FILENAME].Value = restoreFileInfo.PhysicalName;

                row.Tag = restoreFileInfo;
            }
        }
    }
}

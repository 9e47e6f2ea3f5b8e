/*
 * A user control that lists local revision records in a grid, above a combo box for the date range
 * and a date picker. The constructor builds the controls, fills the combo and wires the handlers.
 * The host pushes records in through ViewHistory, which rebuilds every row and keeps the scroll
 * position and the selected record by Guid. Each row carries its record in Tag, so the colour
 * handler and the selection restore can read it back. A change to the range or the date raises
 * HistoryViewParamsChanged, and the host then reads the new settings through GetHistoryRange.
 */
using System;
using System.Windows.Forms;
using TenTec.Windows.iGridLib;
using System.Drawing.Drawing2D;
using System.Drawing;
using TalreRix.SharedLocalBLL.DAL;
using TalreRix.SharedLocalBLL;
using TalreRix.GuiTool.Utils;
using TalreRix.GuiTool.Engine;

namespace TalreRix.GuiTool.UserControls
{
    public class RevisionHistoryControl : UserControl
    {
        internal iGrid historyGrid;
        private iGCellStyle historyGridCol0CellStyle;
        private iGColHdrStyle historyGridCol0ColHdrStyle;
        private iGCellStyle historyGridCol1CellStyle;
        private iGColHdrStyle historyGridCol1ColHdrStyle;
        private iGCellStyle historyGridCol3CellStyle;
        private iGColHdrStyle historyGridCol3ColHdrStyle;
        private iGCellStyle historyGridCol4CellStyle;
        private iGColHdrStyle historyGridCol4ColHdrStyle;
        private iGCellStyle historyGridCol6CellStyle;
        private iGColHdrStyle historyGridCol6ColHdrStyle;
        private iGCellStyle historyGridCol7CellStyle;
        private iGColHdrStyle historyGridCol7ColHdrStyle;
        private iGCellStyle historyGridCol8CellStyle;
        private iGColHdrStyle historyGridCol8ColHdrStyle;
        private iGCellStyle historyGridCol9CellStyle;
        private iGColHdrStyle historyGridCol9ColHdrStyle;
        private System.Windows.Forms.ImageList imageList;
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// These keys name the grid columns and are also used as header text where no other text is
        /// set; AddRow and the constructor look up columns by them.
        /// </summary>
        public const string S_KEY_STATUS_COL = "Status";
        public const string S_KEY_TYPE_COL = "Type";
        public const string S_KEY_DATABASE_COL = "Database";
        public const string S_KEY_DATE_COL = "Date";
        public const string S_KEY_DURATION_COL = "Duration";
        public const string S_KEY_SIZE_COL = "Size";
        public const string S_KEY_ONDISK_COL = "OnDisk";
        public const string S_KEY_RATIO_COL = "Ratio";
        public const string S_KEY_UPLOAD_COL = "Upload";

        // The range of each item of comboPreviewType, by position.
        private static readonly HistoryRangeType[] PreviewTypes = { HistoryRangeType.LastDay, HistoryRangeType.LastWeek, HistoryRangeType.Full, HistoryRangeType.Custom };
        private System.Windows.Forms.DateTimePicker dtpCustomDate;
        private System.Windows.Forms.ComboBox comboPreviewType;
        private System.Windows.Forms.Label labelRange;
        private System.Windows.Forms.Label labelDate;

        /// <summary>
        /// Built once in the constructor at the header's height and reused for every header
        /// background paint.
        /// </summary>
        private LinearGradientBrush _HeaderGradient;


        /// <summary>
        /// Raised after the range combo or the custom date changes; subscribers are expected to
        /// call GetHistoryRange and reload.
        /// </summary>
        public event EventHandler HistoryViewParamsChanged;

        private void OnHistoryViewParamsChanged()
        {
            // With no subscribers the delegate is null, which happens while the constructor sets
            // the initial combo index.
            if (HistoryViewParamsChanged != null)
                HistoryViewParamsChanged(this, EventArgs.Empty);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Adds eight columns keyed by the S_KEY constants, with Size, On Disk and Ratio
        /// right-aligned. It keys three images in the image list at positions 0 to 2, which
        /// GetImageIndexFor relies on. Redraw is turned off while the columns are set up.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            TenTec.Windows.iGridLib.iGColPattern iGridColPattern1 = new TenTec.Windows.iGridLib.iGColPattern();
            TenTec.Windows.iGridLib.iGColPattern iGridColPattern2 = new TenTec.Windows.iGridLib.iGColPattern();
            TenTec.Windows.iGridLib.iGColPattern iGridColPattern4 = new TenTec.Windows.iGridLib.iGColPattern();
            TenTec.Windows.iGridLib.iGColPattern iGridColPattern5 = new TenTec.Windows.iGridLib.iGColPattern();
            TenTec.Windows.iGridLib.iGColPattern iGridColPattern7 = new TenTec.Windows.iGridLib.iGColPattern();
            TenTec.Windows.iGridLib.iGColPattern iGridColPattern8 = new TenTec.Windows.iGridLib.iGColPattern();
            TenTec.Windows.iGridLib.iGColPattern iGridColPattern9 = new TenTec.Windows.iGridLib.iGColPattern();
            TenTec.Windows.iGridLib.iGColPattern iGridColPattern10 = new TenTec.Windows.iGridLib.iGColPattern();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RevisionHistoryControl));
            this.historyGridCol0CellStyle = new TenTec.Windows.iGridLib.iGCellStyle(true);
            this.historyGridCol0ColHdrStyle = new TenTec.Windows.iGridLib.iGColHdrStyle(true);
            this.historyGridCol1CellStyle = new TenTec.Windows.iGridLib.iGCellStyle(true);
            this.historyGridCol1ColHdrStyle = new TenTec.Windows.iGridLib.iGColHdrStyle(true);
            this.historyGridCol3CellStyle = new TenTec.Windows.iGridLib.iGCellStyle(true);
            this.historyGridCol3ColHdrStyle = new TenTec.Windows.iGridLib.iGColHdrStyle(true);
            this.historyGridCol4CellStyle = new TenTec.Windows.iGridLib.iGCellStyle(true);
            this.historyGridCol4ColHdrStyle = new TenTec.Windows.iGridLib.iGColHdrStyle(true);
            this.historyGridCol6CellStyle = new TenTec.Windows.iGridLib.iGCellStyle(true);
            this.historyGridCol6ColHdrStyle = new TenTec.Windows.iGridLib.iGColHdrStyle(true);
            this.historyGridCol7CellStyle = new TenTec.Windows.iGridLib.iGCellStyle(true);
            this.historyGridCol7ColHdrStyle = new TenTec.Windows.iGridLib.iGColHdrStyle(true);
            this.historyGridCol8CellStyle = new TenTec.Windows.iGridLib.iGCellStyle(true);
            this.historyGridCol8ColHdrStyle = new TenTec.Windows.iGridLib.iGColHdrStyle(true);
            this.historyGridCol9CellStyle = new TenTec.Windows.iGridLib.iGCellStyle(true);
            this.historyGridCol9ColHdrStyle = new TenTec.Windows.iGridLib.iGColHdrStyle(true);
            this.historyGrid = new TenTec.Windows.iGridLib.iGrid("IGRID_LICENSE_KEY_PLACEHOLDER");
            this.imageList = new System.Windows.Forms.ImageList(this.components);
            this.dtpCustomDate = new System.Windows.Forms.DateTimePicker();
            this.comboPreviewType = new System.Windows.Forms.ComboBox();
            this.labelRange = new System.Windows.Forms.Label();
            this.labelDate = new System.Windows.Forms.Label();

            this.SuspendLayout();
            // 
            // historyGridCol6CellStyle
            // 
            this.historyGridCol6CellStyle.TextAlign = TenTec.Windows.iGridLib.iGContentAlignment.MiddleRight;
            // 
            // historyGridCol7CellStyle
            // 
            this.historyGridCol7CellStyle.TextAlign = TenTec.Windows.iGridLib.iGContentAlignment.MiddleRight;
            // 
            // historyGridCol8CellStyle
            // 
            this.historyGridCol8CellStyle.TextAlign = TenTec.Windows.iGridLib.iGContentAlignment.MiddleRight;
            // 
            // historyGrid
            // 
            this.historyGrid.Redraw = false;
            this.historyGrid.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right);
            this.historyGrid.AutoResizeCols = true;
            this.historyGrid.BorderStyle = TenTec.Windows.iGridLib.iGBorderStyle.Flat;
            iGridColPattern1.CellStyle = this.historyGridCol0CellStyle;
            iGridColPattern1.ColHdrStyle = this.historyGridCol0ColHdrStyle;
            iGridColPattern1.Key = S_KEY_STATUS_COL;
            iGridColPattern1.Text = S_KEY_STATUS_COL;
            iGridColPattern1.Width = 53;
            iGridColPattern2.CellStyle = this.historyGridCol1CellStyle;
            iGridColPattern2.ColHdrStyle = this.historyGridCol1ColHdrStyle;
            iGridColPattern2.Key = S_KEY_TYPE_COL;
            iGridColPattern2.Text = "Backup Type";
            iGridColPattern2.Width = 59;
            iGridColPattern4.CellStyle = this.historyGridCol3CellStyle;
            iGridColPattern4.ColHdrStyle = this.historyGridCol3ColHdrStyle;
            iGridColPattern4.Key = S_KEY_DATABASE_COL;
            iGridColPattern4.Text = S_KEY_DATABASE_COL;
            iGridColPattern4.Width = 109;
            iGridColPattern5.CellStyle = this.historyGridCol4CellStyle;
            iGridColPattern5.ColHdrStyle = this.historyGridCol4ColHdrStyle;
            iGridColPattern5.Key = S_KEY_DATE_COL;
            iGridColPattern5.Text = S_KEY_DATE_COL;
            iGridColPattern5.Width = 109;
            iGridColPattern7.CellStyle = this.historyGridCol6CellStyle;
            iGridColPattern7.ColHdrStyle = this.historyGridCol6ColHdrStyle;
            iGridColPattern7.Key = S_KEY_SIZE_COL;
            iGridColPattern7.Text = S_KEY_SIZE_COL;
            iGridColPattern7.Width = 54;
            iGridColPattern8.CellStyle = this.historyGridCol7CellStyle;
            iGridColPattern8.ColHdrStyle = this.historyGridCol7ColHdrStyle;
            iGridColPattern8.Key = S_KEY_ONDISK_COL;
            iGridColPattern8.Text = "On Disk";
            iGridColPattern8.Width = 52;
            iGridColPattern9.CellStyle = this.historyGridCol8CellStyle;
            iGridColPattern9.ColHdrStyle = this.historyGridCol8ColHdrStyle;
            iGridColPattern9.Key = S_KEY_RATIO_COL;
            iGridColPattern9.Text = S_KEY_RATIO_COL;
            iGridColPattern9.Width = 32;
            iGridColPattern10.CellStyle = this.historyGridCol9CellStyle;
            iGridColPattern10.ColHdrStyle = this.historyGridCol9ColHdrStyle;
            iGridColPattern10.Key = S_KEY_UPLOAD_COL;
            iGridColPattern10.Text = S_KEY_UPLOAD_COL;
            iGridColPattern10.Width = 50;

            this.historyGrid.Cols.AddRange(new TenTec.Windows.iGridLib.iGColPattern[] {iGridColPattern1,            iGridColPattern2,            iGridColPattern4,            iGridColPattern5,            iGridColPattern7,            iGridColPattern8,            iGridColPattern9,            iGridColPattern10});
          
          
          
            this.historyGrid.DefaultRow.Height = 18;
            this.historyGrid.Header.Height = 20;
            this.historyGrid.Header.HotTracking = false;
            
            this.historyGrid.ImageList = this.imageList;
            
            
            this.historyGrid.Location = new System.Drawing.Point(0, 26);
            this.historyGrid.Name = "historyGrid";
           
           
            
            this.historyGrid.Size = new System.Drawing.Size(518, 272);
            this.historyGrid.TabIndex = 0;
            this.historyGrid.Redraw = true;
            // 
            // imageList
            // 
            this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
            this.imageList.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList.Images.SetKeyName(0, "bullet_green_4618.png");
            this.imageList.Images.SetKeyName(1, "bullet_orange_3862.png");
            this.imageList.Images.SetKeyName(2, "bullet_red_7445.png");
            // 
            // dtpCustomDate
            // 
            this.dtpCustomDate.Location = new System.Drawing.Point(265, 3);
            this.dtpCustomDate.Name = "dtpCustomDate";
            this.dtpCustomDate.Size = new System.Drawing.Size(200, 21);
            this.dtpCustomDate.TabIndex = 3;
            // 
            // comboPreviewType
            // 
            this.comboPreviewType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboPreviewType.FormattingEnabled = true;
            this.comboPreviewType.Location = new System.Drawing.Point(80, 3);
            this.comboPreviewType.Name = "comboPreviewType";
            this.comboPreviewType.Size = new System.Drawing.Size(134, 21);
            this.comboPreviewType.TabIndex = 4;
            // 
            // labelRange
            // 
            this.labelRange.AutoSize = true;
            this.labelRange.Location = new System.Drawing.Point(10, 6);
            this.labelRange.Name = "labelRange";
            this.labelRange.Size = new System.Drawing.Size(64, 13);
            this.labelRange.TabIndex = 5;
            this.labelRange.Text = "Date Range";
            // 
            // labelDate
            // 
            this.labelDate.AutoSize = true;
            this.labelDate.Location = new System.Drawing.Point(229, 6);
            this.labelDate.Name = "labelDate";
            this.labelDate.Size = new System.Drawing.Size(30, 13);
            this.labelDate.TabIndex = 6;
            this.labelDate.Text = S_KEY_DATE_COL;
            // 
            // RevisionHistoryControl
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.BackColor = System.Drawing.SystemColors.ScrollBar;
            this.Controls.Add(this.labelDate);
            this.Controls.Add(this.labelRange);
            this.Controls.Add(this.comboPreviewType);
            this.Controls.Add(this.dtpCustomDate);
            this.Controls.Add(this.historyGrid);
            this.DoubleBuffered = true;
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.MinimumSize = new System.Drawing.Size(0, 100);
            this.Name = "RevisionHistoryControl";
            this.Size = new System.Drawing.Size(518, 297);
            this.ResumeLayout(false);
            this.PerformLayout();            
        }

        public RevisionHistoryControl()            
        {
            InitializeComponent();

            historyGrid.AutoWidthColMode = iGAutoWidthColMode.ColHeader;
            historyGrid.AutoResizeCols = true;
            // The gradient is vertical, so only the rectangle's height (the header height, 20)
            // shapes the colours; the 10-pixel width has no effect.
            _HeaderGradient = new LinearGradientBrush(new Rectangle(0, 0, 10, historyGrid.Header.Height), UiStyle.CustomColor.DashBordHeaderBeginColor, UiStyle.CustomColor.DashBordHeaderEndColor, LinearGradientMode.Vertical);
            historyGrid.RowMode = true;
            foreach (iGCol ctrlCol in historyGrid.Cols)
            {
                ctrlCol.CellStyle.ReadOnly = iGBool.False;
                // This flag makes the grid raise CustomDrawColHdrBackground, which paints each
                // header with _HeaderGradient.
                ctrlCol.ColHdrStyle.CustomDrawFlags = iGCustomDrawFlags.Background;
            }

            // Handlers must be linked before SelectedIndex is set below, so that the selection
            // change runs comboPreviewType_SelectedIndexChanged and hides the date controls.
            LinkHandlers();

            historyGrid.DoAutoResizeCols();

            comboPreviewType.Items.Add(EnumConverter.HistoryRangeTypeToString(HistoryRangeType.LastDay));
            comboPreviewType.Items.Add(EnumConverter.HistoryRangeTypeToString(HistoryRangeType.LastWeek));
            comboPreviewType.Items.Add(EnumConverter.HistoryRangeTypeToString(HistoryRangeType.Full));
            comboPreviewType.Items.Add(EnumConverter.HistoryRangeTypeToString(HistoryRangeType.Custom));
            // Index 2 maps to Full in PreviewTypes, so the label and picker for a custom date
            // start hidden.
            comboPreviewType.SelectedIndex = 2;

            // The minimum width is capped at 100 after auto-resize: a width of 150 gives a minimum
            // of 100, and a width of 80 keeps 80.
            historyGrid.Cols[S_KEY_DATABASE_COL].MinWidth = Math.Min(historyGrid.Cols[S_KEY_DATABASE_COL].Width, 100);
            historyGrid.Cols[S_KEY_DATE_COL].MinWidth = Math.Min(historyGrid.Cols[S_KEY_DATE_COL].Width, 100);
        }

        private void LinkHandlers()
        {
            historyGrid.DynamicForeColor += new iGDynamicColorEventHandler(historyGrid_DynamicForeColor);
            historyGrid.CustomDrawColHdrBackground += new iGCustomDrawColHdrEventHandler(historyGrid_CustomDrawColHdrBackground);
            comboPreviewType.SelectedIndexChanged += new EventHandler(comboPreviewType_SelectedIndexChanged);
            dtpCustomDate.ValueChanged += new EventHandler(dtpCustomDate_ValueChanged);
        }

        internal void historyGrid_CustomDrawColHdrBackground(object sender, iGCustomDrawColHdrEventArgs e)
        {
            e.Graphics.FillRectangle(_HeaderGradient, e.Bounds);
        }

        void comboPreviewType_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The combo items must stay in the order of PreviewTypes, as added in the constructor.
            HistoryRangeType range = PreviewTypes[comboPreviewType.SelectedIndex];
            // The date label and picker are shown only for the Custom range; the other ranges
            // ignore the picked date in the UI.
            labelDate.Visible = range == HistoryRangeType.Custom;
            dtpCustomDate.Visible = range == HistoryRangeType.Custom;

            OnHistoryViewParamsChanged();
        }
        void dtpCustomDate_ValueChanged(object sender, EventArgs e)
        {
            OnHistoryViewParamsChanged();
        }

        void historyGrid_DynamicForeColor(object sender, iGDynamicColorEventArgs e)
        {
            // Rows past the end of the grid, or rows without a LocalRevisionInfo tag, keep the
            // default colour.
            if (historyGrid.Rows.Count <= e.RowIndex)
                return;

            LocalRevisionInfo revision = historyGrid.Rows[e.RowIndex].Tag as LocalRevisionInfo;
            if (revision == null)
                return;

            // This uses the same test as the "Fail" and "Warning" statuses, so those rows are
            // drawn in red, while "In progress" and "Success" rows are not.
            if (revision.BackupStatus == BackupStatus.Failed ||
                (revision.HasRev2Loc && (revision.UploadStatus == UploadStatus.Failed || revision.UploadStatus == UploadStatus.Incomplete))
            )
                e.Color = Color.Red;
        }
        #region ViewHistory

        /// <summary>
        /// A null array leaves the grid unchanged, and an empty array clears it. The scroll
        /// position and the current record's Guid are captured before Rows.Clear, because clearing
        /// drops the current cell.
        /// </summary>
        internal void ViewHistory(LocalRevisionInfo[] localRevisionInfo)
        {
            if (localRevisionInfo == null)
                return;

            int vScrollBarValue = historyGrid.VScrollBar.Value;
            Guid selGuid; int selCellColIndex; LocalRevisionInfo revision;

            if (historyGrid.CurCell == null)
            {
                selGuid = Guid.Empty;
                selCellColIndex = -1;
            }
            else
            {
                revision = historyGrid.CurRow.Tag as LocalRevisionInfo;
                selGuid = revision != null ? revision.Guid : Guid.Empty;
                selCellColIndex = historyGrid.CurCell.ColIndex;
            }

            historyGrid.Redraw = false;

            historyGrid.Rows.Clear();

            foreach (LocalRevisionInfo revInfo in localRevisionInfo)
                AddRow(revInfo);

            // The scroll value is restored before sorting, so it brings back the same offset, not
            // the same record.
            historyGrid.VScrollBar.Value = vScrollBarValue;

            historyGrid.Sort();
            // The column index only marks that a cell was current; the selection is restored by
            // matching Guid on the row, and the column is not set.
            if (selGuid != Guid.Empty && selCellColIndex > -1)
            {
                foreach (iGRow row in historyGrid.Rows)
                {
                    revision = row.Tag as LocalRevisionInfo;
                    if (revision != null && revision.Guid == selGuid)
                    {
                        historyGrid.CurRow = row;
                        break;
                    }
                }
            }
            // When nothing was selected, or the record is gone, the first row in sorted order
            // becomes current.
            if (historyGrid.CurRow == null && historyGrid.Rows.Count > 0)
            {
                historyGrid.CurRow = historyGrid.Rows[0];
            }
            historyGrid.Redraw = true;
        }

        /// <summary>
        /// Raises no event; the range settings stay as they are.
        /// </summary>
        internal void ClearHistory()
        {
            historyGrid.Rows.Clear();
        }

        private void AddRow(LocalRevisionInfo revision)
        {
            // The Type cell is always "Full". The record is stored in Tag last, and ViewHistory
            // and historyGrid_DynamicForeColor read it back from there.
            iGRow row = historyGrid.Rows.Add();

            row.Cells[S_KEY_STATUS_COL].Value = GetStatusTextFor(revision);
            row.Cells[S_KEY_STATUS_COL].ImageIndex = GetImageIndexFor(revision);

            row.Cells[S_KEY_TYPE_COL].Value = "Full";
            row.Cells[S_KEY_DATABASE_COL].Value = revision.Database;
            row.Cells[S_KEY_DATE_COL].Value = DataFormater.GetFormatDate(revision.StartCreateTS.Local);

            row.Cells[S_KEY_SIZE_COL].Value = DataFormater.GetFormatSize(revision.BackupSize);
            row.Cells[S_KEY_ONDISK_COL].Value = DataFormater.GetFormatSize(revision.RevisionSize);
            row.Cells[S_KEY_RATIO_COL].Value = DataFormater.GetFormatRatio(revision.RevisionSize, revision.BackupSize);
            row.Cells[S_KEY_UPLOAD_COL].Value = EnumConvertor.UploadStatusToString(revision);

            row.Tag = revision;
        }

        /// <summary>
        /// Checks run in order, so an in-progress backup whose upload failed shows "In progress"
        /// rather than "Warning". Failed uploads count only when HasRev2Loc is true.
        /// </summary>
        private string GetStatusTextFor(LocalRevisionInfo revision)
        {
            if (revision.BackupStatus == BackupStatus.Failed)
                return "Fail";

            if (revision.BackupStatus == BackupStatus.InProgress)
                return "In progress";

            if (revision.HasRev2Loc && (revision.UploadStatus == UploadStatus.Failed || revision.UploadStatus == UploadStatus.Incomplete))
                    return "Warning";

            return "Success";
        }

        /// <summary>
        /// Returns 2 for a failed backup, 1 for an upload problem and 0 otherwise, by position in
        /// imageList. Unlike the status text, an in-progress backup gets 0.
        /// </summary>
        private int GetImageIndexFor(LocalRevisionInfo revision)
        {
            if (revision.BackupStatus == BackupStatus.Failed)
                return 2;

            if (revision.HasRev2Loc && (revision.UploadStatus == UploadStatus.Failed || revision.UploadStatus == UploadStatus.Incomplete))
                    return 1;

            return 0;
        }

        #endregion

        /// <summary>
        /// The type comes from the combo position through PreviewTypes. LocalDate is always the
        /// picker's value, even when the range is not Custom.
        /// </summary>
        public HistoryRange GetHistoryRange()
        {
            return new HistoryRange() { Type = PreviewTypes[comboPreviewType.SelectedIndex], LocalDate = dtpCustomDate.Value };
        }
    }
}

using TalreRix.GuiTool.UserControls.General;

namespace TalreRix.GuiTool.UserControls.MA
{
    partial class PanelManagerControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.panelParent = new TalreRix.GuiTool.UserControls.General.PanelEx();
            this.tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.panelSummary = new TalreRix.GuiTool.UserControls.General.PanelEx2();
            this.panelBarSummary = new TalreRix.GuiTool.UserControls.General.PanelWithBorder();
            this.toolStripSummary = new System.Windows.Forms.ToolStrip();
            this.linkEventViewer = new System.Windows.Forms.ToolStripLabel();
            this.linkSummarySettings = new System.Windows.Forms.ToolStripLabel();
            this.summaryInfo = new TalreRix.GuiTool.UserControls.MA.SummaryInfoControl();
            this.panelSchedule = new TalreRix.GuiTool.UserControls.General.PanelEx2();
            this.panelBarSchedule = new TalreRix.GuiTool.UserControls.General.PanelWithBorder();
            this.toolStripSchedule = new System.Windows.Forms.ToolStrip();
            this.linkSchedule = new System.Windows.Forms.ToolStripLabel();
            this.linkOpenBackupFolder = new System.Windows.Forms.ToolStripLabel();
            this.scheduleInfo = new TalreRix.GuiTool.UserControls.MA.ScheduleInfoControl();
            this.panelHistory = new TalreRix.GuiTool.UserControls.General.PanelEx2();
            this.panelBarHistory = new TalreRix.GuiTool.UserControls.General.PanelWithBorder();
            this.toolStripHistory = new System.Windows.Forms.ToolStrip();
            this.linkDetails = new System.Windows.Forms.ToolStripLabel();
            this.linkOpenFolder = new System.Windows.Forms.ToolStripLabel();
            this.linkHistorySetting = new System.Windows.Forms.ToolStripLabel();
            this.HistoryControl = new TalreRix.GuiTool.UserControls.RevisionHistoryControl();
            this.panelInformer = new System.Windows.Forms.Panel();
            this.linkActivate = new System.Windows.Forms.LinkLabel();
            this.panelParent.SuspendLayout();
            this.tableLayoutPanel.SuspendLayout();
            this.panelSummary.SuspendLayout();
            this.panelBarSummary.SuspendLayout();
            this.toolStripSummary.SuspendLayout();
            this.panelSchedule.SuspendLayout();
            this.panelBarSchedule.SuspendLayout();
            this.toolStripSchedule.SuspendLayout();
            this.panelHistory.SuspendLayout();
            this.panelBarHistory.SuspendLayout();
            this.toolStripHistory.SuspendLayout();
            this.panelInformer.SuspendLayout();
            this.SuspendLayout();
            // 
            // panelParent
            // 
            this.panelParent.AutoSize = true;
            this.panelParent.BackColor = System.Drawing.SystemColors.Control;
            this.panelParent.BorderColor = System.Drawing.SystemColors.ControlDarkDark;
            this.panelParent.BorderWidth = 1;
            this.panelParent.Collapsed = false;
            this.panelParent.Controls.Add(this.tableLayoutPanel);
            this.panelParent.Controls.Add(this.panelInformer);
            this.panelParent.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelParent.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.panelParent.HeaderBeginColor = System.Drawing.SystemColors.Control;
            this.panelParent.HeaderEndColor = System.Drawing.SystemColors.ControlDark;
            this.panelParent.HeaderForeColor = System.Drawing.SystemColors.WindowText;
            this.panelParent.HeaderHeight = 25;
            this.panelParent.HeaderText = "<Server>";
            this.panelParent.HeaderText2 = "";
            this.panelParent.Icon = null;
            this.panelParent.IconTransparentColor = System.Drawing.Color.White;
            this.panelParent.Location = new System.Drawing.Point(0, 0);
            this.panelParent.Name = "panelParent";
            this.panelParent.Padding = new System.Windows.Forms.Padding(1, 26, 1, 2);
            this.panelParent.ShowButton = true;
            this.panelParent.Size = new System.Drawing.Size(748, 819);
            this.panelParent.TabIndex = 1;
            // 
            // tableLayoutPanel
            // 
            this.tableLayoutPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tableLayoutPanel.AutoSize = true;
            this.tableLayoutPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel.ColumnCount = 1;
            this.tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel.Controls.Add(this.panelSummary, 0, 0);
            this.tableLayoutPanel.Controls.Add(this.panelSchedule, 0, 1);
            this.tableLayoutPanel.Controls.Add(this.panelHistory, 0, 2);
            this.tableLayoutPanel.Location = new System.Drawing.Point(10, 35);
            this.tableLayoutPanel.Name = "tableLayoutPanel";
            this.tableLayoutPanel.RowCount = 3;
            this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel.Size = new System.Drawing.Size(728, 770);
            this.tableLayoutPanel.TabIndex = 1;
            // 
            // panelSummary
            // 
            this.panelSummary.Collapsed = false;
            this.panelSummary.CollapsedHeight = 25;
            this.panelSummary.Controls.Add(this.panelBarSummary);
            this.panelSummary.Controls.Add(this.summaryInfo);
            this.panelSummary.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelSummary.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.panelSummary.Location = new System.Drawing.Point(3, 3);
            this.panelSummary.Name = "panelSummary";
            this.panelSummary.Size = new System.Drawing.Size(722, 267);
            this.panelSummary.SubTitle = "";
            this.panelSummary.TabIndex = 0;
            this.panelSummary.Title = "Summary:";
            // 
            // panelBarSummary
            // 
            this.panelBarSummary.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.panelBarSummary.AutoSize = true;
            this.panelBarSummary.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(247)))), ((int)(((byte)(247)))), ((int)(((byte)(247)))));
            this.panelBarSummary.Controls.Add(this.toolStripSummary);
            this.panelBarSummary.Location = new System.Drawing.Point(552, 0);
            this.panelBarSummary.Name = "panelBarSummary";
            this.panelBarSummary.Padding = new System.Windows.Forms.Padding(1);
            this.panelBarSummary.Size = new System.Drawing.Size(170, 43);
            this.panelBarSummary.TabIndex = 2;
            // 
            // toolStripSummary
            // 
            this.toolStripSummary.AllowMerge = false;
            this.toolStripSummary.AutoSize = false;
            this.toolStripSummary.CanOverflow = false;
            this.toolStripSummary.Dock = System.Windows.Forms.DockStyle.Fill;
            this.toolStripSummary.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStripSummary.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.linkEventViewer,
            this.linkSummarySettings});
            this.toolStripSummary.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.Table;
            this.toolStripSummary.Location = new System.Drawing.Point(1, 1);
            this.toolStripSummary.Name = "toolStripSummary";
            this.toolStripSummary.Padding = new System.Windows.Forms.Padding(3, 3, 1, 0);
            this.toolStripSummary.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.toolStripSummary.Size = new System.Drawing.Size(168, 41);
            this.toolStripSummary.TabIndex = 0;
            this.toolStripSummary.Text = "toolStrip1";
            // 
            // linkEventViewer
            // 
            this.linkEventViewer.IsLink = true;
            this.linkEventViewer.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
            this.linkEventViewer.Name = "linkEventViewer";
            this.linkEventViewer.Size = new System.Drawing.Size(118, 15);
            this.linkEventViewer.Text = "Go To Event Viewer...";
            // 
            // linkSummarySettings
            // 
            this.linkSummarySettings.Enabled = false;
            this.linkSummarySettings.IsLink = true;
            this.linkSummarySettings.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
            this.linkSummarySettings.Name = "linkSummarySettings";
            this.linkSummarySettings.Size = new System.Drawing.Size(58, 15);
            this.linkSummarySettings.Text = "Settings...";
            // 
            // summaryInfo
            // 
            this.summaryInfo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.summaryInfo.BackColor = System.Drawing.SystemColors.Window;
            this.summaryInfo.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.summaryInfo.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.summaryInfo.Location = new System.Drawing.Point(10, 30);
            this.summaryInfo.Name = "summaryInfo";
            this.summaryInfo.Size = new System.Drawing.Size(517, 210);
            this.summaryInfo.TabIndex = 3;
            // 
            // panelSchedule
            // 
            this.panelSchedule.Collapsed = false;
            this.panelSchedule.CollapsedHeight = 25;
            this.panelSchedule.Controls.Add(this.panelBarSchedule);
            this.panelSchedule.Controls.Add(this.scheduleInfo);
            this.panelSchedule.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelSchedule.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.panelSchedule.Location = new System.Drawing.Point(3, 276);
            this.panelSchedule.Name = "panelSchedule";
            this.panelSchedule.Size = new System.Drawing.Size(722, 165);
            this.panelSchedule.SubTitle = "";
            this.panelSchedule.TabIndex = 1;
            this.panelSchedule.Title = "Schedule:";
            // 
            // panelBarSchedule
            // 
            this.panelBarSchedule.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.panelBarSchedule.AutoSize = true;
            this.panelBarSchedule.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(247)))), ((int)(((byte)(247)))), ((int)(((byte)(247)))));
            this.panelBarSchedule.Controls.Add(this.toolStripSchedule);
            this.panelBarSchedule.Location = new System.Drawing.Point(552, 0);
            this.panelBarSchedule.Name = "panelBarSchedule";
            this.panelBarSchedule.Padding = new System.Windows.Forms.Padding(1);
            this.panelBarSchedule.Size = new System.Drawing.Size(170, 43);
            this.panelBarSchedule.TabIndex = 1;
            // 
            // toolStripSchedule
            // 
            this.toolStripSchedule.AllowMerge = false;
            this.toolStripSchedule.AutoSize = false;
            this.toolStripSchedule.CanOverflow = false;
            this.toolStripSchedule.Dock = System.Windows.Forms.DockStyle.Fill;
            this.toolStripSchedule.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStripSchedule.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.linkSchedule,
            this.linkOpenBackupFolder});
            this.toolStripSchedule.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.Table;
            this.toolStripSchedule.Location = new System.Drawing.Point(1, 1);
            this.toolStripSchedule.Name = "toolStripSchedule";
            this.toolStripSchedule.Padding = new System.Windows.Forms.Padding(3, 3, 1, 0);
            this.toolStripSchedule.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.toolStripSchedule.Size = new System.Drawing.Size(168, 41);
            this.toolStripSchedule.TabIndex = 0;
            this.toolStripSchedule.Text = "toolStrip1";
            // 
            // linkSchedule
            // 
            this.linkSchedule.IsLink = true;
            this.linkSchedule.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
            this.linkSchedule.Name = "linkSchedule";
            this.linkSchedule.Size = new System.Drawing.Size(106, 15);
            this.linkSchedule.Text = "Backup Schedule...";
            // 
            // linkOpenBackupFolder
            // 
            this.linkOpenBackupFolder.IsLink = true;
            this.linkOpenBackupFolder.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
            this.linkOpenBackupFolder.Name = "linkOpenBackupFolder";
            this.linkOpenBackupFolder.Size = new System.Drawing.Size(72, 15);
            this.linkOpenBackupFolder.Text = "Open Folder";
            // 
            // scheduleInfo
            // 
            this.scheduleInfo.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.scheduleInfo.BackColor = System.Drawing.SystemColors.Window;
            this.scheduleInfo.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.scheduleInfo.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.scheduleInfo.Location = new System.Drawing.Point(10, 30);
            this.scheduleInfo.Name = "scheduleInfo";
            this.scheduleInfo.Size = new System.Drawing.Size(517, 110);
            this.scheduleInfo.TabIndex = 5;
            // 
            // panelHistory
            // 
            this.panelHistory.Collapsed = false;
            this.panelHistory.CollapsedHeight = 25;
            this.panelHistory.Controls.Add(this.panelBarHistory);
            this.panelHistory.Controls.Add(this.HistoryControl);
            this.panelHistory.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelHistory.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.panelHistory.Location = new System.Drawing.Point(3, 447);
            this.panelHistory.Name = "panelHistory";
            this.panelHistory.Size = new System.Drawing.Size(722, 320);
            this.panelHistory.SubTitle = "";
            this.panelHistory.TabIndex = 2;
            this.panelHistory.Title = "Recent History:";
            // 
            // panelBarHistory
            // 
            this.panelBarHistory.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.panelBarHistory.AutoSize = true;
            this.panelBarHistory.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(247)))), ((int)(((byte)(247)))), ((int)(((byte)(247)))));
            this.panelBarHistory.Controls.Add(this.toolStripHistory);
            this.panelBarHistory.Location = new System.Drawing.Point(552, 0);
            this.panelBarHistory.Name = "panelBarHistory";
            this.panelBarHistory.Padding = new System.Windows.Forms.Padding(1);
            this.panelBarHistory.Size = new System.Drawing.Size(170, 61);
            this.panelBarHistory.TabIndex = 2;
            // 
            // toolStripHistory
            // 
            this.toolStripHistory.AllowMerge = false;
            this.toolStripHistory.AutoSize = false;
            this.toolStripHistory.CanOverflow = false;
            this.toolStripHistory.Dock = System.Windows.Forms.DockStyle.Fill;
            this.toolStripHistory.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStripHistory.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.linkDetails,
            this.linkOpenFolder,
            this.linkHistorySetting});
            this.toolStripHistory.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.Table;
            this.toolStripHistory.Location = new System.Drawing.Point(1, 1);
            this.toolStripHistory.Name = "toolStripHistory";
            this.toolStripHistory.Padding = new System.Windows.Forms.Padding(3, 3, 1, 0);
            this.toolStripHistory.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.toolStripHistory.Size = new System.Drawing.Size(168, 59);
            this.toolStripHistory.TabIndex = 0;
            this.toolStripHistory.Text = "toolStrip1";
            // 
            // linkDetails
            // 
            this.linkDetails.IsLink = true;
            this.linkDetails.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
            this.linkDetails.Name = "linkDetails";
            this.linkDetails.Size = new System.Drawing.Size(51, 15);
            this.linkDetails.Text = "Details...";
            // 
            // linkOpenFolder
            // 
            this.linkOpenFolder.IsLink = true;
            this.linkOpenFolder.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
            this.linkOpenFolder.Name = "linkOpenFolder";
            this.linkOpenFolder.Size = new System.Drawing.Size(72, 15);
            this.linkOpenFolder.Text = "Open Folder";
            // 
            // linkHistorySetting
            // 
            this.linkHistorySetting.Enabled = false;
            this.linkHistorySetting.IsLink = true;
            this.linkHistorySetting.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
            this.linkHistorySetting.Name = "linkHistorySetting";
            this.linkHistorySetting.Size = new System.Drawing.Size(58, 15);
            this.linkHistorySetting.Text = "Settings...";
            // 
            // HistoryControl
            // 
            this.HistoryControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.HistoryControl.BackColor = System.Drawing.SystemColors.ScrollBar;
            this.HistoryControl.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.HistoryControl.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.HistoryControl.Location = new System.Drawing.Point(10, 30);
            this.HistoryControl.MinimumSize = new System.Drawing.Size(0, 100);
            this.HistoryControl.Name = "HistoryControl";
            this.HistoryControl.Size = new System.Drawing.Size(517, 264);
            this.HistoryControl.TabIndex = 1;
            // 
            // panelInformer
            // 
            this.panelInformer.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panelInformer.Controls.Add(this.linkActivate);
            this.panelInformer.Location = new System.Drawing.Point(10, 29);
            this.panelInformer.MinimumSize = new System.Drawing.Size(0, 100);
            this.panelInformer.Name = "panelInformer";
            this.panelInformer.Size = new System.Drawing.Size(725, 100);
            this.panelInformer.TabIndex = 3;
            // 
            // linkActivate
            // 
            this.linkActivate.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.linkActivate.LinkArea = new System.Windows.Forms.LinkArea(158, 12);
            this.linkActivate.Location = new System.Drawing.Point(0, 10);
            this.linkActivate.Name = "linkActivate";
            this.linkActivate.Size = new System.Drawing.Size(721, 40);
            this.linkActivate.TabIndex = 3;
            this.linkActivate.TabStop = true;
            this.linkActivate.Text = "To start using the program you must activate it. Activation is free and takes less than a minute. Without activation only the Restore feature is available.   Activate now";
            this.linkActivate.UseCompatibleTextRendering = true;
            // 
            // PanelManagerControl
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.AutoSize = true;
            this.Controls.Add(this.panelParent);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.Name = "PanelManagerControl";
            this.Size = new System.Drawing.Size(748, 819);
            this.panelParent.ResumeLayout(false);
            this.panelParent.PerformLayout();
            this.tableLayoutPanel.ResumeLayout(false);
            this.panelSummary.ResumeLayout(false);
            this.panelSummary.PerformLayout();
            this.panelBarSummary.ResumeLayout(false);
            this.toolStripSummary.ResumeLayout(false);
            this.toolStripSummary.PerformLayout();
            this.panelSchedule.ResumeLayout(false);
            this.panelSchedule.PerformLayout();
            this.panelBarSchedule.ResumeLayout(false);
            this.toolStripSchedule.ResumeLayout(false);
            this.toolStripSchedule.PerformLayout();
            this.panelHistory.ResumeLayout(false);
            this.panelHistory.PerformLayout();
            this.panelBarHistory.ResumeLayout(false);
            this.toolStripHistory.ResumeLayout(false);
            this.toolStripHistory.PerformLayout();
            this.panelInformer.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private PanelEx panelParent;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel;
        private PanelEx2 panelSummary;
        private PanelEx2 panelSchedule;
        private PanelEx2 panelHistory;
        internal RevisionHistoryControl HistoryControl;
        private PanelWithBorder panelBarSchedule;
        private System.Windows.Forms.ToolStrip toolStripSchedule;
        internal System.Windows.Forms.ToolStripLabel linkSchedule;
        private PanelWithBorder panelBarHistory;
        private System.Windows.Forms.ToolStrip toolStripHistory;
        internal System.Windows.Forms.ToolStripLabel linkDetails;
        internal System.Windows.Forms.ToolStripLabel linkOpenFolder;
        internal System.Windows.Forms.ToolStripLabel linkHistorySetting;
        private PanelWithBorder panelBarSummary;
        private System.Windows.Forms.ToolStrip toolStripSummary;
        internal System.Windows.Forms.ToolStripLabel linkEventViewer;
        internal System.Windows.Forms.ToolStripLabel linkSummarySettings;
        private SummaryInfoControl summaryInfo;
        private ScheduleInfoControl scheduleInfo;
        private System.Windows.Forms.ToolStripLabel linkOpenBackupFolder;
        private System.Windows.Forms.Panel panelInformer;
        internal System.Windows.Forms.LinkLabel linkActivate;
    }
}

namespace TalreRix.GuiTool.UserControls
{
    partial class MainArea
    {
        private System.ComponentModel.IContainer components = null;

        #region Component Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainArea));
            this.splitterVertical = new System.Windows.Forms.Splitter();
            this.panelDashBords = new TalreRix.GuiTool.UserControls.General.PanelEx();
            this.panelContainer = new System.Windows.Forms.Panel();
            this.panelMain = new System.Windows.Forms.Panel();
            this.PM = new TalreRix.GuiTool.UserControls.MA.PanelManagerControl();
            this.panelBottom = new TalreRix.GuiTool.UserControls.General.PanelWithBorder();
            this.labelLastRefresh = new System.Windows.Forms.Label();
            this.mainAreaHeader = new MainAreaHeader();
            this.panelInstances = new TalreRix.GuiTool.UserControls.General.PanelEx();
            this.instancesControl = new InstancesControl();
            this.panelDashBords.SuspendLayout();
            this.panelContainer.SuspendLayout();
            this.panelMain.SuspendLayout();
            this.panelBottom.SuspendLayout();
            this.panelInstances.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitterVertical
            // 
            this.splitterVertical.Location = new System.Drawing.Point(258, 0);
            this.splitterVertical.MinExtra = 600;
            this.splitterVertical.MinSize = 200;
            this.splitterVertical.Name = "splitterVertical";
            this.splitterVertical.Size = new System.Drawing.Size(3, 425);
            this.splitterVertical.TabIndex = 1;
            this.splitterVertical.TabStop = false;
            // 
            // panelDashBords
            // 
            this.panelDashBords.BorderColor = System.Drawing.SystemColors.ControlDarkDark;
            this.panelDashBords.BorderWidth = 1;
            this.panelDashBords.Collapsed = false;
            this.panelDashBords.Controls.Add(this.panelContainer);
            this.panelDashBords.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelDashBords.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.panelDashBords.HeaderBeginColor = System.Drawing.SystemColors.Control;
            this.panelDashBords.HeaderEndColor = System.Drawing.SystemColors.ControlDark;
            this.panelDashBords.HeaderForeColor = System.Drawing.SystemColors.WindowText;
            this.panelDashBords.HeaderHeight = 22;
            this.panelDashBords.HeaderText = "GalviRen Backup Dashboard";
            this.panelDashBords.HeaderText2 = "";
            this.panelDashBords.Icon = null;
            this.panelDashBords.IconTransparentColor = System.Drawing.Color.White;
            this.panelDashBords.Location = new System.Drawing.Point(261, 0);
            this.panelDashBords.Name = "panelDashBords";
            this.panelDashBords.Padding = new System.Windows.Forms.Padding(1, 23, 1, 1);
            this.panelDashBords.ShowButton = false;
            this.panelDashBords.Size = new System.Drawing.Size(453, 425);
            this.panelDashBords.TabIndex = 2;
            // 
            // panelContainer
            // 
            this.panelContainer.Controls.Add(this.panelMain);
            this.panelContainer.Controls.Add(this.panelBottom);
            this.panelContainer.Controls.Add(this.mainAreaHeader);
            this.panelContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelContainer.Location = new System.Drawing.Point(1, 23);
            this.panelContainer.Name = "panelContainer";
            this.panelContainer.Size = new System.Drawing.Size(451, 401);
            this.panelContainer.TabIndex = 4;
            // 
            // panelMain
            // 
            this.panelMain.AutoScroll = true;
            this.panelMain.BackColor = System.Drawing.SystemColors.Window;
            this.panelMain.Controls.Add(this.PM);
            this.panelMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelMain.Location = new System.Drawing.Point(0, 68);
            this.panelMain.Name = "panelMain";
            this.panelMain.Size = new System.Drawing.Size(451, 310);
            this.panelMain.TabIndex = 2;
            // 
            // PM
            // 
            this.PM.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            // Not AutoSize: panelMain_Resize and PM's tableLayoutPanel_Resize set its width and height; on
            // Mono an AutoSize PM keeps growing to its children and the two handlers resize it forever.
            this.PM.AutoSize = false;
            this.PM.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.PM.Location = new System.Drawing.Point(0, 0);
            this.PM.Name = "PM";
            this.PM.Padding = new System.Windows.Forms.Padding(10);
            this.PM.Size = new System.Drawing.Size(374, 830);
            this.PM.TabIndex = 0;
            // 
            // panelBottom
            // 
            this.panelBottom.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(247)))), ((int)(((byte)(247)))), ((int)(((byte)(247)))));
            this.panelBottom.Controls.Add(this.labelLastRefresh);
            this.panelBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelBottom.Location = new System.Drawing.Point(0, 378);
            this.panelBottom.MaximumSize = new System.Drawing.Size(0, 23);
            this.panelBottom.Name = "panelBottom";
            this.panelBottom.Size = new System.Drawing.Size(451, 23);
            this.panelBottom.TabIndex = 1;
            // 
            // labelLastRefresh
            // 
            this.labelLastRefresh.AutoSize = true;
            this.labelLastRefresh.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.labelLastRefresh.Location = new System.Drawing.Point(10, 5);
            this.labelLastRefresh.Name = "labelLastRefresh";
            this.labelLastRefresh.Size = new System.Drawing.Size(0, 13);
            this.labelLastRefresh.TabIndex = 0;
            // 
            // mainAreaHeader
            // 
            this.mainAreaHeader.Description = "On this dashboard you can check the current status of your backups and see if any errors occurred during past backups.";
            this.mainAreaHeader.Dock = System.Windows.Forms.DockStyle.Top;
            this.mainAreaHeader.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.mainAreaHeader.Image = ((System.Drawing.Image)(resources.GetObject("mainAreaHeader.Image")));
            this.mainAreaHeader.Location = new System.Drawing.Point(0, 0);
            this.mainAreaHeader.MinimumSize = new System.Drawing.Size(0, 60);
            this.mainAreaHeader.Name = "mainAreaHeader";
            this.mainAreaHeader.Size = new System.Drawing.Size(451, 68);
            this.mainAreaHeader.TabIndex = 0;
            // 
            // panelInstances
            // 
            this.panelInstances.BorderColor = System.Drawing.SystemColors.ControlDarkDark;
            this.panelInstances.BorderWidth = 1;
            this.panelInstances.Collapsed = false;
            this.panelInstances.Controls.Add(this.instancesControl);
            this.panelInstances.Dock = System.Windows.Forms.DockStyle.Left;
            this.panelInstances.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.panelInstances.HeaderBeginColor = System.Drawing.SystemColors.Control;
            this.panelInstances.HeaderEndColor = System.Drawing.SystemColors.ControlDark;
            this.panelInstances.HeaderForeColor = System.Drawing.SystemColors.WindowText;
            this.panelInstances.HeaderHeight = 22;
            this.panelInstances.HeaderText = "SQL Servers";
            this.panelInstances.HeaderText2 = "";
            this.panelInstances.Icon = null;
            this.panelInstances.IconTransparentColor = System.Drawing.Color.White;
            this.panelInstances.Location = new System.Drawing.Point(0, 0);
            this.panelInstances.Name = "panelInstances";
            this.panelInstances.Padding = new System.Windows.Forms.Padding(1, 23, 1, 1);
            this.panelInstances.ShowButton = false;
            this.panelInstances.Size = new System.Drawing.Size(258, 425);
            this.panelInstances.TabIndex = 0;
            // 
            // instancesControl
            // 
            this.instancesControl.BackColor = System.Drawing.SystemColors.Window;
            this.instancesControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.instancesControl.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.instancesControl.Location = new System.Drawing.Point(1, 23);
            this.instancesControl.Name = "instancesControl";
            this.instancesControl.Padding = new System.Windows.Forms.Padding(0, 2, 0, 0);
            this.instancesControl.Size = new System.Drawing.Size(256, 401);
            this.instancesControl.TabIndex = 1;
            // 
            // MainArea
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this.panelDashBords);
            this.Controls.Add(this.splitterVertical);
            this.Controls.Add(this.panelInstances);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.Name = "MainArea";
            this.Size = new System.Drawing.Size(714, 425);
            this.panelDashBords.ResumeLayout(false);
            this.panelDashBords.PerformLayout();
            this.panelContainer.ResumeLayout(false);
            this.panelMain.ResumeLayout(false);
            this.panelMain.PerformLayout();
            this.panelBottom.ResumeLayout(false);
            this.panelBottom.PerformLayout();
            this.panelInstances.ResumeLayout(false);
            this.panelInstances.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        private TalreRix.GuiTool.UserControls.General.PanelEx panelInstances;
        private System.Windows.Forms.Splitter splitterVertical;
        internal InstancesControl instancesControl;
        private TalreRix.GuiTool.UserControls.General.PanelEx panelDashBords;
        private System.Windows.Forms.Panel panelContainer;
        private System.Windows.Forms.Panel panelMain;
        internal TalreRix.GuiTool.UserControls.MA.PanelManagerControl PM;
        private TalreRix.GuiTool.UserControls.General.PanelWithBorder panelBottom;
        private MainAreaHeader mainAreaHeader;
        private System.Windows.Forms.Label labelLastRefresh;
    }
}

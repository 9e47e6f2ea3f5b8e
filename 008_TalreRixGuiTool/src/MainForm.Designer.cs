namespace TalreRix.GuiTool
{
    partial class MainForm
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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.menuStrip = new System.Windows.Forms.MenuStrip();
            this.menuItemFile = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemAddInstance = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemSeparatorFile = new System.Windows.Forms.ToolStripSeparator();
            this.menuItemExit = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemActions = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemBackup = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemRestore = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemSchedule = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemTest = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemTools = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemStartService = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemStopService = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemSeparatorTools = new System.Windows.Forms.ToolStripSeparator();
            this.menuItemOptions = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemHelp = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemCheckUpdates = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemActivate = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStrip = new System.Windows.Forms.ToolStrip();
            this.barButtonAddSqlServer = new System.Windows.Forms.ToolStripButton();
            this.barButtonBackup = new System.Windows.Forms.ToolStripButton();
            this.barButtonRestore = new System.Windows.Forms.ToolStripButton();
            this.barButtonSchedule = new System.Windows.Forms.ToolStripButton();
            this.barButtonTest = new System.Windows.Forms.ToolStripButton();
            this.MA = new TalreRix.GuiTool.UserControls.MainArea();
            this.waitingSplash = new TalreRix.GuiTool.UserControls.WaitingSplash(this.components);
            this.timerRefresh = new System.Windows.Forms.Timer(this.components);
            this.menuStrip.SuspendLayout();
            this.toolStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // menuStrip
            // 
            this.menuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuItemFile,
            this.menuItemActions,
            this.menuItemTools,
            this.menuItemHelp});
            this.menuStrip.Location = new System.Drawing.Point(0, 0);
            this.menuStrip.Name = "menuStrip";
            this.menuStrip.Size = new System.Drawing.Size(984, 24);
            this.menuStrip.TabIndex = 0;
            // 
            // menuItemFile
            // 
            this.menuItemFile.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuItemAddInstance,
            this.menuItemSeparatorFile,
            this.menuItemExit});
            this.menuItemFile.Name = "menuItemFile";
            this.menuItemFile.Size = new System.Drawing.Size(37, 20);
            this.menuItemFile.Text = "&File";
            // 
            // menuItemAddInstance
            // 
            this.menuItemAddInstance.Name = "menuItemAddInstance";
            this.menuItemAddInstance.Size = new System.Drawing.Size(180, 22);
            this.menuItemAddInstance.Text = "&Add SQL Server...";
            // 
            // menuItemSeparatorFile
            // 
            this.menuItemSeparatorFile.Name = "menuItemSeparatorFile";
            this.menuItemSeparatorFile.Size = new System.Drawing.Size(177, 6);
            // 
            // menuItemExit
            // 
            this.menuItemExit.Name = "menuItemExit";
            this.menuItemExit.Size = new System.Drawing.Size(180, 22);
            this.menuItemExit.Text = "E&xit";
            // 
            // menuItemActions
            // 
            this.menuItemActions.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuItemBackup,
            this.menuItemRestore,
            this.menuItemSchedule,
            this.menuItemTest});
            this.menuItemActions.Name = "menuItemActions";
            this.menuItemActions.Size = new System.Drawing.Size(59, 20);
            this.menuItemActions.Text = "&Actions";
            // 
            // menuItemBackup
            // 
            this.menuItemBackup.Name = "menuItemBackup";
            this.menuItemBackup.Size = new System.Drawing.Size(180, 22);
            this.menuItemBackup.Text = "&Backup...";
            // 
            // menuItemRestore
            // 
            this.menuItemRestore.Name = "menuItemRestore";
            this.menuItemRestore.Size = new System.Drawing.Size(180, 22);
            this.menuItemRestore.Text = "&Restore...";
            // 
            // menuItemSchedule
            // 
            this.menuItemSchedule.Name = "menuItemSchedule";
            this.menuItemSchedule.Size = new System.Drawing.Size(180, 22);
            this.menuItemSchedule.Text = "Backup &Schedule...";
            // 
            // menuItemTest
            // 
            this.menuItemTest.Name = "menuItemTest";
            this.menuItemTest.Size = new System.Drawing.Size(180, 22);
            this.menuItemTest.Text = "&Test...";
            // 
            // menuItemTools
            // 
            this.menuItemTools.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuItemStartService,
            this.menuItemStopService,
            this.menuItemSeparatorTools,
            this.menuItemOptions});
            this.menuItemTools.Name = "menuItemTools";
            this.menuItemTools.Size = new System.Drawing.Size(48, 20);
            this.menuItemTools.Text = "&Tools";
            // 
            // menuItemStartService
            // 
            this.menuItemStartService.Name = "menuItemStartService";
            this.menuItemStartService.Size = new System.Drawing.Size(180, 22);
            this.menuItemStartService.Text = "S&tart Service";
            // 
            // menuItemStopService
            // 
            this.menuItemStopService.Name = "menuItemStopService";
            this.menuItemStopService.Size = new System.Drawing.Size(180, 22);
            this.menuItemStopService.Text = "St&op Service";
            // 
            // menuItemSeparatorTools
            // 
            this.menuItemSeparatorTools.Name = "menuItemSeparatorTools";
            this.menuItemSeparatorTools.Size = new System.Drawing.Size(177, 6);
            // 
            // menuItemOptions
            // 
            this.menuItemOptions.Name = "menuItemOptions";
            this.menuItemOptions.Size = new System.Drawing.Size(180, 22);
            this.menuItemOptions.Text = "&Options...";
            // 
            // menuItemHelp
            // 
            this.menuItemHelp.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuItemCheckUpdates,
            this.menuItemActivate});
            this.menuItemHelp.Name = "menuItemHelp";
            this.menuItemHelp.Size = new System.Drawing.Size(44, 20);
            this.menuItemHelp.Text = "&Help";
            // 
            // menuItemCheckUpdates
            // 
            this.menuItemCheckUpdates.Name = "menuItemCheckUpdates";
            this.menuItemCheckUpdates.Size = new System.Drawing.Size(180, 22);
            this.menuItemCheckUpdates.Text = "Check for &Updates...";
            // 
            // menuItemActivate
            // 
            this.menuItemActivate.Name = "menuItemActivate";
            this.menuItemActivate.Size = new System.Drawing.Size(180, 22);
            this.menuItemActivate.Text = "&Activate...";
            // 
            // toolStrip
            // 
            this.toolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.barButtonAddSqlServer,
            this.barButtonBackup,
            this.barButtonRestore,
            this.barButtonSchedule,
            this.barButtonTest});
            this.toolStrip.Location = new System.Drawing.Point(0, 24);
            this.toolStrip.Name = "toolStrip";
            this.toolStrip.Size = new System.Drawing.Size(984, 25);
            this.toolStrip.TabIndex = 1;
            // 
            // barButtonAddSqlServer
            // 
            this.barButtonAddSqlServer.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.barButtonAddSqlServer.Name = "barButtonAddSqlServer";
            this.barButtonAddSqlServer.Size = new System.Drawing.Size(91, 22);
            this.barButtonAddSqlServer.Text = "Add SQL Server";
            // 
            // barButtonBackup
            // 
            this.barButtonBackup.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.barButtonBackup.Name = "barButtonBackup";
            this.barButtonBackup.Size = new System.Drawing.Size(49, 22);
            this.barButtonBackup.Text = "Backup";
            // 
            // barButtonRestore
            // 
            this.barButtonRestore.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.barButtonRestore.Name = "barButtonRestore";
            this.barButtonRestore.Size = new System.Drawing.Size(50, 22);
            this.barButtonRestore.Text = "Restore";
            // 
            // barButtonSchedule
            // 
            this.barButtonSchedule.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.barButtonSchedule.Name = "barButtonSchedule";
            this.barButtonSchedule.Size = new System.Drawing.Size(59, 22);
            this.barButtonSchedule.Text = "Schedule";
            // 
            // barButtonTest
            // 
            this.barButtonTest.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.barButtonTest.Name = "barButtonTest";
            this.barButtonTest.Size = new System.Drawing.Size(32, 22);
            this.barButtonTest.Text = "Test";
            // 
            // MA
            // 
            this.MA.Dock = System.Windows.Forms.DockStyle.Fill;
            this.MA.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.MA.LastRefreshDate = new System.DateTime(((long)(0)));
            this.MA.Location = new System.Drawing.Point(0, 49);
            this.MA.Name = "MA";
            this.MA.Size = new System.Drawing.Size(984, 512);
            this.MA.TabIndex = 2;
            // 
            // timerRefresh
            // 
            this.timerRefresh.Interval = 5000;
            // 
            // MainForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.ClientSize = new System.Drawing.Size(984, 561);
            this.Controls.Add(this.MA);
            this.Controls.Add(this.toolStrip);
            this.Controls.Add(this.menuStrip);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.MainMenuStrip = this.menuStrip;
            this.MinimumSize = new System.Drawing.Size(682, 391);
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.menuStrip.ResumeLayout(false);
            this.menuStrip.PerformLayout();
            this.toolStrip.ResumeLayout(false);
            this.toolStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.MenuStrip menuStrip;
        private System.Windows.Forms.ToolStripMenuItem menuItemFile;
        internal System.Windows.Forms.ToolStripMenuItem menuItemAddInstance;
        private System.Windows.Forms.ToolStripSeparator menuItemSeparatorFile;
        private System.Windows.Forms.ToolStripMenuItem menuItemExit;
        private System.Windows.Forms.ToolStripMenuItem menuItemActions;
        internal System.Windows.Forms.ToolStripMenuItem menuItemBackup;
        internal System.Windows.Forms.ToolStripMenuItem menuItemRestore;
        internal System.Windows.Forms.ToolStripMenuItem menuItemSchedule;
        internal System.Windows.Forms.ToolStripMenuItem menuItemTest;
        private System.Windows.Forms.ToolStripMenuItem menuItemTools;
        internal System.Windows.Forms.ToolStripMenuItem menuItemStartService;
        internal System.Windows.Forms.ToolStripMenuItem menuItemStopService;
        private System.Windows.Forms.ToolStripSeparator menuItemSeparatorTools;
        internal System.Windows.Forms.ToolStripMenuItem menuItemOptions;
        private System.Windows.Forms.ToolStripMenuItem menuItemHelp;
        private System.Windows.Forms.ToolStripMenuItem menuItemCheckUpdates;
        internal System.Windows.Forms.ToolStripMenuItem menuItemActivate;
        private System.Windows.Forms.ToolStrip toolStrip;
        internal System.Windows.Forms.ToolStripButton barButtonAddSqlServer;
        internal System.Windows.Forms.ToolStripButton barButtonBackup;
        internal System.Windows.Forms.ToolStripButton barButtonRestore;
        internal System.Windows.Forms.ToolStripButton barButtonSchedule;
        internal System.Windows.Forms.ToolStripButton barButtonTest;
        internal TalreRix.GuiTool.UserControls.MainArea MA;
        internal TalreRix.GuiTool.UserControls.WaitingSplash waitingSplash;
        private System.Windows.Forms.Timer timerRefresh;
    }
}

namespace TalreRix.GuiTool.UserControls.MA
{
    partial class SummaryInfoControl
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SummaryInfoControl));
            this.imageStatus = new System.Windows.Forms.PictureBox();
            this.imageListServer = new System.Windows.Forms.ImageList(this.components);
            this.imageListDb = new System.Windows.Forms.ImageList(this.components);
            this.webSummary = new System.Windows.Forms.WebBrowser();
            ((System.ComponentModel.ISupportInitialize)(this.imageStatus)).BeginInit();
            this.SuspendLayout();
            // 
            // imageStatus
            // 
            this.imageStatus.Location = new System.Drawing.Point(3, 3);
            this.imageStatus.Name = "imageStatus";
            this.imageStatus.Size = new System.Drawing.Size(48, 48);
            this.imageStatus.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.imageStatus.TabIndex = 1;
            this.imageStatus.TabStop = false;
            // 
            // imageListServer
            // 
            this.imageListServer.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListServer.ImageStream")));
            this.imageListServer.TransparentColor = System.Drawing.Color.Transparent;
            this.imageListServer.Images.SetKeyName(0, "server_ok.png");
            this.imageListServer.Images.SetKeyName(1, "server_warning.png");
            this.imageListServer.Images.SetKeyName(2, "server_error.png");
            this.imageListServer.Images.SetKeyName(3, "server_unknown.png");
            // 
            // imageListDb
            // 
            this.imageListDb.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListDb.ImageStream")));
            this.imageListDb.TransparentColor = System.Drawing.Color.Transparent;
            this.imageListDb.Images.SetKeyName(0, "data_ok.png");
            this.imageListDb.Images.SetKeyName(1, "data_warning.png");
            this.imageListDb.Images.SetKeyName(2, "data_error.png");
            this.imageListDb.Images.SetKeyName(3, "data_unknown.png");
            // 
            // webSummary
            // 
            this.webSummary.AllowNavigation = false;
            this.webSummary.AllowWebBrowserDrop = false;
            this.webSummary.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.webSummary.IsWebBrowserContextMenuEnabled = false;
            this.webSummary.Location = new System.Drawing.Point(60, 3);
            this.webSummary.MinimumSize = new System.Drawing.Size(20, 20);
            this.webSummary.Name = "webSummary";
            this.webSummary.ScrollBarsEnabled = false;
            this.webSummary.Size = new System.Drawing.Size(359, 188);
            this.webSummary.TabIndex = 4;
            this.webSummary.WebBrowserShortcutsEnabled = false;
            // 
            // SummaryInfoControl
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Controls.Add(this.webSummary);
            this.Controls.Add(this.imageStatus);
            this.DoubleBuffered = true;
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.Name = "SummaryInfoControl";
            this.Size = new System.Drawing.Size(436, 205);
            ((System.ComponentModel.ISupportInitialize)(this.imageStatus)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.PictureBox imageStatus;
        private System.Windows.Forms.ImageList imageListServer;
        private System.Windows.Forms.ImageList imageListDb;
        private System.Windows.Forms.WebBrowser webSummary;
    }
}

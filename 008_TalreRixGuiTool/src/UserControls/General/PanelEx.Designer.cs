namespace TalreRix.GuiTool.UserControls.General
{
    partial class PanelEx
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PanelEx));
            this.imageList = new System.Windows.Forms.ImageList(this.components);
            this.pictureButton = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureButton)).BeginInit();
            this.SuspendLayout();
            // 
            // imageList
            // 
            this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
            this.imageList.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList.Images.SetKeyName(0, "arrow_state_blue_collapsed_9317.png");
            this.imageList.Images.SetKeyName(1, "arrow_state_blue_expanded_8307.png");
            // 
            // pictureButton
            // 
            this.pictureButton.BackColor = System.Drawing.Color.Transparent;
            this.pictureButton.Location = new System.Drawing.Point(0, 0);
            this.pictureButton.Name = "pictureButton";
            this.pictureButton.Size = new System.Drawing.Size(16, 16);
            this.pictureButton.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictureButton.TabIndex = 0;
            this.pictureButton.TabStop = false;
            this.pictureButton.Visible = false;
            // 
            // PanelEx
            // 
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            ((System.ComponentModel.ISupportInitialize)(this.pictureButton)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.ImageList imageList;
        private System.Windows.Forms.PictureBox pictureButton;
    }
}

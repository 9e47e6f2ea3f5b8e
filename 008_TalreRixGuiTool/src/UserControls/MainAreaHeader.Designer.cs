using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace TalreRix.GuiTool.UserControls
{
    partial class MainAreaHeader
    {
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        void InitializeComponent()
        {
            bevel = new Label();
            pictureBox = new PictureBox();
            labelDescription = new Label();
             ((ISupportInitialize) (pictureBox)).BeginInit();
            SuspendLayout();
            // 
            // bevel
            // 
            bevel.BorderStyle = BorderStyle.Fixed3D;
            bevel.Dock = DockStyle.Bottom;
            bevel.Location = new Point(0, 66);
            bevel.Name = "bevel";
            bevel.Size = new Size(468, 2);
            bevel.TabIndex = 3;
            // 
            // pictureBox
            // 
            pictureBox.Location = new Point(10, 10);
            pictureBox.Name = "pictureBox";
            pictureBox.Size = new Size(48, 48);
            pictureBox.TabIndex = 4;
            pictureBox.TabStop = false;
            // 
            // labelDescription
            // 
            labelDescription.Anchor = ((AnchorStyles) ((AnchorStyles.Top | AnchorStyles.Left) 
                        | AnchorStyles.Right));
            labelDescription.Location = new Point(70, 25);
            labelDescription.Name = "labelDescription";
            labelDescription.Size = new Size(382, 36);
            labelDescription.TabIndex = 5;
            labelDescription.Text = "<Description>";
            // 
            // MainAreaHeader
            // 
            AutoScaleMode = AutoScaleMode.Inherit;
            Controls.Add(labelDescription);
            Controls.Add(pictureBox);
            Controls.Add(bevel);
            DoubleBuffered = true;
            Font = new Font("Tahoma", 8.25f, FontStyle.Regular, GraphicsUnit.Point, 204);
            MinimumSize = new Size(0, 68);
            Name = "MainAreaHeader";
            Size = new Size(468, 68);
            ((ISupportInitialize) (pictureBox)).EndInit();
            ResumeLayout(false);
        }

        private Label bevel;
        private PictureBox pictureBox;
        private System.ComponentModel.IContainer components;
        private Label labelDescription;
    }
}

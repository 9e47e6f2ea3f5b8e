/*
 * A header strip with an icon, a wrapping description label and a bottom bevel. Image and
 * Description read and write the child PictureBox and Label directly, and InitializeComponent lays
 * out those children once.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TalreRix.GuiTool.UserControls
{
    public partial class MainAreaHeader : UserControl
    {
        [System.ComponentModel.DisplayName("Image")]
        public Image Image
        {
            get { return pictureBox.Image; }
            set { pictureBox.Image = value; }
        }
        [System.ComponentModel.DisplayName("Description")]
        public String Description
        {
            get { return labelDescription.Text; }
            set { labelDescription.Text = value; }
        }
        public MainAreaHeader()
        {
            InitializeComponent();
        }
    }
}

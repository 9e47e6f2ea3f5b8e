/*
 * A panel with a header row (a toggle image, a bold title and a sub-title beside it) that shrinks
 * to a fixed header height and later restores its earlier height. Clicking the image flips
 * Collapsed, whose setter calls Collapse or Expand, swaps the arrow image and then raises
 * CollapseChanged. Collapse stores the current height in _OriginalHeight before shrinking, and
 * Expand restores that stored height. Setting Title or SubTitle re-places the sub-title right
 * after the title.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;

namespace TalreRix.GuiTool.UserControls.General
{
    /// <summary>
    /// Collapseble panel
    /// </summary>
    class PanelEx2 : Panel
    {
        /// <summary>
        /// Indexes into imageList: entry 0 is shown while the panel is expanded, and entry 1 while
        /// it is collapsed.
        /// </summary>
        const int I_IMAGE_COLLAPSE = 0;
        const int I_IMAGE_EXPAND = 1;

        /// <summary>
        /// Header-only height in pixels; Collapse adds one pixel, so the default of 25 gives a
        /// 26-pixel panel.
        /// </summary>
        private int _collapsedHeight = 25;

        private ImageList imageList;
        private System.ComponentModel.IContainer components;
        private PictureBox pictureButton;
        private Label labelTitle;
        private Label labelSubTitle;
        private bool _Collapsed;

        /// <summary>
        /// Get/Set collapsed panel height
        /// </summary>
        [Browsable(true), Category("Appearance")]
        public int CollapsedHeight 
        { 
            get { return _collapsedHeight; }
            set { _collapsedHeight = value; }
        }
        

        /// <summary>
        /// Get/Set panel state
        /// </summary>
        [Browsable(true), Category("Appearance")]
        public bool Collapsed
        {
            get { return _Collapsed; }
            set
            {                
                // Returning early on an unchanged value stops a second Collapse from overwriting
                // _OriginalHeight with the already-collapsed height, and skips a redundant event.
                if (_Collapsed == value)
                    return;
                
                _Collapsed = value;

                if (_Collapsed)
                    Collapse();
                else
                    Expand();

                // Raised after the resize, whether the change came from a click or from code.
                if (CollapseChanged != null)
                    CollapseChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Title of the panel
        /// </summary>
        [Browsable(true), Category("Appearance")]
        public string Title
        {
            get { return labelTitle.Text; }
            set 
            { 
                labelTitle.Text = value;
                // The title label auto-sizes, so its width changes with the text and the sub-title
                // has to be moved to stay right after it.
                LocateSubTitle();
            }
        }
        
        /// <summary>
        /// SubTitle of the panel
        /// </summary>
        [Browsable(true), Category("Appearance")]
        public string SubTitle
        {
            get { return labelSubTitle.Text; }
            set { 
                labelSubTitle.Text = value;
                LocateSubTitle();
            }
        }

        /// <summary>
        /// Height saved by the last Collapse; zero until Collapse has run once.
        /// </summary>
        private int _OriginalHeight; 

        /// <summary>
        /// Event when user click button to open/close
        /// </summary>
        public event EventHandler CollapseChanged;

        /// <summary>
        /// Constructor
        /// </summary>
        public PanelEx2()
            : base()
        {
            InitializeComponent();

            // Buffered user painting with a redraw on every resize keeps the top separator line
            // drawn across the full width after size changes.
            this.SetStyle(System.Windows.Forms.ControlStyles.DoubleBuffer, true);
            this.SetStyle(System.Windows.Forms.ControlStyles.AllPaintingInWmPaint, true);
            this.SetStyle(System.Windows.Forms.ControlStyles.ResizeRedraw, true);
            this.SetStyle(System.Windows.Forms.ControlStyles.UserPaint, true);
            this.SetStyle(ControlStyles.SupportsTransparentBackColor, true);

            // The panel starts expanded, so it shows the image for that state.
            pictureButton.Image = imageList.Images[I_IMAGE_COLLAPSE];
            pictureButton.MouseClick += new MouseEventHandler(pictureButton_MouseClick);
            this.Paint += new PaintEventHandler(PanelEx2_Paint);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PanelEx2));
            this.imageList = new System.Windows.Forms.ImageList(this.components);
            this.pictureButton = new System.Windows.Forms.PictureBox();
            this.labelTitle = new System.Windows.Forms.Label();
            this.labelSubTitle = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.pictureButton)).BeginInit();
            this.SuspendLayout();
            // 
            // imageList
            // 
            this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
            this.imageList.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList.Images.SetKeyName(0, "arrow_state_grey_collapsed.png");
            this.imageList.Images.SetKeyName(1, "arrow_state_grey_expanded.png");
            // 
            // pictureButton
            // 
            this.pictureButton.BackColor = System.Drawing.Color.Transparent;
            this.pictureButton.Location = new System.Drawing.Point(4, 4);
            this.pictureButton.Name = "pictureButton";
            this.pictureButton.Size = new System.Drawing.Size(16, 16);
            this.pictureButton.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictureButton.TabIndex = 0;
            this.pictureButton.TabStop = false;
            // 
            // labelTitle
            // 
            this.labelTitle.AutoSize = true;
            this.labelTitle.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.labelTitle.Location = new System.Drawing.Point(24, 6);
            this.labelTitle.Name = "labelTitle";
            this.labelTitle.Size = new System.Drawing.Size(32, 13);
            this.labelTitle.TabIndex = 0;
            this.labelTitle.Text = "Title";
            // 
            // labelSubTitle
            // 
            this.labelSubTitle.AutoSize = true;
            this.labelSubTitle.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.labelSubTitle.Location = new System.Drawing.Point(35, 6);
            this.labelSubTitle.Name = "labelSubTitle";
            this.labelSubTitle.Size = new System.Drawing.Size(100, 23);
            this.labelSubTitle.TabIndex = 0;
            this.labelSubTitle.Text = "";
            // 
            // PanelEx2
            // 
            this.Controls.Add(this.pictureButton);
            this.Controls.Add(this.labelTitle);
            this.Controls.Add(this.labelSubTitle);            
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            ((System.ComponentModel.ISupportInitialize)(this.pictureButton)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private void pictureButton_MouseClick(object sender, MouseEventArgs e)
        {
            Collapsed = !Collapsed;
        }

        private void PanelEx2_Paint(object sender, PaintEventArgs e)
        {
            // Draws the separator along y = 0, limited to the horizontal span of the area being
            // repainted.
            e.Graphics.DrawLine(SystemPens.ControlDark, e.ClipRectangle.Left, 0, e.ClipRectangle.Right, 0);            
        }

        private void LocateSubTitle()
        {
            int x;
            int y;

            // Example: a title at x = 24 that is 32 pixels wide puts the sub-title at x = 56, on
            // the title's row y = 6.
            x = labelTitle.Location.X + labelTitle.Size.Width;
            y = labelTitle.Location.Y;

            labelSubTitle.Location = new Point(x, y);
        }

        /// <summary>
        /// Collapse panel
        /// </summary>
        public void Collapse()
        {
            pictureButton.Image = imageList.Images[I_IMAGE_EXPAND];

            // Saved before shrinking so Expand can restore it. Example: a 200-pixel panel with
            // CollapsedHeight 25 becomes 26 tall and returns to 200.
            _OriginalHeight = this.Size.Height;
            this.Size = new System.Drawing.Size(this.Size.Width, CollapsedHeight + 1);
        }

        /// <summary>
        /// Expand panel
        /// </summary>
        public void Expand()
        {
            pictureButton.Image = imageList.Images[I_IMAGE_COLLAPSE];
            // Only the height changes; the width kept during collapse is left as it is.
            this.Size = new System.Drawing.Size(this.Size.Width, _OriginalHeight);
        }
    }
}

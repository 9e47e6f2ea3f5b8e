/*
 * Draws a collapsible panel with a one-pixel border, a gradient header strip, bold header text
 * followed by a second plain text, and an optional icon on the right. The header height and border
 * width set the panel's Padding, so docked children start below the header. A click on the small
 * picture button flips Collapsed. Collapsing saves the current height and shrinks the panel to the
 * header, and expanding restores the saved height. All drawing happens in the Paint handler, and
 * every appearance setter calls Invalidate to repaint.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

namespace TalreRix.GuiTool.UserControls.General
{
    public partial class PanelEx : Panel
    {
        /// <summary>
        /// Indexes into imageList. Collapse shows image 1 and Expand shows image 0, matching the
        /// key names set in InitializeComponent.
        /// </summary>
        private const int I_IMAGE_COLLAPSE = 0;
        private const int I_IMAGE_EXPAND = 1;

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("Appearance")]
        public int BorderWidth
        {
            get
            {
                return _BorderWidth;
            }
            set
            {
                // The padding is recomputed so children stay clear of the border, then the panel
                // repaints.
                _BorderWidth = value;
                CorrectPadding();
                Invalidate();
            }
        }

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("Appearance")]
        public Color BorderColor
        {
            get
            {
                return _borderColor;
            }
            set
            {
                _borderColor = value;
                Invalidate();
            }
        }

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("HeaderAppearance")]
        public int HeaderHeight
        {
            get
            {
                return _headerHeight;
            }
            set
            {
                // A new header height moves the top padding. For example, 22 with border 1 gives
                // Padding(1, 23, 1, 1), which is the value the MainArea designer stores.
                _headerHeight = value;
                CorrectPadding();
                Invalidate();
            }
        }

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("HeaderAppearance")]
        public string HeaderText
        {
            get
            {
                return _headerText;
            }
            set
            {
                _headerText = value;
                Invalidate();
            }
        }

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("HeaderAppearance")]
        public string HeaderText2
        {
            get
            {
                return _headerText2;
            }
            set
            {
                _headerText2 = value;
                Invalidate();
            }
        }

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("HeaderAppearance")]
        public Color HeaderBeginColor
        {
            get
            {
                return _headerBeginColor;
            }
            set
            {
                _headerBeginColor = value;
                Invalidate();
            }
        }

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("HeaderAppearance")]
        public Color HeaderEndColor
        {
            get
            {
                return _headerEndColor;
            }
            set
            {
                _headerEndColor = value;
                Invalidate();
            }
        }

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("HeaderAppearance")]
        public Color HeaderForeColor
        {
            get
            {
                return _headerForeColor;
            }
            set
            {
                _headerForeColor = value;
                Invalidate();
            }
        }

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("HeaderAppearance")]
        public Image Icon
        {
            get
            {
                return _icon;
            }
            set
            {
                _icon = value;
                Invalidate();
            }
        }

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("HeaderAppearance")]
        public Color IconTransparentColor
        {
            get
            {
                return _iconTransparentColor;
            }
            set
            {
                _iconTransparentColor = value;
                Invalidate();
            }
        }

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("HeaderAppearance")]
        public bool ShowButton
        {
            get
            {
                // There is no backing field: the button's own visibility is the value. It also
                // moves the header text, as shown in DrawText.
                return pictureButton.Visible;
            }
            set
            {
                pictureButton.Visible = value;
                Invalidate();
            }
        }

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("HeaderAppearance")]
        public bool Collapsed
        {
            get
            {
                return _Collapsed;
            }
            set
            {
                // The early return keeps Collapse from running twice. A second run would overwrite
                // the saved height with the already collapsed height.
                if (_Collapsed == value) return;
                _Collapsed = value;
                if (_Collapsed)
                {
                    Collapse();
                }
                else
                {
                    Expand();
                }
            }
        }
        int _BorderWidth = 1;
        bool _Collapsed = false;
        int _headerHeight = 25;
        string _headerText = "Title";
        string _headerText2 = "";
        Color _headerBeginColor = System.Drawing.SystemColors.Control;
        Color _headerEndColor = System.Drawing.SystemColors.ControlDark;
        Color _headerForeColor = System.Drawing.SystemColors.WindowText;
        Color _borderColor = System.Drawing.SystemColors.ControlDarkDark;
        Color _iconTransparentColor = Color.White;

        /// <summary>
        /// Bold version of Font, created lazily. Only the family name is compared, so the cached
        /// font keeps its size until the family changes.
        /// </summary>
        Font HeaderFont
        {
            get
            {
                if (_headerFont == null || _headerFont.FontFamily.Name != this.Font.FontFamily.Name)
                {
                    _headerFont = new Font(this.Font.FontFamily.Name, this.Font.Size, FontStyle.Bold, GraphicsUnit.Point);
                }
                return _headerFont;
            }
        }

        Font _headerFont;
        SolidBrush _HeaderBrushText;
        Image _icon;
        int _OriginalHeight;

        #region Constructor

        /// <summary>
        /// The bold font is created before InitializeComponent, which sets Font to Tahoma.
        /// HeaderFont later rebuilds it when the family differs.
        /// </summary>
        public PanelEx()
        {
            _headerFont = new Font(this.Font, FontStyle.Bold);
            // UserPaint with double buffering and full painting in WM_PAINT lets the Paint handler
            // draw everything. ResizeRedraw repaints the border and header after every size
            // change.
            SetStyle(ControlStyles.DoubleBuffer, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.ResizeRedraw, true);
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);

            InitializeComponent();

            // Runs after InitializeComponent so the padding reflects the default header height of
            // 25 and border of 1.
            CorrectPadding();
            pictureButton.Location = new Point(4, 4);
            pictureButton.SizeMode = PictureBoxSizeMode.AutoSize;
            pictureButton.Image = imageList.Images[0];
            Controls.Add(this.pictureButton);

            pictureButton.MouseClick += new MouseEventHandler(pictureButton_MouseClick);
            Paint += new PaintEventHandler(PanelEx_Paint);
        }

        void pictureButton_MouseClick(object sender, MouseEventArgs e)
        {
            Collapsed = !Collapsed;
        }

        void PanelEx_Paint(object sender, PaintEventArgs e)
        {
            ControlPaint.DrawBorder(e.Graphics, new Rectangle(0, 0, Width - 1, Height - 1), _borderColor, ButtonBorderStyle.Solid);
            // A header height of 0 or 1 leaves only the border: that is PanelWithBorder.
            if (_headerHeight > 1)
            {
                DrawHeader(e.Graphics);
                DrawText(e.Graphics);
                DrawIcon(e.Graphics);
            }
        }

        private void DrawHeader(Graphics graphics)
        {
            // Starts at (1, 1) so the fill stays inside the border's top and left lines. It spans
            // the full header height.
            Rectangle rec = new Rectangle(1, 1, Width - 2, _headerHeight);

            // Assumed the background of the header has a linear gradient
            using (Brush b = new System.Drawing.Drawing2D.LinearGradientBrush(rec, _headerBeginColor, _headerEndColor, System.Drawing.Drawing2D.LinearGradientMode.Vertical))
            {
                graphics.FillRectangle(b, rec);
            }
        }

        private void DrawText(Graphics graphics)
        {
            if (!string.IsNullOrEmpty(_headerText))
            {
                // The brush is cached and replaced only when HeaderForeColor changes, rather than
                // on every paint.
                if (_HeaderBrushText == null || _HeaderBrushText.Color != HeaderForeColor)
                {
                    _HeaderBrushText = new SolidBrush(HeaderForeColor);
                }

                Size size = TextRenderer.MeasureText(_headerText, HeaderFont);
                // the position of the header text depends on the button occurrence
                int p = ShowButton ? pictureButton.Left + pictureButton.Size.Width + 3 : 5;

                // Centers the text in the header, one pixel lower for the border. For example, a
                // header of 22 and a text height of 14 give (22 - 14) / 2 + 1 = 5.
                int y = ((_headerHeight - size.Height) / 2) + 1;
                graphics.DrawString(_headerText, HeaderFont, _HeaderBrushText,
                    p, y);
                // HeaderText2 uses the regular Font and starts at x equal to the left offset of
                // HeaderText plus its measured width.
                graphics.DrawString(_headerText2, Font, _HeaderBrushText,
                    p + size.Width, y);
            }
        }

        /// <summary>
        /// Paints the icon only when one is set.
        /// </summary>
        private void DrawIcon(Graphics graphics)
        {
            if (_icon != null)
            {
                // Right-aligned 2 pixels from the right edge and vertically centered in the
                // header. For a width of 200, a 16×16 icon and a header of 22, the point is (182,
                // 3).
                Point p = new Point(Width - _icon.Width - 2, ((int)_headerHeight - (int)_icon.Height) / 2);
                // A copy is made on each paint, so MakeTransparent changes the copy and not the
                // image stored in Icon.
                using (Bitmap b = new Bitmap(_icon))
                {
                    b.MakeTransparent(_iconTransparentColor);
                    graphics.DrawImage(b, p);
                }
            }
        }

        private void CorrectPadding()
        {
            // Left, right and bottom padding equal the border width. The top adds the header
            // height. PanelWithBorder, with a header of 0 and a border of 1, gets Padding(1, 1, 1,
            // 1).
            this.Padding = new Padding(_BorderWidth, _headerHeight + BorderWidth, BorderWidth, BorderWidth);
        }

        #endregion Constructor

        #region Collapse/Expand implementation

        /// <summary>
        /// Called through the Collapsed setter. Calling it directly does not change Collapsed.
        /// </summary>
        public void Collapse()
        {
            pictureButton.Image = imageList.Images[1];
            // The only place _OriginalHeight is written. Expand restores this value.
            _OriginalHeight = this.Size.Height;
            // Leaves the header plus one pixel. A header of 22 gives a height of 23, equal to the
            // top padding with a border of 1.
            this.Size = new Size(this.Size.Width, HeaderHeight + 1);
        }

        public void Expand()
        {
            // Sets the height back to the one saved by the last Collapse. _OriginalHeight stays 0
            // until Collapse has run.
            pictureButton.Image = imageList.Images[0];
            this.Size = new Size(this.Size.Width, _OriginalHeight);
        }

        #endregion Collapse/Expand implementation

    }

    /// <summary>
    /// A PanelEx without header: a one-pixel border and a padding of one pixel on each side.
    /// </summary>
    public class PanelWithBorder : PanelEx
    {
        public PanelWithBorder()
        {
            // A header height of 0 sets the padding to the border width on every side and skips
            // header painting.
            HeaderHeight = 0;
        }
    }
}

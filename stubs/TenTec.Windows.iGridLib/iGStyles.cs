// Stands in for the commercial TenTec iGrid control (TenTec.Windows.iGridLib), which can't be had:
// the patterns, styles, enums and event types the GUI tool uses with the grid. Written from the
// callers only; a value of 0 in an enum below that has no name means "not set".
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace TenTec.Windows.iGridLib
{
    public enum iGContentAlignment
    {
        MiddleLeft,
        MiddleCenter,
        MiddleRight
    }

    public enum iGBorderStyle
    {
        Flat,
        SystemDefault
    }

    public enum iGBool
    {
        True = 1,
        False = 2
    }

    /// <summary>
    /// 0 is a plain text cell.
    /// </summary>
    public enum iGCellType
    {
        Check = 1
    }

    [Flags]
    public enum iGCellTypeFlags
    {
        HasButton = 1
    }

    [Flags]
    public enum iGCustomDrawFlags
    {
        Background = 1
    }

    /// <summary>
    /// Ascending and Descending are set by a click on a column header.
    /// </summary>
    public enum iGSortOrder
    {
        None,
        Ascending,
        Descending
    }

    public enum iGGridLinesMode
    {
        None,
        Horizontal
    }

    /// <summary>
    /// 0: auto-resized columns only keep their MinWidth; ColHeader: they also keep their header
    /// text readable.
    /// </summary>
    public enum iGAutoWidthColMode
    {
        ColHeader = 1
    }

    public class iGCellStyle
    {
        private iGContentAlignment _TextAlign = iGContentAlignment.MiddleLeft;
        private iGContentAlignment _ImageAlign = iGContentAlignment.MiddleLeft;
        private iGBool _ReadOnly;
        private iGBool _Selectable;
        private iGBool _SingleClickEdit;
        private iGCellTypeFlags _TypeFlags;
        private iGCellType _Type;

        /// <summary>
        /// The flag is accepted as the callers pass it and changes nothing here.
        /// </summary>
        public iGCellStyle(bool defaultStyle)
        {
        }

        public iGContentAlignment TextAlign
        {
            get { return _TextAlign; }
            set { _TextAlign = value; }
        }

        public iGContentAlignment ImageAlign
        {
            get { return _ImageAlign; }
            set { _ImageAlign = value; }
        }

        /// <summary>
        /// Kept only: this grid has no in-place editing.
        /// </summary>
        public iGBool ReadOnly
        {
            get { return _ReadOnly; }
            set { _ReadOnly = value; }
        }

        /// <summary>
        /// Kept only: every cell can become the current one.
        /// </summary>
        public iGBool Selectable
        {
            get { return _Selectable; }
            set { _Selectable = value; }
        }

        /// <summary>
        /// Kept only: this grid has no in-place editing.
        /// </summary>
        public iGBool SingleClickEdit
        {
            get { return _SingleClickEdit; }
            set { _SingleClickEdit = value; }
        }

        /// <summary>
        /// HasButton draws a "..." button at the right of each cell of the column.
        /// </summary>
        public iGCellTypeFlags TypeFlags
        {
            get { return _TypeFlags; }
            set { _TypeFlags = value; }
        }

        /// <summary>
        /// Check draws a check box, ticked when the cell's Value is true.
        /// </summary>
        public iGCellType Type
        {
            get { return _Type; }
            set { _Type = value; }
        }
    }

    /// <summary>
    /// The designer's form of a cell style, assigned to iGColPattern.CellStyle.
    /// </summary>
    public class iGCellStyleDesign : iGCellStyle
    {
        public iGCellStyleDesign()
            : base(true)
        {
        }
    }

    public class iGColHdrStyle
    {
        private iGCustomDrawFlags _CustomDrawFlags;

        /// <summary>
        /// The flag is accepted as the callers pass it and changes nothing here.
        /// </summary>
        public iGColHdrStyle(bool defaultStyle)
        {
        }

        /// <summary>
        /// With Background the grid raises CustomDrawColHdrBackground instead of painting the
        /// header cell's background itself.
        /// </summary>
        public iGCustomDrawFlags CustomDrawFlags
        {
            get { return _CustomDrawFlags; }
            set { _CustomDrawFlags = value; }
        }
    }

    public class iGPenStyle
    {
        private readonly Color _Color;
        private readonly int _Width;
        private readonly DashStyle _DashStyle;

        public iGPenStyle(Color color, int width, DashStyle dashStyle)
        {
            _Color = color;
            _Width = width;
            _DashStyle = dashStyle;
        }

        internal Pen CreatePen()
        {
            Pen pen = new Pen(_Color, _Width);
            pen.DashStyle = _DashStyle;
            return pen;
        }
    }

    public class iGColPattern
    {
        private string _Key;
        private string _Text;
        private int _Width = 60;
        private iGCellStyle _CellStyle;
        private iGColHdrStyle _ColHdrStyle;
        private bool _AllowGrouping = true;
        private bool _AllowMoving = true;
        private bool _AllowSizing = true;
        private iGSortOrder _SortOrder = iGSortOrder.None;

        public string Key
        {
            get { return _Key; }
            set { _Key = value; }
        }

        /// <summary>
        /// The header caption.
        /// </summary>
        public string Text
        {
            get { return _Text; }
            set { _Text = value; }
        }

        public int Width
        {
            get { return _Width; }
            set { _Width = value; }
        }

        public iGCellStyle CellStyle
        {
            get { return _CellStyle; }
            set { _CellStyle = value; }
        }

        public iGColHdrStyle ColHdrStyle
        {
            get { return _ColHdrStyle; }
            set { _ColHdrStyle = value; }
        }

        /// <summary>
        /// Kept only: this grid does not group rows.
        /// </summary>
        public bool AllowGrouping
        {
            get { return _AllowGrouping; }
            set { _AllowGrouping = value; }
        }

        /// <summary>
        /// Kept only: columns stay in the order they were added.
        /// </summary>
        public bool AllowMoving
        {
            get { return _AllowMoving; }
            set { _AllowMoving = value; }
        }

        /// <summary>
        /// A column that does not allow sizing keeps its width when the grid resizes columns.
        /// </summary>
        public bool AllowSizing
        {
            get { return _AllowSizing; }
            set { _AllowSizing = value; }
        }

        /// <summary>
        /// The column's starting sort order, used by iGrid.Sort.
        /// </summary>
        public iGSortOrder SortOrder
        {
            get { return _SortOrder; }
            set { _SortOrder = value; }
        }
    }

    public class iGRowPattern
    {
        private int _Height = 18;

        public int Height
        {
            get { return _Height; }
            set { _Height = Math.Max(1, value); }
        }
    }

    public class iGCellPattern
    {
        private object _Value;

        public object Value
        {
            get { return _Value; }
            set { _Value = value; }
        }
    }

    public class iGCellClickEventArgs : EventArgs
    {
        private readonly int _RowIndex;
        private readonly int _ColIndex;

        internal iGCellClickEventArgs(int rowIndex, int colIndex)
        {
            _RowIndex = rowIndex;
            _ColIndex = colIndex;
        }

        public int RowIndex
        {
            get { return _RowIndex; }
        }

        public int ColIndex
        {
            get { return _ColIndex; }
        }
    }

    public delegate void iGCellClickEventHandler(object sender, iGCellClickEventArgs e);

    public class iGAfterCommitEditEventArgs : iGCellClickEventArgs
    {
        internal iGAfterCommitEditEventArgs(int rowIndex, int colIndex)
            : base(rowIndex, colIndex)
        {
        }
    }

    public delegate void iGAfterCommitEditEventHandler(object sender, iGAfterCommitEditEventArgs e);

    /// <summary>
    /// Asks for the text color of one row; Color starts as the grid's ForeColor.
    /// </summary>
    public class iGDynamicColorEventArgs : EventArgs
    {
        private readonly int _RowIndex;
        private Color _Color;

        internal iGDynamicColorEventArgs(int rowIndex, Color color)
        {
            _RowIndex = rowIndex;
            _Color = color;
        }

        public int RowIndex
        {
            get { return _RowIndex; }
        }

        public Color Color
        {
            get { return _Color; }
            set { _Color = value; }
        }
    }

    public delegate void iGDynamicColorEventHandler(object sender, iGDynamicColorEventArgs e);

    public class iGCustomDrawColHdrEventArgs : EventArgs
    {
        private readonly Graphics _Graphics;
        private readonly Rectangle _Bounds;

        internal iGCustomDrawColHdrEventArgs(Graphics graphics, Rectangle bounds)
        {
            _Graphics = graphics;
            _Bounds = bounds;
        }

        public Graphics Graphics
        {
            get { return _Graphics; }
        }

        public Rectangle Bounds
        {
            get { return _Bounds; }
        }
    }

    public delegate void iGCustomDrawColHdrEventHandler(object sender, iGCustomDrawColHdrEventArgs e);
}

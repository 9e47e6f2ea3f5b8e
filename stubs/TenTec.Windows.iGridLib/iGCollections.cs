// Stands in for the commercial TenTec iGrid control (TenTec.Windows.iGridLib), which can't be had:
// its columns, rows, cells, header, grid lines and vertical scroll bar, as the GUI tool uses them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace TenTec.Windows.iGridLib
{
    public class iGCol
    {
        private readonly iGrid _Grid;
        private readonly int _Index;
        private readonly string _Key;
        private readonly string _Text;
        private readonly bool _AllowSizing;
        private iGCellStyle _CellStyle;
        private iGColHdrStyle _ColHdrStyle;
        private int _Width;
        private int _BaseWidth;
        private int _MinWidth;
        private iGSortOrder _SortOrder;

        internal iGCol(iGrid grid, int index, iGColPattern pattern)
        {
            _Grid = grid;
            _Index = index;
            _Key = pattern.Key;
            _Text = pattern.Text;
            _AllowSizing = pattern.AllowSizing;
            _CellStyle = pattern.CellStyle != null ? pattern.CellStyle : new iGCellStyle(true);
            _ColHdrStyle = pattern.ColHdrStyle != null ? pattern.ColHdrStyle : new iGColHdrStyle(true);
            _Width = Math.Max(0, pattern.Width);
            _BaseWidth = _Width;
            _SortOrder = pattern.SortOrder;
        }

        public iGCellStyle CellStyle
        {
            get { return _CellStyle; }
        }

        public iGColHdrStyle ColHdrStyle
        {
            get { return _ColHdrStyle; }
        }

        /// <summary>
        /// Setting it also makes it the width that automatic resizing scales from.
        /// </summary>
        public int Width
        {
            get { return _Width; }
            set
            {
                _Width = Math.Max(_MinWidth, value);
                _BaseWidth = _Width;
                _Grid.UpdateView();
            }
        }

        public int MinWidth
        {
            get { return _MinWidth; }
            set
            {
                _MinWidth = Math.Max(0, value);
                if (_Width < _MinWidth)
                    Width = _MinWidth;
            }
        }

        /// <summary>
        /// The column's left edge inside the grid: the widths of the columns before it.
        /// </summary>
        public int X
        {
            get
            {
                int x = 0;
                for (int i = 0; i < _Index; i++)
                    x += _Grid.Cols[i].Width;
                return x;
            }
        }

        internal int Index
        {
            get { return _Index; }
        }

        internal string Key
        {
            get { return _Key; }
        }

        internal string Text
        {
            get { return _Text; }
        }

        internal bool AllowSizing
        {
            get { return _AllowSizing; }
        }

        internal int BaseWidth
        {
            get { return _BaseWidth; }
        }

        internal iGSortOrder SortOrder
        {
            get { return _SortOrder; }
            set { _SortOrder = value; }
        }

        /// <summary>
        /// Used by automatic resizing: changes the shown width but not the one it scales from.
        /// </summary>
        internal void SetAutoWidth(int width)
        {
            _Width = Math.Max(_MinWidth, width);
        }
    }

    public class iGColCollection : IEnumerable<iGCol>
    {
        private readonly iGrid _Grid;
        private readonly List<iGCol> _List = new List<iGCol>();

        internal iGColCollection(iGrid grid)
        {
            _Grid = grid;
        }

        public int Count
        {
            get { return _List.Count; }
        }

        public iGCol this[int index]
        {
            get { return _List[index]; }
        }

        public iGCol this[string key]
        {
            get
            {
                foreach (iGCol col in _List)
                {
                    if (col.Key == key)
                        return col;
                }
                throw new ArgumentException(String.Format("There is no column with the key \"{0}\".", key), "key");
            }
        }

        public void AddRange(iGColPattern[] patterns)
        {
            foreach (iGColPattern pattern in patterns)
                _List.Add(new iGCol(_Grid, _List.Count, pattern));
            _Grid.UpdateView();
        }

        public IEnumerator<iGCol> GetEnumerator()
        {
            return _List.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _List.GetEnumerator();
        }
    }

    public class iGCell
    {
        private readonly iGRow _Row;
        private readonly int _ColIndex;
        private object _Value;
        private object _AuxValue;
        private int _ImageIndex = -1;

        internal iGCell(iGRow row, int colIndex)
        {
            _Row = row;
            _ColIndex = colIndex;
        }

        /// <summary>
        /// Shown as text, or as a check box (true = ticked) in a column of type Check.
        /// </summary>
        public object Value
        {
            get { return _Value; }
            set
            {
                _Value = value;
                _Row.Grid.InvalidateGrid();
            }
        }

        /// <summary>
        /// Any object the caller keeps with the cell; never shown.
        /// </summary>
        public object AuxValue
        {
            get { return _AuxValue; }
            set { _AuxValue = value; }
        }

        /// <summary>
        /// Index into the grid's ImageList; -1 (or an index outside the list) shows no image.
        /// </summary>
        public int ImageIndex
        {
            get { return _ImageIndex; }
            set
            {
                _ImageIndex = value;
                _Row.Grid.InvalidateGrid();
            }
        }

        public int ColIndex
        {
            get { return _ColIndex; }
        }

        internal iGRow Row
        {
            get { return _Row; }
        }
    }

    public class iGRowCellCollection
    {
        private readonly iGRow _Row;
        private readonly List<iGCell> _List = new List<iGCell>();

        internal iGRowCellCollection(iGRow row)
        {
            _Row = row;
        }

        public iGCell this[int colIndex]
        {
            get
            {
                if (colIndex < 0 || colIndex >= _Row.Grid.Cols.Count)
                    throw new ArgumentOutOfRangeException("colIndex");
                // Cells are made on first use, so columns added after the row still get cells.
                while (_List.Count <= colIndex)
                    _List.Add(new iGCell(_Row, _List.Count));
                return _List[colIndex];
            }
        }

        public iGCell this[string colKey]
        {
            get { return this[_Row.Grid.Cols[colKey].Index]; }
        }
    }

    public class iGRow
    {
        private readonly iGrid _Grid;
        private readonly iGRowCellCollection _Cells;
        private readonly int _Height;
        private int _Index;
        private object _Tag;

        internal iGRow(iGrid grid, int index, int height)
        {
            _Grid = grid;
            _Index = index;
            _Height = height;
            _Cells = new iGRowCellCollection(this);
        }

        public iGRowCellCollection Cells
        {
            get { return _Cells; }
        }

        public object Tag
        {
            get { return _Tag; }
            set { _Tag = value; }
        }

        /// <summary>
        /// The row's position in the grid; it changes when the grid is sorted.
        /// </summary>
        public int Index
        {
            get { return _Index; }
        }

        internal iGrid Grid
        {
            get { return _Grid; }
        }

        internal int Height
        {
            get { return _Height; }
        }

        internal void SetIndex(int index)
        {
            _Index = index;
        }
    }

    public class iGRowCollection : IEnumerable<iGRow>
    {
        private readonly iGrid _Grid;
        private List<iGRow> _List = new List<iGRow>();

        internal iGRowCollection(iGrid grid)
        {
            _Grid = grid;
        }

        public int Count
        {
            get { return _List.Count; }
        }

        public iGRow this[int index]
        {
            get { return _List[index]; }
        }

        /// <summary>
        /// Adds an empty row at the end, as high as the grid's DefaultRow.
        /// </summary>
        public iGRow Add()
        {
            iGRow row = new iGRow(_Grid, _List.Count, _Grid.DefaultRow.Height);
            _List.Add(row);
            _Grid.UpdateView();
            return row;
        }

        /// <summary>
        /// Adds one row per row pattern. Each row takes an equal share of cellPatterns; when a
        /// share has more entries than the grid has columns, the leading extra ones belong to the
        /// row itself and are skipped, and the rest fill the columns in order.
        /// </summary>
        public void AddRange(iGRowPattern[] rowPatterns, iGCellPattern[] cellPatterns)
        {
            int colCount = _Grid.Cols.Count;
            int share = (rowPatterns.Length > 0 && cellPatterns != null) ? cellPatterns.Length / rowPatterns.Length : 0;
            int skip = Math.Max(0, share - colCount);
            for (int r = 0; r < rowPatterns.Length; r++)
            {
                iGRow row = new iGRow(_Grid, _List.Count, rowPatterns[r].Height);
                _List.Add(row);
                for (int c = 0; c < colCount && skip + c < share; c++)
                {
                    iGCellPattern cellPattern = cellPatterns[r * share + skip + c];
                    if (cellPattern != null)
                        row.Cells[c].Value = cellPattern.Value;
                }
            }
            _Grid.UpdateView();
        }

        /// <summary>
        /// Removes every row; the grid is left without a current row and scrolled to the top.
        /// </summary>
        public void Clear()
        {
            _List.Clear();
            _Grid.OnRowsCleared();
        }

        public IEnumerator<iGRow> GetEnumerator()
        {
            return _List.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _List.GetEnumerator();
        }

        /// <summary>
        /// A stable sort on one column's values: rows with equal values keep their order.
        /// </summary>
        internal void SortBy(int colIndex, bool descending)
        {
            List<iGRow> sorted = new List<iGRow>(_List);
            sorted.Sort(delegate(iGRow a, iGRow b)
            {
                int result = CompareValues(a.Cells[colIndex].Value, b.Cells[colIndex].Value);
                if (descending)
                    result = -result;
                return result != 0 ? result : a.Index.CompareTo(b.Index);
            });
            _List = sorted;
            for (int i = 0; i < _List.Count; i++)
                _List[i].SetIndex(i);
        }

        private static int CompareValues(object a, object b)
        {
            if (a == null || b == null)
                return (a == null ? 0 : 1) - (b == null ? 0 : 1);
            if (a.GetType() == b.GetType() && a is IComparable)
                return ((IComparable)a).CompareTo(b);
            return String.Compare(Convert.ToString(a), Convert.ToString(b), StringComparison.CurrentCultureIgnoreCase);
        }
    }

    public class iGHeader
    {
        private readonly iGrid _Grid;
        private int _Height = 20;
        private bool _HotTracking = true;
        private bool _AllowPress = true;

        internal iGHeader(iGrid grid)
        {
            _Grid = grid;
        }

        public int Height
        {
            get { return _Height; }
            set
            {
                _Height = Math.Max(0, value);
                _Grid.UpdateView();
            }
        }

        /// <summary>
        /// Lights up the header cell under the mouse.
        /// </summary>
        public bool HotTracking
        {
            get { return _HotTracking; }
            set
            {
                _HotTracking = value;
                _Grid.InvalidateGrid();
            }
        }

        /// <summary>
        /// Lets a click on a header cell sort the rows by that column.
        /// </summary>
        public bool AllowPress
        {
            get { return _AllowPress; }
            set { _AllowPress = value; }
        }
    }

    public class iGGridLines
    {
        private readonly iGrid _Grid;
        private iGGridLinesMode _Mode = iGGridLinesMode.Horizontal;
        private iGGridLinesMode _ExtendMode = iGGridLinesMode.None;
        private iGPenStyle _GroupRows;
        private iGPenStyle _Horizontal;
        private iGPenStyle _HorizontalExtended;
        private iGPenStyle _HorizontalLastRow;

        internal iGGridLines(iGrid grid)
        {
            _Grid = grid;
            _GroupRows = new iGPenStyle(SystemColors.ControlLight, 1, DashStyle.Solid);
            _Horizontal = new iGPenStyle(SystemColors.ControlLight, 1, DashStyle.Solid);
            _HorizontalExtended = new iGPenStyle(SystemColors.ControlLight, 1, DashStyle.Solid);
            _HorizontalLastRow = new iGPenStyle(SystemColors.ControlLight, 1, DashStyle.Solid);
        }

        /// <summary>
        /// Horizontal draws a line under each row.
        /// </summary>
        public iGGridLinesMode Mode
        {
            get { return _Mode; }
            set
            {
                _Mode = value;
                _Grid.InvalidateGrid();
            }
        }

        /// <summary>
        /// Horizontal goes on drawing row lines in the empty space below the last row.
        /// </summary>
        public iGGridLinesMode ExtendMode
        {
            get { return _ExtendMode; }
            set
            {
                _ExtendMode = value;
                _Grid.InvalidateGrid();
            }
        }

        /// <summary>
        /// Kept only: this grid does not group rows.
        /// </summary>
        public iGPenStyle GroupRows
        {
            get { return _GroupRows; }
            set { _GroupRows = value; }
        }

        public iGPenStyle Horizontal
        {
            get { return _Horizontal; }
            set
            {
                _Horizontal = value;
                _Grid.InvalidateGrid();
            }
        }

        public iGPenStyle HorizontalExtended
        {
            get { return _HorizontalExtended; }
            set
            {
                _HorizontalExtended = value;
                _Grid.InvalidateGrid();
            }
        }

        public iGPenStyle HorizontalLastRow
        {
            get { return _HorizontalLastRow; }
            set
            {
                _HorizontalLastRow = value;
                _Grid.InvalidateGrid();
            }
        }
    }

    /// <summary>
    /// The grid's vertical scroll position, counted in rows: Value is the index of the top row
    /// shown, and Maximum the highest top row that still leaves the view filled. A WinForms
    /// VScrollBar shows it while there are more rows than fit.
    /// </summary>
    public class iGScrollBar
    {
        private readonly iGrid _Grid;
        private readonly VScrollBar _Bar;
        private int _Value;
        private bool _Syncing;

        internal iGScrollBar(iGrid grid)
        {
            _Grid = grid;
            _Bar = new VScrollBar();
            _Bar.Visible = false;
            _Bar.SmallChange = 1;
            _Bar.ValueChanged += new EventHandler(Bar_ValueChanged);
        }

        public int Value
        {
            get { return Math.Min(_Value, Maximum); }
            set
            {
                int newValue = Math.Max(Minimum, Math.Min(value, Maximum));
                if (newValue == _Value)
                    return;
                _Value = newValue;
                _Grid.UpdateView();
            }
        }

        public int SmallChange
        {
            get { return _Bar.SmallChange; }
        }

        public int Minimum
        {
            get { return 0; }
        }

        public int Maximum
        {
            get { return _Grid.GetMaxTopRow(); }
        }

        internal VScrollBar Bar
        {
            get { return _Bar; }
        }

        internal void Reset()
        {
            _Value = 0;
        }

        /// <summary>
        /// Brings the WinForms bar in line with the rows: placed at bounds, shown only when the
        /// rows do not all fit.
        /// </summary>
        internal void Sync(Rectangle bounds)
        {
            int maximum = Maximum;
            int shownRows = Math.Max(1, _Grid.Rows.Count - maximum);
            _Syncing = true;
            try
            {
                _Bar.Bounds = bounds;
                _Bar.Value = 0;
                _Bar.Minimum = 0;
                _Bar.Maximum = maximum + shownRows - 1;
                _Bar.LargeChange = shownRows;
                _Bar.Value = Value;
                _Bar.Visible = maximum > 0;
            }
            finally
            {
                _Syncing = false;
            }
        }

        private void Bar_ValueChanged(object sender, EventArgs e)
        {
            if (_Syncing)
                return;
            _Value = _Bar.Value;
            _Grid.InvalidateGrid();
        }
    }
}

// Stands in for FarPoint.Win.Spread.SheetView, Cell, Column and Row (FarPoint Spread for Windows Forms): one sheet of
// cells, held and shown by a System.Windows.Forms.DataGridView, with cell borders, spans and text overflow painted on it.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace FarPoint.Win.Spread
{
    /// <summary>
    /// One sheet of a spread.
    /// </summary>
    public class SheetView
    {
        private int rowCount;
        private readonly Dictionary<long, Cell> cells = new Dictionary<long, Cell>();
        private readonly List<Rectangle> spans = new List<Rectangle>();

        public SheetView()
        {
            this.Grid = new System.Windows.Forms.DataGridView();
            this.Grid.Dock = DockStyle.Fill;
            this.Grid.AllowUserToAddRows = false;
            this.Grid.AllowUserToDeleteRows = false;
            this.Grid.AllowUserToOrderColumns = false;
            this.Grid.RowHeadersWidth = 50;
            this.Grid.CellPainting += this.Grid_CellPainting;
            this.Page = new TabPage();
            this.Page.Controls.Add(this.Grid);
            this.DefaultStyle = new StyleInfo(this);
            this.Columns = new ColumnCollection(this);
            this.Rows = new RowCollection(this);
        }

        internal System.Windows.Forms.DataGridView Grid { get; }
        internal TabPage Page { get; }
        internal FpSpread Owner { get; set; }
        internal IEnumerable<Rectangle> Spans { get { return this.spans; } }

        public string SheetName
        {
            get { return this.Page.Text; }
            set { this.Page.Text = value; }
        }

        public StyleInfo DefaultStyle { get; }

        public Color GrayAreaBackColor
        {
            get { return this.Grid.BackgroundColor; }
            set { this.Grid.BackgroundColor = value; }
        }

        public bool AutoUpdateNotes { get; set; }

        /// <summary>
        /// Sheets of this stand-in hold no formulas, so there is nothing to recalculate.
        /// </summary>
        public bool AutoCalculation { get; set; }

        /// <summary>
        /// A protected sheet cannot be edited.
        /// </summary>
        public bool Protect
        {
            // Here the whole grid becomes read-only. In FarPoint Spread, Protect blocks edits only
            // to cells whose Locked style is set, although that is every cell by default.
            get { return this.Grid.ReadOnly; }
            set { this.Grid.ReadOnly = value; }
        }

        public int RowCount
        {
            get { return this.rowCount; }
            set
            {
                this.rowCount = value;
                // A grid without columns holds no rows; the count is applied once columns exist.
                if (this.Grid.ColumnCount > 0)
                    this.SyncRows();
            }
        }

        public int ColumnCount
        {
            get { return this.Grid.ColumnCount; }
            set
            {
                int old = this.Grid.ColumnCount;
                this.Grid.ColumnCount = value;
                for (int c = old; c < value; c++)
                {
                    this.Grid.Columns[c].HeaderText = ColumnName(c);
                    this.Grid.Columns[c].SortMode = DataGridViewColumnSortMode.NotSortable;
                }
                if (value > 0)
                    this.SyncRows();
            }
        }

        /// <summary>
        /// These indexes only choose the cell that ActiveCell returns and do not move the grid's
        /// current cell. In FarPoint Spread, setting them moves the active cell.
        /// </summary>
        public int ActiveRowIndex { get; set; }
        public int ActiveColumnIndex { get; set; }

        public Cell ActiveCell
        {
            get { return this.GetCell(this.ActiveRowIndex, this.ActiveColumnIndex); }
        }

        public ColumnCollection Columns { get; }
        public RowCollection Rows { get; }

        /// <summary>
        /// Joins a block of cells so that the text of its top left cell spans the block.
        /// </summary>
        public void AddSpanCell(int row, int column, int rowCount, int columnCount)
        {
            this.spans.Add(new Rectangle(column, row, columnCount, rowCount));
            this.Grid.Invalidate();
        }

        /// <summary>
        /// The size the text of a cell needs, with the cell's padding.
        /// </summary>
        public Size GetPreferredCellSize(int row, int column)
        {
            Cell cell = this.GetCell(row, column);
            Font font = cell.Font ?? this.Grid.DefaultCellStyle.Font ?? this.Grid.Font;
            Size text = TextRenderer.MeasureText(cell.Text, font);
            return new Size(text.Width + 8, text.Height + 6);
        }

        internal Cell GetCell(int row, int column)
        {
            long key = ((long)row << 32) | (uint)column;
            Cell cell;
            if (!this.cells.TryGetValue(key, out cell))
            {
                cell = new Cell(this, row, column);
                this.cells[key] = cell;
            }
            return cell;
        }

        internal Cell FindCell(int row, int column)
        {
            Cell cell;
            this.cells.TryGetValue(((long)row << 32) | (uint)column, out cell);
            return cell;
        }

        internal object GetValue(int row, int column)
        {
            if (row >= this.Grid.RowCount || column >= this.Grid.ColumnCount)
                return null;
            return this.Grid[column, row].Value;
        }

        /// <summary>
        /// Spreadsheet name of a column: A, B, ..., Z, AA, AB, ...
        /// </summary>
        internal static string ColumnName(int column)
        {
            string name = string.Empty;
            for (int n = column + 1; n > 0; n = (n - 1) / 26)
                name = (char)('A' + (n - 1) % 26) + name;
            return name;
        }

        private void SyncRows()
        {
            int old = this.Grid.RowCount;
            this.Grid.RowCount = this.rowCount;
            for (int r = old; r < this.rowCount; r++)
                this.Grid.Rows[r].HeaderCell.Value = (r + 1).ToString(CultureInfo.InvariantCulture);
        }

        internal DataGridViewContentAlignment Alignment(CellHorizontalAlignment horizontal)
        {
            int h = horizontal == CellHorizontalAlignment.Center ? 1 : horizontal == CellHorizontalAlignment.Right ? 2 : 0;
            int v = this.DefaultStyle.VerticalAlignment == CellVerticalAlignment.Top ? 0 : this.DefaultStyle.VerticalAlignment == CellVerticalAlignment.Bottom ? 2 : 1;
            return (DataGridViewContentAlignment)(1 << (v * 4 + h));
        }

        /// <summary>
        /// Paints a cell: background and grid lines, then the text that shows in it (its own, or the text of a cell to
        /// its left that spans or overflows into it), then the cell's border.
        /// </summary>
        private void Grid_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            if (e.RowIndex < 0 || e.ColumnIndex < 0)
                return;

            int source = e.ColumnIndex;
            int last = e.ColumnIndex;
            Rectangle span = this.spans.Find(s => s.Contains(e.ColumnIndex, e.RowIndex));
            if (span.Width > 0)
            {
                source = span.X;
                last = Math.Min(span.Right, this.Grid.ColumnCount) - 1;
            }
            else if (this.Owner != null && this.Owner.AllowCellOverflow)
            {
                // Left aligned text overflows to the right through empty cells.
                if (IsEmpty(this.GetValue(e.RowIndex, source)))
                {
                    while (source > 0 && IsEmpty(this.GetValue(e.RowIndex, source)))
                        source--;
                    if (IsEmpty(this.GetValue(e.RowIndex, source)) || !this.IsLeftAligned(e.RowIndex, source))
                        source = e.ColumnIndex;
                }
                if (!IsEmpty(this.GetValue(e.RowIndex, source)) && this.IsLeftAligned(e.RowIndex, source))
                {
                    while (last + 1 < this.Grid.ColumnCount && IsEmpty(this.GetValue(e.RowIndex, last + 1)))
                        last++;
                }
            }

            // Selected cells are highlighted only while the user works in the grid.
            bool selected = (e.State & DataGridViewElementStates.Selected) != 0 && this.Grid.Focused;
            e.PaintBackground(e.CellBounds, selected);

            // The text is laid out over the columns source..last, and clipped to this cell.
            int x = e.CellBounds.X;
            for (int c = source; c < e.ColumnIndex; c++)
                x -= this.Grid.Columns[c].Width;
            int width = 0;
            for (int c = source; c <= last; c++)
                width += this.Grid.Columns[c].Width;
            Cell cell = this.GetCell(e.RowIndex, source);
            DataGridViewCell gridCell = this.Grid[source, e.RowIndex];
            Font font = gridCell.Style.Font ?? e.CellStyle.Font;
            Color color = selected ? e.CellStyle.SelectionForeColor : e.CellStyle.ForeColor;
            Rectangle textRect = new Rectangle(x + 2, e.CellBounds.Y, width - 5, e.CellBounds.Height - 1);
            StringFormat format = new StringFormat(StringFormatFlags.NoWrap) { Trimming = StringTrimming.EllipsisCharacter };
            DataGridViewContentAlignment align = gridCell.Style.Alignment != DataGridViewContentAlignment.NotSet ? gridCell.Style.Alignment : this.Alignment(CellHorizontalAlignment.Left);
            int h = (int)align, v = 0;
            while (h >= 8) { h >>= 4; v++; }
            format.Alignment = h == 1 ? StringAlignment.Near : h == 2 ? StringAlignment.Center : StringAlignment.Far;
            format.LineAlignment = v == 0 ? StringAlignment.Near : v == 1 ? StringAlignment.Center : StringAlignment.Far;

            System.Drawing.Drawing2D.GraphicsState state = e.Graphics.Save();
            e.Graphics.SetClip(new Rectangle(e.CellBounds.X, e.CellBounds.Y, e.CellBounds.Width - 1, e.CellBounds.Height - 1), System.Drawing.Drawing2D.CombineMode.Intersect);
            using (Brush brush = new SolidBrush(color))
                e.Graphics.DrawString(cell.Text, font, brush, textRect, format);
            e.Graphics.Restore(state);
            format.Dispose();

            Cell own = this.FindCell(e.RowIndex, e.ColumnIndex);
            if (own != null && own.Border != null)
            {
                using (Pen pen = new Pen(own.Border.Color, own.Border.Thickness))
                {
                    Rectangle b = e.CellBounds;
                    if (own.Border.Left) e.Graphics.DrawLine(pen, b.Left, b.Top, b.Left, b.Bottom - 1);
                    if (own.Border.Top) e.Graphics.DrawLine(pen, b.Left, b.Top, b.Right - 1, b.Top);
                    if (own.Border.Right) e.Graphics.DrawLine(pen, b.Right - 1, b.Top, b.Right - 1, b.Bottom - 1);
                    if (own.Border.Bottom) e.Graphics.DrawLine(pen, b.Left, b.Bottom - 1, b.Right - 1, b.Bottom - 1);
                }
            }
            e.Handled = true;
        }

        private bool IsLeftAligned(int row, int column)
        {
            Cell cell = this.FindCell(row, column);
            // General counts as left aligned here whatever the value, so a number may overflow to
            // the right. In FarPoint Spread, General alignment puts numbers on the right and only
            // text on the left, as Excel does.
            return cell == null || cell.HorizontalAlignment == CellHorizontalAlignment.Left || cell.HorizontalAlignment == CellHorizontalAlignment.General;
        }

        private static bool IsEmpty(object value)
        {
            return value == null || value is DBNull || (value is string && ((string)value).Length == 0);
        }
    }

    /// <summary>
    /// Style that every cell of a sheet starts with.
    /// </summary>
    public class StyleInfo
    {
        private readonly SheetView sheet;
        private CellVerticalAlignment vertical = CellVerticalAlignment.General;

        internal StyleInfo(SheetView sheet)
        {
            this.sheet = sheet;
        }

        public CellVerticalAlignment VerticalAlignment
        {
            get { return this.vertical; }
            set
            {
                this.vertical = value;
                this.sheet.Grid.DefaultCellStyle.Alignment = this.sheet.Alignment(CellHorizontalAlignment.Left);
            }
        }
    }

    /// <summary>
    /// One cell of a sheet.
    /// </summary>
    public class Cell
    {
        private readonly SheetView sheet;
        private CellHorizontalAlignment horizontal = CellHorizontalAlignment.General;
        private Font font;
        private NumberCellType cellType;

        internal Cell(SheetView sheet, int row, int column)
        {
            this.sheet = sheet;
            this.Row = row;
            this.Column = column;
        }

        internal int Row { get; }
        internal int Column { get; }

        public object Value
        {
            get { return this.sheet.GetValue(this.Row, this.Column); }
            set { this.GridCell.Value = value; }
        }

        public CellHorizontalAlignment HorizontalAlignment
        {
            get { return this.horizontal; }
            set
            {
                this.horizontal = value;
                this.GridCell.Style.Alignment = this.sheet.Alignment(value);
            }
        }

        public Font Font
        {
            get { return this.font; }
            set
            {
                this.font = value;
                this.GridCell.Style.Font = value;
            }
        }

        public LineBorder Border { get; set; }

        /// <summary>
        /// How the value is shown; null shows it as it is.
        /// </summary>
        public NumberCellType CellType
        {
            get { return this.cellType; }
            set
            {
                this.cellType = value;
                this.GridCell.Style.Format = value == null ? string.Empty : "F" + value.DecimalPlaces.ToString(CultureInfo.InvariantCulture);
                this.GridCell.Style.FormatProvider = value == null ? null : value.NumberFormat;
            }
        }

        /// <summary>
        /// The value as the sheet shows it.
        /// </summary>
        internal string Text
        {
            get
            {
                object value = this.Value;
                if (value == null || value is DBNull)
                    return string.Empty;
                IFormatProvider provider = (IFormatProvider)this.cellType?.NumberFormat ?? CultureInfo.CurrentCulture;
                if (this.cellType != null && value is IFormattable)
                    return ((IFormattable)value).ToString("F" + this.cellType.DecimalPlaces.ToString(CultureInfo.InvariantCulture), provider);
                return Convert.ToString(value, provider);
            }
        }

        private DataGridViewCell GridCell
        {
            get { return this.sheet.Grid[this.Column, this.Row]; }
        }
    }

    /// <summary>
    /// The columns of a sheet.
    /// </summary>
    public class ColumnCollection
    {
        private readonly SheetView sheet;

        internal ColumnCollection(SheetView sheet)
        {
            this.sheet = sheet;
        }

        public Column this[int index]
        {
            get { return new Column(this.sheet, index); }
        }
    }

    /// <summary>
    /// One column of a sheet.
    /// </summary>
    public class Column
    {
        private readonly SheetView sheet;
        private readonly int index;

        internal Column(SheetView sheet, int index)
        {
            this.sheet = sheet;
            this.index = index;
        }

        public float Width
        {
            get { return this.sheet.Grid.Columns[this.index].Width; }
            set { this.sheet.Grid.Columns[this.index].Width = Math.Max(2, (int)Math.Ceiling(value)); }
        }
    }

    /// <summary>
    /// The rows of a sheet.
    /// </summary>
    public class RowCollection
    {
        private readonly SheetView sheet;

        internal RowCollection(SheetView sheet)
        {
            this.sheet = sheet;
        }

        public Row this[int index]
        {
            get { return new Row(this.sheet, index); }
        }
    }

    /// <summary>
    /// One row of a sheet.
    /// </summary>
    public class Row
    {
        private readonly SheetView sheet;
        private readonly int index;

        internal Row(SheetView sheet, int index)
        {
            this.sheet = sheet;
            this.index = index;
        }

        public float Height
        {
            get { return this.sheet.Grid.Rows[this.index].Height; }
            set { this.sheet.Grid.Rows[this.index].Height = Math.Max(2, (int)Math.Ceiling(value)); }
        }
    }
}

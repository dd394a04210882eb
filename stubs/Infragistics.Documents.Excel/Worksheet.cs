// Stand-in for the worksheet classes of Infragistics.Documents.Excel (Infragistics Excel library): worksheets,
// rows, columns, cells and merged regions kept in memory (cell formats in WorksheetCellFormat.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Infragistics.Documents.Excel
{
    /// <summary>
    /// The worksheets of a workbook.
    /// </summary>
    public class WorksheetCollection : IEnumerable<Worksheet>
    {
        private readonly List<Worksheet> _worksheets = new List<Worksheet>();
        private readonly Workbook _workbook;

        internal WorksheetCollection(Workbook workbook)
        {
            _workbook = workbook;
        }

        /// <summary>
        /// Adds a worksheet of the given name at the end.
        /// </summary>
        /// <exception cref="ArgumentException">The name is empty, longer than 31 characters, or already used.</exception>
        public Worksheet Add(string name)
        {
            if (string.IsNullOrEmpty(name) || name.Length > 31)
                throw new ArgumentException("A worksheet name must have 1 to 31 characters.", nameof(name));
            if (_worksheets.Any(w => string.Equals(w.Name, name, StringComparison.OrdinalIgnoreCase)))
                throw new ArgumentException("A worksheet named '" + name + "' already exists.", nameof(name));
            var worksheet = new Worksheet(_workbook, name);
            _worksheets.Add(worksheet);
            return worksheet;
        }

        /// <summary>
        /// Removes every worksheet.
        /// </summary>
        public void Clear()
        {
            _worksheets.Clear();
        }

        internal void Move(Worksheet worksheet, int index)
        {
            if (index < 0 || index >= _worksheets.Count)
                throw new ArgumentOutOfRangeException(nameof(index));
            _worksheets.Remove(worksheet);
            _worksheets.Insert(index, worksheet);
        }

        internal int IndexOf(Worksheet worksheet)
        {
            return _worksheets.IndexOf(worksheet);
        }

        public IEnumerator<Worksheet> GetEnumerator()
        {
            return _worksheets.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// A worksheet.
    /// </summary>
    public class Worksheet
    {
        internal Worksheet(Workbook workbook, string name)
        {
            Workbook = workbook;
            Name = name;
            Rows = new WorksheetRowCollection(this);
            Columns = new WorksheetColumnCollection();
        }

        /// <summary>The workbook the sheet belongs to.</summary>
        public Workbook Workbook { get; }

        /// <summary>The sheet's name.</summary>
        public string Name { get; }

        /// <summary>The rows; a row is made when first reached by index.</summary>
        public WorksheetRowCollection Rows { get; }

        /// <summary>The columns; a column is made when first reached by index.</summary>
        public WorksheetColumnCollection Columns { get; }

        /// <summary>The merged cell regions.</summary>
        public WorksheetMergedCellsRegionCollection MergedCellsRegions { get; } = new WorksheetMergedCellsRegionCollection();

        /// <summary>
        /// Moves the sheet to the index among the workbook's sheets.
        /// </summary>
        public void MoveToIndex(int index)
        {
            Workbook.Worksheets.Move(this, index);
        }
    }

    /// <summary>
    /// The rows of a worksheet that have been reached, in index order.
    /// </summary>
    public class WorksheetRowCollection : WorksheetItemCollection<WorksheetRow>
    {
        internal WorksheetRowCollection(Worksheet worksheet) : base(index => new WorksheetRow(worksheet, index))
        {
        }
    }

    /// <summary>
    /// A row of a worksheet.
    /// </summary>
    public class WorksheetRow
    {
        internal WorksheetRow(Worksheet worksheet, int index)
        {
            Worksheet = worksheet;
            Index = index;
            Cells = new WorksheetCellCollection(this);
        }

        internal Worksheet Worksheet { get; }

        /// <summary>The row's index.</summary>
        public int Index { get; }

        /// <summary>The row's height in twips (1/20 point); -1 for the default height.</summary>
        public int Height { get; set; } = -1;

        /// <summary>The cells of the row that have been reached, in column order.</summary>
        public WorksheetCellCollection Cells { get; }
    }

    /// <summary>
    /// The cells of a row that have been reached, in column order.
    /// </summary>
    public class WorksheetCellCollection : WorksheetItemCollection<WorksheetCell>
    {
        internal WorksheetCellCollection(WorksheetRow row) : base(index => new WorksheetCell(row.Index, index))
        {
        }
    }

    /// <summary>
    /// A cell of a worksheet.
    /// </summary>
    public class WorksheetCell
    {
        internal WorksheetCell(int rowIndex, int columnIndex)
        {
            RowIndex = rowIndex;
            ColumnIndex = columnIndex;
        }

        /// <summary>The cell's row index.</summary>
        public int RowIndex { get; }

        /// <summary>The cell's column index.</summary>
        public int ColumnIndex { get; }

        /// <summary>The cell's value: a number, a string, a Boolean, a date or null.</summary>
        public object Value { get; set; }

        /// <summary>The cell's format.</summary>
        public WorksheetCellFormat CellFormat { get; } = new WorksheetCellFormat();

        /// <summary>The formula applied to the cell, without its "=", or null.</summary>
        internal string FormulaText { get; private set; }

        /// <summary>
        /// Applies a formula ("=" followed by the expression, in the workbook culture's syntax) to
        /// the cell; the cell's value becomes the formula's result when the workbook is opened.
        /// </summary>
        /// <exception cref="ArgumentException">The formula does not start with "=".</exception>
        public void ApplyFormula(string value)
        {
            if (string.IsNullOrEmpty(value) || value[0] != '=')
                throw new ArgumentException("A formula starts with '='.", nameof(value));
            FormulaText = value.Substring(1);
            Value = null;
        }
    }

    /// <summary>
    /// The columns of a worksheet that have been reached, in index order.
    /// </summary>
    public class WorksheetColumnCollection : WorksheetItemCollection<WorksheetColumn>
    {
        internal WorksheetColumnCollection() : base(index => new WorksheetColumn(index))
        {
        }
    }

    /// <summary>
    /// Items reached by index, each made when it is first reached, and enumerated in index order.
    /// </summary>
    public class WorksheetItemCollection<T> : IEnumerable<T>
    {
        private readonly SortedDictionary<int, T> _items = new SortedDictionary<int, T>();
        private readonly Func<int, T> _create;

        internal WorksheetItemCollection(Func<int, T> create)
        {
            _create = create;
        }

        /// <summary>The item at the index, made when it did not exist.</summary>
        public T this[int index]
        {
            get
            {
                if (index < 0)
                    throw new ArgumentOutOfRangeException(nameof(index));
                if (!_items.TryGetValue(index, out var item))
                    _items[index] = item = _create(index);
                return item;
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _items.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// A column of a worksheet.
    /// </summary>
    public class WorksheetColumn
    {
        internal WorksheetColumn(int index)
        {
            Index = index;
        }

        /// <summary>The column's index.</summary>
        public int Index { get; }

        /// <summary>The column's width in 1/256 of the width of a character; -1 for the default width.</summary>
        public int Width { get; set; } = -1;
    }

    /// <summary>
    /// A rectangle of cells shown as one.
    /// </summary>
    public class WorksheetMergedCellsRegion
    {
        internal WorksheetMergedCellsRegion(int firstRow, int firstColumn, int lastRow, int lastColumn)
        {
            FirstRow = firstRow;
            FirstColumn = firstColumn;
            LastRow = lastRow;
            LastColumn = lastColumn;
        }

        public int FirstRow { get; }
        public int FirstColumn { get; }
        public int LastRow { get; }
        public int LastColumn { get; }
    }

    /// <summary>
    /// The merged cell regions of a worksheet.
    /// </summary>
    public class WorksheetMergedCellsRegionCollection : IEnumerable<WorksheetMergedCellsRegion>
    {
        private readonly List<WorksheetMergedCellsRegion> _regions = new List<WorksheetMergedCellsRegion>();

        /// <summary>
        /// Merges the cells from the first to the last row and column.
        /// </summary>
        /// <exception cref="ArgumentException">The region is empty or overlaps another.</exception>
        public WorksheetMergedCellsRegion Add(int firstRow, short firstColumn, int lastRow, short lastColumn)
        {
            if (firstRow < 0 || firstColumn < 0 || lastRow < firstRow || lastColumn < firstColumn)
                throw new ArgumentException("The region's bounds are not valid.");
            if (_regions.Any(r => r.FirstRow <= lastRow && firstRow <= r.LastRow && r.FirstColumn <= lastColumn && firstColumn <= r.LastColumn))
                throw new ArgumentException("The region overlaps a merged region.");
            var region = new WorksheetMergedCellsRegion(firstRow, firstColumn, lastRow, lastColumn);
            _regions.Add(region);
            return region;
        }

        public IEnumerator<WorksheetMergedCellsRegion> GetEnumerator()
        {
            return _regions.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}

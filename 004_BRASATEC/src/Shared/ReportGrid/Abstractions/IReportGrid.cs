using System;
using System.Drawing;

namespace BRASATEC.Shared.ReportGrid.Abstractions
{
    /// <summary>
    /// A report made of tabs of cells, written like a text: Write fills the current cell and
    /// moves to the next column, LineFeed moves to the first column of a later row.
    /// </summary>
    public interface IReportGrid
    {
        /// <summary>
        /// Gets the row of the current cell.
        /// </summary>
        int Row { get; }

        /// <summary>
        /// Gets the column of the current cell.
        /// </summary>
        int Column { get; }

        /// <summary>
        /// Readies the report for writing; with addTab, a first tab with the given title is
        /// added.
        /// </summary>
        void BeginWriting(bool addTab, string title = "");

        /// <summary>
        /// Gets the number of decimals shown for numbers (precision 10^-n).
        /// </summary>
        int GetPrecision();

        /// <summary>
        /// Writes a value to the current cell, formats the cell and moves to the next column.
        /// </summary>
        void Write(object value,
            ReportGridContentType contentType = ReportGridContentType.Default,
            string format = null,
            ReportGridAlignment alignment = ReportGridAlignment.Default,
            ReportGridCellStyles cellStyles = ReportGridCellStyles.None,
            double? fontSize = null,
            ReportGridFontStyles fontStyles = ReportGridFontStyles.Default,
            Color? foreColor = null,
            Color? backColor = null);

        /// <summary>
        /// Moves the given number of columns to the right without writing.
        /// </summary>
        void NextColumn(int count = 1);

        /// <summary>
        /// Moves the given number of rows down, to the first column.
        /// </summary>
        void LineFeed(int count = 1);

        /// <summary>
        /// Merges the cells of a block into one cell.
        /// </summary>
        void MergeCells(int row, int column, int rowCount, int columnCount);

        /// <summary>
        /// Adds a tab, which becomes the tab written to, and optionally sets its title.
        /// </summary>
        void AddTab(string title = "");

        /// <summary>
        /// Finishes the report after the last write.
        /// </summary>
        void FinishedWriting();
    }

    /// <summary>
    /// The kind of content of a cell, which decides how its value is formatted.
    /// </summary>
    public enum ReportGridContentType
    {
        Default,
        None,
        Normal,
        Main,
        Text,
        String,
        FormattedText,
        Title1,
        Number,
        Integer,
        Currency,
        Percent
    }

    /// <summary>
    /// The horizontal alignment of a cell.
    /// </summary>
    public enum ReportGridAlignment
    {
        Default,
        Left,
        Center,
        Right
    }

    /// <summary>
    /// The styles of a cell; they can be combined.
    /// </summary>
    [Flags]
    public enum ReportGridCellStyles
    {
        None = 0,
        Default = None,
        Bold = 1 << 0,
        Shaded = 1 << 1,
        AutoFit = 1 << 2,
        BottomBorder = 1 << 3,
        Logical = 1 << 4,
        GrayBorder = 1 << 5,
        Border = 1 << 6,
        NormalLabel = 1 << 7,
        Sudden_End_Only = 1 << 8,
        NormalValue = 1 << 9,
        CircumscribeCell = 1 << 10,
        TopRow = 1 << 11,
        BackgroundColor = 1 << 12,
        StartNewCellGroup = 1 << 13,
        NoOutline = 1 << 14,
        ForegroundTextOnly = 1 << 15,
        FillBorderHeaders = 1 << 16,
        Total = 1 << 17,
        ThickBottomBorder = 1 << 18,
        Header = 1 << 19,
        WrapText = 1 << 20,
        AlignCenter = 1 << 21
    }

    /// <summary>
    /// The font styles of a cell; they can be combined.
    /// </summary>
    [Flags]
    public enum ReportGridFontStyles
    {
        None = 0,
        Default = None,
        Regular = None,
        Normal = None,
        Bold = 1,
        Italic = 2,
        Italics = Italic
    }
}

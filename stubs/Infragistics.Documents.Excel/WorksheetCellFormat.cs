// Stand-in for the cell format classes of Infragistics.Documents.Excel (Infragistics Excel library): a cell's number
// format, alignment, font, fill and borders, kept in memory and written to the .xlsx stylesheet by XlsxWriter.
using System;

namespace Infragistics.Documents.Excel
{
    /// <summary>
    /// A Boolean format setting that can be left at the default.
    /// </summary>
    public enum ExcelDefaultableBoolean
    {
        /// <summary>Not set: the default applies.</summary>
        Default,

        True,

        False
    }

    /// <summary>
    /// The horizontal alignment of a cell's content.
    /// </summary>
    public enum HorizontalCellAlignment
    {
        /// <summary>Not set: text to the left, numbers to the right.</summary>
        Default,

        Left,

        Center,

        Right
    }

    /// <summary>
    /// The line of a cell border.
    /// </summary>
    public enum CellBorderLineStyle
    {
        /// <summary>No border.</summary>
        Default,

        Thin,

        Thick,

        Double
    }

    /// <summary>
    /// A colour of a cell format.
    /// </summary>
    public class WorkbookColorInfo
    {
        public WorkbookColorInfo(System.Drawing.Color color)
        {
            Color = color;
        }

        /// <summary>The colour.</summary>
        public System.Drawing.Color Color { get; }
    }

    /// <summary>
    /// The background of a cell.
    /// </summary>
    public class CellFill
    {
        private CellFill(System.Drawing.Color color)
        {
            Color = color;
        }

        /// <summary>The colour the cell is filled with.</summary>
        public System.Drawing.Color Color { get; }

        /// <summary>
        /// Makes a fill of one colour.
        /// </summary>
        public static CellFill CreateSolidFill(System.Drawing.Color color)
        {
            return new CellFill(color);
        }
    }

    /// <summary>
    /// The font of a cell format.
    /// </summary>
    public class WorkbookFont
    {
        /// <summary>Whether the text is bold.</summary>
        public ExcelDefaultableBoolean Bold { get; set; }

        /// <summary>Whether the text is italic.</summary>
        public ExcelDefaultableBoolean Italic { get; set; }

        /// <summary>Whether the text is struck out.</summary>
        public ExcelDefaultableBoolean Strikeout { get; set; }

        /// <summary>The font height in twips (1/20 point); -1 for the default height.</summary>
        public int Height { get; set; } = -1;

        /// <summary>The text colour; null for the default colour.</summary>
        public WorkbookColorInfo ColorInfo { get; set; }

        internal void SetFormatting(WorkbookFont source)
        {
            Bold = source.Bold;
            Italic = source.Italic;
            Strikeout = source.Strikeout;
            Height = source.Height;
            ColorInfo = source.ColorInfo;
        }
    }

    /// <summary>
    /// The format of a cell.
    /// </summary>
    public class WorksheetCellFormat
    {
        /// <summary>The number format code, such as <c>0.00%</c>; null for the general format.</summary>
        public string FormatString { get; set; }

        /// <summary>The horizontal alignment of the content.</summary>
        public HorizontalCellAlignment Alignment { get; set; }

        /// <summary>Whether text wraps within the cell's width.</summary>
        public ExcelDefaultableBoolean WrapText { get; set; }

        /// <summary>The font.</summary>
        public WorkbookFont Font { get; } = new WorkbookFont();

        /// <summary>The background; null for none.</summary>
        public CellFill Fill { get; set; }

        public CellBorderLineStyle LeftBorderStyle { get; set; }
        public CellBorderLineStyle RightBorderStyle { get; set; }
        public CellBorderLineStyle TopBorderStyle { get; set; }
        public CellBorderLineStyle BottomBorderStyle { get; set; }

        /// <summary>The border colours; null for the default (black).</summary>
        public WorkbookColorInfo LeftBorderColorInfo { get; set; }
        public WorkbookColorInfo RightBorderColorInfo { get; set; }
        public WorkbookColorInfo TopBorderColorInfo { get; set; }
        public WorkbookColorInfo BottomBorderColorInfo { get; set; }

        /// <summary>
        /// Copies the formatting of another cell format into this one.
        /// </summary>
        public void SetFormatting(WorksheetCellFormat source)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));
            FormatString = source.FormatString;
            Alignment = source.Alignment;
            WrapText = source.WrapText;
            Font.SetFormatting(source.Font);
            Fill = source.Fill;
            LeftBorderStyle = source.LeftBorderStyle;
            RightBorderStyle = source.RightBorderStyle;
            TopBorderStyle = source.TopBorderStyle;
            BottomBorderStyle = source.BottomBorderStyle;
            LeftBorderColorInfo = source.LeftBorderColorInfo;
            RightBorderColorInfo = source.RightBorderColorInfo;
            TopBorderColorInfo = source.TopBorderColorInfo;
            BottomBorderColorInfo = source.BottomBorderColorInfo;
        }
    }
}

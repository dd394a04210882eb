/*
 * Writes report values into an Infragistics Excel workbook one cell at a time, moving a row/column
 * cursor so callers can stream a report left to right and row by row. Per-sheet state is kept in
 * fields: the cursor, the widest column reached, rows to merge out to that column, and the longest
 * text per auto-width column. That state becomes merged regions and column widths only when the
 * sheet is left through AddTab or SetCurrentSheet, or closed by FinishedWriting. Numeric cells get
 * Excel format strings built from the locale's separators and currency symbol, and the static
 * UpdateWorkbook methods rebuild those strings across a whole workbook.
 */
using Infragistics.Documents.Excel;
using BRASATEC.Analysis;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Media;

namespace BRASATEC.Windows.Simulation.Conjoint
{
    /// <summary>
    /// Instances come only from CreateNew or Attach, since the constructor is private, and both set
    /// _sheets, which every other member dereferences.
    /// </summary>
    internal class InfragisticsReportGridData : ISimulatorReportGrid, IReportGrid
    {
        /// <summary>
        /// Zero-based position of the next cell Write will fill.
        /// </summary>
        private int _row;
        private int _col;
        /// <summary>
        /// Highest column index covered by any write on the current sheet, including the full span
        /// of a merged write; rows flagged MergeCells are merged out to this column.
        /// </summary>
        private int _maxcol;

        /// <summary>
        /// Column index to the longest measured text in that column; at flush the column is set to
        /// that many characters plus 2.
        /// </summary>
        private readonly Dictionary<int, int> _autoWidthColumns = new Dictionary<int, int>();
        private readonly Dictionary<int, int> _autoHeightRows = new Dictionary<int, int>();
        /// <summary>
        /// Row index to the column where a MergeCells write started; a later MergeCells write in
        /// the same row replaces the start column.
        /// </summary>
        private readonly Dictionary<int, int> _mergedRows = new Dictionary<int, int>();

        private WorksheetCollection _sheets;
        private CultureInfo _locale;

        public IEnumerable<string> TabLabels => _sheets.Select(s => s.Name);
        public Workbook Workbook { get; private set; }
        public Worksheet CurrentSheet { get; private set; }

        /// <summary>
        /// Decimal places used by the format builders and the width estimate.
        /// </summary>
        private int _precision = 2;

        private InfragisticsReportGridData()
        {
            _locale = CultureInfo.InvariantCulture;
        }

        /// <summary>
        /// The new workbook has no sheets, so BeginWriting with bAddTab or AddTab must run before
        /// any Write, which reads CurrentSheet directly.
        /// </summary>
        public static InfragisticsReportGridData CreateNew(CultureInfo locale, WorkbookFormat format = WorkbookFormat.Excel2007)
        {
            var result = new InfragisticsReportGridData
            {
                _locale = locale,
                Workbook = new Workbook()
                {
                    Culture = locale,
                }
            };
            result.Workbook.SetCurrentFormat(format);
            result._sheets = result.Workbook.Worksheets;
            return result;
        }

        /// <summary>
        /// Wraps an existing workbook and adopts its culture; CurrentSheet stays null until AddTab
        /// or SetCurrentSheet.
        /// </summary>
        public static InfragisticsReportGridData Attach(Workbook book)
        {
            var result = new InfragisticsReportGridData()
            {
                _locale = book.Culture,
                Workbook = book
            };
            result._sheets = result.Workbook.Worksheets;
            return result;
        }

        public int Precision
        {
            get { return _precision; }
            // Must be zero or more, because the format builders pass it to new string('0', n); a
            // change affects only cells written later, while existing cells need
            // UpdateWorkbookPrecision.
            set
            {
                if (value != _precision)
                {
                    _precision = value;
                }
            }
        }


        /// <summary>
        /// Removes every worksheet, including those of an attached workbook, and drops pending
        /// merges and widths without applying them.
        /// </summary>
        public void Clear()
        {
            _sheets.Clear();
            CurrentSheet = null;
            _row = 0;
            _col = 0;
            _maxcol = 0;
            _mergedRows.Clear();
            _autoWidthColumns.Clear();
            _autoHeightRows.Clear();
        }

        /// <summary>
        /// Without bAddTab, CurrentSheet is left null after Clear.
        /// </summary>
        public void BeginWriting(bool bAddTab, string strTitle = "")
        {
            Clear();
            if (bAddTab)
            {
                AddTab(strTitle);
            }
        }


        public void AddTab(string strTitle = "")
        {
            // Pending merges and widths belong to the sheet being left, so they are applied before
            // the per-sheet state is reset below.
            if (CurrentSheet != null)
            {
                foreach (var item in _mergedRows.Keys)
                {
                    CurrentSheet.MergedCellsRegions.Add(item, _mergedRows[item], item, this._maxcol);
                }

                foreach (var item in _autoWidthColumns.Keys)
                {
                    // The extra 2 characters give padding beyond the longest measured text.
                    CurrentSheet.Columns[item].SetWidth(_autoWidthColumns[item] + 2, WorksheetColumnWidthUnit.Character);
                }
            }

            if (string.IsNullOrEmpty(strTitle))
            {
                // With two sheets already present, an empty title becomes "Tab3".
                strTitle = string.Format("Tab{0}", _sheets.Count + 1);
            }

            // These are the characters Excel rejects in sheet names.
            strTitle = strTitle.StripAll(':', '\\', '/', '?', '*', '[', ']');
            // Kept under Excel's 31-character sheet name limit.
            if (strTitle.Length > 25)
            {
                strTitle = strTitle.Substring(0, 25);
            }

            // Existing names are registered ignoring case, matching Excel's case-insensitive sheet
            // names, before the title passes through Uniqueify.
            var tabManager = new BRASATEC.Application.UniqueLabelManager();
            tabManager.AddRange(_sheets.Select(s => s.Name), ignoreCase: true);
            strTitle = tabManager.Uniqueify(strTitle, true);
            CurrentSheet = _sheets.Add(strTitle);
            // The new sheet starts empty, so writing begins at cell A1 with fresh merge and width
            // state.
            _row = 0;
            _col = 0;
            _maxcol = 0;
            _mergedRows.Clear();
            _autoWidthColumns.Clear();
            _autoHeightRows.Clear();
            CurrentSheet.DisplayOptions.ShowRowAndColumnHeaders = true;
            CurrentSheet.DisplayOptions.ShowGridlines = true;
        }


        public void Write(object obj, ReportGridAlignment alignment = ReportGridAlignment.Left, ReportGridFontStyle fstyle = ReportGridFontStyle.Normal, ReportGridCellStyles cstyle = ReportGridCellStyles.Normal)
        {
            this.Write(obj, alignment, fstyle, cstyle, SimulatorGridCellStyles.Normal, null, null, null);
        }

        /// <summary>
        /// Skips one cell without writing it, while still extending _maxcol.
        /// </summary>
        public void Write()
        {
            this.Write(1);
        }

        private void Write(int columncount = 1)
        {
            // The last column covered is _col + columncount - 1: with _col 3 and columncount 2,
            // _maxcol becomes at least 4 and _col moves to 5.
            _maxcol = Math.Max(_maxcol, _col + columncount - 1);
            _col += columncount;
        }

        public void LineFeed(int iNumRows = 1)
        {
            // _maxcol is kept, so merges still reach the widest column of the whole sheet.
            _row = _row + iNumRows;
            _col = 0;
        }

        /// <summary>
        /// Call after the last write; earlier sheets were already flushed by AddTab or
        /// SetCurrentSheet.
        /// </summary>
        public void FinishedWriting()
        {
            if (CurrentSheet != null)
            {
                foreach (var item in _mergedRows.Keys)
                {
                    CurrentSheet.MergedCellsRegions.Add(item, _mergedRows[item], item, this._maxcol);
                }
                foreach (var item in _autoWidthColumns.Keys)
                {
                    CurrentSheet.Columns[item].SetWidth(_autoWidthColumns[item] + 2, WorksheetColumnWidthUnit.Character);
                }
            }
        }

        public void Write(object obj, ReportGridAlignment alignment = ReportGridAlignment.Left, ReportGridFontStyle fstyle = ReportGridFontStyle.Normal, ReportGridCellStyles cstyle = ReportGridCellStyles.Normal, SimulatorGridCellStyles dstyle = SimulatorGridCellStyles.Normal, int? fontsize = null, System.Windows.Media.Color? foreground = null, int? mergedcellcount = null, bool isformula = false)
        {
            // CurrentSheet must already be set; row and cell objects are reached by the cursor
            // indices.
            var cell = CurrentSheet.Rows[_row].Cells[_col];
            if (isformula)
            {
                // A formula write expects obj to be the formula text as a string.
                cell.ApplyFormula((string)obj);
            }
            else
            {
                // double.Epsilon marks a missing value and is shown as the text N/A.
                if (obj is double && (double)obj == double.Epsilon)
                {
                    cell.Value = "N/A";
                }
                else
                {
                    cell.Value = obj;
                }
            }
            // Doubles, floats and formulas get a number format; Currency is applied after
            // Percentage, so it wins when both flags are set.
            if ((obj is double || obj is float) || isformula)
            {
                cell.CellFormat.FormatOptions = WorksheetCellFormatOptions.ApplyNumberFormatting;
                // With precision 2 and the invariant culture this yields "#,##0.00".
                cell.CellFormat.FormatString = GetNumericFormatString(this.Precision, this._locale);
                if (dstyle.HasFlag(SimulatorGridCellStyles.Percentage))
                {
                    cell.CellFormat.FormatString = GetPercentageFormatString(this.Precision, this._locale);
                }

                if (dstyle.HasFlag(SimulatorGridCellStyles.Currency))
                {
                    cell.CellFormat.FormatString = GetCurrencyFormatString(this.Precision, this._locale);
                }
            }
            // Captured before the cursor advances at the end of the method.
            var row = _row;
            var col = _col;

            // Alignment values other than these three leave the cell's alignment unchanged.
            switch (alignment)
            {
                case ReportGridAlignment.Left:
                    cell.CellFormat.Alignment = HorizontalCellAlignment.Left;
                    break;
                case ReportGridAlignment.Center:
                    cell.CellFormat.Alignment = HorizontalCellAlignment.Center;
                    break;
                case ReportGridAlignment.Right:
                    cell.CellFormat.Alignment = HorizontalCellAlignment.Right;
                    break;
            }

            if (fstyle.HasFlag(ReportGridFontStyle.Bold))
            {
                cell.CellFormat.Font.Bold = ExcelDefaultableBoolean.True;
            }

            if (fstyle.HasFlag(ReportGridFontStyle.Italic))
            {
                cell.CellFormat.Font.Italic = ExcelDefaultableBoolean.True;
            }

            if (fstyle.HasFlag(ReportGridFontStyle.Strikeout))
            {
                cell.CellFormat.Font.Strikeout = ExcelDefaultableBoolean.True;
            }

            if (cstyle.HasFlag(ReportGridCellStyles.MergeCells))
            {
                // The merge is deferred to the flush, where it runs from this column to _maxcol,
                // so a title can span as wide as the widest row written later.
                _mergedRows[row] = col;
            }

            if (cstyle.HasFlag(ReportGridCellStyles.AutoWidthColumns))
            {
                int length;
                // Numbers are measured from d.ToString(format) under the thread's current culture
                // rather than _locale, plus 2 for percent or currency output; other values use
                // their ToString length, and the column keeps the largest length seen.
                if (obj is double || obj is float)
                {
                    var d = Convert.ToDouble(obj);
                    var format = "{0:N" + this.Precision.ToString() + "}";
                    length = d.ToString(format).Length;
                    if (dstyle.HasFlag(SimulatorGridCellStyles.Percentage) || dstyle.HasFlag(SimulatorGridCellStyles.Currency))
                    {
                        length += 2;
                    }
                }
                else
                {
                    length = obj.ToString().Length;
                }
                if (_autoWidthColumns.ContainsKey(col))
                {
                    _autoWidthColumns[col] = Math.Max(_autoWidthColumns[col], length);
                }
                else
                {
                    _autoWidthColumns[col] = length;
                }
            }

            if (cstyle.HasFlag(ReportGridCellStyles.AutoHeightRows))
            {
                string strVal = obj.ToString();
                if (_autoHeightRows.ContainsKey(row))
                {
                    _autoHeightRows[row] = Math.Max(_autoHeightRows[row], strVal.Length);
                }
                else
                {
                    _autoHeightRows[row] = strVal.Length;
                }
            }

            if (cstyle.HasFlag(ReportGridCellStyles.AddLeftBorder))
            {
                cell.CellFormat.LeftBorderStyle = CellBorderLineStyle.Thin;
                cell.CellFormat.LeftBorderColorInfo = new WorkbookColorInfo(System.Drawing.Color.Black);
            }

            if (cstyle.HasFlag(ReportGridCellStyles.AddRightBorder))
            {
                cell.CellFormat.RightBorderStyle = CellBorderLineStyle.Thin;
                cell.CellFormat.RightBorderColorInfo = new WorkbookColorInfo(System.Drawing.Color.Black);
            }

            if (cstyle.HasFlag(ReportGridCellStyles.AddTopBorder))
            {
                cell.CellFormat.TopBorderStyle = CellBorderLineStyle.Thin;
                cell.CellFormat.TopBorderColorInfo = new WorkbookColorInfo(System.Drawing.Color.Black);
            }

            if (cstyle.HasFlag(ReportGridCellStyles.AddBottomBorder))
            {
                // Bottom borders are double lines, while the other three sides are thin.
                cell.CellFormat.BottomBorderStyle = CellBorderLineStyle.Double;
                cell.CellFormat.BottomBorderColorInfo = new WorkbookColorInfo(System.Drawing.Color.Black);
            }

            if (foreground.HasValue)
            {
                cell.CellFormat.Font.ColorInfo = new WorkbookColorInfo(foreground.Value);
            }

            if (fontsize.HasValue)
            {
                // Font.Height is in twentieths of a point, so a fontsize of 11 becomes 220.
                cell.CellFormat.Font.Height = fontsize.Value * 20;
            }

            if (mergedcellcount.HasValue)
            {
                // Merged immediately across mergedcellcount columns: at col 2 with a count of 3,
                // columns 2 to 4 merge and the cursor moves to column 5.
                CurrentSheet.MergedCellsRegions.Add(row, col, row, col + mergedcellcount.Value - 1);
                this.Write(mergedcellcount.Value);
            }

            else
            {
                this.Write();
            }

        }

        /// <summary>
        /// Flushes the current sheet, then reopens an existing sheet by name with the cursor at A1,
        /// so later writes overwrite its cells; merge and width state from an earlier visit to that
        /// sheet is not restored.
        /// </summary>
        public void SetCurrentSheet(string sheetname)
        {
            if (CurrentSheet != null)
            {
                foreach (var item in _mergedRows.Keys)
                {
                    CurrentSheet.MergedCellsRegions.Add(item, _mergedRows[item], item, this._maxcol);
                }

                foreach (var item in _autoWidthColumns.Keys)
                {
                    CurrentSheet.Columns[item].SetWidth(_autoWidthColumns[item] + 2, WorksheetColumnWidthUnit.Character);
                }
            }

            CurrentSheet = _sheets[sheetname];
            _row = 0;
            _col = 0;
            _maxcol = 0;
            _mergedRows.Clear();
            _autoWidthColumns.Clear();
            _autoHeightRows.Clear();
            CurrentSheet.DisplayOptions.ShowRowAndColumnHeaders = true;
            CurrentSheet.DisplayOptions.ShowGridlines = true;

        }

        /// <summary>
        /// Moves the cursor without changing _maxcol or any pending merges.
        /// </summary>
        public void SetPosition(int r, int c)
        {
            _row = r;
            _col = c;
        }

        public int GetRow()
        {
            return _row;
        }

        public int GetColumn()
        {
            return _col;
        }

        /// <summary>
        /// Rebuilds number formats for a new precision, keeping the same locale for both the old
        /// and the new side.
        /// </summary>
        internal static void UpdateWorkbookPrecision(Workbook workbook, int precision, CultureInfo locale)
        {
            UpdateWorkbookCurrency(workbook, precision, locale, locale);
        }

        /// <summary>
        /// Only cells with a non-empty format string and number formatting applied are rewritten;
        /// each is classified from its current string before being rebuilt with the new precision
        /// and locale.
        /// </summary>
        internal static void UpdateWorkbookCurrency(Workbook workbook, int precision, CultureInfo oldlocale, CultureInfo newlocale)
        {
            workbook.Culture = newlocale;
            foreach (var ws in workbook.Worksheets)
            {
                foreach (var row in ws.Rows)
                {
                    foreach (var cell in row.Cells)
                    {
                        if (cell.HasCellFormat && cell.CellFormat.FormatOptions.HasFlag(WorksheetCellFormatOptions.ApplyNumberFormatting))
                        {
                            var currentformat = cell.CellFormat.FormatString;
                            if (!string.IsNullOrEmpty(currentformat))
                            {
                                // Percent is checked first, so a percentage format containing the
                                // currency symbol stays a percentage.
                                if (currentformat.EndsWith("%"))
                                {
                                    cell.CellFormat.FormatString = GetPercentageFormatString(precision, newlocale);
                                }
                                else if (currentformat.Contains(oldlocale.NumberFormat.CurrencySymbol))
                                {
                                    cell.CellFormat.FormatString = GetCurrencyFormatString(precision, newlocale);
                                }
                                else
                                {
                                    cell.CellFormat.FormatString = GetNumericFormatString(precision, newlocale);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For en-US, precision 0 gives "#,##0" and precision 3 gives "#,##0.000", using the
        /// locale's own separators.
        /// </summary>
        private static string GetNumericFormatString(int precision, CultureInfo locale)
        {
            if (precision == 0)
            {
                return "#" + locale.NumberFormat.NumberGroupSeparator + "##0";
            }
            else
            {
                return "#" + locale.NumberFormat.NumberGroupSeparator + "##0" + locale.NumberFormat.NumberDecimalSeparator + new string('0', precision);
            }
        }

        /// <summary>
        /// Percent formats have no grouping; precision 1 with a comma decimal separator gives
        /// "#0,0%".
        /// </summary>
        private static string GetPercentageFormatString(int precision, CultureInfo locale)
        {
            if (precision == 0)
            {
                return "#0%";
            }
            else
            {
                return "#0" + locale.NumberFormat.NumberDecimalSeparator + new string('0', precision) + "%";
            }
        }

        private static string GetCurrencyFormatString(int precision, CultureInfo locale)
        {

            var currencystr = locale.NumberFormat.CurrencySymbol;
            // A dollar sign is kept bare, while any other symbol is wrapped as [$symbol], the
            // Excel format code for a literal currency symbol.
            if (currencystr != "$")
            {
                currencystr = $"[${locale.NumberFormat.CurrencySymbol}]";
            }
            currencystr += "#";
            // One separator plus a run of '#' is added per group size: for en-US with sizes {3}
            // and ",", "$#" grows to "$#,###".
            for (int i = 0; i < locale.NumberFormat.CurrencyGroupSizes.Length; i++)
            {
                currencystr += locale.NumberFormat.CurrencyGroupSeparator + new string('#', locale.NumberFormat.CurrencyGroupSizes[i]);
            }
            // The final '#' becomes '0' so zero prints as 0, turning "$#,###" into "$#,##0", or
            // "$#" into "$0" when there are no group sizes.
            currencystr = currencystr.Remove(currencystr.Length - 1, 1) + "0";
            // For en-US with precision 2 this appends ".00", giving "$#,##0.00".
            if (precision > 0)
            {
                currencystr += locale.NumberFormat.CurrencyDecimalSeparator;
                currencystr += new string('0', precision);
            }

            return currencystr;

        }
    }
}

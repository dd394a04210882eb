using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using BRASATEC.Application;
using BRASATEC.Shared.ReportGrid.Abstractions;
using Infragistics.Documents.Excel;

namespace BRASATEC.Desktop.Wpf.ReportGrid.Infragistics
{
    /// <summary>
    /// A report grid written into an Excel workbook: each tab is a worksheet, each Write fills
    /// and formats the current cell. Numbers get an Excel number format with the grid's
    /// precision (see UpdateWorkbookPrecision to change it afterwards). Formulas are written in
    /// the workbook's culture.
    /// </summary>
    public class ReportGridWorkbook : ISimulatorReportGrid
    {
        private int _row;
        private int _col;
        private readonly CultureInfo _locale;
        private readonly Dictionary<int, int> _autoWidthColumns = new Dictionary<int, int>();

        /// <summary>
        /// The fill of shaded cells and the colour of gray borders.
        /// </summary>
        private static readonly Color ShadeColor = Color.LightGray;
        private static readonly Color GrayBorderColor = Color.Gray;

        /// <summary>
        /// Starts an empty workbook whose culture is <paramref name="locale"/>, so that the Excel
        /// number formats and the generated format strings agree.
        /// </summary>
        public ReportGridWorkbook(CultureInfo locale, WorkbookFormat format = WorkbookFormat.Excel2007)
        {
            _locale = locale;
            Workbook = new Workbook { Culture = locale };
            Workbook.SetCurrentFormat(format);
        }

        /// <summary>
        /// Writes into an existing workbook, in its culture. CurrentSheet stays null until AddTab
        /// is called, and Write needs it.
        /// </summary>
        public ReportGridWorkbook(Workbook workbook)
        {
            _locale = workbook.Culture;
            Workbook = workbook;
        }

        public Workbook Workbook { get; }

        /// <summary>
        /// The worksheet written to.
        /// </summary>
        public Worksheet CurrentSheet { get; private set; }

        /// <summary>
        /// The number of decimals of the number formats written.
        /// </summary>
        public int Precision { get; set; } = 2;

        public int Row => _row;

        public int Column => _col;

        public int GetPrecision()
        {
            return Precision;
        }

        public void BeginWriting(bool addTab, string title = "")
        {
            // Starting a report removes every existing sheet from the workbook.
            Workbook.Worksheets.Clear();
            if (addTab)
            {
                AddTab(title);
            }
        }

        public void AddTab(string title = "")
        {
            FlushSheet();

            if (string.IsNullOrEmpty(title))
            {
                title = string.Format("Tab{0}", Workbook.Worksheets.Count() + 1);
            }

            // Characters that Excel rejects in worksheet names are removed, and the name is cut
            // to 25 characters, which leaves room under Excel's 31-character limit for the suffix
            // that Uniqueify may add.
            title = new string(title.Where(c => Array.IndexOf(InvalidSheetNameChars, c) < 0).ToArray());
            if (title.Length > 25)
            {
                title = title.Substring(0, 25);
            }

            // Excel compares sheet names without regard to case.
            var tabManager = new UniqueLabelManager();
            tabManager.AddRange(Workbook.Worksheets.Select(s => s.Name), ignoreCase: true);
            title = tabManager.Uniqueify(title, true);
            CurrentSheet = Workbook.Worksheets.Add(title);
            _row = 0;
            _col = 0;
            _autoWidthColumns.Clear();
        }

        private static readonly char[] InvalidSheetNameChars = { ':', '\\', '/', '?', '*', '[', ']' };

        /// <summary>
        /// Writes the value into the current cell and moves to the next column. A double equal
        /// to double.Epsilon is a marker written as "N/A". Numbers get <paramref name="format"/>,
        /// or else the format of their content type: a percentage for Percent, the locale's
        /// currency for Currency, no decimals for Integer and the grid's precision otherwise; Text and String content is
        /// written as text. Bold comes from the font styles or the Bold cell style; AutoFit
        /// widens the column to its longest value when the tab is finished. Border and
        /// CircumscribeCell draw thin black lines round the cell, GrayBorder gray ones,
        /// BottomBorder a double line under it and ThickBottomBorder a thick one; Shaded,
        /// BackgroundColor, FillBorderHeaders (which is also bordered) and Total fill the cell
        /// light gray unless a back colour is given.
        /// </summary>
        public void Write(object value,
            ReportGridContentType contentType = ReportGridContentType.Default,
            string format = null,
            ReportGridAlignment alignment = ReportGridAlignment.Default,
            ReportGridCellStyles styles = ReportGridCellStyles.None,
            double? fontSize = null,
            ReportGridFontStyles fontStyles = ReportGridFontStyles.Default,
            Color? foreColor = null,
            Color? backColor = null)
        {
            var cell = CurrentSheet.Rows[_row].Cells[_col];
            bool isNumber = value is double || value is float || value is decimal || value is int || value is long;

            if (value is double d && d == double.Epsilon)
            {
                cell.Value = "N/A";
                isNumber = false;
            }
            else if (isNumber && contentType.IsOneOf(ReportGridContentType.Text, ReportGridContentType.String))
            {
                cell.Value = Convert.ToString(value, _locale);
                isNumber = false;
            }
            else
            {
                cell.Value = value;
            }

            if (isNumber)
            {
                if (!string.IsNullOrEmpty(format))
                    cell.CellFormat.FormatString = format;
                else if (contentType == ReportGridContentType.Percent)
                    cell.CellFormat.FormatString = GetPercentageFormatString(Precision, _locale);
                else if (contentType == ReportGridContentType.Currency)
                    cell.CellFormat.FormatString = GetCurrencyFormatString(Precision, _locale);
                else if (contentType == ReportGridContentType.Integer)
                    cell.CellFormat.FormatString = GetNumericFormatString(0, _locale);
                else if (!(value is int || value is long))
                    cell.CellFormat.FormatString = GetNumericFormatString(Precision, _locale);
            }

            if (alignment == ReportGridAlignment.Center || styles.HasFlag(ReportGridCellStyles.AlignCenter))
                cell.CellFormat.Alignment = HorizontalCellAlignment.Center;
            else if (alignment == ReportGridAlignment.Left)
                cell.CellFormat.Alignment = HorizontalCellAlignment.Left;
            else if (alignment == ReportGridAlignment.Right)
                cell.CellFormat.Alignment = HorizontalCellAlignment.Right;

            if (styles.HasFlag(ReportGridCellStyles.WrapText))
            {
                cell.CellFormat.WrapText = ExcelDefaultableBoolean.True;
            }

            if (fontStyles.HasFlag(ReportGridFontStyles.Bold) || styles.HasFlag(ReportGridCellStyles.Bold))
            {
                cell.CellFormat.Font.Bold = ExcelDefaultableBoolean.True;
            }

            if (fontStyles.HasFlag(ReportGridFontStyles.Italic))
            {
                cell.CellFormat.Font.Italic = ExcelDefaultableBoolean.True;
            }

            if (fontSize.HasValue)
            {
                // Excel font height is in twentieths of a point, so a size of 11 becomes 220.
                cell.CellFormat.Font.Height = (int)Math.Round(fontSize.Value * 20);
            }

            if (foreColor.HasValue)
            {
                cell.CellFormat.Font.ColorInfo = new WorkbookColorInfo(foreColor.Value);
            }

            if (backColor.HasValue)
            {
                cell.CellFormat.Fill = CellFill.CreateSolidFill(backColor.Value);
            }
            else if ((styles & (ReportGridCellStyles.Shaded | ReportGridCellStyles.BackgroundColor | ReportGridCellStyles.FillBorderHeaders | ReportGridCellStyles.Total)) != 0)
            {
                cell.CellFormat.Fill = CellFill.CreateSolidFill(ShadeColor);
            }

            if ((styles & (ReportGridCellStyles.Border | ReportGridCellStyles.CircumscribeCell | ReportGridCellStyles.FillBorderHeaders)) != 0)
            {
                SetBorders(cell.CellFormat, CellBorderLineStyle.Thin, Color.Black);
            }
            else if (styles.HasFlag(ReportGridCellStyles.GrayBorder))
            {
                SetBorders(cell.CellFormat, CellBorderLineStyle.Thin, GrayBorderColor);
            }

            if (styles.HasFlag(ReportGridCellStyles.ThickBottomBorder))
            {
                cell.CellFormat.BottomBorderStyle = CellBorderLineStyle.Thick;
                cell.CellFormat.BottomBorderColorInfo = new WorkbookColorInfo(Color.Black);
            }
            else if (styles.HasFlag(ReportGridCellStyles.BottomBorder))
            {
                // The bottom border is double while the sides are thin.
                cell.CellFormat.BottomBorderStyle = CellBorderLineStyle.Double;
                cell.CellFormat.BottomBorderColorInfo = new WorkbookColorInfo(Color.Black);
            }

            if (styles.HasFlag(ReportGridCellStyles.AutoFit) && value != null)
            {
                // Widths are counted in characters: numbers as shown with the grid's precision,
                // and a percentage sign more for percentages.
                int length = isNumber
                    ? Convert.ToDouble(value, CultureInfo.InvariantCulture).ToString("N" + Precision.ToString(CultureInfo.InvariantCulture), _locale).Length + (contentType == ReportGridContentType.Percent ? 1 : 0)
                    : value.ToString().Length;
                _autoWidthColumns[_col] = _autoWidthColumns.TryGetValue(_col, out int width) ? Math.Max(width, length) : length;
            }

            _col++;
        }

        public void WriteFormula(string formula, ReportGridContentType contentType = ReportGridContentType.Default)
        {
            var cell = CurrentSheet.Rows[_row].Cells[_col];
            cell.ApplyFormula(formula);
            cell.CellFormat.FormatString = contentType == ReportGridContentType.Percent
                ? GetPercentageFormatString(Precision, _locale)
                : GetNumericFormatString(Precision, _locale);
            _col++;
        }

        public void SetCurrentSheet(string title)
        {
            FlushSheet();
            CurrentSheet = Workbook.Worksheets.First(s => s.Name == title);
            _row = 0;
            _col = 0;
        }

        public void SetPosition(int row, int column)
        {
            _row = row;
            _col = column;
        }

        private static void SetBorders(WorksheetCellFormat format, CellBorderLineStyle style, Color color)
        {
            format.LeftBorderStyle = format.RightBorderStyle = format.TopBorderStyle = format.BottomBorderStyle = style;
            format.LeftBorderColorInfo = format.RightBorderColorInfo = format.TopBorderColorInfo = format.BottomBorderColorInfo = new WorkbookColorInfo(color);
        }

        public void NextColumn(int count = 1)
        {
            _col += count;
        }

        public void LineFeed(int count = 1)
        {
            _row += count;
            _col = 0;
        }

        public void MergeCells(int row, int column, int rowCount, int columnCount)
        {
            CurrentSheet.MergedCellsRegions.Add(row, (short)column, row + rowCount - 1, (short)(column + columnCount - 1));
        }

        public void FinishedWriting()
        {
            FlushSheet();
        }

        /// <summary>
        /// Sets the widths of the AutoFit columns of the sheet being left: the longest value
        /// written plus two characters of padding.
        /// </summary>
        private void FlushSheet()
        {
            if (CurrentSheet == null)
                return;
            foreach (var item in _autoWidthColumns)
            {
                CurrentSheet.Columns[item.Key].Width = (item.Value + 2) * 256;
            }
            _autoWidthColumns.Clear();
        }

        /// <summary>
        /// Rewrites every number format of the workbook for the new precision, in the workbook's
        /// culture; the values are unchanged.
        /// </summary>
        public static void UpdateWorkbookPrecision(Workbook workbook, int precision, CultureInfo locale)
        {
            UpdateWorkbookCurrency(workbook, precision, locale, locale);
        }

        /// <summary>
        /// Rewrites every number format of the workbook for the new precision and locale and
        /// sets the workbook culture; the values are unchanged. The kind of each format is read
        /// from the format itself: a trailing "%" is a percentage, the old locale's currency
        /// symbol a currency, anything else a number.
        /// </summary>
        public static void UpdateWorkbookCurrency(Workbook workbook, int precision, CultureInfo oldlocale, CultureInfo newlocale)
        {
            workbook.Culture = newlocale;
            foreach (var ws in workbook.Worksheets)
            {
                foreach (var row in ws.Rows)
                {
                    foreach (var cell in row.Cells)
                    {
                        var currentformat = cell.CellFormat.FormatString;
                        if (string.IsNullOrEmpty(currentformat))
                            continue;
                        if (currentformat.EndsWith("%"))
                            cell.CellFormat.FormatString = GetPercentageFormatString(precision, newlocale);
                        else if (currentformat.Contains(oldlocale.NumberFormat.CurrencySymbol))
                            cell.CellFormat.FormatString = GetCurrencyFormatString(precision, newlocale);
                        else
                            cell.CellFormat.FormatString = GetNumericFormatString(precision, newlocale);
                    }
                }
            }
        }

        private static string GetNumericFormatString(int precision, CultureInfo locale)
        {
            // With zero precision no decimal separator is written: "#,##0" rather than "#,##0.".
            if (precision == 0)
            {
                return "#" + locale.NumberFormat.NumberGroupSeparator + "##0";
            }
            return "#" + locale.NumberFormat.NumberGroupSeparator + "##0" + locale.NumberFormat.NumberDecimalSeparator + new string('0', precision);
        }

        private static string GetPercentageFormatString(int precision, CultureInfo locale)
        {
            if (precision == 0)
            {
                return "#0%";
            }
            return "#0" + locale.NumberFormat.NumberDecimalSeparator + new string('0', precision) + "%";
        }

        private static string GetCurrencyFormatString(int precision, CultureInfo locale)
        {
            var currencystr = locale.NumberFormat.CurrencySymbol;
            if (currencystr != "$")
            {
                // Symbols other than "$" are wrapped in Excel's "[$...]" form so the symbol is
                // shown as a literal; "$" alone is already literal in a number format.
                currencystr = $"[${locale.NumberFormat.CurrencySymbol}]";
            }
            currencystr += "#";
            for (int i = 0; i < locale.NumberFormat.CurrencyGroupSizes.Length; i++)
            {
                currencystr += locale.NumberFormat.CurrencyGroupSeparator + new string('#', locale.NumberFormat.CurrencyGroupSizes[i]);
            }
            // The last '#' becomes a zero so the integer part always shows at least one digit:
            // "$#,###" turns into "$#,##0".
            currencystr = currencystr.Remove(currencystr.Length - 1, 1) + "0";
            if (precision > 0)
            {
                currencystr += locale.NumberFormat.CurrencyDecimalSeparator;
                currencystr += new string('0', precision);
            }
            return currencystr;
        }
    }
}

/*
 * Checks the report grid workbook that reports write into: cell text, numbers and number formats,
 * fonts, fills, borders, column widths, merged cells and tab names. It also checks how number
 * formats are rewritten when the precision or currency changes. The first test saves the workbook
 * to an .xlsx stream and reads it twice: once with the Open XML SDK to see the raw style records,
 * and once with the Infragistics workbook to see values, formats, widths and merges. ReadStyle
 * turns a cell's style index into the matching entries of the stylesheet's tables.
 */
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using BRASATEC.Desktop.Wpf.ReportGrid.Infragistics;
using BRASATEC.Shared.ReportGrid.Abstractions;
using DocumentFormat.OpenXml.Packaging;
using Infragistics.Documents.Excel;
using Xunit;
using X = DocumentFormat.OpenXml.Spreadsheet;

namespace BRASATEC.Tests
{
    public class ReportGridWorkbookTests
    {
        /// <summary>
        /// The cell format record of a cell of the first sheet of an .xlsx, with its font, fill and border.
        /// </summary>
        private static (X.CellFormat Format, X.Font Font, X.Fill Fill, X.Border Border) ReadStyle(SpreadsheetDocument document, string reference)
        {
            var workbookPart = document.WorkbookPart;
            // The first sheet in workbook order; the report below leaves only one.
            var sheetPart = (WorksheetPart)workbookPart.GetPartById(workbookPart.Workbook.Sheets.Elements<X.Sheet>().First().Id);
            var cell = sheetPart.Worksheet.Descendants<X.Cell>().Single(c => c.CellReference == reference);
            var stylesheet = workbookPart.WorkbookStylesPart.Stylesheet;
            // A cell without a StyleIndex uses cell format 0, the workbook default.
            var format = stylesheet.CellFormats.Elements<X.CellFormat>().ElementAt((int)(cell.StyleIndex?.Value ?? 0));
            // FontId, FillId and BorderId are positions in the stylesheet's font, fill and border
            // lists.
            return (format,
                stylesheet.Fonts.Elements<X.Font>().ElementAt((int)format.FontId.Value),
                stylesheet.Fills.Elements<X.Fill>().ElementAt((int)format.FillId.Value),
                stylesheet.Borders.Elements<X.Border>().ElementAt((int)format.BorderId.Value));
        }

        [Fact]
        public void AReportsCellsAndStylesAreSavedToAnXlsxThatReadsBack()
        {
            IReportGrid report = new ReportGridWorkbook(CultureInfo.InvariantCulture);
            report.BeginWriting(true, "Draft");
            report.Write("An earlier report");
            // Beginning again clears the sheets written before.
            report.BeginWriting(true, "Shares");
            // Only Bold and AutoFit: A1's record below has no alignment, no italic and no fill
            // pattern.
            report.Write("Product", fontStyles: ReportGridFontStyles.Bold, cellStyles: ReportGridCellStyles.AutoFit);
            // Shaded fills the cell light gray (FFD3D3D3), and BottomBorder draws a double line at
            // the bottom only, leaving the top without a style.
            report.Write("Share", alignment: ReportGridAlignment.Center, cellStyles: ReportGridCellStyles.Shaded | ReportGridCellStyles.BottomBorder, fontStyles: ReportGridFontStyles.Bold);
            // GrayBorder gives thin borders in gray (FF808080); DarkRed and LightYellow are saved
            // as the ARGB values FF8B0000 and FFFFFFE0.
            report.Write("Respondents", cellStyles: ReportGridCellStyles.GrayBorder, fontSize: 14, fontStyles: ReportGridFontStyles.Bold | ReportGridFontStyles.Italic,
                foreColor: Color.DarkRed, backColor: Color.LightYellow);
            // LineFeed moves writing to column 0 of the next row.
            report.LineFeed();
            report.Write("Long product name", cellStyles: ReportGridCellStyles.AutoFit);
            // Percent keeps the raw 0.4567 as the value and shows it with two decimals.
            report.Write(0.4567, ReportGridContentType.Percent);
            // Integer keeps the value and shows it with thousands separators and no decimals.
            report.Write(250.0, ReportGridContentType.Integer);
            report.LineFeed();
            report.Write("Total");
            report.Write(12.3456);
            // double.Epsilon is not written as a number; it reads back as the text N/A.
            report.Write(double.Epsilon);
            // Row 3, column 0, one row by three columns: the region is row 3, columns 0 to 2 (0 +
            // 3 - 1), one row below the three written.
            report.MergeCells(3, 0, 1, 3);
            report.FinishedWriting();

            var stream = new MemoryStream();
            ((ReportGridWorkbook)report).Workbook.Save(stream);

            // Rewinds before each reader, since Save leaves the stream positioned at its end.
            stream.Position = 0;
            using (var document = SpreadsheetDocument.Open(stream, false))
            {
                var product = ReadStyle(document, "A1");
                Assert.Null(product.Format.Alignment);
                Assert.Null(product.Font.Italic);
                // A1 has no fill pattern; only Shaded or a back color adds one.
                Assert.Equal(X.PatternValues.None, product.Fill.PatternFill.PatternType.Value);

                var share = ReadStyle(document, "B1");
                Assert.Equal(X.HorizontalAlignmentValues.Center, share.Format.Alignment.Horizontal.Value);
                Assert.Equal("FFD3D3D3", share.Fill.PatternFill.ForegroundColor.Rgb.Value);
                Assert.Equal(X.BorderStyleValues.Double, share.Border.BottomBorder.Style.Value);
                // The top border element exists but carries no style.
                Assert.Null(share.Border.TopBorder.Style);

                var respondents = ReadStyle(document, "C1");
                // A present Bold or Italic element is how the font record marks that style on.
                Assert.NotNull(respondents.Font.Bold);
                Assert.NotNull(respondents.Font.Italic);
                Assert.Equal(14, respondents.Font.FontSize.Val.Value);
                Assert.Equal("FF8B0000", respondents.Font.Color.Rgb.Value);
                Assert.Equal(X.PatternValues.Solid, respondents.Fill.PatternFill.PatternType.Value);
                Assert.Equal("FFFFFFE0", respondents.Fill.PatternFill.ForegroundColor.Rgb.Value);
                Assert.Equal(X.BorderStyleValues.Thin, respondents.Border.LeftBorder.Style.Value);
                Assert.Equal("FF808080", respondents.Border.TopBorder.Color.Rgb.Value);
            }

            stream.Position = 0;
            var workbook = Workbook.Load(stream);
            var sheet = workbook.Worksheets.Single();
            Assert.Equal("Shares", sheet.Name);
            Assert.Equal("Product", sheet.Rows[0].Cells[0].Value);
            Assert.Equal(ExcelDefaultableBoolean.True, sheet.Rows[0].Cells[0].CellFormat.Font.Bold);
            // Bold does not carry over to the next row: A2's font stays Default.
            Assert.Equal(ExcelDefaultableBoolean.Default, sheet.Rows[1].Cells[0].CellFormat.Font.Bold);
            Assert.Equal(0.4567, sheet.Rows[1].Cells[1].Value);
            Assert.Equal("#0.00%", sheet.Rows[1].Cells[1].CellFormat.FormatString);
            Assert.Equal("#,##0", sheet.Rows[1].Cells[2].CellFormat.FormatString);
            // A plain number gets two decimals with thousands separators.
            Assert.Equal("#,##0.00", sheet.Rows[2].Cells[1].CellFormat.FormatString);
            Assert.Equal("N/A", sheet.Rows[2].Cells[2].Value);
            // AutoFit widths are in 1/256 of a character: (17 + 2) * 256 = 4864 for "Long product
            // name", the longest auto-fitted text in column A, wider than "Product".
            Assert.Equal(("Long product name".Length + 2) * 256, sheet.Columns[0].Width);
            var region = sheet.MergedCellsRegions.Single();
            Assert.Equal(new[] { 3, 0, 3, 2 }, new[] { region.FirstRow, region.FirstColumn, region.LastRow, region.LastColumn });
        }

        [Fact]
        public void TabNamesAreCleanedShortenedAndMadeUnique()
        {
            var report = new ReportGridWorkbook(CultureInfo.InvariantCulture);
            report.AddTab("Results: [Total]");
            report.AddTab("results: total");
            report.AddTab("A very long scenario label that Excel would reject");
            report.AddTab();

            // The ':' and brackets are dropped; "results total" matches the first name apart from
            // case and gets the suffix 2; the long label is cut to its first 25 characters; the
            // unnamed tab, the fourth, becomes Tab4.
            Assert.Equal(new[] { "Results Total", "results total2", "A very long scenario labe", "Tab4" }, report.Workbook.Worksheets.Select(s => s.Name).ToArray());
        }

        [Fact]
        public void ChangingThePrecisionOrCurrencyRewritesEachNumberFormatByItsKind()
        {
            var report = new ReportGridWorkbook(new CultureInfo("en-US"));
            report.AddTab("Results");
            report.Write(0.5, ReportGridContentType.Percent);
            report.Write(10.0);
            report.Write(99.5, ReportGridContentType.Currency);
            report.Write("label");
            // Currency is written in the report's currency.
            Assert.Equal("$#,##0.00", report.Workbook.Worksheets.Single().Rows[0].Cells[2].CellFormat.FormatString);

            // The asserts below show the 1 setting one decimal place and the two cultures setting
            // the move from en-US to de-DE.
            ReportGridWorkbook.UpdateWorkbookCurrency(report.Workbook, 1, new CultureInfo("en-US"), new CultureInfo("de-DE"));

            var cells = report.Workbook.Worksheets.Single().Rows[0].Cells;
            // Each format is rewritten by its kind with de-DE separators and one decimal: percent
            // as #0,0%, number as #.##0,0, and currency with the € symbol in brackets.
            Assert.Equal("#0,0%", cells[0].CellFormat.FormatString);
            Assert.Equal("#.##0,0", cells[1].CellFormat.FormatString);
            Assert.Equal("[$€]#.##0,0", cells[2].CellFormat.FormatString);
            // The text cell has no number format and is left without one.
            Assert.Null(cells[3].CellFormat.FormatString);
            // The workbook's culture follows to the new one.
            Assert.Equal("de-DE", report.Workbook.Culture.Name);
        }
    }
}

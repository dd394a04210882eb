using System.Globalization;
using System.IO;
using System.Linq;
using BRASATEC.Desktop.Wpf.ReportGrid.Infragistics;
using BRASATEC.Shared.ReportGrid.Abstractions;
using Infragistics.Documents.Excel;
using Xunit;

namespace BRASATEC.Tests
{
    public class ReportGridWorkbookTests
    {
        private static Workbook SaveAndReload(Workbook workbook)
        {
            using (var stream = new MemoryStream())
            {
                workbook.Save(stream);
                stream.Position = 0;
                return Workbook.Load(stream);
            }
        }

        [Fact]
        public void AReportsCellsAndStylesAreSavedToAnXlsxThatReadsBack()
        {
            IReportGrid report = new ReportGridWorkbook(CultureInfo.InvariantCulture);
            report.BeginWriting(true, "Shares");
            report.Write("Product", fontStyles: ReportGridFontStyles.Bold, cellStyles: ReportGridCellStyles.AutoFit);
            report.Write("Share", fontStyles: ReportGridFontStyles.Bold);
            report.Write("Respondents", fontStyles: ReportGridFontStyles.Bold);
            report.LineFeed();
            report.Write("Long product name", cellStyles: ReportGridCellStyles.AutoFit);
            report.Write(0.4567, ReportGridContentType.Percent);
            report.Write(250.0, ReportGridContentType.Integer);
            report.LineFeed();
            report.Write("Total");
            report.Write(12.3456);
            report.Write(double.Epsilon);
            report.MergeCells(3, 0, 1, 3);
            report.FinishedWriting();

            var workbook = SaveAndReload(((ReportGridWorkbook)report).Workbook);

            var sheet = workbook.Worksheets.Single();
            Assert.Equal("Shares", sheet.Name);
            Assert.Equal("Product", sheet.Rows[0].Cells[0].Value);
            Assert.True(sheet.Rows[0].Cells[0].CellFormat.Bold);
            Assert.False(sheet.Rows[1].Cells[0].CellFormat.Bold);
            Assert.Equal(0.4567, sheet.Rows[1].Cells[1].Value);
            Assert.Equal("#0.00%", sheet.Rows[1].Cells[1].CellFormat.FormatString);
            Assert.Equal("#,##0", sheet.Rows[1].Cells[2].CellFormat.FormatString);
            Assert.Equal("#,##0.00", sheet.Rows[2].Cells[1].CellFormat.FormatString);
            Assert.Equal("N/A", sheet.Rows[2].Cells[2].Value);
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

            Assert.Equal(new[] { "Results Total", "results total2", "A very long scenario labe", "Tab4" }, report.Workbook.Worksheets.Select(s => s.Name).ToArray());
        }

        [Fact]
        public void ChangingThePrecisionOrCurrencyRewritesEachNumberFormatByItsKind()
        {
            var report = new ReportGridWorkbook(new CultureInfo("en-US"));
            report.AddTab("Results");
            report.Write(0.5, ReportGridContentType.Percent);
            report.Write(10.0);
            report.Write(99.5, format: "$#,##0.00");
            report.Write("label");

            ReportGridWorkbook.UpdateWorkbookCurrency(report.Workbook, 1, new CultureInfo("en-US"), new CultureInfo("de-DE"));

            var cells = report.Workbook.Worksheets.Single().Rows[0].Cells;
            Assert.Equal("#0,0%", cells[0].CellFormat.FormatString);
            Assert.Equal("#.##0,0", cells[1].CellFormat.FormatString);
            Assert.Equal("[$€]#.##0,0", cells[2].CellFormat.FormatString);
            Assert.Null(cells[3].CellFormat.FormatString);
            Assert.Equal("de-DE", report.Workbook.Culture.Name);
        }
    }
}

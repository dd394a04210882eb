using System.Globalization;
using System.Linq;
using BRASATEC.Desktop.Wpf.ReportGrid.Infragistics;
using BRASATEC.Shared.ReportGrid.Abstractions;
using Xunit;

namespace BRASATEC.Tests
{
    public class ReportCurrencyTests
    {
        [Fact]
        public void CurrencyContentIsWrittenInTheReportsCurrencyAndFollowsACurrencyChange()
        {
            var report = new ReportGridWorkbook(new CultureInfo("en-US"));
            report.AddTab("Results");
            report.Write(1250.5, ReportGridContentType.Currency);

            var cell = report.Workbook.Worksheets.Single().Rows[0].Cells[0];
            Assert.Equal("$#,##0.00", cell.CellFormat.FormatString);

            ReportGridWorkbook.UpdateWorkbookCurrency(report.Workbook, 1, new CultureInfo("en-US"), new CultureInfo("de-DE"));
            Assert.Equal("[$€]#.##0,0", cell.CellFormat.FormatString);
        }
    }
}

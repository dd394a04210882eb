// Stand-in for Infragistics.Controls.Grids.XamSpreadsheet (Infragistics WPF spreadsheet): shows a workbook, as a
// plain WPF control; nothing is drawn here.
using System.Windows;
using System.Windows.Controls;
using Infragistics.Documents.Excel;

namespace Infragistics.Controls.Grids
{
    /// <summary>
    /// Shows the sheets of a workbook.
    /// </summary>
    public class XamSpreadsheet : Control
    {
        public static readonly DependencyProperty WorkbookProperty = DependencyProperty.Register(
            nameof(Workbook), typeof(Workbook), typeof(XamSpreadsheet));

        /// <summary>The workbook shown.</summary>
        public Workbook Workbook
        {
            get { return (Workbook)GetValue(WorkbookProperty); }
            set { SetValue(WorkbookProperty, value); }
        }
    }
}

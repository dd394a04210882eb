using Infragistics.Windows.DataPresenter;

namespace BRASATEC.Desktop.Wpf.InfragisticsExtensions
{
    /// <summary>
    /// The XamDataGrid of the suite's views, the target of their grid behaviours.
    /// </summary>
    public class XamDataGridEx : XamDataGrid
    {
    }
}

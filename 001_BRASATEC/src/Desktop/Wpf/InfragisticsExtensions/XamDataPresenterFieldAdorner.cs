using System.Windows.Controls;

namespace BRASATEC.Desktop.Wpf.InfragisticsExtensions
{
    /// <summary>
    /// The base of an editor shown in an adorner over a field of a XamDataPresenter grid.
    /// </summary>
    public class XamDataPresenterFieldAdorner : UserControl
    {
    }
}

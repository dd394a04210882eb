using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.DataPresenter;

namespace BRASATEC.Desktop.Wpf.InfragisticsExtensions
{
    /// <summary>
    /// The base of an editor shown in an adorner over a field of a XamDataPresenter grid.
    /// </summary>
    public class XamDataPresenterFieldAdorner : UserControl
    {
        /// <summary>
        /// The cell the editor adorns: the grid's active cell when it was attached; null once the
        /// editor is closed.
        /// </summary>
        public Cell AdornedCell { get; private set; }

        /// <summary>
        /// Attaches the editor to the active cell of the grid.
        /// </summary>
        public void Attach(DataPresenterBase dataPresenter)
        {
            AdornedCell = dataPresenter.ActiveCell;
        }

        /// <summary>
        /// Hides the editor and lets go of its cell.
        /// </summary>
        public void Close()
        {
            Visibility = Visibility.Collapsed;
            AdornedCell = null;
        }
    }
}

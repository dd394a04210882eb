/*
 * Code-behind that only loads this window's XAML content in its constructor.
 */
using System.Windows;


namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    internal partial class DesignConstraintsWindow
    {
        public DesignConstraintsWindow()
        {
            InitializeComponent();
        }

    }
}

/*
 * Code-behind whose constructor only loads the window's XAML-defined content.
 */
using System.Windows;


namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    internal partial class CreateExcelSimulatorWindow
    {
        public CreateExcelSimulatorWindow()
        {
            InitializeComponent();
        }
    }
}

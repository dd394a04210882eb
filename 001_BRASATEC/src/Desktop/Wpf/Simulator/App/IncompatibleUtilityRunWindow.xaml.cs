/*
 * Code-behind for the incompatible utility run window, whose construction only loads the
 * XAML-defined content.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    [ExcludeFromCodeCoverage]
    internal partial class IncompatibleUtilityRunWindow
    {
        public IncompatibleUtilityRunWindow()
        {
            InitializeComponent();
        }
    }
}

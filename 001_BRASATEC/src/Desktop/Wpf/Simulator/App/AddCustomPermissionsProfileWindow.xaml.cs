/*
 * Code-behind for a WPF window whose constructor only loads its XAML-defined content; it is
 * excluded from code coverage.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    [ExcludeFromCodeCoverage]
    internal partial class AddCustomPermissionsProfileWindow : Window
    {
        public AddCustomPermissionsProfileWindow()
        {
            InitializeComponent();
        }
    }
}

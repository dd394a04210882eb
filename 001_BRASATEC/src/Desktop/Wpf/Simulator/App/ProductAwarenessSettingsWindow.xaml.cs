/*
 * Code-behind for the product awareness settings window; all it does is build the XAML-defined
 * content through InitializeComponent in the constructor.
 */
using BRASATEC.Desktop.Wpf.Simulator.App;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;


namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    /// <summary>
    /// Interaction logic for ProductAwarenessSettingsWindow.xaml
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal partial class ProductAwarenessSettingsWindow : Window
    {
        public ProductAwarenessSettingsWindow()
        {
            InitializeComponent();
        }
    }
}

/*
 * Code-behind for the netted shares window; the constructor only loads the XAML-defined content
 * through InitializeComponent, with no logic of its own.
 */
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    /// <summary>
    /// Interaction logic for NettedSharesWindow.xaml
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal partial class NettedSharesWindow : Window
    {
        public NettedSharesWindow()
        {
            InitializeComponent();
        }
    }
}

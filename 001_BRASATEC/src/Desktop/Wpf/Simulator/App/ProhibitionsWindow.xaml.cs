/*
 * Code-behind for the prohibitions window; its constructor builds the XAML-defined content through
 * InitializeComponent and holds no other logic.
 */
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    /// <summary>
    /// Interaction logic for ProhibitionsWindow.xaml
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal partial class ProhibitionsWindow : Window
    {
        public ProhibitionsWindow()
        {
            InitializeComponent();
        }
    }
}

/*
 * Code-behind for the reporting metrics window; the constructor loads the XAML-defined content
 * through InitializeComponent and the class adds nothing more.
 */
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    /// <summary>
    /// Interaction logic for ReportingMetricsWindow.xaml
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal partial class ReportingMetricsWindow : Window
    {
        public ReportingMetricsWindow()
        {
            InitializeComponent();
        }
    }
}

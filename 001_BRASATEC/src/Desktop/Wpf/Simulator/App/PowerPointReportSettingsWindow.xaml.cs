/*
 * Code-behind for the PowerPoint report settings window; the constructor only calls
 * InitializeComponent to build the XAML-defined content, and the class has no other members.
 */
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    /// <summary>
    /// Interaction logic for PowerPointReportSettingsWindow.xaml
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal partial class PowerPointReportSettingsWindow : Window
    {
        public PowerPointReportSettingsWindow()
        {
            InitializeComponent();
        }
    }
}

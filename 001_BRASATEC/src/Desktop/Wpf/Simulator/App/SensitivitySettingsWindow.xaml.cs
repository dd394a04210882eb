/*
 * Code-behind for the sensitivity settings window. It only loads the XAML, so the window's content
 * and behaviour come from the markup.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    /// <summary>
    /// Interaction logic for SensitivitySettingsWindow.xaml
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal partial class SensitivitySettingsWindow : Window
    {
        public SensitivitySettingsWindow()
        {
            InitializeComponent();
        }
    }
}

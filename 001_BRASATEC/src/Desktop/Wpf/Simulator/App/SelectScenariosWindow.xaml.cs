/*
 * Code-behind for the scenario selection window. It only loads the XAML, so the window's content
 * and behaviour come from the markup.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    /// <summary>
    /// Interaction logic for SelectScenariosWindow.xaml
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal partial class SelectScenariosWindow : Window
    {
        public SelectScenariosWindow()
        {
            InitializeComponent();
        }
    }
}

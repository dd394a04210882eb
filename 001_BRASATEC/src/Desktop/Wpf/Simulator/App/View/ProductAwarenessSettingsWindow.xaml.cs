/*
 * WPF window whose constructor loads the layout declared in its XAML markup.
 */
using System.Windows;

namespace BRASATEC.Desktop.Wpf.Simulator.App.View
{
    internal partial class ProductAwarenessSettingsWindow : Window
    {
        public ProductAwarenessSettingsWindow()
        {
            InitializeComponent();
        }
    }
}

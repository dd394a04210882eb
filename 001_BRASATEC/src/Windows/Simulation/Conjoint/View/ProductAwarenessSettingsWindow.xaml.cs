/*
 * Code-behind for a WPF window that only loads its XAML-defined content on construction.
 */
using System.Windows;

namespace BRASATEC.Windows.Simulation.Conjoint.View
{
    internal partial class ProductAwarenessSettingsWindow : Window
    {
        public ProductAwarenessSettingsWindow() : base()
        {
            this.InitializeComponent();
        }
    }
}

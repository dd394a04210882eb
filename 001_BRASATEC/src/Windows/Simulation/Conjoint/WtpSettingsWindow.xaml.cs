/*
 * Code-behind for a WPF window whose constructor only loads its XAML.
 */
using System.Windows;

namespace BRASATEC.Windows.Simulation.Conjoint
{
    internal partial class WtpSettingsWindow : Window
    {
        public WtpSettingsWindow() : base()
        {
            this.InitializeComponent();
        }
    }
}

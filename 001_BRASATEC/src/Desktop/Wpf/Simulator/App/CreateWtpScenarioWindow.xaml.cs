/*
 * Code-behind for this window; the constructor only loads its XAML content and adds no behavior.
 */
using System.Windows;
using System.Windows.Threading;
using Prism.Events;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    internal partial class CreateWtpScenarioWindow
    {
        public CreateWtpScenarioWindow()
        {
            InitializeComponent();
        }
        
    }
}

using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    /// <summary>
    /// Interaction logic for ScenarioView.xaml
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal partial class ScenarioView : UserControl
    {
        /// <summary>
        /// Code-behind only loads the XAML; the scenario content and its behaviour come from
        /// bindings.
        /// </summary>
        public ScenarioView()
        {
            InitializeComponent();
        }
    }
}

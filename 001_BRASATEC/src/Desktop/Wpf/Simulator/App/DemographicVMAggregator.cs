/*
 * Bundles a demographic variable view-model, a demographics view-model and a WPF window into one
 * settable holder object.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    [ExcludeFromCodeCoverage]
    internal class DemographicVMAggregator
    {
        public DemographicVariableViewModel VariableVM { get; set; }
        public DemographicsViewModel InfoVM { get; set; }
        public Window Window { get; set; }
    }
}

/*
 * Pairs a design-constraints view model with a window so that a single binding value can carry
 * both.
 */
using BRASATEC.Windows.Simulation.Conjoint;
using System.Windows;

namespace BRASATEC.Windows.Simulation.Conjoint
{
    class DesignConstraintsInfoVMAggregator
    {
        public DesignConstraintsViewModel InfoVM { get; set; }
        public Window Window { get; set; }
    }
}

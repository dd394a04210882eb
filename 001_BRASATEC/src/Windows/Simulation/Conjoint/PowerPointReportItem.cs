/*
 * Pairs a simulation result with a scenario view model and a settable dirty flag, with no behavior
 * of its own.
 */
using System.Windows;
using BRASATEC.Analysis.Simulation.Conjoint.Core;

namespace BRASATEC.Windows.Simulation.Conjoint
{
    class PowerPointReportItem
    {
        public SimulationResult Result { get; set; }
        public ScenarioViewModel ScenarioVM { get; set; }
        public bool IsDirty { get; set; }
    }
}

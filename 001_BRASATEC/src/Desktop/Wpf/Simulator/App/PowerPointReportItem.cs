/*
 * Pairs a SimulationResult with a ScenarioViewModel and an IsDirty flag; the class holds only
 * settable properties and no logic.
 */
using BRASATEC.Analysis.Simulation.Conjoint.Core;
using BRASATEC.Analysis.Simulation.Conjoint;
using System.Diagnostics.CodeAnalysis;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
	[ExcludeFromCodeCoverage]
	internal class PowerPointReportItem
	{
		public SimulationResult Result { get; set; }

		public ScenarioViewModel ScenarioVM { get; set; }

		public bool IsDirty { get; set; }
	}
}

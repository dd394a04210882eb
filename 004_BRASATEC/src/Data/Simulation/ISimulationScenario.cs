using System.Collections.Generic;
using BRASATEC.Analysis.Simulation;

namespace BRASATEC.Data.Simulation
{
    /// <summary>
    /// Interface to be implemented by a simulation scenario
    /// </summary>
    public interface ISimulationScenario : IScenario<ISimulationScenarioSettings>, IScenario
    {
        /// <summary>
        /// The product options of the scenario. The indexer and RemoveAt address them by position.
        /// </summary>
        IEnumerable<ScenarioOption> Options { get; set; }
        ScenarioOption this[int idx] { get; set; }
        void AddOption(ScenarioOption option);
        void RemoveAt(int idx);
    }
}

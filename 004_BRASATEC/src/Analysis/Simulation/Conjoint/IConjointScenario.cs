/*
 * Adds an ID, a list of options and a none-option switch to a scenario typed by
 * ConjointScenarioSettings.
 */
using System.Collections.Generic;

namespace BRASATEC.Analysis.Simulation.Conjoint
{
    public interface IConjointScenario : IScenario<ConjointScenarioSettings>, IScenario
    {
        string ID { get; set; }
        IList<ScenarioOption> Options { get; set; }
        bool IncludeNoneOption { get; set; }
    }
}

using BRASATEC.Analysis;
using System.Collections.Generic;

namespace BRASATEC.Data.Simulation
{
    /// <summary>
    /// Delegates used by the simulator UI
    /// </summary>
    public delegate bool SimulationEventHandler(IEnumerable<string> scenariolabels, IReportGrid reportgrid);

    /// <summary>
    /// Event raised by a scenario manager when a scenario should be created.
    /// The type parameter must be one of the strings returned by the ScenarioTypeNames
    /// property.
    /// </summary>
    public delegate void CreateScenarioHandler(string strType);

    /// <summary>
    /// Event raised when one or more scenarios should be removed
    /// </summary>
    public delegate void RemoveScenarioHandler(params string[] astrLabels);

    /// <summary>
    /// Event raised when the scenario has changed and needs to be reprocessed
    /// </summary>
    public delegate void ChangeScenarioHandler(string strType, string strLabel);
}

using System.Collections.Generic;

namespace BRASATEC.Data.Simulation
{
    /// <summary>
    /// Interface to be implemented by the scenario manager for the simulator
    /// </summary>
    public interface IScenarioManager
    {
        /// <summary>
        /// A list of the scenario types implemented by the scenario manager
        /// </summary>
        IEnumerable<string> ScenarioTypeNames { get; }

        /// <summary>
        /// A list of scenario type menu text
        /// </summary>
        IEnumerable<string> ScenarioTypeMenuText { get; }

        /// <summary>
        /// Flag that indicates whether the Duplicate menu is enabled
        /// </summary>
        bool ShowDuplicateMenu { get; }

        /// <summary>
        /// The number of scenarios
        /// </summary>
        int ScenarioCount { get; }

        /// <summary>
        /// Retrieves a scenario by unique label
        /// </summary>
        IScenario this[string strLabel] { get; }

        /// <summary>
        /// Whether a scenario with the specified label exists
        /// </summary>
        bool DoesScenarioExist(string strLabel);

        /// <summary>
        /// Returns an enumerator of all scenario labels
        /// </summary>
        IEnumerable<string> ScenarioLabels { get; }

        /// <summary>
        /// An enumerable of scenario types
        /// </summary>
        IEnumerable<string> ScenarioTypes { get; }

        /// <summary>
        /// A suggested label guaranteed to be unique
        /// </summary>
        /// <param name="strCandidate">If provided, the manager will attempt to use this as the label</param>
        string SuggestLabel(string strCandidate = "");

        /// <summary>
        /// Adds a scenario
        /// </summary>
        void AddScenario<T>(T scenario) where T : class, IScenario;

        /// <summary>
        /// Removes a scenario by label
        /// </summary>
        void RemoveScenario(string label);

        /// <summary>
        /// Gets a scenario by specific type
        /// </summary>
        T GetScenario<T>(string label) where T : class, IScenario;

        /// <summary>
        /// Sets the scenario with the specified label
        /// </summary>
        void SetScenario<T>(string label, T scenario) where T : class, IScenario;
    }
}

namespace BRASATEC.Data.Simulation
{
    /// <summary>
    /// Interface to be implemented by all scenarios
    /// </summary>
    public interface IScenario
    {
        /// <summary>
        /// The technical type of the scenario. This can be used
        /// to perform implementation-specific logic around creation
        /// of scenarios.
        /// </summary>
        string ScenarioType { get; }

        /// <summary>
        /// The UI friendly menu text to a user interface
        /// </summary>
        string ScenarioTypeMenuText { get; }

        /// <summary>
        /// The unique identifier for the scenario
        /// </summary>
        string Label { get; set; }
    }
}

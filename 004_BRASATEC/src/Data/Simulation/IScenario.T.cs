namespace BRASATEC.Data.Simulation
{
    /// <summary>
    /// Common interface to be implemented by all simulation scenarios
    /// </summary>
    /// <typeparam name="T">The type of the scenario settings</typeparam>
    public interface IScenario<T> : IScenario where T : IScenarioSettings
    {
        /// <summary>
        /// Gets the configuration of the scenario so that they
        /// can be edited
        /// </summary>
        T Settings { get; }
    }
}

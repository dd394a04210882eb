namespace BRASATEC.Data.Simulation
{
    /// <summary>
    /// Interface to be implemented by scenarios that require
    /// additional configuration items beyond what is provided
    /// by IScenarioSettings
    /// </summary>
    public interface IConjointScenarioSettings : IScenarioSettings
    {
        /// <summary>
        /// Whether to save individual results if the simulation method
        /// allows it
        /// </summary>
        bool SaveIndividualResults { get; set; }
    }
}

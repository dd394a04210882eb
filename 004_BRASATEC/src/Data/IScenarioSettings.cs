namespace BRASATEC.Data
{
    /// <summary>
    /// The settings of a scenario.
    /// </summary>
    public interface IScenarioSettings
    {
    }

    /// <summary>
    /// The settings of a simulation scenario.
    /// </summary>
    public interface ISimulationScenarioSettings : IScenarioSettings
    {
    }
}

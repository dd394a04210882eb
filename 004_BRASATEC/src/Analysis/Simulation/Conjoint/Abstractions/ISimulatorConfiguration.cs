namespace BRASATEC.Analysis.Simulation.Conjoint.Abstractions
{
    /// <summary>
    /// Process-wide options that the host application gives the simulations.
    /// </summary>
    public interface ISimulatorConfiguration
    {
    }
}

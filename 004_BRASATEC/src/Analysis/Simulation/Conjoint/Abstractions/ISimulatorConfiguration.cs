namespace BRASATEC.Analysis.Simulation.Conjoint.Abstractions
{
    /// <summary>
    /// Process-wide options that the host application gives the simulations.
    /// </summary>
    public interface ISimulatorConfiguration
    {
        /// <summary>
        /// The most tasks a simulation runs at once; -1 sets no limit.
        /// </summary>
        int MaxDegreeOfParallelism { get; }
    }
}

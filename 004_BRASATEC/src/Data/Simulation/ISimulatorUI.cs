namespace BRASATEC.Data.Simulation
{
    /// <summary>
    /// Interface to be implemented by the UI that provides the user
    /// interface specifically for the simulator.
    /// </summary>
    public interface ISimulatorUI
    {
        /// <summary>
        /// Reports the shares for a specific respondent
        /// </summary>
        void ReportIndividualResults(string strID, double[] adShares);
    }
}

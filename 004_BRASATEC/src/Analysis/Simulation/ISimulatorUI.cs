/*
 * Receives individual results: a respondent ID and its share array.
 */
namespace BRASATEC.Analysis.Simulation
{
    public interface ISimulatorUI
    {
        void ReportIndividualResults(string strID, double[] adShares);
    }
}

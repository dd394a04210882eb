/*
 * Defines four values for choosing a search objective.
 */
namespace BRASATEC.Analysis.Simulation.Conjoint
{
    public enum SearchObjective
    {
        /// <summary>
        /// Share is the first member, so it has the value zero and is the enum's default.
        /// </summary>
        Share,
        Revenue,
        Profit,
        Cost
    }
}

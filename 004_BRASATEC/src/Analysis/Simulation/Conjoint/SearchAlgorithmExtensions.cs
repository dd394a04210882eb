namespace BRASATEC.Analysis.Simulation.Conjoint
{
    /// <summary>
    /// Extension methods for SearchAlgorithm.
    /// </summary>
    public static class SearchAlgorithmExtensions
    {
        /// <summary>
        /// The optimization searches rank their solutions by the search objectives, so they need
        /// at least one; sensitivity runs and willingness to pay do not search on objectives.
        /// </summary>
        public static bool RequiresObjective(this SearchAlgorithm algorithm)
        {
            return algorithm.IsOneOf(SearchAlgorithm.Sensitivity, SearchAlgorithm.WillingnessToPay) == false;
        }
    }
}

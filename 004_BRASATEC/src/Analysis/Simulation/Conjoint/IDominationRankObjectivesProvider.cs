namespace BRASATEC.Analysis.Simulation.Conjoint
{
    interface IDominationRankObjectivesProvider
    {
        /// <summary>
        /// Respondent label.
        /// </summary>
        string ID { get; }

        /// <summary>
        /// Optimization objective function score.
        /// </summary>
        double[] ObjectiveScores { get; }
    }
}

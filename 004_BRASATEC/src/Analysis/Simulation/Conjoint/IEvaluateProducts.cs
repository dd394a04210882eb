namespace BRASATEC.Analysis.Simulation.Conjoint
{
    /// <summary>
    /// Scores design vectors for the search engine. Check tells whether a vector is feasible and
    /// Evaluate gives its score.
    /// </summary>
    internal interface IEvaluateProducts
    {
        bool Check(double[] design);

        double Evaluate(double[] design);

        /// <summary>
        /// Fills the vector with a feasible random design.
        /// </summary>
        void GetRandomDesign(ref double[] design);

        /// <summary>
        /// Moves each of the first variablecount values onto an allowed value, searching within
        /// span of it.
        /// </summary>
        void Snap(int variablecount, ref double[] design, double span);
    }
}

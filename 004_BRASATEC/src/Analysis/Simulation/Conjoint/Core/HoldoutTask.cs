namespace BRASATEC.Analysis.Simulation.Conjoint.Core
{
    /// <summary>
    /// One holdout task: a fixed choice task whose concepts hold one level text per attribute,
    /// with the observed share of each concept and of the none option.
    /// </summary>
    public class HoldoutTask
    {
        public string Label { get; set; }

        /// <summary>
        /// Whether the task takes part in fitting and validation.
        /// </summary>
        public bool Include { get; set; }

        /// <summary>
        /// One array per concept, with one entry per attribute.
        /// </summary>
        public string[][] Concepts { get; set; }

        /// <summary>
        /// One share per concept, in concept order.
        /// </summary>
        public double[] Shares { get; set; }

        public bool IncludeNone { get; set; }

        public double NoneShare { get; set; }
    }
}

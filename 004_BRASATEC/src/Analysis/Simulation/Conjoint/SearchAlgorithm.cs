/*
 * Search methods, numbered from 0 in the order listed; Exhaustive, Genetic and Grid carry display
 * text through Description.
 */
using System.ComponentModel;

namespace BRASATEC.Analysis.Simulation.Conjoint
{
    public enum SearchAlgorithm
    {
        Sensitivity,
        [Description("Search (Exhaustive)")]
        Exhaustive,
        Gradient,
        Stochastic,
        [Description("Search (Genetic)")]
        Genetic,
        [Description("Search (Grid)")]
        Grid,
        WillingnessToPay
    }
}

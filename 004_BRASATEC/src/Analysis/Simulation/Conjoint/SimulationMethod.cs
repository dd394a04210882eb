/*
 * Simulation methods, numbered from 0 starting with RandomizedFirstChoice; each one carries its
 * display name in a Description attribute.
 */
using System.ComponentModel;

namespace BRASATEC.Analysis.Simulation.Conjoint
{
    public enum SimulationMethod
    {
        [Description("Randomized First Choice")]
        RandomizedFirstChoice,
        [Description("Share of Preference")]
        ShareOfPreference,
        [Description("First Choice")]
        FirstChoice,
        [Description("Purchase Likelihood")]
        PurchaseLikelihood,
        [Description("Total Utility")]
        TotalUtility
    }
}

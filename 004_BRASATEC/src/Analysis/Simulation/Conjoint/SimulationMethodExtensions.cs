/*
 * Gates simulation features and picks a report heading by SimulationMethod. Pricing and volume are
 * both allowed for every method except TotalUtility. A static option is required only for the
 * three choice-style methods, and only when no none option is present.
 */
using BRASATEC.Analysis.Conjoint;

namespace BRASATEC.Analysis.Simulation.Conjoint
{
    /// <summary>
    /// Extension methods for SimulationMethod.
    /// </summary>
    public static class SimulationMethodExtensions
    {
        public static bool AllowsPricing(this SimulationMethod method)
        {
            return (method == SimulationMethod.TotalUtility) == false;
        }

        public static bool AllowsVolume(this SimulationMethod method)
        {
            return (method == SimulationMethod.TotalUtility) == false;
        }


        public static bool RequiresStaticOption(this SimulationMethod method, bool noneoptionpresent)
        {
            // For example, FirstChoice with noneoptionpresent false returns true, while the same
            // method with a none option returns false.
            return (method.IsOneOf(SimulationMethod.RandomizedFirstChoice, SimulationMethod.ShareOfPreference, SimulationMethod.FirstChoice) && (noneoptionpresent == false));
        }

        public static string ToReportTitle( this SimulationMethod method,  bool pluralshares = true )
        {
            // The two first-choice methods report their own description; every other method falls
            // back to the share-of-preference wording.
            switch( method )
            {
                case SimulationMethod.RandomizedFirstChoice:
                case SimulationMethod.FirstChoice:
                    return method.ToDescription();
                default:
                    if( pluralshares)
                    {
                        return "Shares of Preference";
                    }
                    else
                    {
                        return "Share of Preference";
                    }
            }
        }
    }
}

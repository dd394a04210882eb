/*
 * A share simulation method reports its type and which utility types it allows, and whether it
 * allows an exponent and extrapolation. It offers Initialize over the options and coded options,
 * AdjustShares per respondent ID and weight, and FinalProcessing over the share buckets and a
 * summary dictionary.
 */
using System.Collections.Generic;

namespace BRASATEC.Analysis.Simulation.Conjoint
{
    public interface ISimulationMethod
    {
        SimulationMethod Type { get; }

        IEnumerable<UtilityType> AllowedUtilityTypes { get; }

        bool AllowsExponent { get; }

        bool AllowsExtrapolation { get; }

        void Initialize(double[][] options, double[][] codedoptions,
                int recordcount, double exponent, bool individualresults);
        
        void AdjustShares(string id, double weight, ref double[] shares);
        void FinalProcessing(ref SimulationShareInfo[] buckets,ref Dictionary<string,object> summaryinfo);
    }
}

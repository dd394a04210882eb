using BRASATEC.Analysis.Segmentation;
using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;
using BRASATEC.Analysis.Simulation.Conjoint;
using System.Linq;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    /// <summary>
    /// Extensions to conjoint exercise info.
    /// </summary>
    public static class ConjointExerciseInfoExtensions
    {
        /// <summary>
        /// Retrives the most specific segmentation analysis method 
        /// specified by the scenarios of a conjoint exercise. 
        /// Prefers ConstantSum > Individual.
        /// </summary>
        /// <param name="conjointExerciseInfo">conjoint exercise</param>
        /// <returns>most specific segmentation analysis method specified by the scenarios</returns>
        public static SegmentationAnalysisMethod GetSegmentationAnalysisMethodFromScenarios(this IConjointExerciseInfo conjointExerciseInfo)
        {
            // default to ConstantSum (0) as we want to grab utilities and convert them
            SegmentationAnalysisMethod method = SegmentationAnalysisMethod.ConstantSum;

            // With no exercise or no scenarios the result stays ConstantSum.
            if (conjointExerciseInfo != null && conjointExerciseInfo.Scenarios != null)
            {
                // grab methods from existing scenarios
                SegmentationAnalysisMethod[] existingmethods = conjointExerciseInfo.Scenarios.Select(s => s.Settings.SegmentationAnalysisMethod).ToArray();

                // Set method as Individual (1) iff existing n > 0 && !Contains(Constant Sum)
                if (existingmethods.Count() > 0 && !existingmethods.Contains((SegmentationAnalysisMethod.ConstantSum)))
                    method = SegmentationAnalysisMethod.Individual;
            }

            return method;
        }    
        /// <summary>
        /// Gets a conditional pricing info given an conjoint exercise simulation info and 
        /// an index of the attribute which has the pricing.  The method checks the conjoint simulation info's 
        /// ReadOnlyConditionalPriceInfo and ConditionalPriceInfo and returns the one which contains the price attribute 
        /// in the list of price attributes.  If none of them contain the index, null is returned.
        /// </summary>
        /// <param name="exercise">conjoint exercise simulation info</param>
        /// <param name="att">the attribute</param>
        /// <returns>conditional price info or null</returns>
        public static ConditionalPriceInfo GetConditionalPriceInfo(this IConjointExerciseInfo exercise, int att)
        {
            // The read-only info wins when both list the attribute.
            if (exercise.ReadOnlyConditionalPriceInfo != null && exercise.ReadOnlyConditionalPriceInfo.EnabledPriceAttributes.Contains(att)) return exercise.ReadOnlyConditionalPriceInfo;
            else if (exercise.ConditionalPriceInfo != null && exercise.ConditionalPriceInfo.EnabledPriceAttributes.Contains(att)) return exercise.ConditionalPriceInfo;
            return null;
        }
    }
}

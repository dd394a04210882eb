/*
 * Maps each SimulationMethod value to its implementation, passing the exercise, attribute model,
 * none flag and scenario settings to the chosen constructor. The two properties list every enum
 * value and their descriptions.
 */
namespace BRASATEC.Analysis.Simulation.Conjoint
{
    using BRASATEC.Data.Conjoint;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public static class SimulationMethodFactory
    {
        public static IEnumerable<SimulationMethod> AvailableMethods
        {
            get
            {
                return EnumerationExtensions.GetValues<SimulationMethod>();
            }
        }

        /// <summary>
        /// Names come from each value's description, in the same order as AvailableMethods.
        /// </summary>
        public static IEnumerable<string> AvailableMethodNames
        {
            get
            {
                return EnumerationExtensions.GetValues<SimulationMethod>()
                    .Select(m => m.ToDescription());
            }
        }

        /// <summary>
        /// Returns a new, uninitialized method on each call; any enum value without a case throws
        /// NotImplementedException.
        /// </summary>
        public static ISimulationMethod Create(SimulationMethod method, IConjointExerciseInfo exercise, IAttributeModel model, bool estimatenone, ConjointScenarioSettings settings)
        {
            switch (method)
            {
                case SimulationMethod.RandomizedFirstChoice:
                    return new RandomizedFirstChoiceMethod(exercise, model, estimatenone, settings);
                case SimulationMethod.ShareOfPreference:
                    return new ShareOfPreferenceMethod(exercise, model, estimatenone, settings);
                case SimulationMethod.FirstChoice:
                    return new FirstChoiceMethod(exercise, model, estimatenone, settings);
                case SimulationMethod.PurchaseLikelihood:
                    return new PurchaseLikelihoodMethod(exercise, model, estimatenone, settings);
                case SimulationMethod.TotalUtility:
                    return new TotalUtilityMethod(exercise, model, estimatenone, settings);
                default:
                    throw new NotImplementedException();
            }
        }
    }

}

/*
 * Holds one conjoint exercise's label, attribute table, None flag, price, design constraint,
 * holdout and utility settings, and its scenarios as settable properties; the private constructor
 * leaves Create as the only way to build one.
 */
using System.Collections.Generic;
using BRASATEC.Data.Conjoint;

namespace BRASATEC.Analysis.Simulation.Conjoint
{
    /// <summary>
    /// An exercise built from its attribute table and None flag. It starts with empty editable
    /// conditional price, pricing and design constraint information, no read-only information, no
    /// holdout tasks and no scenarios.
    /// </summary>
    public class ConjointExerciseInfo : IConjointExerciseInfo
    {
        private ConjointExerciseInfo() { }

        /// <summary>
        /// The read-only information, HoldoutTaskInfo and UtilityManager stay null until set, so
        /// code reading them must allow for null, as CPDesignConstraintsManager does with
        /// ReadOnlyDesignConstraintInfo.
        /// </summary>
        public static ConjointExerciseInfo Create(string label, IAttributeTable attributeinfo, bool noneparameter)
        {
            // The namespace-qualified names pick the PricingInfo and DesignConstraintInfo types
            // rather than the properties that share those names.
            return new ConjointExerciseInfo()
            {
                ExerciseLabel = label,
                AttributeInfo = attributeinfo,
                NoneParameter = noneparameter,
                ConditionalPriceInfo = new ConditionalPriceInfo(),
                PricingInfo = BRASATEC.Analysis.Simulation.PricingInfo.CreateNew(),
                DesignConstraintInfo = BRASATEC.Analysis.Simulation.Conjoint.DesignConstraintInfo.Create(),
                Scenarios = new List<IConjointScenario>()
            };
        }

        public string ExerciseLabel { get; set; }

        public IAttributeTable AttributeInfo { get; set; }

        public bool NoneParameter { get; set; }

        public ConditionalPriceInfo ReadOnlyConditionalPriceInfo { get; set; }

        public ConditionalPriceInfo ConditionalPriceInfo { get; set; }

        public IPricingInfo PricingInfo { get; set; }

        public IDesignConstraintInfo ReadOnlyDesignConstraintInfo { get; set; }

        public IDesignConstraintInfo DesignConstraintInfo { get; set; }

        public IHoldoutTaskInfo ReadOnlyHoldoutTaskInfo { get; set; }

        public IHoldoutTaskInfo HoldoutTaskInfo { get; set; }

        public IUtilityRunManager UtilityManager { get; set; }

        public IList<IConjointScenario> Scenarios { get; set; }

        /// <summary>
        /// Get-only and created with the object, so it is never null and callers add entries to it
        /// instead of replacing it.
        /// </summary>
        public IDictionary<string, string> AdditionalSettings { get; } = new SerializableDictionary<string, string>();
    }
}

/*
 * Gives access to one conjoint exercise: its label, attribute table, pricing, conditional prices,
 * design constraints, holdout tasks, utility runs, scenarios and extra settings. Conditional
 * prices, design constraints and holdout tasks each come as a ReadOnly form and a plain form.
 */
using BRASATEC.Data.Conjoint;
using System.Collections.Generic;

namespace BRASATEC.Analysis.Simulation.Conjoint
{
    public interface IConjointExerciseInfo
    {
        string ExerciseLabel { get; }

        IAttributeTable AttributeInfo { get; }

        bool NoneParameter { get; }

        ConditionalPriceInfo ReadOnlyConditionalPriceInfo { get;}
        ConditionalPriceInfo ConditionalPriceInfo { get; }

        IPricingInfo PricingInfo { get; }

        IDesignConstraintInfo ReadOnlyDesignConstraintInfo { get;}
        IDesignConstraintInfo DesignConstraintInfo { get; }

        IHoldoutTaskInfo ReadOnlyHoldoutTaskInfo { get;}
        IHoldoutTaskInfo HoldoutTaskInfo { get; }

        IUtilityRunManager UtilityManager { get; }

        IList<IConjointScenario> Scenarios { get;set; }
        
        IDictionary<string, string> AdditionalSettings { get; }
    }
}

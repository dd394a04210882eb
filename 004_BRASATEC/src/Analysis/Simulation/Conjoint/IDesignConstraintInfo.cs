/*
 * Groups an exercise's design constraints: alternative-specific rules, prohibited combinations and
 * null-level prohibitions, each behind its own interface.
 */
namespace BRASATEC.Analysis.Simulation.Conjoint
{
    public interface IDesignConstraintInfo
    {
        IAlternativeSpecificRuleInfo AlternativeSpecificRuleInfo { get; }

        IProhibitedCombinationInfo ProhibitionInfo { get; }

        INullLevelProhibitionInfo NullLevelProhibitionInfo { get; }
    }
}

using System.Collections.Generic;

namespace BRASATEC.Analysis.Simulation.Conjoint
{
    /// <summary>
    /// The rules in order; enumerating gives the same rules as GetRule for 0 to Count - 1.
    /// </summary>
    public interface IAlternativeSpecificRuleInfo : IEnumerable<AlternativeSpecificRule>
    {
        int Count { get; }

        AlternativeSpecificRule GetRule(int idx);
        /// <summary>
        /// Returns the index of the added rule, for later calls to GetRule, SetRule and RemoveRule.
        /// </summary>
        int AddRule(AlternativeSpecificRule rule);
        void SetRule(int idx, AlternativeSpecificRule rule);
        bool RemoveRule(int idx);
    }
}

namespace BRASATEC.Analysis.Simulation.Conjoint
{
    public interface IAlternativeSpecificRuleInfo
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

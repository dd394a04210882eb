namespace BRASATEC.Analysis.Simulation.Conjoint
{
    public interface IProhibitedCombinationInfo
    {
        int Count { get; }

        ProhibitedCombination GetProhibition(int idx);
        /// <summary>
        /// Returns the index of the new prohibition within this collection.
        /// </summary>
        int AddProhibition(ProhibitedCombination prohibition);
        void SetProhibition(int idx, ProhibitedCombination prohibition);
        bool RemoveProhibition(int idx);
    }
}

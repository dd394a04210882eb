using System.Collections.Generic;

namespace BRASATEC.Analysis.Simulation.Conjoint
{
    /// <summary>
    /// The prohibitions in order; enumerating gives the same prohibitions as GetProhibition for 0
    /// to Count - 1.
    /// </summary>
    public interface IProhibitedCombinationInfo : IEnumerable<ProhibitedCombination>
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

/*
 * Describes conditional price tables, addressed by index from 0 to TableCount - 1. Each table ties
 * one price attribute to a set of participating attributes and holds tuples of levels, each with a
 * value and a label. A table can be switched on or off and set to include missings.
 */
using System.Collections.Generic;

namespace BRASATEC.Analysis.Simulation.Conjoint
{
    public interface IConditionalPriceInfo
    {
        int TableCount { get; }

        IEnumerable<int> PriceAttributes { get; }
        IEnumerable<int> EnabledPriceAttributes { get; }

        int GetParticipatingAttributeCount(int idx);
        void GetParticipatingAttributes(int idx, ref int priceattribute, ref int[] participatingattributes);

        int[] GetParticipatingAttributesByPrice(int priceattribute);

        int GetTableTupleCount(int idx);
        void GetTuple(int table, int row, ref int[] levels, ref double value, ref string label);
        void GetTuple(int table, int[] levels, ref double value, ref string label);
        void SetTuple(int table, int[] levels, double value, string label);
        bool RemoveTuple(int table, int[] levels);
        void GetTupleMatches(int table, int[] levels, ref int[][] tuplematches, ref double[] values, ref string[] labels);

        /// <summary>
        /// Returns a whole table through ref parameters. AddTable takes the same set of arrays in
        /// the same order and returns an int.
        /// </summary>
        void GetTable(int idx, ref int priceattribute, ref int[] participatingattributes,
                ref int[][] tuples, ref double[] values, ref string[] labels);
        int AddTable(int priceattribute, int[] participatingattributes, int[][] tuples, double[] values, string[] labels);
        bool RemoveTable(int idx);

        bool IsTableEnabled(int idx);
        void SetTableEnabled(int idx, bool enabled);

        bool IsMissingsIncluded(int idx);
        void SetMissingsIncluded(int idx, bool include);
    }
}

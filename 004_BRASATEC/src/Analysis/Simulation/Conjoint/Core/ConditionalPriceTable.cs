using System;
using System.Collections.Generic;
using System.Linq;

namespace BRASATEC.Analysis.Simulation.Conjoint.Core
{
    /// <summary>
    /// One conditional price table: the prices of a price attribute for each combination of
    /// levels of its participating attributes (the price attribute among them). It is a view of
    /// a table that a ConditionalPriceInfo holds, so the conditional price coding reads what the
    /// table shows. A table made with the constructor is the single table of an info of its own.
    /// </summary>
    public class ConditionalPriceTable
    {
        /// <summary>
        /// The tuples (1-based levels, 0 where an attribute is not available, in the order of the
        /// participating attributes), labels and values are parallel: entry i of each is one row.
        /// </summary>
        public ConditionalPriceTable(int priceattribute, int[] participatingattributes, int[][] tuples, string[] labels, double[] values)
        {
            Info = new ConditionalPriceInfo();
            Index = Info.AddTable(priceattribute, participatingattributes, tuples, values, labels);
        }

        internal ConditionalPriceTable(ConditionalPriceInfo info, int index)
        {
            Info = info;
            Index = index;
        }

        internal ConditionalPriceInfo Info { get; }

        internal int Index { get; }

        /// <summary>
        /// Only enabled tables take part in the conditional price coding.
        /// </summary>
        public bool Enabled
        {
            get { return Info.IsTableEnabled(Index); }
            set { Info.SetTableEnabled(Index, value); }
        }

        public int PriceAttribute
        {
            get
            {
                int priceattribute = -1;
                int[] participatingattributes = null;
                Info.GetParticipatingAttributes(Index, ref priceattribute, ref participatingattributes);
                return priceattribute;
            }
        }

        public int[] ParticipatingAttributes
        {
            get
            {
                int priceattribute = -1;
                int[] participatingattributes = null;
                Info.GetParticipatingAttributes(Index, ref priceattribute, ref participatingattributes);
                return participatingattributes;
            }
        }

        /// <summary>
        /// The rows' levels, in the order of Values.
        /// </summary>
        public IEnumerable<int[]> Tuples
        {
            get { return GetRows().Select(r => r.Key); }
        }

        /// <summary>
        /// The rows' labels and values, in the order of Tuples.
        /// </summary>
        public IEnumerable<(string label, double value)> Values
        {
            get { return GetRows().Select(r => r.Value); }
        }

        /// <summary>
        /// The row of the levels, given in the order of the participating attributes.
        /// </summary>
        public ConditionalPriceInfo.PriceInfo this[int[] levels]
        {
            get
            {
                double value = 0;
                string label = null;
                Info.GetTuple(Index, levels, ref value, ref label);
                return new ConditionalPriceInfo.PriceInfo { Value = value, Label = label };
            }
        }

        /// <summary>
        /// The rows that agree with every positive level, other than the price attribute's (see
        /// ConditionalPriceInfo.GetTupleMatches), leaving out the rows that the exercise's design
        /// constraints hide. Empty where the matches have no nonzero value or no label.
        /// </summary>
        public Dictionary<int[], (string label, double value)> GetTupleMatches(IConjointExerciseInfo exercise, int[] levels)
        {
            int[][] tuples = null;
            double[] values = null;
            string[] labels = null;
            Info.GetTupleMatches(Index, levels, ref tuples, ref values, ref labels);

            var matches = new Dictionary<int[], (string label, double value)>(ArrayEqualityComparer<int>.Default);
            if (tuples != null)
            {
                CPDesignConstraintsManager designconstraints = CPDesignConstraintsManager.Create(exercise, ParticipatingAttributes);
                for (int i = 0; i < tuples.Length; i++)
                {
                    if (!designconstraints.HideRow(tuples[i]))
                        matches[tuples[i]] = (labels[i], values[i]);
                }
            }
            return matches;
        }

        /// <summary>
        /// A copy of the table whose participating attributes are the others in ascending order,
        /// then the price attribute, with each tuple's levels moved to match.
        /// </summary>
        public ConditionalPriceTable ReorderAttributes()
        {
            int priceattribute = PriceAttribute;
            int[] participatingattributes = ParticipatingAttributes;
            int[] order = Enumerable.Range(0, participatingattributes.Length)
                .OrderBy(i => participatingattributes[i] == priceattribute)
                .ThenBy(i => participatingattributes[i])
                .ToArray();

            var rows = GetRows();
            var table = new ConditionalPriceTable(
                priceattribute,
                order.Select(i => participatingattributes[i]).ToArray(),
                rows.Select(r => order.Select(i => r.Key[i]).ToArray()).ToArray(),
                rows.Select(r => r.Value.label).ToArray(),
                rows.Select(r => r.Value.value).ToArray());
            table.Enabled = Enabled;
            table.Info.SetMissingsIncluded(table.Index, Info.IsMissingsIncluded(Index));
            return table;
        }

        private KeyValuePair<int[], (string label, double value)>[] GetRows()
        {
            int priceattribute = -1;
            int[] participatingattributes = null;
            int[][] tuples = null;
            double[] values = null;
            string[] labels = null;
            Info.GetTable(Index, ref priceattribute, ref participatingattributes, ref tuples, ref values, ref labels);
            return tuples.Select((t, i) => new KeyValuePair<int[], (string label, double value)>(t, (labels[i], values[i]))).ToArray();
        }
    }
}

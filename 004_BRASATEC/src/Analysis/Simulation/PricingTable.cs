using System;
using System.Collections.Generic;
using System.Linq;
using BRASATEC.Application;
using BRASATEC.Data.Conjoint;

namespace BRASATEC.Analysis.Simulation
{
    /// <summary>
    /// One cell of a pricing table: the levels (1-based, or -1 where the attribute is not
    /// available; one per participating attribute) and the value, a number or a formula kept as
    /// text.
    /// </summary>
    public class PricingTableCell
    {
        public int[] Levels { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// A pricing table holds a value for each combination of levels of its participating
    /// attributes. A table with a price attribute adds its value to that attribute's price; a
    /// table without one (-1) gives a cost.
    /// </summary>
    public class PricingTable : IPricingTable
    {
        /// <summary>
        /// The reference name under which the simulated share reaches the table formulas.
        /// </summary>
        public const string ShareReference = "Reserved_Share_Value";

        public string Label { get; set; }
        public PricingTableType Type { get; set; }
        public int[] ParticipatingAttributes { get; set; }
        public int PriceAttribute { get; set; }
        public List<PricingTableCell> Cells { get; set; } = new List<PricingTableCell>();

        public PricingTable() { }

        /// <summary>
        /// With attribute information, the table gets a cell of value 0 for every combination of
        /// levels of the participating attributes. Without it the table starts empty and cells are
        /// added by SetValue. A participating attribute among the conditional attributes (those
        /// that alternative-specific rules can leave out) also takes the not-available level -1,
        /// ahead of its first level.
        /// </summary>
        public static PricingTable Create(string label, int[] participatingattributes, int priceattribute, IAttributeInfo attinfo, int[] conditionalattributes = null)
        {
            PricingTable table = new PricingTable()
            {
                Label = label,
                ParticipatingAttributes = participatingattributes.ToArray(),
                PriceAttribute = priceattribute,
                Type = priceattribute >= 0 ? PricingTableType.IncrementalPrice : PricingTableType.Cost
            };

            if (attinfo != null)
            {
                int[] levelcounts = participatingattributes.Select(a => attinfo.GetAttributeLevelCount(a)).ToArray();
                if (levelcounts.All(c => c > 0))
                {
                    int[][] levels = participatingattributes.Select((a, i) =>
                        (conditionalattributes != null && conditionalattributes.Contains(a) ? new[] { -1 } : new int[0])
                            .Concat(Enumerable.Range(1, levelcounts[i])).ToArray()).ToArray();

                    // The last attribute changes fastest.
                    foreach (int[] combination in CombinationEnumerator<int>.Create(levels).GetCombinations())
                    {
                        table.Cells.Add(new PricingTableCell() { Levels = combination, Value = "0" });
                    }
                }
            }

            return table;
        }

        public int AttributeCount
        {
            get { return ParticipatingAttributes.Length; }
        }

        public int TupleCount
        {
            get { return Cells.Count; }
        }

        public int[] GetTuple(int idx)
        {
            return Cells[idx].Levels.ToArray();
        }

        public int GetTupleIndex(params int[] levels)
        {
            return Cells.FindIndex(c => c.Levels.SequenceEqual(levels));
        }

        public string GetValue(int[] levels)
        {
            int idx = GetTupleIndex(levels);
            if (idx < 0)
            {
                throw new ArgumentException(string.Format("The table '{0}' has no row for the levels {1}.", Label, string.Join(",", levels)));
            }
            return Cells[idx].Value;
        }

        public void SetValue(int[] levels, string value)
        {
            int idx = GetTupleIndex(levels);
            if (idx >= 0)
            {
                Cells[idx].Value = value;
            }
            else
            {
                Cells.Add(new PricingTableCell() { Levels = levels.ToArray(), Value = value });
            }
        }

        /// <summary>
        /// True when a cell formula refers to the simulated share, so its value depends on more
        /// than the levels.
        /// </summary>
        public bool HasShareReferenceInTables
        {
            get { return Cells.Any(c => c.Value != null && c.Value.IndexOf(ShareReference, StringComparison.OrdinalIgnoreCase) >= 0); }
        }
    }
}

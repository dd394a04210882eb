/*
 * Converts a price set for a conditional price attribute into a value on that attribute's own
 * level scale, judged among the table rows that match the other attributes' levels. Create copies
 * every enabled table from one or more IConditionalPriceInfo sources into a dictionary keyed by
 * price attribute. PriceAttributes orders those attributes so that a price conditioned on another
 * price comes after it. GetPriceValue then converts one price from the raw values of its table's
 * attributes, using the attribute level info given at creation.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using BRASATEC.Data;
using BRASATEC.Data.Conjoint;

namespace BRASATEC.Analysis.Simulation.Conjoint
{
    internal class ConditionalPriceCoder
    {
        /// <summary>
        /// Price attributes in the order their tables were added; they are also the keys of
        /// dicTables.
        /// </summary>
        private List<Int32> lstPriceAttributes = new List<Int32>();
        /// <summary>
        /// One table per price attribute, keyed by level tuples over the table's Sources, with the
        /// price as value.
        /// </summary>
        private Dictionary<Int32, TupleTable<Int32, Int32, Double>> dicTables = new Dictionary<int, TupleTable<int, int, double>>();

        private IAttributeInfo AttributeInfo;

        public Boolean HasInfo { get { return lstPriceAttributes.Count > 0; } }
        public IEnumerable<Int32> PriceAttributes
        { 
            // Orders in rounds: each round takes every remaining price attribute whose table lists
            // no other remaining price attribute, so a price comes after every price it is
            // conditioned on. Example: table 5 over [2, 7, 5] and table 7 over [3, 7] give round
            // one [7] and round two [5], so [7, 5]. A round that takes nothing means the remaining
            // tables depend on each other in a loop, and the getter throws. The order is rebuilt
            // on each read.
            get
            {
                // List every price attribute in an order so that the conditional pricing can be done correctly
                Dictionary<Int32, Int32[]> priceattributeinfo = new Dictionary<int, int[]>();
                foreach (Int32 priceattribute in lstPriceAttributes)
                    priceattributeinfo[priceattribute] = GetParticipatingAttributes(priceattribute);
                List<Int32> lstUnordered = priceattributeinfo.Keys.ToList();
                List<int> toreturn = new List<int>();

                List<Int32> lstToAdd = new List<int>();
                while (lstUnordered.Count > 0)
                {
                    lstToAdd.Clear();
                    foreach (Int32 priceattribute in lstUnordered)
                    {
                        // A table's own price attribute is among its Sources, so it is excluded
                        // here; otherwise no table could ever be taken.
                        if (!priceattributeinfo[priceattribute].Any( x => x != priceattribute && lstUnordered.Contains(x)))
                            lstToAdd.Add(priceattribute);
                    }

                    if (lstToAdd.Count == 0)
                        throw new Exception("There is a cycle in the conditional variables.");
                    else
                    {
                        toreturn.AddRange(lstToAdd);
                        lstUnordered.RemoveAll(v => lstToAdd.Contains(v));
                    }
                }

                return toreturn.ToArray();
            }
        }

        private ConditionalPriceCoder() { }
        /// <summary>
        /// Null sources and disabled tables are skipped. A second enabled table for a price
        /// attribute already taken, from the same or another source, throws.
        /// </summary>
        public static ConditionalPriceCoder Create(IAttributeInfo attinfo, params IConditionalPriceInfo[] priceinfos)
        {
            ConditionalPriceCoder coder = new ConditionalPriceCoder();
            coder.AttributeInfo = attinfo;
            String label = String.Empty;

            foreach (IConditionalPriceInfo priceinfo in priceinfos)
            {
                if (priceinfo != null)
                {
                    for (int i = 0; i < priceinfo.TableCount; i++)
                    {
                        if (priceinfo.IsTableEnabled(i))
                        {
                            int priceattribute = -1;
                            int[] participatingattributes = null;
                            priceinfo.GetParticipatingAttributes(i, ref priceattribute, ref participatingattributes);

                            if (coder.lstPriceAttributes.Contains(priceattribute))
                            {
                                throw new Exception(String.Format("A conditional price table for attribute {0} has already been included.", priceattribute));
                            }
                            coder.lstPriceAttributes.Add(priceattribute);
                            // Rows are copied by position through GetTuple, keeping only the
                            // value; the label is read and not stored.
                            TupleTable<int, int, double> dicTuples = new TupleTable<int, int, double>(participatingattributes);
                            for (int t = 0; t < priceinfo.GetTableTupleCount(i); t++)
                            {
                                int[] tuples = null;
                                double value = 0;
                                priceinfo.GetTuple(i, t, ref tuples, ref value, ref label);
                                dicTuples[tuples] = value;
                            }
                            coder.dicTables[priceattribute] = dicTuples;
                        }
                    }
                }
            }

            return coder;
        }

        public Boolean IsConditionalPriceAttribute(Int32 att)
        {
            return lstPriceAttributes.Contains(att);
        }

        //  Usage: GetPriceValue(15, new double[] { 100, 1440 });
        public Double GetPriceValue(Int32 priceattribute, params Double[] adValues)
        {
            // adValues must follow the order of the table's Sources, price included; a price
            // attribute with no table throws KeyNotFoundException from the dictionary.
            TupleTable<Int32, Int32, Double> priceinfo = dicTables[priceattribute];
            Int32 priceattindex = priceinfo.Sources.IndexOf(i => i == priceattribute);
            Double priceValue = adValues[priceattindex];

            Int32[] participatingatts = priceinfo.Sources.Where(a => a != priceattribute).ToArray();
            Double[] participatingattvalues = adValues.Where((v, i) => i != priceattindex).ToArray();

            Int32[] adRecodedValues = new int[participatingattvalues.Length];
            for (int rcvInd = 0; rcvInd < participatingattvalues.Length; ++rcvInd)
            {
                // Double.Epsilon marks a blank value; its recoded level stays 0.
                if (participatingattvalues[rcvInd] != Double.Epsilon)
                {
                    int att = participatingatts[rcvInd];
                    double convertedLevel = LevelValues.ToLevelCode(participatingattvalues[rcvInd], AttributeInfo.GetAttributeLevelValues(att));
                    // Level codes are clamped to 1..level count and rounded: with 4 levels, 0.4
                    // gives 1, 2.6 gives 3 and 5.2 gives 4; Math.Round turns 2.5 into 2.
                    if (convertedLevel <= 1)
                        adRecodedValues[rcvInd] = 1;
                    else if (convertedLevel >= AttributeInfo.GetAttributeLevelCount(att))
                        adRecodedValues[rcvInd] = AttributeInfo.GetAttributeLevelCount(att);
                    else
                        adRecodedValues[rcvInd] = Convert.ToInt32(Math.Round(convertedLevel));
                }
            }

            #region Price matching
            List<Double> prices = new List<double>();

            // Gathers the prices of rows whose non-price levels CompareTo accepts against the
            // recoded levels, skipping rows priced Double.Epsilon; the prices keep the table's key
            // order and are not sorted here.
            foreach (Int32[] pricearray in priceinfo.Keys)
            {
                // List priorities
                // 1. Price Attribute not be 0
                // 2. Immediate target price should not be 0
                if (adRecodedValues.CompareTo(pricearray.Where((v, i) => i != priceattindex))
                    && priceinfo[pricearray] != Double.Epsilon)
                {
                    prices.Add(priceinfo[pricearray]);
                }
            }
            #endregion

            #region Compute actual price
            var priceLevel = 0.0;
            // A blank price keeps level 0. Otherwise the price's place among the matching prices
            // becomes a level code, which ToLevelValue maps onto the price attribute's own level
            // values.
            if (priceValue != Double.Epsilon)
                priceLevel = LevelValues.ToLevelCode(priceValue, prices);
            return LevelValues.ToLevelValue(priceLevel, AttributeInfo.GetAttributeLevelValues(priceattribute));
            #endregion
        }

        /// <summary>
        /// Returns the table's Sources, which include the price attribute itself.
        /// </summary>
        public Int32[] GetParticipatingAttributes(Int32 priceattribute)
        {
            TupleTable<Int32, Int32, Double> priceinfo = dicTables[priceattribute];
            return priceinfo.Sources;
        }
    }
}

/*
 * Converts a scenario option's raw attribute texts into ScenarioOptionValue objects, including
 * prices set through conditional price tables, and checks single attributes for validity and
 * extrapolation. When any conditional table exists, ordinary attributes are parsed first, then
 * each enabled price attribute is resolved in an order where the prices it depends on come first,
 * so that its table rows can be chosen from their results. Without tables the plain label/value
 * overload is used. IsValid and IsExtrapolated run the same conversion and turn any exception into
 * a false result.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Serialization;

using BRASATEC.Data;
using BRASATEC.Data.Conjoint;

namespace BRASATEC.Analysis.Simulation.Conjoint
{
    public static class ScenarioOptionExtensions
    {
        /// <summary>
        /// Same round-based ordering as ConditionalPriceCoder.PriceAttributes: each round takes the
        /// price attributes whose participating attributes include no other remaining price
        /// attribute, and a round taking none throws for a cycle. Example: {4: [1, 4], 6: [4, 2,
        /// 6]} gives [4, 6].
        /// </summary>
        internal static int[] ComputeEvaluationOrder(Dictionary<int, int[]> priceattributeinfo)
        {
            List<int> lstUnordered = priceattributeinfo.Keys.ToList();
            List<int> toreturn = new List<int>();

            List<int> lstToAdd = new List<int>();
            while (lstUnordered.Count > 0)
            {
                lstToAdd.Clear();
                foreach (int priceattribute in lstUnordered)
                {
                    if (!priceattributeinfo[priceattribute].Any(x => x != priceattribute && lstUnordered.Contains(x)))
                        lstToAdd.Add(priceattribute);
                }

                if (lstToAdd.Count == 0)
                {
                    throw new Exception("There is a cycle in the conditional variables.");
                }
                else
                {
                    toreturn.AddRange(lstToAdd);
                    lstUnordered.RemoveAll(v => lstToAdd.Contains(v));
                }
            }

            return toreturn.ToArray();
        }

        public static IEnumerable<ScenarioOptionValue> ToOptionValues(this ScenarioOption option, IConjointExerciseInfo exercise, CultureInfo locale, bool blankisna = false)
        {
            if ((exercise.ReadOnlyConditionalPriceInfo != null && exercise.ReadOnlyConditionalPriceInfo.TableCount > 0) || 
                (exercise.ConditionalPriceInfo != null && exercise.ConditionalPriceInfo.TableCount > 0))
            {
                #region Check for Conditional Pricing
                // Read-only tables are entered first, and an editable table for the same price
                // attribute does not replace them in this dictionary.
                Dictionary<int, int[]> priceattributeinfo = new Dictionary<int, int[]>();
                if (exercise.ReadOnlyConditionalPriceInfo != null)
                    foreach (int pricattribute in exercise.ReadOnlyConditionalPriceInfo.EnabledPriceAttributes)
                        priceattributeinfo[pricattribute] = exercise.ReadOnlyConditionalPriceInfo.GetParticipatingAttributesByPrice(pricattribute);
                if (exercise.ConditionalPriceInfo != null)
                    foreach (int pricattribute in exercise.ConditionalPriceInfo.EnabledPriceAttributes)
                        if (!priceattributeinfo.ContainsKey(pricattribute))
                            priceattributeinfo[pricattribute] = exercise.ConditionalPriceInfo.GetParticipatingAttributesByPrice(pricattribute);
                if (priceattributeinfo.Keys.Count != priceattributeinfo.Keys.Distinct().Count())
                    throw new Exception("Two conditional price tables are enabled for the same attribute.");

                // Sized by the option's variables, while the loop runs over the exercise's
                // attribute count; price attributes stay null here and are filled below.
                ScenarioOptionValue[] retvalue = new ScenarioOptionValue[option.Variables.Length];

                for (int att = 0; att < exercise.AttributeInfo.AttributeCount; att++)
                {
                    if (!priceattributeinfo.Keys.Contains(att))
                        retvalue[att] = ScenarioOptionValue.Parse(option.Variables[att], exercise.AttributeInfo.GetAttributeLevelLabelValueMapping(att), locale, blankisna);
                }

                Dictionary<int, double[]> priceattributevalues = new Dictionary<int, double[]>();
                // The order matters: a price conditioned on another price reads that price's
                // parsed value from retvalue and its price list from priceattributevalues, both
                // set in earlier iterations.
                int[] evalorder = ComputeEvaluationOrder(priceattributeinfo);
                foreach (int priceatt in evalorder)
                {
                    // With blankisna, a blank price becomes Double.Epsilon, the marker for no
                    // value, and stores no price list; a price conditioned on it then leaves that
                    // level at 0.
                    if (string.IsNullOrEmpty(option.Variables[priceatt]) && blankisna)
                    {
                        retvalue[priceatt] = ScenarioOptionValue.Create(Double.Epsilon);
                        continue;
                    }

                    Dictionary<string, double> ddicPriceValues = new Dictionary<string, double>();

                    IConditionalPriceInfo conditionalpriceinfo = null;
                    if (exercise.ReadOnlyConditionalPriceInfo != null && exercise.ReadOnlyConditionalPriceInfo.EnabledPriceAttributes.Contains(priceatt))
                        conditionalpriceinfo = exercise.ReadOnlyConditionalPriceInfo;
                    else if (exercise.ConditionalPriceInfo != null && exercise.ConditionalPriceInfo.EnabledPriceAttributes.Contains(priceatt))
                        conditionalpriceinfo = exercise.ConditionalPriceInfo;

                    // Index among all tables, enabled or not, as the tuple calls expect.
                    int priceattindex = conditionalpriceinfo.PriceAttributes.IndexOf(x => x == priceatt);
                    int convpriceatt = -1;
                    int[] participatingatts = null;
                    conditionalpriceinfo.GetParticipatingAttributes(priceattindex, ref convpriceatt, ref participatingatts);
                    // Drops the price attribute so only the conditioning attributes remain.
                    participatingatts = participatingatts.Where(x => x != convpriceatt).ToArray();

                    // The conditioning values are taken in attribute-number order.
                    ScenarioOptionValue[] sovPriceAttValues = retvalue.Where((v, i) => participatingatts.Contains(i)).ToArray();
                    // With a range among the conditioning values no single row applies, so the
                    // labels and prices of every labeled row in the table become the mapping.
                    if (sovPriceAttValues.Any(x => x.IsRange))
                    {
                        #region If any of the scenario options are levels we'll use the label/value mappings
                        for (int t = 0; t < conditionalpriceinfo.GetTableTupleCount(priceattindex); t++)
                        {
                            int[] tuple = null;
                            double price = 0;
                            string label = null;
                            conditionalpriceinfo.GetTuple(priceattindex, t, ref tuple, ref price, ref label);
                            if (!string.IsNullOrWhiteSpace(label))
                                ddicPriceValues[label] = price;
                        }
                        #endregion
                    }
                    else
                    {
                        #region Else we'll need to find the correct price values based on the scenario option values
                        // A level is found for each conditioning value, or for its default when it
                        // has none; a blank keeps level 0. A conditioning attribute that is itself
                        // a price is coded against the prices found for it, any other against its
                        // level values, then clamped to 1..level count and rounded: with 4 levels,
                        // 0.4 gives 1, 2.6 gives 3 and 5.2 gives 4.
                        int[] participatingLevels = new int[sovPriceAttValues.Length];
                        for (int i = 0; i < sovPriceAttValues.Length; ++i)
                        {
                            double participatingValue = Double.Epsilon;
                            if (sovPriceAttValues[i].Value.HasValue)
                                participatingValue = sovPriceAttValues[i].Value.Value;
                            else if (sovPriceAttValues[i].Default.HasValue)
                                participatingValue = sovPriceAttValues[i].Default.Value;

                            if (participatingValue != Double.Epsilon)
                            {
                                int attIndex = participatingatts[i];
                                double participatingLevel = 0;
                                if (priceattributevalues.ContainsKey(attIndex))
                                    participatingLevel = LevelValues.ToLevelCode(participatingValue, priceattributevalues[attIndex]);
                                else
                                    participatingLevel = LevelValues.ToLevelCode(participatingValue, exercise.AttributeInfo.GetAttributeLevelValues(attIndex));

                                if (participatingLevel <= 1)
                                    participatingLevels[i] = 1;
                                else if (participatingLevel >= exercise.AttributeInfo.GetAttributeLevelCount(attIndex))
                                    participatingLevels[i] = exercise.AttributeInfo.GetAttributeLevelCount(attIndex);
                                else
                                    participatingLevels[i] = Convert.ToInt32(Math.Round(participatingLevel));
                            }
                        }
                        // One lookup per price level, keyed by the conditioning levels followed by
                        // the price level. Example: levels [2, 3] with 3 price levels look up [2,
                        // 3, 1], [2, 3, 2] and [2, 3, 3].
                        for (int i = 0; i < exercise.AttributeInfo.GetAttributeLevelCount(convpriceatt); i++)
                        {
                            List<int> ltuple = participatingLevels.ToList();
                            ltuple.Add(i + 1);

                            double val = 0;
                            string label = String.Empty;
                            try
                            {
                                // A NullReferenceException from the lookup is reported as a
                                // combination with no row; any other exception passes through
                                // unchanged.
                                conditionalpriceinfo.GetTuple(priceattindex, ltuple.ToArray(), ref val, ref label);
                            }
                            catch (NullReferenceException ex)
                            {
                                throw new ArgumentException("The scenario contains a combination that has no corresponding row in the conditional price tables.");
                            }
                            catch
                            {
                                throw;
                            }
                            // An unlabeled row is named by its value's text in the current
                            // culture; an unlabeled row priced 0 or Double.Epsilon counts as
                            // absent and throws.
                            if (String.IsNullOrEmpty(label))
                            {
                                if (val == 0 || val == Double.Epsilon)
                                    throw new ArgumentException("The scenario contains a combination that has no corresponding row in the conditional price tables.");
                                else
                                    label = val.ToString();
                            }

                            // Two rows with one label would make the label-to-price mapping
                            // ambiguous, so this throws.
                            if (ddicPriceValues.ContainsKey(label)) // We should never run into this duplicate situation if the price table is configured correctly
                                throw new Exception("There was a duplicate label in a conditional price table group.");

                            ddicPriceValues[label] = val;
                        }
                        #endregion
                    }

                    // Keyed by the table's own price attribute, so later prices conditioned on it
                    // code their levels against these values.
                    priceattributevalues[convpriceatt] = ddicPriceValues.Values.ToArray();
                    // The option's price text is parsed against the label-to-price mapping of the
                    // rows found.
                    retvalue[priceatt] = ScenarioOptionValue.Parse(option.Variables[priceatt], ddicPriceValues, locale, blankisna);
                }

                return retvalue;
                #endregion
            }

            // No conditional tables: every attribute is parsed through the static label/value
            // mappings.
            return option.ToOptionValues(exercise.AttributeInfo.GetAttributeLevelLabelValueMappings(), locale, blankisna);
        }

        /// <summary>
        /// blankisna is true so blank entries pass; ToArray forces the whole conversion, and the
        /// message of any exception it throws becomes the reason.
        /// </summary>
        public static bool IsValid(this ScenarioOption option, int attribute, IConjointExerciseInfo exercise, CultureInfo locale, ref string reason)
        {
            reason = String.Empty;

            try
            {
                option.ToOptionValues(exercise, locale, true).ToArray(); // This will throw an exception if the scenario option value is invalid
                return true;
            }
            catch (Exception ex)
            {
                reason = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Compares the attribute's value with the values it may take: normally the attribute's
        /// level values, but for an enabled conditional price attribute the distinct sorted prices
        /// of the rows matching the option's other levels.
        /// </summary>
        public static bool IsExtrapolated(this ScenarioOption option, int attribute, IConjointExerciseInfo exercise, CultureInfo locale)
        {
            try
            {
                ScenarioOptionValue[] values = option.ToOptionValues(exercise, locale, true).ToArray();
                IEnumerable<double> attlevelvals = exercise.AttributeInfo.GetAttributeLevelValues(attribute);

                // See if there are conditional pricing values
                // - If there are then only extrapolate if this combination is not found in the given conditional price tables
                IConditionalPriceInfo conditionalpriceinfo = null;
                if (exercise.ReadOnlyConditionalPriceInfo != null && exercise.ReadOnlyConditionalPriceInfo.EnabledPriceAttributes.Contains(attribute))
                    conditionalpriceinfo = exercise.ReadOnlyConditionalPriceInfo;
                else if (exercise.ConditionalPriceInfo != null && exercise.ConditionalPriceInfo.EnabledPriceAttributes.Contains(attribute))
                    conditionalpriceinfo = exercise.ConditionalPriceInfo;
                if (conditionalpriceinfo != null)
                {
                    int pricingindex = conditionalpriceinfo.PriceAttributes.IndexOf(x => x == attribute);
                    int attindex = conditionalpriceinfo.GetParticipatingAttributesByPrice(attribute).IndexOf(x => x == attribute);
                    
                    // ToConditionalTuple leaves blank and range conditioning attributes at 0,
                    // which GetTupleMatches treats as matching any level, and the price slot is
                    // zeroed as well. A null tuple or null match result raises an exception below,
                    // and the catch reports false.
                    int[] levels = option.ToConditionalTuple(attribute, exercise, locale);
                    if (attindex >= 0)
                        levels[attindex] = 0;

                    int[][] matches = null;
                    double[] values1 = null;
                    String[] labels = null;
                    conditionalpriceinfo.GetTupleMatches(pricingindex, levels, ref matches, ref values1, ref labels);

                    attlevelvals = values1.Distinct().OrderBy(x => x);
                }

                // A range is extrapolated when either end lies outside the values; a blank single
                // value, Double.Epsilon, never is.
                if (values[attribute].IsRange)
                {
                    double min = values[attribute].Values.Min();
                    double max = values[attribute].Values.Max();
                    return LevelValues.IsExtrapolatedValue(min, attlevelvals) || LevelValues.IsExtrapolatedValue(max, attlevelvals);
                }
                else if (values[attribute].Value.HasValue)
                {
                    if (values[attribute].Value.Value != Double.Epsilon)
                        return LevelValues.IsExtrapolatedValue(values[attribute].Value.Value, attlevelvals);
                }

                return false;
            }
            catch { return false; }
        }
    }
}

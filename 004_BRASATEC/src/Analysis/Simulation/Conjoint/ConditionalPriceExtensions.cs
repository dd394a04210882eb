/*
 * Builds the level tuple of a scenario option over one conditional price table's attributes, for
 * matching against that table's rows. The table comes from the read-only price info when it has an
 * enabled table for the price attribute, else from the editable one. Each participating attribute
 * other than the price attribute gets the level code of the option's value; the price slot, ranges
 * and blank values stay 0. Any exception, including when neither source has an enabled table for
 * the attribute, makes the method return null.
 */
using System;
using System.Linq;

using BRASATEC.Data.Conjoint;

namespace BRASATEC.Analysis.Simulation.Conjoint
{
    public static class ConditionalPriceExtensions
    {
        public static int[] ToConditionalTuple(this ScenarioOption option, int priceatt, IConjointExerciseInfo exercise, System.Globalization.CultureInfo locale)
        {
            try
            {
                #region Check if this is a conditional pricing situation
                IConditionalPriceInfo conditionalpriceinfo = null;
                if (exercise.ReadOnlyConditionalPriceInfo != null && exercise.ReadOnlyConditionalPriceInfo.EnabledPriceAttributes.Contains(priceatt))
                    conditionalpriceinfo = exercise.ReadOnlyConditionalPriceInfo;
                else if (exercise.ConditionalPriceInfo != null && exercise.ConditionalPriceInfo.EnabledPriceAttributes.Contains(priceatt))
                    conditionalpriceinfo = exercise.ConditionalPriceInfo;
                // PriceAttributes holds all tables, enabled or not, so this is the table index
                // that GetParticipatingAttributes expects.
                int priceattindex = conditionalpriceinfo.PriceAttributes.IndexOf(x => x == priceatt);
                #endregion

                #region Get the conditional pricing attribute levels to use for the tuple
                int convpriceatt = -1;
                int[] participatingatts = null;
                conditionalpriceinfo.GetParticipatingAttributes(priceattindex, ref convpriceatt, ref participatingatts);
                int[] retvalue = new int[participatingatts.Length];
                for (int participatingInd = 0; participatingInd < participatingatts.Length; ++participatingInd)
                {
                    if (participatingatts[participatingInd] != priceatt)
                    {
                        int att = participatingatts[participatingInd];
                        ScenarioOptionValue convertedLevel = ScenarioOptionValue.Parse(option.Variables[att],
                            exercise.AttributeInfo.GetAttributeLevelLabelValueMapping(att), locale, true);

                        if (!convertedLevel.IsRange)
                        {
                            double levelValue = convertedLevel.Value.Value;
                            // Double.Epsilon marks a blank value. Convert.ToInt32 rounds the level
                            // code to the nearest integer, halves to even, and does not clamp it
                            // to the attribute's level range.
                            if (levelValue != Double.Epsilon)
                            {
                                retvalue[participatingInd] = Convert.ToInt32(LevelValues.ToLevelCode(levelValue,
                                        exercise.AttributeInfo.GetAttributeLevelValues(att)));
                            }
                        }
                    }
                }
                #endregion

                return retvalue;
            }
            catch { return null; }
        }
    }
}

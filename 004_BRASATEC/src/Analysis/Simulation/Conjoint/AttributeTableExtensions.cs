/*
 * Extension helpers over IAttributeInfo. They build label-to-value maps for an attribute's levels,
 * merge coding methods and interactions from another model into a model created from a base table,
 * and test whether two attribute tables have the same shape. The shape test also reports which
 * attributes differ in level labels or level values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BRASATEC.Data.Conjoint;

namespace BRASATEC.Analysis.Simulation.Conjoint
{
    public static class AttributeTableExtensions
    {
        /// <summary>
        /// Labels become keys, so if one attribute has two levels with the same label, the later
        /// level's value wins; labels Low and Low with values 1 and 2 give Low mapped to 2.
        /// </summary>
        public static IDictionary<string, double> GetAttributeLevelLabelValueMapping(this IAttributeInfo attinfo, int att)
        {
            var labelvalues = new Dictionary<string, double>();
            for (int l = 0; l < attinfo.GetAttributeLevelCount(att); l++)
            {
                labelvalues[attinfo.GetAttributeLevelLabel(att, l)] = attinfo.GetAttributeLevelValue(att, l);
            }

            return labelvalues;
        }

        /// <summary>
        /// Returns one map per attribute in attribute order, so the list index is the attribute
        /// index; duplicate labels resolve as in the single-attribute version.
        /// </summary>
        public static IEnumerable<IDictionary<string, double>> GetAttributeLevelLabelValueMappings(this IAttributeInfo attinfo)
        {
            var mapping = new List<Dictionary<string, double>>();
            for (int a = 0; a < attinfo.AttributeCount; a++)
            {
                var labelvalues = new Dictionary<string, double>();
                for (int l = 0; l < attinfo.GetAttributeLevelCount(a); l++)
                {
                    labelvalues[attinfo.GetAttributeLevelLabel(a, l)] = attinfo.GetAttributeLevelValue(a, l);
                }

                mapping.Add(labelvalues);
            }

            return mapping;
        }

        public static IAttributeModel MergeModels(this IAttributeInfo basemodel, IAttributeModel mergemodel)
        {
            // Only attribute counts are compared here; level counts are not checked.
            if (basemodel.AttributeCount != mergemodel.AttributeCount)
                throw new Exception("The attribute tables are not compatible.");

            var model = AttributeModel.Create(basemodel);

            // Each attribute's coding method comes from mergemodel.
            for (int a = 0; a < model.AttributeCount; a++)
            {
                model.SetAttributeCodingMethod(a, mergemodel.GetAttributeCodingMethod(a));
            }

            for (int i = 0; i < mergemodel.InteractionCount; i++)
            {
                int a = 0;
                int b = 0;
                // GetInteraction fills a and b by reference with the attribute pair of interaction
                // i.
                mergemodel.GetInteraction(i, ref a, ref b);
                model.AddInteraction(a, b);
            }

            return model;

        }

        /// <summary>
        /// Same test as the overload below, with the mismatch arrays thrown away.
        /// </summary>
        public static bool AreCompatible(this IAttributeInfo baseinfo, IAttributeInfo newinfo)
        {
            int[] labelmismatches = null;
            int[] valuemismatches = null;
            return AreCompatible(baseinfo, newinfo, ref labelmismatches, ref valuemismatches);
        }

        /// <summary>
        /// Returns false on a different attribute count or level count, and in that case leaves the
        /// ref arrays untouched. True means only that the shapes match; labels and values may still
        /// differ and must be checked in the arrays.
        /// </summary>
        public static bool AreCompatible(this IAttributeInfo baseinfo, IAttributeInfo newinfo, ref int[] labelmismatches, ref int[] valuemismatches)
        {
            if (baseinfo.AttributeCount != newinfo.AttributeCount)
                return false;

            var labelmm = new List<int>();
            var valuemm = new List<int>();
            for (int a = 0; a < baseinfo.AttributeCount; a++)
            {
                if (baseinfo.GetAttributeLevelCount(a) != newinfo.GetAttributeLevelCount(a))
                    return false;

                for (int l = 0; l < baseinfo.GetAttributeLevelCount(a); l++)
                {
                    // string.Compare with two arguments compares case-sensitively under the
                    // current culture.
                    if (string.Compare(baseinfo.GetAttributeLevelLabel(a, l), newinfo.GetAttributeLevelLabel(a, l)) != 0)
                        labelmm.Add(a);
                    // Level values are compared as exact doubles.
                    if (baseinfo.GetAttributeLevelValue(a, l) != newinfo.GetAttributeLevelValue(a, l))
                        valuemm.Add(a);
                }
            }

            // An attribute with several mismatched levels is listed once, in ascending order;
            // mismatches at attributes 1, 1 and 0 give 0, 1.
            labelmismatches = labelmm.Distinct().OrderBy(x => x).ToArray();
            valuemismatches = valuemm.Distinct().OrderBy(x => x).ToArray();

            return true;
        }

    }
}

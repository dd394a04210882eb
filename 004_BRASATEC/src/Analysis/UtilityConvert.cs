using System;
using System.Collections.Generic;
using System.Linq;
using BRASATEC.Data.Conjoint;

namespace BRASATEC.Analysis
{
    /// <summary>
    /// Rescales utility cases laid out by an attribute model, and accumulates weighted cases to
    /// report average utilities and attribute importances.
    /// </summary>
    public class UtilityConvert
    {
        private IAttributeModel model;
        private bool none;
        private List<double[]> lstRecords = new List<double[]>();
        private List<double> lstWeights = new List<double>();

        private UtilityConvert()
        {
        }

        /// <summary>
        /// An empty accumulator for cases laid out by the model, with a trailing none utility when
        /// none is set.
        /// </summary>
        public static UtilityConvert Create(IAttributeModel model, bool none)
        {
            return new UtilityConvert() { model = model, none = none };
        }

        /// <summary>
        /// Adds one respondent's utilities with the respondent's weight.
        /// </summary>
        public void AddRecord(double[] utilities, double weight)
        {
            lstRecords.Add(utilities.ToArray());
            lstWeights.Add(weight);
        }

        public int RespondentCount => lstRecords.Count;

        public double SumWeights => lstWeights.Sum();

        /// <summary>
        /// The Kish effective sample size of the weights added.
        /// </summary>
        public double EffectiveSampleSize => Statistics.EffectiveSampleSize(lstWeights);

        /// <summary>
        /// The weighted mean and standard deviation of each utility after rescaling every case.
        /// </summary>
        public void GetAverageUtilities(UtilityConversionType method, out double[] averages, out double[] deviations)
        {
            var rescaled = lstRecords.Select(r => Rescale(method, model, none, r)).ToArray();
            WeightedMoments(rescaled, out averages, out deviations);
        }

        /// <summary>
        /// The weighted mean and standard deviation of each attribute's importance: its utility
        /// range as a percentage of the sum of all attributes' ranges, for each respondent.
        /// </summary>
        public void GetAverageImportances(out double[] importances, out double[] deviations)
        {
            var helper = FullDummyParameterIndexHelper.Create(model);
            var rows = new double[lstRecords.Count][];
            for (int r = 0; r < lstRecords.Count; r++)
            {
                double[] ranges = GetRanges(model, helper, lstRecords[r]);
                double total = ranges.Sum();
                rows[r] = ranges.Select(x => total > 0 ? 100 * x / total : 0).ToArray();
            }
            WeightedMoments(rows, out importances, out deviations);
        }

        private void WeightedMoments(double[][] rows, out double[] averages, out double[] deviations)
        {
            int width = rows.Length == 0 ? 0 : rows[0].Length;
            averages = new double[width];
            deviations = new double[width];
            double sumweights = SumWeights;
            if (sumweights <= 0)
                return;

            for (int r = 0; r < rows.Length; r++)
            {
                for (int k = 0; k < width; k++)
                    averages[k] += lstWeights[r] * rows[r][k] / sumweights;
            }
            for (int r = 0; r < rows.Length; r++)
            {
                for (int k = 0; k < width; k++)
                    deviations[k] += lstWeights[r] * Math.Pow(rows[r][k] - averages[k], 2) / sumweights;
            }
            for (int k = 0; k < width; k++)
                deviations[k] = Math.Sqrt(deviations[k]);
        }

        /// <summary>
        /// The range of each attribute's utilities: highest minus lowest level utility for a
        /// discrete attribute, the coefficient times the spread of the coded level values for a
        /// single-column one, and 0 for an excluded one.
        /// </summary>
        private static double[] GetRanges(IAttributeModel model, FullDummyParameterIndexHelper helper, double[] utilities)
        {
            var ranges = new double[model.AttributeCount];
            for (int a = 0; a < model.AttributeCount; a++)
            {
                int width = helper.GetWidth(a);
                if (width == 0)
                    continue;

                int offset = helper.GetOffset(a);
                AttributeCodingMethod method = model.GetAttributeCodingMethod(a);
                if (method.IsPerLevel())
                {
                    var levels = utilities.Skip(offset).Take(width).ToArray();
                    ranges[a] = levels.Max() - levels.Min();
                }
                else
                {
                    var values = model.GetAttributeLevelValues(a).ToArray();
                    if (values.Length == 0)
                        continue;
                    if (method == AttributeCodingMethod.Log)
                        values = values.Select(v => Math.Log(v)).ToArray();
                    ranges[a] = Math.Abs(utilities[offset]) * (values.Max() - values.Min());
                }
            }
            return ranges;
        }

        /// <summary>
        /// Rescales one case. The utilities after the main effects (interactions, then the none
        /// utility when none is set) are not centred; ZeroCentered scales them by the same factor
        /// as the main effects.
        /// </summary>
        public static double[] Rescale(UtilityConversionType method, IAttributeModel model, bool none, double[] utilities)
        {
            double[] result = utilities.ToArray();
            if (method == UtilityConversionType.None)
                return result;

            var helper = FullDummyParameterIndexHelper.Create(model);
            for (int a = 0; a < model.AttributeCount; a++)
            {
                int width = helper.GetWidth(a);
                if (width == 0 || !model.GetAttributeCodingMethod(a).IsPerLevel())
                    continue;

                int offset = helper.GetOffset(a);
                double mean = result.Skip(offset).Take(width).Average();
                for (int l = 0; l < width; l++)
                    result[offset + l] -= mean;
            }

            if (method == UtilityConversionType.ZeroCentered)
            {
                double[] ranges = GetRanges(model, helper, result);
                int attcount = Enumerable.Range(0, model.AttributeCount).Count(a => helper.GetWidth(a) > 0);
                double total = ranges.Sum();
                if (total > 0)
                {
                    double factor = 100.0 * attcount / total;
                    for (int k = 0; k < result.Length; k++)
                        result[k] *= factor;
                }
            }

            return result;
        }
    }
}

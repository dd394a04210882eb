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
        /// The weighted mean and standard deviation of each attribute's importance (see
        /// GetImportances) over the respondents.
        /// </summary>
        public void GetAverageImportances(out double[] importances, out double[] deviations)
        {
            var rows = lstRecords.Select(r => GetImportances(model, r)).ToArray();
            WeightedMoments(rows, out importances, out deviations);
        }

        /// <summary>
        /// The importance of each attribute in one case: its utility range as a fraction of the
        /// sum of all attributes' ranges, so the importances add up to 1 (0 for all when every
        /// range is 0).
        /// </summary>
        public static double[] GetImportances(IAttributeModel model, double[] utilities)
        {
            double[] ranges = GetRanges(model, FullDummyParameterIndexHelper.Create(model), utilities);
            double total = ranges.Sum();
            return ranges.Select(x => total > 0 ? x / total : 0).ToArray();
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
                double[] levels = GetLevelUtilities(model, helper, utilities, a);
                if (levels.Length > 0)
                    ranges[a] = levels.Max() - levels.Min();
            }
            return ranges;
        }

        /// <summary>
        /// The utility of each level of an attribute: its own utility for a discrete attribute,
        /// the coefficient times the coded level value for a single-column one, and none for an
        /// excluded one.
        /// </summary>
        private static double[] GetLevelUtilities(IAttributeModel model, FullDummyParameterIndexHelper helper, double[] utilities, int a)
        {
            int width = helper.GetWidth(a);
            if (width == 0)
                return new double[0];

            int offset = helper.GetOffset(a);
            AttributeCodingMethod method = model.GetAttributeCodingMethod(a);
            if (method.IsPerLevel())
                return utilities.Skip(offset).Take(width).ToArray();

            var values = model.GetAttributeLevelValues(a).ToArray();
            if (method == AttributeCodingMethod.Log)
                values = values.Select(v => Math.Log(v)).ToArray();
            return values.Select(v => utilities[offset] * v).ToArray();
        }

        /// <summary>
        /// Rescales one case. The utilities after the main effects (interactions, then the none
        /// utility when none is set) are not centred or shifted; ZeroCentered, Points and
        /// Differences scale them by the same factor as the main effects.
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
                // Points and Differences move the lowest level to zero; the others centre the
                // levels on zero.
                double shift = (method == UtilityConversionType.Points || method == UtilityConversionType.Differences)
                    ? result.Skip(offset).Take(width).Min()
                    : result.Skip(offset).Take(width).Average();
                for (int l = 0; l < width; l++)
                    result[offset + l] -= shift;
            }

            if (method != UtilityConversionType.NoRange)
            {
                int attcount = Enumerable.Range(0, model.AttributeCount).Count(a => helper.GetWidth(a) > 0);
                // Points brings the level utilities, each counted above its attribute's lowest, to
                // 100 per attribute; ZeroCentered and Differences the ranges.
                double total = (method == UtilityConversionType.Points)
                    ? Enumerable.Range(0, model.AttributeCount)
                        .Select(a => GetLevelUtilities(model, helper, result, a))
                        .Sum(levels => levels.Length == 0 ? 0 : levels.Sum(u => u - levels.Min()))
                    : GetRanges(model, helper, result).Sum();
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

using System;
using System.Collections.Generic;
using System.Linq;
using BRASATEC.Data.Conjoint;

namespace BRASATEC.Analysis
{
    /// <summary>
    /// Turns products into the utility layout of an attribute model.
    /// </summary>
    public static class UtilityCalculation
    {
        /// <summary>
        /// Codes every option (a row of attribute values) in the model's layout with one column per
        /// level, and adds the rows up, so each utility position holds how strongly the options
        /// use it. The result has model.UtilityCount entries; multiplied by a respondent's
        /// utilities it gives the sum of the options' total utilities. A value of double.Epsilon
        /// marks an attribute the option does not have, which adds nothing.
        /// </summary>
        public static double[] CalculateIndividualUtilities(IAttributeModel model, double[][] options)
        {
            var helper = FullDummyParameterIndexHelper.Create(model);
            var result = new double[model.UtilityCount];

            foreach (double[] option in options)
            {
                var coded = new List<double>();
                var sides = new double[model.AttributeCount][];
                for (int a = 0; a < model.AttributeCount; a++)
                {
                    sides[a] = CodeAttribute(model, a, helper.GetWidth(a), option[a]);
                    coded.AddRange(sides[a]);
                }

                // Interaction columns are the outer product of both sides, first attribute outer.
                for (int i = 0; i < model.InteractionCount; i++)
                {
                    int att1 = -1, att2 = -1;
                    model.GetInteraction(i, ref att1, ref att2);
                    foreach (double x1 in sides[att1])
                    {
                        foreach (double x2 in sides[att2])
                            coded.Add(x1 * x2);
                    }
                }

                for (int k = 0; k < result.Length; k++)
                    result[k] += coded[k];
            }

            return result;
        }

        private static double[] CodeAttribute(IAttributeModel model, int att, int width, double value)
        {
            if (width == 0 || value == double.Epsilon)
                return new double[width];

            IEnumerable<double> levels = model.GetAttributeLevelValues(att);
            switch (model.GetAttributeCodingMethod(att))
            {
                case AttributeCodingMethod.Piecewise:
                    return PiecewiseCoding.Code(levels, value, false);
                case AttributeCodingMethod.Log:
                    return new[] { Math.Log(value) - levels.Select(d => Math.Log(d)).Average() };
                case AttributeCodingMethod.MustHave:
                    return new[] { value };
            }

            if (model.GetAttributeCodingMethod(att).IsPerLevel())
                return VariableCoder.DummyFull(width, LevelValues.ToLevelCode(value, levels), true);

            // Other single-column attributes are centred on the mean level value.
            return new[] { value - levels.Average() };
        }
    }
}

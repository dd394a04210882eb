using System.Collections.Generic;
using System.Globalization;
using BRASATEC.Analysis.Simulation;
using BRASATEC.Data.Demographics.Abstractions;

namespace BRASATEC.Analysis.Weighting
{
    /// <summary>
    /// Respondent weights read from a continuous demographic variable: each respondent's answer
    /// as a number in the culture.
    /// </summary>
    public class RespondentWeightingProvider : IRespondentWeightingProvider
    {
        private Dictionary<string, double> weights = new Dictionary<string, double>();

        private RespondentWeightingProvider() { }

        public static RespondentWeightingProvider Create(IDemographicProvider demographics, string variable, CultureInfo culture)
        {
            var provider = new RespondentWeightingProvider();
            foreach (string id in demographics.RespondentIDs)
            {
                string answer;
                double weight;
                if (demographics.GetRespondent(id).TryGetValue(variable, out answer)
                    && double.TryParse(answer, NumberStyles.Float | NumberStyles.AllowThousands, culture, out weight))
                {
                    provider.weights[id] = weight;
                }
            }
            return provider;
        }

        /// <summary>
        /// A respondent without demographics, or whose answer is blank or not a number, has no
        /// weight here and keeps the caller's.
        /// </summary>
        public bool GetWeight(string id, ref double weight)
        {
            double found;
            if (weights.TryGetValue(id, out found))
            {
                weight = found;
                return true;
            }
            return false;
        }
    }
}

using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BRASATEC.Analysis.Simulation;
using BRASATEC.Application;
using BRASATEC.Data.Demographics.Abstractions;

namespace BRASATEC.Analysis.Segmentation
{
    /// <summary>
    /// Segments made of the chosen categories of categorical demographic variables. The segments
    /// are, in order: the whole sample, one segment per chosen category (Individual) or per
    /// combination of one chosen category of each variable (ConstantSum), and the respondents in
    /// none of those. With ConstantSum every respondent is in exactly one segment besides the
    /// whole sample, so the segments' sizes add up to it; with Individual a respondent is in one
    /// segment per variable. With a single variable both give the same segments.
    /// </summary>
    public class SegmentationProvider : ISegmentationProvider
    {
        /// <summary>
        /// The whole sample, labelled as SingleSegmentProvider labels it.
        /// </summary>
        private const string TotalLabel = "Total@INTERNAL";

        /// <summary>
        /// The respondents in no chosen segment.
        /// </summary>
        private const string OtherLabel = "Other@INTERNAL";

        private string[] segmentlabels;
        private Dictionary<string, bool[]> membership = new Dictionary<string, bool[]>();

        private SegmentationProvider() { }

        /// <summary>
        /// Segments from variables, which gives for each variable's label the labels of its chosen
        /// categories. An answer is in a category when it equals the category's value, as text or
        /// as a number in the culture.
        /// </summary>
        public static SegmentationProvider Create(IDemographicProvider demographics, IDictionary<string, string[]> variables, CultureInfo culture, SegmentationAnalysisMethod method)
        {
            // Each chosen category as its variable's label, the category label and its value.
            (string Variable, string Label, string Value)[][] chosen = variables.Where(v => v.Value.Length > 0).Select(v => v.Value.Select(label =>
                (v.Key, label, demographics[v.Key]?.Categories?.FirstOrDefault(c => c.Label == label)?.Value ?? label)).ToArray()).ToArray();

            // A segment is the categories a respondent's answers must all be in.
            IEnumerable<(string Variable, string Label, string Value)[]> segments;
            if (method == SegmentationAnalysisMethod.ConstantSum && chosen.Length > 0)
            {
                segments = new[] { new (string Variable, string Label, string Value)[0] };
                foreach (var categories in chosen)
                {
                    segments = segments.SelectMany(s => categories.Select(category => s.Concat(new[] { category }).ToArray())).ToArray();
                }
            }
            else
            {
                segments = chosen.SelectMany(categories => categories.Select(category => new[] { category })).ToArray();
            }

            var labels = new UniqueLabelManager(new[] { TotalLabel, OtherLabel });
            var provider = new SegmentationProvider();
            provider.segmentlabels = new[] { TotalLabel }
                .Concat(segments.Select(s => labels.Uniqueify(string.Join(" & ", s.Select(category => category.Label)))))
                .Concat(new[] { OtherLabel }).ToArray();

            foreach (string id in demographics.RespondentIDs)
            {
                Dictionary<string, string> answers = demographics.GetRespondent(id);
                bool[] member = new bool[provider.segmentlabels.Length];
                member[0] = true;
                int next = 1;
                foreach (var segment in segments)
                {
                    member[next++] = segment.All(category => answers.ContainsKey(category.Variable) && IsAnswer(answers[category.Variable], category.Value, culture));
                }
                member[next] = !member.Skip(1).Take(next - 1).Any(m => m);
                provider.membership[id] = member;
            }

            return provider;
        }

        private static bool IsAnswer(string answer, string value, CultureInfo culture)
        {
            double a, v;
            return answer == value
                || (double.TryParse(answer, NumberStyles.Float | NumberStyles.AllowThousands, culture, out a)
                    && double.TryParse(value, NumberStyles.Float | NumberStyles.AllowThousands, culture, out v)
                    && a == v);
        }

        public int SegmentCount
        {
            get { return segmentlabels.Length; }
        }

        public IEnumerable<string> SegmentLabels
        {
            get { return segmentlabels; }
        }

        /// <summary>
        /// A respondent without demographics is in the whole sample and in no chosen segment.
        /// </summary>
        public bool[] GetRespSegments(string id)
        {
            bool[] member;
            if (membership.TryGetValue(id, out member))
            {
                return member;
            }
            return segmentlabels.Select((l, s) => s == 0 || s == segmentlabels.Length - 1).ToArray();
        }
    }
}

using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BRASATEC.Analysis;
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Analysis.Utilities.Abstractions;
using BRASATEC.Data.Conjoint;
using Xunit;

namespace BRASATEC.Tests
{
    /// <summary>
    /// The utility report's figures over a utility run of four respondents, on a model with a
    /// three-level and a two-level attribute.
    /// </summary>
    public class UtilityReportTests
    {
        /// <summary>
        /// A utility run held in memory, read by respondent ID.
        /// </summary>
        private class UtilityRun : IConjointUtilityProvider
        {
            private readonly Dictionary<string, double[]> respondents;

            public UtilityRun(Dictionary<string, double[]> respondents)
            {
                this.respondents = respondents;
            }

            public UtilityType UtilityType => UtilityType.Individual;

            public int RespondentCount => respondents.Count;

            public int UtilityCount => Model.UtilityCount;

            public IAttributeModel Model { get; } = AttributeModel.Create(AttributeTable.Create(new[] { 3, 2 }));

            public bool ContainsNoneParameter => false;

            public Task<IEnumerable<string>> GetRespondentIdsAsync(CancellationToken cancellationToken = default)
            {
                return Task.FromResult<IEnumerable<string>>(respondents.Keys.ToArray());
            }

            public Task<UtilityRecord> GetUtilitiesAsync(string id, CancellationToken cancellationToken = default)
            {
                return Task.FromResult(new UtilityRecord { ID = id, Weight = 1, Utilities = respondents[id] });
            }

            public void Dispose()
            {
            }
        }

        private static UtilityRun CreateRun()
        {
            return new UtilityRun(new Dictionary<string, double[]>
            {
                ["1"] = new double[] { 0, 2, 4, 0, -2 },
                ["2"] = new double[] { 1, 2, 1, 1, 1 },
                ["3"] = new double[] { 2, 0, 1, 0, 0 },
                ["4"] = new double[] { 4, 1, 1, 2, 0 },
            });
        }

        [Fact]
        public async Task AverageUtilities_AndImportances_AreTheMeansOverTheRespondents()
        {
            var report = await AverageUtilityReportInfo.CreateAsync(CreateRun(), CancellationToken.None);

            var total = report.SegmentedUtilityReports["Total@INTERNAL"];
            total.GetAverageUtilities(UtilityConversionType.None, out double[] utilities, out double[] deviations);
            total.GetAverageImportances(out double[] importances, out double[] importancedeviations);

            Assert.Equal(4, total.RespondentCount);
            Assert.Equal(new[] { 1.75, 1.25, 1.75, 0.75, -0.25 }, utilities);
            // Ranges 4 and 2, 1 and 0, 2 and 0, 3 and 2 give importances 2/3, 1, 1 and 3/5.
            Assert.Equal(new[] { (2.0 / 3 + 1 + 1 + 0.6) / 4, (1.0 / 3 + 0.4) / 4 }.Select(x => System.Math.Round(x, 9)),
                importances.Select(x => System.Math.Round(x, 9)));
        }

        [Fact]
        public async Task FixedWidthHistogram_StartsAtTheLowestUtility_AndCountsEachBin()
        {
            var info = await UtilityHistogramInfo.CreateAsync(CreateRun(), CancellationToken.None);
            var sets = await info.CreateFixedWidthAsync(false, 1.5, CancellationToken.None);

            // The first level's utilities 0, 1, 2 and 4 fall in 0 to 1.5, 1.5 to 3 and 3 to 4.5.
            var first = sets["Total@INTERNAL"].AttributeHistograms.First(h => h.Attribute == 0 && h.Level == 0).Histogram;
            Assert.Equal(new[] { 2.0, 1, 1 }, first.Values[first.SeriesLabels.Single()]);
        }

        [Fact]
        public async Task BoxPlot_InterpolatesTheQuartilesOfALevelsUtilities()
        {
            var plots = await UtilityBoxPlotInfo.CreateAsync(CreateRun(), CancellationToken.None, UtilityConversionType.None);

            // The first level's utilities 0, 1, 2 and 4: the quartiles lie at positions 0.75, 1.5
            // and 2.25 of the sorted values.
            var plot = plots["Total@INTERNAL", "Attribute 1", "Level 1"];
            Assert.Equal(new[] { 0, 0.75, 1.5, 2.5, 4 }, new[] { plot.Minimum, plot.LowerQuartile, plot.Median, plot.UpperQuartile, plot.Maximum });
        }
    }
}

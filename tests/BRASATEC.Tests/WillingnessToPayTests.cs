using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BRASATEC.Analysis.Simulation;
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;
using BRASATEC.Analysis.Simulation.Conjoint.Core;
using BRASATEC.Data.Conjoint;
using BRASATEC.Data.Simulation;
using Xunit;

namespace BRASATEC.Tests
{
    /// <summary>
    /// Willingness to pay through ScenarioAnalysis.Run on a brand attribute (levels 1-3) and a
    /// price attribute (10, 20, 30). The WTP product and a competitor both range over every
    /// brand and price. Where each respondent's brand utility differences stand in the same
    /// ratio to the price slope, the share with a brand level equals the share with brand 1 at
    /// the reference price exactly where the price has risen by utility difference / slope, for
    /// every respondent and every competitor, so that is the willingness to pay.
    /// </summary>
    public class WillingnessToPayTests : IDisposable
    {
        // Columns: brand levels 1-3, price levels 10, 20, 30. Price slopes -0.1 and -0.2 per
        // unit, brand 2 worth 10 and brand 3 worth -10 to both respondents.
        private static readonly double[][] Proportional =
        {
            new[] { 0.0, 1.0, -1.0, 1.0, 0.0, -1.0 },
            new[] { 0.0, 2.0, -2.0, 2.0, 0.0, -2.0 },
        };

        // One respondent cares little for price, the other much (brand 2 is worth 5 and 10 to
        // them, brand 3 -15 and -5), so how far a level moves the price depends on how each
        // competitive set splits their shares.
        private static readonly double[][] Mixed =
        {
            new[] { 0.0, 0.1, -0.3, 0.2, 0.0, -0.2 },
            new[] { 0.0, 3.0, -1.5, 3.0, 0.0, -3.0 },
        };

        private readonly string folder;
        private readonly ConjointExerciseInfo exercise;

        public WillingnessToPayTests()
        {
            folder = Path.Combine(Path.GetTempPath(), "brasatec-wtp-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            AttributeTable table = AttributeTable.Create(new[] { 3, 3 }, areprices: new[] { false, true },
                aadLevelValues: new[] { new double[] { 1, 2, 3 }, new double[] { 10, 20, 30 } });
            exercise = ConjointExerciseInfo.Create("Exercise", table, noneparameter: false);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Two segments: the first respondent alone, and the others.
        /// </summary>
        private class FirstRespondentSegments : ISegmentationProvider
        {
            public int SegmentCount => 2;

            public IEnumerable<string> SegmentLabels => new[] { "First", "Others" };

            public bool[] GetRespSegments(string id) => new[] { id == "1", id != "1" };
        }

        private SimulationResult Run(double[][] utilities, Action<WillingnessToPaySettings> settings, ISegmentationProvider segments = null, params string[][] competitors)
        {
            string path = Path.Combine(folder, Guid.NewGuid().ToString("N") + ".csv");
            using (RandomCSVUtilityProvider provider = TestStudy.OpenUtilities(path, utilities, exercise.AttributeInfo, containsnone: false))
            {
                var products = new[] { new[] { "=RANGE(1,3)", "=RANGE(10,30)" } }
                    .Concat(competitors.Length > 0 ? competitors : new[] { new[] { "=RANGE(1,3)", "=RANGE(10,30)" } });
                ConjointScenario scenario = TestStudy.CreateScenario(SimulationMethod.ShareOfPreference, false, products.ToArray());
                scenario.Settings.SearchSettings.SearchAlgorithm = SearchAlgorithm.WillingnessToPay;
                scenario.Settings.WtpSettings.NumberOfCompetitiveSets = 20;
                settings?.Invoke(scenario.Settings.WtpSettings);

                SimulationResult result = scenario.Run(provider, 1, exercise, segments ?? new SingleSegmentProvider(), new DefaultRespondentWeightingProvider(), CultureInfo.InvariantCulture);
                Assert.True(result.Success, result.ErrorMessage);
                return result;
            }
        }

        private static WillingnessToPayResultInfoItem Item(SimulationResult result, double brand, string segment = "Total@INTERNAL")
        {
            return result.WillingnessToPayInfo.Single(x => x.Attribute == 0 && x.LevelValue == brand && x.Segment == segment);
        }

        [Fact]
        public void WithinThePriceRange_TheWtpIsTheUtilityDifferenceOverThePriceSlope()
        {
            SimulationResult result = Run(Proportional, null);

            Assert.Equal("WTP", result.ResultType);
            WillingnessToPayResultInfoItem brand2 = Item(result, 2);
            Assert.Equal(1, brand2.ReferenceValue);
            Assert.Equal(10, brand2.WtpAverage, 6);
            Assert.Equal(20, brand2.WtpBasis);
            Assert.Equal(20, brand2.WtpExpectedBasis);
            Assert.Equal(0, brand2.ExtrapolationPct);
            Assert.Equal(double.Epsilon, brand2.WtpStandardError);
            // The reference level and the price attribute get no item.
            Assert.Equal(new[] { 2.0, 3.0 }, result.WillingnessToPayInfo.Select(x => x.LevelValue).OrderBy(x => x));
        }

        [Fact]
        public void BinarySearch_HalvesTheExtrapolatedStepToTheTolerance_WhereStandardInterpolatesIt()
        {
            // Brand 3 is worth -5 to both respondents: price 5 lies halfway into the step below 10,
            // where shares are not linear in price.
            double[][] utilities = Proportional.Select(r => new[] { r[0], r[1], r[2] / 2, r[3], r[4], r[5] }).ToArray();
            string[] competitor = { "1", "30" };

            WillingnessToPayResultInfoItem standard = Item(Run(utilities, null, null, competitor), 3);
            WillingnessToPayResultInfoItem binary = Item(Run(utilities, s => s.ExtrapolationStrategy = WtpExtrapolationStrategy.BinarySearch, null, competitor), 3);

            Assert.Equal(-5, binary.WtpAverage, 6);
            Assert.True(Math.Abs(standard.WtpAverage + 5) > 0.01, standard.WtpAverage.ToString());
            Assert.Equal(1, binary.ExtrapolationPct);
        }

        [Fact]
        public void BinarySearch_CountsADrawThatMissesTheToleranceAsNotConverged()
        {
            WillingnessToPayResultInfoItem brand3 = Item(Run(Proportional.Select(r => new[] { r[0], r[1], r[2] * 0.37, r[3], r[4], r[5] }).ToArray(), s =>
            {
                s.ExtrapolationStrategy = WtpExtrapolationStrategy.BinarySearch;
                s.BinarySearchMaxIterations = 1;
            }), 3);

            Assert.Equal(0, brand3.WtpBasis);
            Assert.Equal(20, brand3.WtpExpectedBasis);
            Assert.True(double.IsNaN(brand3.WtpAverage));
        }

        [Fact]
        public void RejectionSampling_ReplacesTheDrawsThatNeedExtrapolation()
        {
            // From the reference price 20, brand 3 needs a price below 10 against some
            // competitors only.
            void Reference(WillingnessToPaySettings s)
            {
                s.NumberOfCompetitiveSets = 50;
                s.UseCustomReferenceLevels = true;
                s.CustomReferenceLevels[1] = 20;
            }
            WillingnessToPayResultInfoItem standard = Item(Run(Mixed, Reference), 3);
            WillingnessToPayResultInfoItem rejection = Item(Run(Mixed, s =>
            {
                Reference(s);
                s.ExtrapolationStrategy = WtpExtrapolationStrategy.RejectionSampling;
            }), 3);

            Assert.InRange(standard.ExtrapolationPct, 0.01, 0.99);
            Assert.Equal(0, rejection.ExtrapolationPct);
            Assert.Equal(50, rejection.WtpBasis);
        }

        [Fact]
        public void RejectionSampling_ExtrapolatesOnceTheDiscardLimitIsReached()
        {
            SimulationResult result = Run(Proportional, s =>
            {
                s.ExtrapolationStrategy = WtpExtrapolationStrategy.RejectionSampling;
                s.RejectionFaultLimitMultiple = 2;
            });

            Assert.Equal(-10, Item(result, 3).WtpAverage, 6);
            Assert.Equal(1, Item(result, 3).ExtrapolationPct);
            Assert.Contains(result.Warnings, w => w.Contains("discard limit") && w.Contains("Attribute 1 = 3"));
        }

        [Fact]
        public void CustomReferenceLevels_SetTheLevelAndPriceTheWtpIsMeasuredFrom()
        {
            SimulationResult result = Run(Proportional, s =>
            {
                s.UseCustomReferenceLevels = true;
                s.CustomReferenceLevels[0] = 2;
                s.CustomReferenceLevels[1] = 30;
            });

            WillingnessToPayResultInfoItem brand1 = Item(result, 1);
            Assert.Equal(2, brand1.ReferenceValue);
            Assert.Equal(-10, brand1.WtpAverage, 6);
            Assert.Equal(0, brand1.ExtrapolationPct);
            Assert.Equal(-20, Item(result, 3).WtpAverage, 6);
        }

        [Fact]
        public void Segments_EachGetTheWtpOfTheirOwnRespondents()
        {
            // The second respondent's brand 2 is worth 20 instead of 10.
            double[][] utilities = { Proportional[0], new[] { 0.0, 4.0, -2.0, 2.0, 0.0, -2.0 } };

            SimulationResult result = Run(utilities, null, new FirstRespondentSegments());

            Assert.Equal(new[] { "First", "Others" }, result.SegmentLabels);
            Assert.Equal(1, result.SegmentCounts["Others"]);
            Assert.Equal(10, Item(result, 2, "First").WtpAverage, 6);
            Assert.Equal(20, Item(result, 2, "Others").WtpAverage, 6);
        }

        [Fact]
        public void BootstrapSamples_ResampleTheRespondentsForTheStandardError()
        {
            // Against one fixed competitor only the respondents a sample draws move its average.
            SimulationResult result = Run(Mixed, s =>
            {
                s.UseBootstrapSamples = true;
                s.BootstrapSampleCount = 30;
                s.BootstrapCompetitiveSetsPerSample = 4;
            }, null, new[] { "1", "20" });

            WillingnessToPayResultInfoItem brand2 = Item(result, 2);
            Assert.Equal(120, brand2.WtpExpectedBasis);
            Assert.Equal(120, brand2.WtpBasis);
            // The respondents' WTPs of 5 and 10 give samples of two an average with a standard
            // deviation of about 2.5 / √2.
            Assert.InRange(brand2.WtpStandardError, 1.5, 2.1);
        }

        [Fact]
        public void TheRandomSeed_FixesTheCompetitiveSets()
        {
            double Wtp(int seed) => Item(Run(Mixed, s => s.RandomSeed = seed), 2).WtpAverage;

            Assert.Equal(Wtp(7), Wtp(7));
            Assert.NotEqual(Wtp(7), Wtp(8));
        }
    }
}

/*
 * Tests how attribute values turn into level codes and back, how a fractional code is split into
 * dummy columns, how many coded parameters a merged model has, and whether a seeded Gaussian
 * sampler draws standard normal values. The value and code tests share a one-attribute price table
 * whose three levels have the values 10, 20 and 40. Each test builds its own objects.
 */
using System.Linq;
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Data;
using BRASATEC.Data.Conjoint;
using Xunit;

namespace BRASATEC.Tests
{
    /// <summary>
    /// How attribute values become level codes and utility parameters, on tables built by 002's
    /// AttributeTable and models merged as ScenarioAnalysis.Run merges them.
    /// </summary>
    public class AttributeModelTests
    {
        /// <summary>
        /// One attribute with 3 levels; codes 1, 2 and 3 stand for the values 10, 20 and 40, so the
        /// steps between levels are uneven.
        /// </summary>
        private static AttributeTable CreatePriceTable()
        {
            return AttributeTable.Create(new[] { 3 }, aadLevelValues: new[] { new double[] { 10, 20, 40 } });
        }

        [Fact]
        public void ToLevelCode_BetweenTwoLevels_GivesFractionalCodeOnTheLineBetweenThem()
        {
            IAttributeInfo table = CreatePriceTable();
            var levels = table.GetAttributeLevelValues(0);

            // Codes are linear within each segment: 15 is halfway from 10 (code 1) to 20 (code 2),
            // giving 1.5; 30 is halfway from 20 to 40, giving 2.5.
            Assert.Equal(2.0, LevelValues.ToLevelCode(20, levels));
            Assert.Equal(1.5, LevelValues.ToLevelCode(15, levels));
            Assert.Equal(2.5, LevelValues.ToLevelCode(30, levels));
            Assert.Equal(30.0, LevelValues.ToLevelValue(2.5, levels));
            Assert.False(LevelValues.IsExtrapolatedValue(30, levels));
        }

        [Fact]
        public void ToLevelCode_BeyondTheEnds_ExtendsTheEndSegments()
        {
            IAttributeInfo table = CreatePriceTable();
            var levels = table.GetAttributeLevelValues(0);

            // Values outside 10..40 are extrapolated along the end segments: 5 is half a step of
            // 10 below code 1, giving 0.5; 50 is half a step of 20 above code 3, giving 3.5.
            Assert.True(LevelValues.IsExtrapolatedValue(5, levels));
            Assert.True(LevelValues.IsExtrapolatedValue(50, levels));
            Assert.Equal(0.5, LevelValues.ToLevelCode(5, levels));
            Assert.Equal(3.5, LevelValues.ToLevelCode(50, levels));
            Assert.Equal(50.0, LevelValues.ToLevelValue(3.5, levels));
        }

        [Fact]
        public void DummyFull_SplitsAFractionalCodeAndLeavesExtrapolationToTheCaller()
        {
            // Code 1.25 gives level 1 a weight of 0.75 and level 2 a weight of 0.25. Code 3.5 is
            // past the last level, so it gives all zeros unless extrapolation is asked for; with
            // extrapolation the last segment is extended to -0.5 and 1.5, which still sum to 1.
            Assert.Equal(new[] { 0.75, 0.25, 0 }, VariableCoder.DummyFull(3, 1.25, false));
            Assert.Equal(new double[3], VariableCoder.DummyFull(3, 3.5, false));
            Assert.Equal(new[] { 0, -0.5, 1.5 }, VariableCoder.DummyFull(3, 3.5, true));
        }

        [Fact]
        public void GetCodedParameterCount_OfAMergedModel_CountsLevelsInteractionsAndNone()
        {
            // Three attributes with 3, 4 and 2 levels; attribute 1 is coded linearly, so it has
            // one main-effect parameter, and attributes 0 and 2 interact.
            IAttributeInfo table = AttributeTable.Create(new[] { 3, 4, 2 });
            var utilitymodel = AttributeModel.Create(table);
            utilitymodel.SetAttributeCodingMethod(0, AttributeCodingMethod.Categorical);
            utilitymodel.SetAttributeCodingMethod(1, AttributeCodingMethod.Linear);
            utilitymodel.SetAttributeCodingMethod(2, AttributeCodingMethod.Categorical);
            utilitymodel.AddInteraction(0, 2);

            IAttributeModel model = table.MergeModels(utilitymodel);

            // Written back into each case: 3 + 1 + 2 main effects, 3 x 2 interaction, 1 none.
            Assert.Equal(13, model.GetCodedParameterCount(VariableCodingMethod.Effects, sharedutilbasetocase: true, nonelevelid: true));
            // Effects coded: 2 + 1 + 1 main effects, 2 x 1 interaction.
            Assert.Equal(6, model.GetCodedParameterCount(VariableCodingMethod.Effects, sharedutilbasetocase: false, nonelevelid: false));
            // 12 is 3 + 1 + 2 main effects plus the 3 x 2 interaction, the first count above
            // without the none parameter.
            Assert.Equal(12, model.UtilityCount);
        }

        [Fact]
        public void ZigguratGaussianSampler_DrawsStandardNormalValues()
        {
            // The fixed seed makes the 200000 draws the same on every run, so the bounds below
            // cannot fail at random.
            var rand = new XorShiftRandomGenerator();
            rand.Seed(17);
            var sampler = new ZigguratGaussianSampler(rand);

            var draws = Enumerable.Range(0, 200000).Select(i => sampler.DrawNormal()).ToArray();
            double mean = draws.Average();
            double variance = draws.Select(x => (x - mean) * (x - mean)).Average();
            double beyond196 = draws.Count(x => x > 1.96 || x < -1.96) / (double)draws.Length;

            // For a standard normal, the mean is 0, the variance is 1 and about 5% of draws fall
            // outside ±1.96; the ranges leave room for sampling error.
            Assert.InRange(mean, -0.01, 0.01);
            Assert.InRange(variance, 0.98, 1.02);
            Assert.InRange(beyond196, 0.045, 0.055);
        }
    }
}

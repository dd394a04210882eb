using System;
using System.Globalization;
using System.IO;
using System.Linq;
using BRASATEC.Analysis.Simulation;
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Data.Conjoint;
using BRASATEC.Data.Simulation;
using Xunit;

namespace BRASATEC.Tests
{
    /// <summary>
    /// The randomized first choice and share of preference settings that the app's settings
    /// dialogs write into a scenario, each reaching the simulation method through
    /// ScenarioAnalysis.Run. The exercise has a brand attribute with three levels and a second
    /// attribute with two; of three respondents, two prefer product P1 (1, 1) and one P2 (2, 2).
    /// </summary>
    public class ScenarioSettingsTests : ThreeRespondentStudy
    {
        private static ConjointScenario CreateScenario(SimulationMethod method)
        {
            return TestStudy.CreateScenario(method, false, new[] { "1", "1" }, new[] { "2", "2" });
        }

        /// <summary>
        /// RFC settings with a fixed attribute variability and no product variability.
        /// </summary>
        private static ConjointScenario CreateRFCScenario(double attributeerror)
        {
            ConjointScenario scenario = CreateScenario(SimulationMethod.RandomizedFirstChoice);
            scenario.Settings.RFCSettings.AutoComputeIterations = false;
            scenario.Settings.RFCSettings.IterationsPerRespondent = 1000;
            scenario.Settings.RFCSettings.AutoCalibrateAttributeError = false;
            scenario.Settings.RFCSettings.AttributeErrorMultiplier = attributeerror;
            scenario.Settings.RFCSettings.AttributesUsingCorrelatedError = new int[0];
            return scenario;
        }

        private SimulationResult Run(ConjointScenario scenario)
        {
            SimulationResult result = scenario.Run(utilities, 1, exercise, new SingleSegmentProvider(), new DefaultRespondentWeightingProvider(), CultureInfo.InvariantCulture);
            Assert.True(result.Success, result.ErrorMessage);
            return result;
        }

        [Fact]
        public void ShareOfPreference_WithAProductLimitOfOne_GivesEachRespondentToTheBestProduct()
        {
            ConjointScenario scenario = CreateScenario(SimulationMethod.ShareOfPreference);
            scenario.Settings.SoPSettings.UseProductLimit = true;
            scenario.Settings.SoPSettings.ProductLimit = 1;

            double[] shares = Run(scenario).GetSimulationObjectivesBySegment("Total@INTERNAL");

            Assert.Equal(2.0 / 3, shares[0], 10);
            Assert.Equal(1.0 / 3, shares[1], 10);
        }

        [Fact]
        public void RandomizedFirstChoice_WithoutAttributeOrProductVariability_GivesTheFirstChoiceShares()
        {
            double[] shares = Run(CreateRFCScenario(0)).GetSimulationObjectivesBySegment("Total@INTERNAL");

            Assert.Equal(2.0 / 3, shares[0], 10);
            Assert.Equal(1.0 / 3, shares[1], 10);
        }

        [Fact]
        public void RandomizedFirstChoice_WithAFixedAttributeVariabilityAndNoCorrelatedErrorList_Runs()
        {
            ConjointScenario scenario = CreateRFCScenario(0);
            // No list means every attribute uses correlated error.
            scenario.Settings.RFCSettings.AttributesUsingCorrelatedError = null;

            double[] shares = Run(scenario).GetSimulationObjectivesBySegment("Total@INTERNAL");

            Assert.Equal(2.0 / 3, shares[0], 10);
            Assert.Equal(1.0 / 3, shares[1], 10);
        }

        [Fact]
        public void RandomizedFirstChoice_WithLargeProductVariability_BringsTheSharesTowardsAHalf()
        {
            ConjointScenario scenario = CreateRFCScenario(0);
            scenario.Settings.RFCSettings.ApplyProductError = true;
            scenario.Settings.RFCSettings.ProductErrorMultiplier = 100;

            double[] shares = Run(scenario).GetSimulationObjectivesBySegment("Total@INTERNAL");

            // The utility gaps (at most 2) are small against noise scaled by 100.
            Assert.InRange(shares[0], 0.45, 0.55);
            Assert.Equal(1.0, shares.Sum(), 10);
        }

        [Fact]
        public void RandomizedFirstChoice_WithoutAutomaticIterations_DrawsTheIterationsSetPerRespondent()
        {
            ConjointScenario scenario = CreateRFCScenario(0.5);
            scenario.Settings.RFCSettings.IterationsPerRespondent = 40;

            SimulationResult result = Run(scenario);

            Assert.Equal(40, result.SummaryInfo["Iterations Per Respondent"]);
            // Each respondent's share is a count of draws out of 40.
            Assert.Equal(0, Math.Round(result.GetSimulationObjectivesBySegment("Total@INTERNAL")[0] * 3 * 40, 10) % 1);
        }

        [Fact]
        public void RandomizedFirstChoice_WithANearTie_SplitsEachDrawBetweenTheTiedProducts()
        {
            ConjointScenario scenario = CreateRFCScenario(0);
            // Brand 1.000001 lies a millionth of the way to brand 2, so for every respondent P2's
            // utility is within 0.00001 of P1's, above it for two and below it for one.
            scenario.Options[1].Variables = new[] { "1.000001", "1" };

            double[] shares = Run(scenario).GetSimulationObjectivesBySegment("Total@INTERNAL");

            Assert.Equal(0.5, shares[0], 10);
            Assert.Equal(0.5, shares[1], 10);
        }

        [Fact]
        public void RandomizedFirstChoice_WithALinearAttribute_GivesTheSameSharesWhereverItIsPlaced()
        {
            // The second attribute coded Linear: one utility per unit above its mean of 1.5.
            double[][] rows = Utilities.Select(u => new[] { u[0], u[1], u[2], u[4] - u[3], u[5] }).ToArray();
            double[][] shares = new[] { false, true }.Select(linearfirst =>
            {
                AttributeTable table = AttributeTable.Create(linearfirst ? new[] { 2, 3 } : new[] { 3, 2 });
                double[][] ordered = linearfirst ? rows.Select(u => new[] { u[3], u[0], u[1], u[2], u[4] }).ToArray() : rows;
                using (RandomCSVUtilityProvider provider = TestStudy.OpenUtilities(Path.Combine(folder, linearfirst + ".csv"), ordered, table, containsnone: true))
                {
                    provider.AttributeModel.SetAttributeCodingMethod(linearfirst ? 0 : 1, AttributeCodingMethod.Linear);
                    SimulationResult result = CreateRFCScenario(0.5).Run(provider, 1, ConjointExerciseInfo.Create("Exercise", table, noneparameter: true),
                        new SingleSegmentProvider(), new DefaultRespondentWeightingProvider(), CultureInfo.InvariantCulture);
                    Assert.True(result.Success, result.ErrorMessage);
                    return result.GetSimulationObjectivesBySegment("Total@INTERNAL");
                }
            }).ToArray();

            // The draws are seeded by respondent ID, so the brand's errors are the same draws in
            // both orders.
            Assert.Equal(shares[0][0], shares[1][0], 10);
            Assert.Equal(shares[0][1], shares[1][1], 10);
        }
    }
}

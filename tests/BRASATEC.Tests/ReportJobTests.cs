/*
 * Runs share-of-preference simulations on three respondents held in memory and checks what reports
 * and the external effects settings read from them. The constructor builds the exercise and an
 * all-categorical model, and wraps the utility rows in UtilityRun, which the engine reads as an
 * individual-utility run. Simulate runs a scenario over that run and returns one value and error
 * pair per product. The tests compare these with logit shares worked out here, build confidence
 * intervals from them, and feed adjustments from the external effect calculator back into the
 * scenario settings to check the shares that follow.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BRASATEC.Analysis;
using BRASATEC.Analysis.Mathematics;
using BRASATEC.Analysis.Mathematics.Abstractions;
using BRASATEC.Analysis.Mathematics.Statistics;
using BRASATEC.Analysis.Simulation;
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Analysis.Simulation.Conjoint.Core;
using BRASATEC.Analysis.Utilities.Abstractions;
using BRASATEC.Data.Conjoint;
using Xunit;
using ScenarioOption = BRASATEC.Analysis.Simulation.ScenarioOption;

namespace BRASATEC.Tests
{
    /// <summary>
    /// What the app's reports and external effects settings take from the engine: the confidence
    /// intervals of simulated shares, and the share adjustments solved for target shares. The
    /// exercise has a brand attribute with three levels, a second attribute with two and three
    /// respondents; the scenario has two products, brand 1 level 1 and brand 2 level 2.
    /// </summary>
    public class ReportJobTests
    {
        // Columns: brand levels 1-3, attribute 2 levels 1-2.
        private static readonly double[][] Utilities =
        {
            new[] { 1.0, 0.0, -1.0, 0.5, -0.5 },
            new[] { -1.0, 0.5, 0.5, 0.0, 0.0 },
            new[] { 0.0, 1.0, -1.0, 1.0, -1.0 },
        };

        private readonly ConjointExerciseInfo exercise;
        private readonly UtilityRun utilities;

        public ReportJobTests()
        {
            // Two attributes of three and two levels, in the order of the Utilities columns.
            AttributeTable table = AttributeTable.Create(new[] { 3, 2 });
            exercise = ConjointExerciseInfo.Create("Exercise", table, noneparameter: false);
            AttributeModel model = AttributeModel.Create(table);
            // Each attribute is coded categorical, so each level has its own utility: five per
            // respondent, matching the five columns.
            for (int a = 0; a < model.AttributeCount; a++)
            {
                model.SetAttributeCodingMethod(a, AttributeCodingMethod.Categorical);
            }
            // IDs are "1", "2" and "3" in row order; the Single lookup in GetUtilitiesAsync relies
            // on them being distinct.
            utilities = new UtilityRun(model, Utilities.Select((u, i) => new UtilityRecord { ID = (i + 1).ToString(), Utilities = u }).ToArray());
        }

        /// <summary>
        /// A utility run of individual utilities held in memory, which the engine's runs read too.
        /// </summary>
        private class UtilityRun : IConjointUtilityProvider, IIndividualUtilities
        {
            private readonly UtilityRecord[] records;

            public UtilityRun(IAttributeModel model, UtilityRecord[] records)
            {
                Model = model;
                this.records = records;
            }

            public UtilityType UtilityType => UtilityType.Individual;
            public int RespondentCount => records.Length;
            /// <summary>
            /// Taken from the first record, so the run needs at least one record; every row here
            /// has five values.
            /// </summary>
            public int UtilityCount => records[0].Utilities.Length;
            public IAttributeModel Model { get; }
            public bool ContainsNoneParameter => false;
            /// <summary>
            /// IDs come back in the rows' order.
            /// </summary>
            public Task<IEnumerable<string>> GetRespondentIdsAsync(CancellationToken cancellationToken = default) => Task.FromResult(records.Select(r => r.ID));
            /// <summary>
            /// Single throws when no record, or more than one, has the id.
            /// </summary>
            public Task<UtilityRecord> GetUtilitiesAsync(string id, CancellationToken cancellationToken = default) => Task.FromResult(records.Single(r => r.ID == id));
            public IAttributeModel GetAttributeModel() => Model;
            /// <summary>
            /// Zero-based position in the records array, not an ID.
            /// </summary>
            public UtilityRecord GetRespondent(int idx) => records[idx];
            public void Dispose() { }
        }

        private static ConjointScenario CreateScenario()
        {
            var scenario = new ConjointScenario()
            {
                Label = "Scenario",
                IncludeNoneOption = false,
                Options = new[] { new ScenarioOption() { Label = "P1", Variables = new[] { "1", "1" } }, new ScenarioOption() { Label = "P2", Variables = new[] { "2", "2" } } }
            };
            // Share of preference gives each respondent logit shares, which RespondentShares
            // reproduces for P1.
            scenario.Settings.SimulationMethod = SimulationMethod.ShareOfPreference;
            return scenario;
        }

        private ValueErrorPair[] Simulate(ConjointScenario scenario)
        {
            // All three respondents fall in one segment with default weights; a failed run puts
            // its ErrorMessage into the assert.
            SimulationResult result = scenario.Run(utilities, 1, exercise, new SingleSegmentProvider(), new DefaultRespondentWeightingProvider(), CultureInfo.InvariantCulture);
            Assert.True(result.Success, result.ErrorMessage);
            // Results under the segment key Total@INTERNAL, one pair per option, P1 first.
            return result.GetSimulationResultsBySegment("Total@INTERNAL");
        }

        /// <summary>
        /// Each respondent's logit share of the first product, worked out from the utilities.
        /// </summary>
        private static double[] RespondentShares()
        {
            // Respondent 1: P1 = 1 + 0.5 = 1.5 and P2 = 0 - 0.5 = -0.5, so the share is 1 / (1 +
            // e^-2) ≈ 0.881; respondents 2 and 3 give ≈ 0.182 and ≈ 0.731.
            return Utilities.Select(u => 1 / (1 + Math.Exp(-((u[0] + u[3]) - (u[1] + u[4]))))).ToArray();
        }

        private static double StandardError(double[] values)
        {
            double mean = values.Average();
            // Sample standard deviation (divided by n - 1) over the square root of n: for the
            // shares above the mean is ≈ 0.598 and the error ≈ 0.212.
            return Math.Sqrt(values.Sum(v => (v - mean) * (v - mean)) / (values.Length - 1)) / Math.Sqrt(values.Length);
        }

        [Fact]
        public void ConfidenceInterval_OfASimulatedShare_IsTheShareAndStudentsTTimesItsStandardError()
        {
            ValueErrorPair share = Simulate(CreateScenario())[0];
            double[] respondents = RespondentShares();
            // The simulated share is the plain mean of the respondent shares, and its error is the
            // standard error of that mean.
            Assert.Equal(respondents.Average(), share.Value, 10);
            Assert.Equal(StandardError(respondents), share.Error, 10);

            // The 3 is the respondent count, which gives 2 degrees of freedom; 0 and 1 bound the
            // interval.
            ConfidenceInterval ci = ConfidenceIntervalFunctions.FromStandardError(share.Value, share.Error, 3, ConfidenceIntervalPercentage.Pct80, CriticalValueTable.StudentsT, 0, 1);

            // Student's t with 2 degrees of freedom at 0.9.
            Assert.Equal(share.Value - 1.8856180831641267 * share.Error, ci.LowerBound, 8);
            // 0.598 ± 1.886 * 0.212 gives about 0.198 to 0.998, inside both bounds, so neither
            // side is held.
            Assert.Equal(share.Value + 1.8856180831641267 * share.Error, ci.UpperBound, 8);

            // The share plus 1.96 standard errors (the normal table at 95%) passes 1, so the
            // interval is held at the share bound.
            ConfidenceInterval z = ConfidenceIntervalFunctions.FromStandardError(share.Value, share.Error, 3, ConfidenceIntervalPercentage.Pct95, CriticalValueTable.Z, 0, 1);
            // The lower bound 0.598 - 1.96 * 0.212 ≈ 0.182 stays above 0, so only the upper side
            // is held.
            Assert.Equal(share.Value - 1.959963984540054 * share.Error, z.LowerBound, 8);
            Assert.True(share.Value + 1.959963984540054 * share.Error > 1);
            // 0.598 + 0.416 ≈ 1.014 is held at 1.
            Assert.Equal(1, z.UpperBound);
        }

        [Fact]
        public async Task UtilityAdjustment_MovesTheSimulatedSharesToTheNormalizedTargets()
        {
            ConjointScenario scenario = CreateScenario();
            // These targets sum to 0.9, not 1.
            double[] targets = { 0.3, 0.6 };

            // Solves for utility adjustments that bring the two products to the targets, and
            // normalizes the targets array it is handed in place.
            var solution = await ExternalEffectAdjustmentCalculator.ComputeUtilityAdjustmentAsync(targets, false, scenario, utilities, 1, exercise, null,
                CultureInfo.InvariantCulture, null, null, CancellationToken.None);

            Assert.True(solution.Converged);
            // 0.3 / 0.9 = 1/3 and 0.6 / 0.9 = 2/3, written back into targets.
            Assert.Equal(1 / 3.0, targets[0], 10);
            Assert.Equal(2 / 3.0, targets[1], 10);
            scenario.Settings.ExternalEffectsSettings.UseShareAdjustment = true;
            scenario.Settings.ExternalEffectsSettings.ShareAdjustmentMethod = ShareAdjustmentMethod.Utility;
            // The solved adjustments are turned on as a utility share adjustment before simulating
            // again.
            scenario.Settings.ExternalEffectsSettings.UtilityAdjustments = solution.Adjustments;
            ValueErrorPair[] shares = Simulate(scenario);
            // The match is checked to 4 places, looser than the 10 of the multiplier test.
            Assert.Equal(1 / 3.0, shares[0].Value, 4);
            Assert.Equal(2 / 3.0, shares[1].Value, 4);
        }

        [Fact]
        public async Task MultiplierAdjustment_ScalesTheSimulatedSharesToTheTargets()
        {
            ConjointScenario scenario = CreateScenario();

            // These targets already sum to 1.
            double[] multipliers = await ExternalEffectAdjustmentCalculator.ComputeMultiplierAdjustmentAsync(new[] { 0.3, 0.7 }, false, scenario, utilities, 1, exercise, null,
                CultureInfo.InvariantCulture, null);

            scenario.Settings.ExternalEffectsSettings.UseShareAdjustment = true;
            scenario.Settings.ExternalEffectsSettings.ShareAdjustmentMethod = ShareAdjustmentMethod.Multiplier;
            scenario.Settings.ExternalEffectsSettings.MultiplierAdjustments = multipliers;
            ValueErrorPair[] shares = Simulate(scenario);
            // The multipliers scale the simulated shares onto the targets to 10 places.
            Assert.Equal(0.3, shares[0].Value, 10);
            Assert.Equal(0.7, shares[1].Value, 10);
        }
    }
}

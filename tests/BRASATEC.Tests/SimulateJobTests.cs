/*
 * Runs scenarios end to end through ScenarioAnalysis.RunAsync over a small in-memory utility run,
 * checking segment and weight handling, aggregate runs, progress fractions, cancellation of
 * sensitivity and search runs, and the parallelism bound. A nested progress sink records every
 * update and can react to it, which is how the tests cancel mid-run or measure overlapping
 * reports. Two further tests cover the desktop run manager decorator and the equality comparer
 * used for product cells. Every run goes through one helper, so all runs share the same exercise
 * table, culture and a fresh configuration.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BRASATEC.Analysis;
using BRASATEC.Analysis.Segmentation;
using BRASATEC.Analysis.Simulation;
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;
using BRASATEC.Analysis.Simulation.Conjoint.SimulationScenarioHelpers;
using BRASATEC.Analysis.Utilities.Abstractions;
using BRASATEC.Analysis.Weighting;
using BRASATEC.Data.Abstractions;
using BRASATEC.Data.Conjoint;
using BRASATEC.Data.Conjoint.Demographic.Core;
using BRASATEC.Data.Demographics.Abstractions;
using BRASATEC.Shared.Progress.Abstractions;
using Xunit;
using ScenarioOption = BRASATEC.Analysis.Simulation.ScenarioOption;

namespace BRASATEC.Tests
{
    /// <summary>
    /// The app's Simulate command as the engine runs it: ScenarioAnalysis.RunAsync on a utility
    /// run (an IConjointUtilityProvider), with segments, weights, progress, cancellation and the
    /// simulator configuration. Three respondents rate a brand attribute (two levels) and a second
    /// attribute (two levels); respondents 1 and 3 prefer P1 (1, 1), respondent 2 prefers P2 (2, 2).
    /// </summary>
    public class SimulateJobTests
    {
        /// <summary>
        /// Shared by the utility run's attribute model and the exercise info built in RunAsync, so
        /// both describe the same two attributes of two levels each.
        /// </summary>
        private static readonly AttributeTable Table = AttributeTable.Create(new[] { 2, 2 });

        /// <summary>
        /// A utility run held in memory, as the app's utility run manager hands it out.
        /// </summary>
        private class UtilityRun : IConjointUtilityProvider
        {
            /// <summary>
            /// Keyed by respondent ID; each array has one utility per level, brand levels first,
            /// then the second attribute's levels.
            /// </summary>
            private readonly Dictionary<string, double[]> records;

            public UtilityRun(UtilityType type, Dictionary<string, double[]> records)
            {
                UtilityType = type;
                this.records = records;
                Model = AttributeModel.Create(Table);
                // Every attribute is coded Categorical, so each level reads its own utility
                // column.
                for (int a = 0; a < Table.Count; a++)
                {
                    ((AttributeModel)Model).SetAttributeCodingMethod(a, AttributeCodingMethod.Categorical);
                }
            }

            public UtilityType UtilityType { get; }
            public int RespondentCount => records.Count;
            /// <summary>
            /// Reads the length of the first record, so the dictionary needs at least one entry, or
            /// First throws.
            /// </summary>
            public int UtilityCount => records.Values.First().Length;
            public IAttributeModel Model { get; }
            public bool ContainsNoneParameter => false;

            public Task<IEnumerable<string>> GetRespondentIdsAsync(CancellationToken cancellationToken = default)
            {
                return Task.FromResult<IEnumerable<string>>(records.Keys.ToArray());
            }

            public Task<UtilityRecord> GetUtilitiesAsync(string id, CancellationToken cancellationToken = default)
            {
                // A null ID maps onto the empty-string key, the one key the aggregate run uses; an
                // ID not in the dictionary makes the indexer throw KeyNotFoundException.
                return Task.FromResult(new UtilityRecord() { ID = id, Utilities = records[id ?? string.Empty] });
            }

            public void Dispose() { }
        }

        private class Configuration : ISimulatorConfiguration
        {
            /// <summary>
            /// RunAsync always sets this from its own argument, so this default only applies to a
            /// Configuration built elsewhere.
            /// </summary>
            public int MaxDegreeOfParallelism { get; set; } = -1;
        }

        /// <summary>
        /// Collects the updates where they are reported, and can act on each one.
        /// </summary>
        private class Reports : IProgress<ProgressUpdate>
        {
            /// <summary>
            /// A concurrent queue, so updates reported from parallel work can be enqueued without a
            /// lock.
            /// </summary>
            public readonly ConcurrentQueue<ProgressUpdate> Updates = new ConcurrentQueue<ProgressUpdate>();
            /// <summary>
            /// Defaults to a no-op, so Report can call it unconditionally; tests replace it to
            /// cancel or to count overlapping calls.
            /// </summary>
            public Action<ProgressUpdate> OnReport = u => { };

            public void Report(ProgressUpdate value)
            {
                // Enqueued before the handler runs, so the update is recorded even when the
                // handler cancels the run.
                Updates.Enqueue(value);
                OnReport(value);
            }
        }

        /// <summary>
        /// With P1 = (1, 1) and P2 = (2, 2), respondent 1 gets 1.5 against -0.5, respondent 2 gets
        /// -1 against 0.5, and respondent 3 gets 2 against -1.
        /// </summary>
        private static UtilityRun Respondents()
        {
            // Columns: brand levels 1-2, attribute 2 levels 1-2.
            return new UtilityRun(UtilityType.Individual, new Dictionary<string, double[]>
            {
                { "1", new[] { 1.0, 0.0, 0.5, -0.5 } },
                { "2", new[] { -1.0, 0.5, 0.0, 0.0 } },
                { "3", new[] { 1.0, 0.0, 1.0, -1.0 } },
            });
        }

        /// <summary>
        /// Options are labelled P1, P2, ... by position, and each string array gives one cell per
        /// attribute.
        /// </summary>
        private static ConjointScenario CreateScenario(SimulationMethod method, params string[][] products)
        {
            var scenario = new ConjointScenario()
            {
                Label = "Scenario",
                Options = products.Select((p, i) => new ScenarioOption() { Label = "P" + (i + 1), Variables = p }).ToArray()
            };
            scenario.Settings.SimulationMethod = method;
            return scenario;
        }

        private static Task<SimulationResult> RunAsync(ConjointScenario scenario, IConjointUtilityProvider utilities, Reports progress, CancellationToken cancellationToken, int maxdegreeofparallelism = -1,
            ISegmentationProvider segments = null, IRespondentWeightingProvider weighting = null)
        {
            // The exercise has no None parameter, matching the run's ContainsNoneParameter of
            // false. Most tests leave segments and weighting null.
            return ScenarioAnalysis.RunAsync(scenario, utilities, 1, ConjointExerciseInfo.Create("Exercise", Table, noneparameter: false), segments, weighting,
                CultureInfo.InvariantCulture, new Configuration() { MaxDegreeOfParallelism = maxdegreeofparallelism }, progress, cancellationToken);
        }

        [Fact]
        public async Task UtilityRun_IsSimulatedWithTheSegmentsAndWeightsHandedIn()
        {
            BasicDemographicProvider demographics = BasicDemographicProvider.CreateNew(new[] { DemographicVariable.Create(VariableType.Categorical, "Gender"), DemographicVariable.Create(VariableType.Continuous, "Weight") });
            demographics["Gender"].Categories = new[] { new DemographicVariable.Category() { Label = "Male", Value = "1" }, new DemographicVariable.Category() { Label = "Female", Value = "2" } };
            // Weights 0.5, 2 and 1.5; respondents 1 and 2 are male, so the Male segment holds
            // those two.
            demographics.SetRespondent("1", new Dictionary<string, string> { { "Gender", "1" }, { "Weight", "0.5" } });
            demographics.SetRespondent("2", new Dictionary<string, string> { { "Gender", "1" }, { "Weight", "2" } });
            demographics.SetRespondent("3", new Dictionary<string, string> { { "Gender", "2" }, { "Weight", "1.5" } });
            var segments = SegmentationProvider.Create(demographics, new Dictionary<string, string[]> { { "Gender", new[] { "Male" } } }, CultureInfo.InvariantCulture, SegmentationAnalysisMethod.ConstantSum);
            var weighting = RespondentWeightingProvider.Create(demographics, "Weight", CultureInfo.InvariantCulture);

            SimulationResult result = await RunAsync(CreateScenario(SimulationMethod.FirstChoice, new[] { "1", "1" }, new[] { "2", "2" }), Respondents(), null, CancellationToken.None,
                segments: segments, weighting: weighting);

            Assert.True(result.Success, result.ErrorMessage);
            // P1: respondents 1 and 3, (0.5 + 1.5) / (0.5 + 2 + 1.5); among the men only respondent 1, 0.5 / 2.5.
            Assert.Equal(new[] { 0.5, 0.5 }, result.GetSimulationObjectivesBySegment("Total@INTERNAL"));
            Assert.Equal(0.2, result.GetSimulationObjectivesBySegment("Male")[0], 10);
        }

        [Fact]
        public async Task AggregateRun_IsSimulatedFromItsOneRecord()
        {
            // The aggregate run's single record sits under the empty key. P1 scores 1 + 0.5 = 1.5
            // and P2 scores -1 - 0.5 = -1.5, so their gap is 3.
            var run = new UtilityRun(UtilityType.Aggregate, new Dictionary<string, double[]> { { string.Empty, new[] { 1.0, -1.0, 0.5, -0.5 } } });

            SimulationResult result = await RunAsync(CreateScenario(SimulationMethod.ShareOfPreference, new[] { "1", "1" }, new[] { "2", "2" }), run, null, CancellationToken.None);

            Assert.True(result.Success, result.ErrorMessage);
            Assert.Equal(UtilityType.Aggregate, result.UtilityType);
            // Share of preference over a gap of 3 gives P1 e^1.5 / (e^1.5 + e^-1.5), which equals
            // 1 / (1 + e^-3).
            Assert.Equal(1 / (1 + Math.Exp(-3)), result.GetSimulationObjectivesBySegment("Total@INTERNAL")[0], 10);
        }

        [Fact]
        public async Task Search_ReportsItsIterationsAsFractionsOfTheWhole()
        {
            // P1's two "1-2" cells give 2 * 2 = 4 candidates, and the exhaustive search visits all
            // of them.
            ConjointScenario scenario = CreateScenario(SimulationMethod.ShareOfPreference, new[] { "1-2", "1-2" }, new[] { "2", "2" });
            scenario.Settings.SearchSettings.SearchAlgorithm = SearchAlgorithm.Exhaustive;
            var progress = new Reports();

            SimulationResult result = await RunAsync(scenario, Respondents(), progress, CancellationToken.None);

            Assert.True(result.Success, result.ErrorMessage);
            Assert.Equal(4, result.SearchResultCount);
            ProgressUpdate[] positions = progress.Updates.Where(u => u.Message != null && u.Message.StartsWith("Iteration")).ToArray();
            Assert.Equal(4, positions.Length);
            Assert.Contains(positions, u => u.Message == "Iteration 4/4" && u.Fraction == 1.0);
            // Substring(10) skips "Iteration " to parse k from "Iteration k/4", and the fraction
            // must equal k / 4.
            Assert.All(positions, u => Assert.Equal(int.Parse(u.Message.Split('/')[0].Substring(10)) / 4.0, u.Fraction.Value));
        }

        [Fact]
        public async Task Sensitivity_CancelledWhileRunning_EndsCancelled()
        {
            var cancellation = new CancellationTokenSource();
            // The sensitivity run reports once as it begins; the cancel comes then.
            var progress = new Reports() { OnReport = u => cancellation.Cancel() };

            await Assert.ThrowsAnyAsync<OperationCanceledException>(() =>
                RunAsync(CreateScenario(SimulationMethod.ShareOfPreference, new[] { "1-2", "1" }, new[] { "2", "2" }), Respondents(), progress, cancellation.Token));
            Assert.NotEmpty(progress.Updates);
        }

        [Fact]
        public async Task Search_CancelledWhileRunning_KeepsWhatItFoundWithAWarning()
        {
            ConjointScenario scenario = CreateScenario(SimulationMethod.ShareOfPreference, new[] { "1-2", "1-2" }, new[] { "2", "2" });
            scenario.Settings.SearchSettings.SearchAlgorithm = SearchAlgorithm.Exhaustive;
            var cancellation = new CancellationTokenSource();
            // Cancels at the first iteration update only, so the earlier setup reports pass
            // untouched.
            var progress = new Reports() { OnReport = u => { if (u.Message != null && u.Message.StartsWith("Iteration")) cancellation.Cancel(); } };

            // With one task at a time, the cancel lands after the first iteration and before the
            // fourth, so the search keeps between one and three results.
            SimulationResult result = await RunAsync(scenario, Respondents(), progress, cancellation.Token, maxdegreeofparallelism: 1);

            Assert.True(result.Success, result.ErrorMessage);
            Assert.Contains("The search was canceled before completion.  The results below may not be optimal.", result.Warnings);
            Assert.InRange(result.SearchResultCount, 1, 3);
        }

        [Fact]
        public async Task Configuration_BoundsTheTasksTheRunTakesAtOnce()
        {
            // Both products vary over 2 * 2 cells, giving 4 * 4 = 16 candidates.
            ConjointScenario scenario = CreateScenario(SimulationMethod.ShareOfPreference, new[] { "1-2", "1-2" }, new[] { "1-2", "1-2" });
            scenario.Settings.SearchSettings.SearchAlgorithm = SearchAlgorithm.Exhaustive;
            int running = 0, most = 0;
            var progress = new Reports()
            {
                OnReport = u =>
                {
                    // Counts reports in progress at once and keeps the peak. The sleep widens each
                    // report's window so overlapping calls would show up, and with a bound of 1
                    // the peak must stay 1.
                    int now = Interlocked.Increment(ref running);
                    InterlockedMax(ref most, now);
                    Thread.Sleep(20);
                    Interlocked.Decrement(ref running);
                }
            };

            SimulationResult result = await RunAsync(scenario, Respondents(), progress, CancellationToken.None, maxdegreeofparallelism: 1);

            Assert.True(result.Success, result.ErrorMessage);
            Assert.Equal(16, result.SearchResultCount);
            Assert.Equal(1, most);
        }

        [Fact]
        public async Task RunManagerDecorator_AfterAFailedRequest_HandsOutTheRunOnceItIsThere()
        {
            // Wraps a run manager in the concurrency decorator. Asking for a run name not yet
            // added must throw KeyNotFoundException, and the same name must resolve after
            // AddRunAsync.
            var runs = new BRASATEC.Desktop.Wpf.Simulator.App.UtilityRunManagerConcurrencyDecorator(
                new BRASATEC.Desktop.Wpf.Simulator.App.CSVProjectCreator.UtilityRunManager("none.csv", CultureInfo.InvariantCulture, null, false));
            await Assert.ThrowsAsync<KeyNotFoundException>(() => runs.GetRunAsync("Run", CancellationToken.None));

            await runs.AddRunAsync("Run", Respondents(), CancellationToken.None);
            // The handed-out run is an IDisposable provider, so it is disposed when the block
            // ends.
            using (IConjointUtilityProvider run = await runs.GetRunAsync("Run", CancellationToken.None))
            {
                Assert.Equal(3, run.RespondentCount);
            }
        }

        [Theory]
        [InlineData("Mid", "2", true)]
        [InlineData("1-3", "Low-High", true)]
        [InlineData("1-3", "=RANGE(1,3,1)", false)]
        [InlineData("1-3", "1-2", false)]
        [InlineData("2", "1-3", false)]
        public void ProductCells_AreEqualWhenTheySpecifyTheSameValuesTheSameWay(string first, string second, bool equal)
        {
            // Level names resolve to numbers, so "Mid" is 2 and "Low-High" is 1-3.
            var levels = new Dictionary<string, double> { { "Low", 1 }, { "Mid", 2 }, { "High", 3 } };
            ScenarioOptionValue x = ScenarioOptionValue.Parse(first, levels, CultureInfo.InvariantCulture);
            ScenarioOptionValue y = ScenarioOptionValue.Parse(second, levels, CultureInfo.InvariantCulture);

            // Same values written the same way compare equal: "Mid" and "2" are equal, but a RANGE
            // formula does not equal "1-3", and different ranges or a single value against a range
            // do not either.
            Assert.Equal(equal, SimulationSearchScenarioHelpers.ScenarioOptionValueEqualityComparer.Equals(x, y));
            if (equal)
            {
                // Equal values must give equal hash codes, or hashed lookups through this comparer
                // would miss.
                Assert.Equal(SimulationSearchScenarioHelpers.ScenarioOptionValueEqualityComparer.GetHashCode(x), SimulationSearchScenarioHelpers.ScenarioOptionValueEqualityComparer.GetHashCode(y));
            }
        }

        private static void InterlockedMax(ref int target, int value)
        {
            int seen;
            // A lock-free maximum. The loop stops once target is already at least value, or once
            // CompareExchange returns the value it read, meaning the write took; otherwise another
            // thread changed target and it retries.
            while ((seen = target) < value && Interlocked.CompareExchange(ref target, value, seen) != seen) { }
        }
    }
}

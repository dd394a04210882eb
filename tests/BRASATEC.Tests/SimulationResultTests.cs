/*
 * Runs conjoint scenarios, writes each result to a memory stream with Serialize and reads it back
 * with Deserialize, then checks the read result against the original. The checks cover simulation
 * shares, labels, summary and individual results, sensitivity runs, and the sorted order of search
 * results. The last tests reach the file-backed search result list through reflection on its
 * non-public factory, then check it when empty and when it is indexed while items are added. The
 * shared three-respondent study supplies the utilities and the exercise.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BRASATEC.Analysis.Simulation;
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Data.Conjoint;
using BRASATEC.Data.Simulation;
using Xunit;
using static BRASATEC.Tests.TestStudy;

namespace BRASATEC.Tests
{
    /// <summary>
    /// Results of ScenarioAnalysis.Run written by SimulationResult.Serialize, as the app stores
    /// them in a project, and read back by SimulationResult.Deserialize. The exercise has a brand
    /// attribute with three levels, a second attribute with two, a None parameter and three
    /// respondents.
    /// </summary>
    public class SimulationResultTests : ThreeRespondentStudy
    {
        private SimulationResult Run(ConjointScenario scenario)
        {
            // Runs with one segment and default weighting, and fails the test with the engine's
            // message if the run does not succeed.
            SimulationResult result = scenario.Run(utilities, 1, exercise, new SingleSegmentProvider(), new DefaultRespondentWeightingProvider(), CultureInfo.InvariantCulture);
            Assert.True(result.Success, result.ErrorMessage);
            return result;
        }

        private static SimulationResult StoreAndRead(SimulationResult result)
        {
            using (var stream = new MemoryStream())
            {
                result.Serialize(stream);
                // Serialize leaves the position at the end of the stream, so it is rewound before
                // Deserialize reads.
                stream.Seek(0, SeekOrigin.Begin);
                return SimulationResult.Deserialize(stream);
            }
        }

        [Fact]
        public void Deserialize_GivesBackTheSimulationSharesLabelsAndSummary()
        {
            ConjointScenario scenario = CreateScenario(SimulationMethod.RandomizedFirstChoice, true, new[] { "1", "1" }, new[] { "2", "2" });
            // Individual results are only checked because this setting is on; the study has three
            // respondents, so three are expected back.
            scenario.Settings.SaveIndividualResults = true;
            SimulationResult result = Run(scenario);

            SimulationResult read = StoreAndRead(result);

            Assert.Equal(result.ResultType, read.ResultType);
            Assert.Equal(new[] { "P1", "P2", "None" }, read.MainReportLabels);
            Assert.Equal(2, read.MainReportOptionCount);
            Assert.Equal(result.SegmentLabels, read.SegmentLabels);
            Assert.Equal(3, read.SegmentCounts["Total@INTERNAL"]);
            // Randomized first choice shares carry an error term, which must survive the round
            // trip element by element.
            Assert.Equal(result.GetSimulationResultsBySegment("Total@INTERNAL").Select(p => p.Error), read.GetSimulationResultsBySegment("Total@INTERNAL").Select(p => p.Error));
            Assert.Equal(result.GetSimulationObjectivesBySegment("Total@INTERNAL"), read.GetSimulationObjectivesBySegment("Total@INTERNAL"));
            // Summary values keep their types; the iteration count stays an int.
            Assert.Equal(result.SummaryInfo.OrderBy(p => p.Key), read.SummaryInfo.OrderBy(p => p.Key));
            Assert.Equal(3, read.IndividualResultCount);
            string id = null, readid = null;
            bool[] segments = null, readsegments = null;
            Dictionary<string, ObjectivesResultItem> shares = null, readshares = null;
            // Both results fill their ref arguments for individual 1, so the ID and P1's share can
            // be compared directly.
            result.GetIndividualResult(1, exercise, null, CultureInfo.InvariantCulture, ref id, ref segments, ref shares);
            read.GetIndividualResult(1, exercise, null, CultureInfo.InvariantCulture, ref readid, ref readsegments, ref readshares);
            Assert.Equal(id, readid);
            Assert.Equal(shares["P1"][ObjectiveFunction.Share].Value, readshares["P1"][ObjectiveFunction.Share].Value);
        }

        [Fact]
        public void Deserialize_GivesBackTheSensitivityRuns()
        {
            // The brand range "1-3" gives one sensitivity run per brand level, so three runs.
            SimulationResult result = Run(CreateScenario(SimulationMethod.ShareOfPreference, true, new[] { "1-3", "1" }, new[] { "2", "2" }));

            SimulationResult read = StoreAndRead(result);

            Assert.Equal(3, read.SensitivityResultCount);
            for (int i = 0; i < 3; i++)
            {
                Assert.Equal(result.GetSensitivityRunInfo(i).ID, read.GetSensitivityRunInfo(i).ID);
                Assert.Equal(result.GetSensitivityRunInfo(i).OptionVariableValues.Single().Value, read.GetSensitivityRunInfo(i).OptionVariableValues.Single().Value);
                Assert.Equal(result.GetSensitivityObjectivesBySegment(i, "Total@INTERNAL"), read.GetSensitivityObjectivesBySegment(i, "Total@INTERNAL"));
            }
            Assert.Equal(result.OptionVariablesWithInterpolatedValues, read.OptionVariablesWithInterpolatedValues);
        }

        [Fact]
        public void Deserialize_GivesBackTheSearchResultsInTheirOrder()
        {
            ConjointScenario scenario = CreateScenario(SimulationMethod.ShareOfPreference, false, new[] { "1-3", "1-2" }, new[] { "2", "2" });
            scenario.Settings.SearchSettings.SearchAlgorithm = SearchAlgorithm.Exhaustive;
            SimulationResult result = Run(scenario);

            SimulationResult read = StoreAndRead(result);

            Assert.Equal(result.SearchObjectives, read.SearchObjectives);
            var expected = result.GetSortedSearchResults("Total@INTERNAL", result.SearchObjectives).ToArray();
            var actual = read.GetSortedSearchResults("Total@INTERNAL", read.SearchObjectives).ToArray();
            // Three brands times two levels of the second attribute.
            Assert.Equal(6, actual.Length);
            // Comparing IDs in sorted order checks that the read result sorts its search results
            // the same way.
            Assert.Equal(expected.Select(r => r.ID), actual.Select(r => r.ID));
            Assert.Equal(expected.Select(r => r.ObjectiveScores["Total@INTERNAL"][0]), actual.Select(r => r.ObjectiveScores["Total@INTERNAL"][0]));
            Assert.Equal(expected.Select(r => r.OptionResults.Count), actual.Select(r => r.OptionResults.Count));
        }

        private static SearchResultList CreateFileBackedList()
        {
            // Two objectives and no limit give the file-backed list.
            MethodInfo create = typeof(SearchResultList).GetMethod("Create", BindingFlags.NonPublic | BindingFlags.Static);
            // The factory is non-public, so it is found by name and invoked with two objectives,
            // 0, -1 and a single "Total" segment.
            return (SearchResultList)create.Invoke(null, new object[] { new[] { ObjectiveFunction.Share, ObjectiveFunction.Revenue }, 0, -1, new[] { "Total" } });
        }

        [Fact]
        public void FileBackedSearchResults_WithNoItems_EnumerateAsEmpty()
        {
            using (SearchResultList list = CreateFileBackedList())
            {
                Assert.Empty(list);
                // An empty list must report no item for any option, ID and segment.
                Assert.False(list.ContainsObjectivesResultItem("P1", "id", "Total"));
            }
        }

        [Fact]
        public void FileBackedSearchResults_IndexedWhileAdding_GiveItemsAddedPastTheThreshold()
        {
            // One array is shared by all the items; only its size matters.
            double[] scores = new double[1000000];
            using (SearchResultList list = CreateFileBackedList())
            {
                // Items of a million doubles (about 9 MB each); the 17th starts past 128 MB.
                foreach (var item in Enumerable.Range(0, 17).Select(i => new SearchResultList.SearchResultListItem() { ObjectiveScores = { ["Total"] = scores } }))
                {
                    list.Add(item);
                    // Each item is read back by its last index right after Add, which checks items
                    // stored past the 128 MB threshold while the list is still growing.
                    Assert.Equal(item.ID, list[list.Count - 1].ID);
                }
            }
        }
    }
}

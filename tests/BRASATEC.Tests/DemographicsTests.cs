/*
 * Each test gets a new temporary folder holding a demographics CSV of three respondents; the CSV
 * is opened in the constructor, and Dispose deletes the folder with everything written into it.
 * Simulate writes a utility CSV next to it, runs a first-choice scenario of two options, and
 * returns the result for the segmentation or weighting given. The other tests check how the CSV is
 * read, a write and read through the .sdf store, and the segment labels and memberships that one
 * or two variables produce.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using BRASATEC.Analysis.Segmentation;
using BRASATEC.Analysis.Simulation;
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Data.Abstractions;
using BRASATEC.Data.Conjoint;
using BRASATEC.Data.Demographics.Abstractions;
using BRASATEC.Data.Simulation;
using BRASATEC.Desktop.Data.Demographics;
using Xunit;
using ScenarioOption = BRASATEC.Analysis.Simulation.ScenarioOption;

namespace BRASATEC.Tests
{
    /// <summary>
    /// Demographics read from a CSV file and kept in the project's .sdf store, and simulations
    /// segmented and weighted by them. Three respondents choose by first choice between brand 1
    /// and brand 2: respondents 1 and 3 prefer P1, respondent 2 prefers P2.
    /// </summary>
    public class DemographicsTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets its own folder and
        /// provider.
        /// </summary>
        private readonly string folder;
        private readonly CsvDemographicProvider demographics;

        public DemographicsTests()
        {
            folder = Path.Combine(Path.GetTempPath(), "brasatec-demo-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, "demographics.csv");
            // The first column holds the respondent IDs; Gender uses the codes 1 and 2, Age holds
            // text and Weight holds numbers, yet all three are read as categorical.
            File.WriteAllLines(file, new[] { "Resp,Gender,Age,Weight", "1,1,Young,0.5", "2,1,Old,2", "3,2,Young,1.5" });
            demographics = CsvDemographicProvider.Open(file, CultureInfo.InvariantCulture, null, null, CancellationToken.None);
            // These labels give the Gender codes the names Male and Female; the segmentation tests
            // select "Male" by label.
            demographics["Gender"].Categories = new[]
            {
                new DemographicVariable.Category() { Label = "Male", Value = "1" },
                new DemographicVariable.Category() { Label = "Female", Value = "2" }
            };
        }

        public void Dispose()
        {
            // The recursive delete also removes the utility CSV and any .sdf file that a test
            // wrote.
            Directory.Delete(folder, true);
        }

        private SimulationResult Simulate(ISegmentationProvider segments, IRespondentWeightingProvider weighting)
        {
            string file = Path.Combine(folder, "utilities.csv");
            // Columns: brand levels 1-2, attribute 2 levels 1-2.
            File.WriteAllLines(file, new[] { "ID,Fit,U1,U2,U3,U4", "1,0.5,1,0,0.5,-0.5", "2,0.5,-1,0.5,0,0", "3,0.5,1,0,1,-1" });
            AttributeTable table = AttributeTable.Create(new[] { 2, 2 });
            // The provider is disposed when the block ends, after the result has been produced.
            using (RandomCSVUtilityProvider utilities = RandomCSVUtilityProvider.Open(file, CultureInfo.InvariantCulture, null))
            {
                AttributeModel model = AttributeModel.Create(table);
                model.SetAttributeCodingMethod(0, AttributeCodingMethod.Categorical);
                model.SetAttributeCodingMethod(1, AttributeCodingMethod.Categorical);
                utilities.AttributeModel = model;

                var scenario = new ConjointScenario()
                {
                    Label = "Scenario",
                    Options = new[] { new ScenarioOption() { Label = "P1", Variables = new[] { "1", "1" } }, new ScenarioOption() { Label = "P2", Variables = new[] { "2", "2" } } }
                };
                scenario.Settings.SimulationMethod = SimulationMethod.FirstChoice;
                // noneparameter is false, so only P1 and P2 compete for each respondent.
                SimulationResult result = scenario.Run(utilities, 1, ConjointExerciseInfo.Create("Exercise", table, noneparameter: false), segments, weighting, CultureInfo.InvariantCulture);
                // If the run fails, the assert shows the run's error message.
                Assert.True(result.Success, result.ErrorMessage);
                return result;
            }
        }

        [Fact]
        public void CsvFile_GivesTheRespondentsAndTheirAnswersByVariable()
        {
            Assert.Equal("Resp", demographics.RespondentIDLabel);
            Assert.Equal(new[] { "1", "2", "3" }, demographics.RespondentIDs);
            Assert.Equal(new[] { "Gender", "Age", "Weight" }, demographics.DemographicVariables.Select(v => v.Label));
            Assert.All(demographics.DemographicVariables, v => Assert.Equal(VariableType.Categorical, v.VariableType));
            Assert.Equal(new[] { "Old", "Young" }, demographics["Age"].Categories.Select(c => c.Value));
            Assert.Equal("Old", demographics.GetRespondent("2")["Age"]);
        }

        [Fact]
        public void SdfStore_ReadsBackWhatWasWritten()
        {
            string file = Path.Combine(folder, "demographics.sdf");
            // Weight is made continuous and respondent 3 is renamed to 30 before writing, so the
            // store must keep both changes.
            demographics["Weight"].VariableType = VariableType.Continuous;
            demographics.RenameRespondent("3", "30");

            SdfDemographicFileWriter.CreateFromSource(file, demographics);
            SdfDemographicProvider store = SdfDemographicProvider.Open(file);

            Assert.Equal(new[] { "1", "2", "30" }, store.RespondentIDs);
            Assert.Equal(demographics.DemographicVariables.Select(v => v.VariableType), store.DemographicVariables.Select(v => v.VariableType));
            Assert.Equal(new[] { "Male", "Female" }, store["Gender"].Categories.Select(c => c.Label));
            // The whole record of one respondent is compared, not just a single field.
            Assert.Equal(demographics.GetRespondent("30"), store.GetRespondent("30"));
        }

        [Fact]
        public void Segment_GivesTheSharesOfItsRespondentsAndOfTheOthers()
        {
            // Constant sum with one selected category gives three segments: Total, the category
            // itself, and Other for everyone else.
            var segments = SegmentationProvider.Create(demographics, new Dictionary<string, string[]> { { "Gender", new[] { "Male" } } }, CultureInfo.InvariantCulture, SegmentationAnalysisMethod.ConstantSum);

            SimulationResult result = Simulate(segments, null);

            Assert.Equal(new[] { "Total@INTERNAL", "Male", "Other@INTERNAL" }, result.SegmentLabels);
            // Male: respondents 1 (P1) and 2 (P2); the other is respondent 3 (P1).
            Assert.Equal(new[] { 2.0 / 3, 1.0 / 3 }, result.GetSimulationObjectivesBySegment("Total@INTERNAL"));
            Assert.Equal(new[] { 0.5, 0.5 }, result.GetSimulationObjectivesBySegment("Male"));
            Assert.Equal(new[] { 1.0, 0.0 }, result.GetSimulationObjectivesBySegment("Other@INTERNAL"));
        }

        [Fact]
        public void TwoVariables_AreCombinedByConstantSumAndTakenOneByOneByIndividual()
        {
            var variables = new Dictionary<string, string[]> { { "Gender", new[] { "Male", "Female" } }, { "Age", new[] { "Young" } } };

            // The same two variables produce different segments depending on the method.
            var constantsum = SegmentationProvider.Create(demographics, variables, CultureInfo.InvariantCulture, SegmentationAnalysisMethod.ConstantSum);
            var individual = SegmentationProvider.Create(demographics, variables, CultureInfo.InvariantCulture, SegmentationAnalysisMethod.Individual);

            // Constant sum crosses each Gender category with Young. Respondent 2 is Male and Old,
            // so they are only in Total and Other.
            Assert.Equal(new[] { "Total@INTERNAL", "Male & Young", "Female & Young", "Other@INTERNAL" }, constantsum.SegmentLabels);
            Assert.Equal(new[] { true, false, false, true }, constantsum.GetRespSegments("2"));
            // Individual gives one segment per selected category. Respondent 1 is Male and Young,
            // so they are in two segments and not in Other.
            Assert.Equal(new[] { "Total@INTERNAL", "Male", "Female", "Young", "Other@INTERNAL" }, individual.SegmentLabels);
            Assert.Equal(new[] { true, true, false, true, false }, individual.GetRespSegments("1"));
        }
    }
}

using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BRASATEC.Analysis;
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Analysis.Simulation.Conjoint.ExcelSimulator;
using BRASATEC.Analysis.Utilities.Abstractions;
using BRASATEC.Data.Conjoint;
using BRASATEC.Data.Demographics.Abstractions;
using BRASATEC.Desktop.Wpf.ReportGrid.Infragistics;
using BRASATEC.Shared.Serialization.Binary;
using DocumentFormat.OpenXml.Packaging;
using Xunit;
using X = DocumentFormat.OpenXml.Spreadsheet;

namespace BRASATEC.Tests
{
    /// <summary>
    /// The utility report's figures and the Excel simulator over a utility run of four
    /// respondents, on a model with a three-level and a two-level attribute.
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

        /// <summary>
        /// A project of one exercise whose one utility run is the given run.
        /// </summary>
        private class Project : IConjointProject, IUtilityRunManager
        {
            private readonly IConjointUtilityProvider run;
            private readonly double[][] levelvalues;

            public Project(IConjointUtilityProvider run, double[][] levelvalues = null)
            {
                this.run = run;
                this.levelvalues = levelvalues;
            }

            public string ProjectLabel { get; set; }

            public IDemographicProvider DemographicProvider => null;

            public IList<string> ExerciseLabels => new[] { "Exercise" };

            public string SelectedExerciseLabel { get; set; }

            public IDictionary<string, string> AdditionalSettings => null;

            public ISerializeBinaryInfo ResultsProvider => null;

            public Task<IConjointExerciseInfo> GetExercise(string label, CancellationToken cancellationToken)
            {
                var exercise = ConjointExerciseInfo.Create(label, AttributeTable.Create(new[] { 3, 2 }, aadLevelValues: levelvalues), false);
                exercise.UtilityManager = this;
                return Task.FromResult<IConjointExerciseInfo>(exercise);
            }

            public int RunCount => 1;

            public IEnumerable<string> RunLabels => new[] { "Run" };

            public string SelectedUtilityRun { get; set; }

            public Task AddRunAsync(string label, IConjointUtilityProvider provider, CancellationToken cancellationToken = default)
            {
                throw new System.NotSupportedException();
            }

            public Task RemoveRunAsync(string label, CancellationToken cancellationToken = default)
            {
                throw new System.NotSupportedException();
            }

            public Task<IConjointUtilityProvider> GetRunAsync(string label, CancellationToken cancellationToken = default)
            {
                return Task.FromResult(run);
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

        [Fact]
        public async Task ExcelSimulator_WritesTheRespondentsUtilities_AndTheShareFormulas()
        {
            using (var document = await WriteExcelSimulatorAsync(new Project(CreateRun())))
            {
                Assert.Equal(new[] { "Front Page", "Respondent Data", "FiltersWeights", "Product Coding", "Share Calculation" }, document.WorkbookPart.Workbook.Sheets.Elements<X.Sheet>().Select(s => s.Name.Value));
                X.Cell Cell(string sheet, string reference) => ExcelSimulatorCell(document, sheet, reference);

                // The first respondent's ID and five utilities.
                Assert.Equal("1", Cell("Respondent Data", "A2").InlineString.InnerText);
                Assert.Equal(new[] { "0", "2", "4", "0", "-2" }, new[] { "B2", "C2", "D2", "E2", "F2" }.Select(r => Cell("Respondent Data", r).CellValue.Text));
                // Product Coding: nine rows of counts, attributes and levels, two blank rows, the
                // two product rows and two blank rows put product 1's coding on row 16. The
                // exponent is on row 9 of the front page.
                Assert.Equal("SUMPRODUCT('Respondent Data'!B2:F2,'Product Coding'!A16:E16)*'Front Page'!B9", Cell("Share Calculation", "B2").CellFormula.Text);
                // Share of preference: ID, two utilities, then three blocks of two after a blank
                // each put the shares in column K; the front page shows the included weighted mean.
                Assert.Equal("SUMPRODUCT('Share Calculation'!K2:K5,FiltersWeights!D2:D5)/SUM(FiltersWeights!D2:D5)", Cell("Front Page", "B5").CellFormula.Text);
            }
        }

        [Fact]
        public async Task ExcelSimulator_WhenLevelValuesDescend_CodesTheMiddleAndLastLevelsDownward()
        {
            using (var document = await WriteExcelSimulatorAsync(new Project(CreateRun(), new[] { new double[] { 30, 20, 10 }, new double[] { 2, 1 } })))
            {
                string Formula(string reference) => ExcelSimulatorCell(document, "Product Coding", reference).CellFormula.Text;

                // Levels 30, 20 and 10 sit in D4:D6 and product 1's value in A12. Like the first
                // level's column, the middle and last compare downward, so 25 codes as 0.5, 0.5, 0
                // and 15 as 0, 0.5, 0.5 (the ascending tests coded them 0.5, 0, 0 and 0, 0, 0).
                Assert.Equal("IF(NOT(ISNUMBER($A$12)),0,IF(AND($A$12>$D$5,$A$12<$D$4),1-$A$16,IF($A$12=$D$5,1,IF(AND($A$12>$D$6,$A$12<$D$5),($D$6-$A$12)/($D$6-$D$5),0))))",
                    Formula("B16"));
                Assert.Equal("IF(NOT(ISNUMBER($A$12)),0,IF(AND($A$12>$D$6,$A$12<$D$5),1-$B$16,IF($A$12=$D$6,1,0)))", Formula("C16"));
            }
        }

        /// <summary>
        /// Writes the project's Excel simulator and opens the saved workbook.
        /// </summary>
        private static async Task<SpreadsheetDocument> WriteExcelSimulatorAsync(Project project)
        {
            var report = new ReportGridWorkbook(CultureInfo.InvariantCulture);
            await ExcelSimulatorWriter.CreateBlankAsync(report, project, "Exercise", "Run", SimulationMethod.ShareOfPreference, 2,
                new List<string>(), null, true, CultureInfo.InvariantCulture);

            var stream = new MemoryStream();
            report.Workbook.Save(stream);
            stream.Position = 0;
            return SpreadsheetDocument.Open(stream, false);
        }

        private static X.Cell ExcelSimulatorCell(SpreadsheetDocument document, string sheet, string reference) =>
            ((WorksheetPart)document.WorkbookPart.GetPartById(document.WorkbookPart.Workbook.Sheets.Elements<X.Sheet>().Single(s => s.Name == sheet).Id))
                .Worksheet.Descendants<X.Cell>().Single(c => c.CellReference == reference);
    }
}

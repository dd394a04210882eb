/*
 * Runs the app's project jobs end to end on files in a temporary folder. The jobs are a binary
 * utility run made from an .hbu provider and stored in a .sim archive, a project built from a CSV
 * file with its columns mapped as the CSV dialog would, and a project built from an .hbu file with
 * attributes given by the user. Each project test reads its result back through the exercise, its
 * one utility run and that run's respondents, checking labels, the None flag and one respondent's
 * utilities. A last test upgrades an old exercise record through the chain of version casts. The
 * constructor and Dispose make and remove a folder for each test.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Analysis.Utilities.Providers.Individual.Binary;
using BRASATEC.Analysis.Utilities.Providers.Individual.Hbu;
using BRASATEC.Data;
using BRASATEC.Data.Conjoint;
using BRASATEC.Data.Conjoint.Attributes.Core.Extensions;
using BRASATEC.Desktop.Wpf.Data.CSVUtilities;
using BRASATEC.Desktop.Wpf.Simulator.App;
using BRASATEC.Files.Archive;
using Xunit;
using Attribute = BRASATEC.Data.Conjoint.Attribute;

namespace BRASATEC.Tests
{
    /// <summary>
    /// The app's project jobs: a utility run added to a project archive, and a new project made
    /// from a CSV utilities file or an .hbu file.
    /// </summary>
    public class ProjectJobTests : IDisposable
    {
        // Two attributes: a part-worth brand of two levels and a linear price of two levels,
        // without None; two respondents.
        private const string Hbu =
            "2 0 3 0\n" +
            "2 2\n" +
            "Categorical Linear\n" +
            "1 1 Brand A\n" +
            "1 2 Brand B\n" +
            "2 1 Low\n" +
            "2 2 High\n" +
            "3 0.5 3 1\n" +
            "0.75 -0.75 -1.5\n" +
            "4 0.25 3 1\n" +
            "-0.5 0.5 -2\n";

        private readonly string folder;

        public ProjectJobTests()
        {
            // A new folder per test instance, so the fixed file names below do not clash between
            // tests.
            folder = Path.Combine(Path.GetTempPath(), "brasatec-jobs-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            // Recursive, so the archive, the .hbu and CSV inputs and run.tmp all go.
            Directory.Delete(folder, true);
        }

        [Fact]
        public async Task UtilityRunAddedToAProjectArchive_IsReadBackAfterTheArchiveIsSavedAndOpened()
        {
            string hbu = Path.Combine(folder, "added.hbu");
            File.WriteAllText(hbu, Hbu);
            // Create makes the archive at this path, and Open reads the saved archive back in the
            // second block.
            string sim = Path.Combine(folder, "study.sim");

            // As the archive's run manager adds a run: a binary run file, put in the archive as
            // the run's member.
            using (var imported = new LegacyUtilityFileDataProvider(hbu))
            using (var archive = BRASATECArchive.Create(sim))
            {
                string runfile = Path.Combine(folder, "run.tmp");
                // Writes the imported respondents, model and None flag into run.tmp; the asserts
                // after reopening show that all three survive.
                await BinaryFileIndividualUtilitiesProvider.CreateAsync(runfile, imported);
                // The file goes into the archive as the member added.bin; run.tmp itself stays in
                // the folder until Dispose deletes it.
                archive.AddFile(runfile, "added.bin");
                // Save runs before the archive is disposed, so the second block opens an archive
                // that holds the member.
                archive.Save();
            }

            using (var archive = BRASATECArchive.Open(sim))
            using (var run = new BinaryFileIndividualUtilitiesProvider(archive.GetWorkingPath("added.bin")))
            {
                Assert.Equal(new[] { "3", "4" }, await run.GetRespondentIdsAsync());
                // Respondent 4's three utilities are the last line of the Hbu constant, unchanged
                // by the binary round trip.
                Assert.Equal(new[] { -0.5, 0.5, -2 }, (await run.GetUtilitiesAsync("4")).Utilities);
                Assert.False(run.ContainsNoneParameter);
                Assert.Equal(new[] { AttributeCodingMethod.Categorical, AttributeCodingMethod.Linear }, run.Model.AttributeCodingMethods);
            }
        }

        [Fact]
        public async Task NewProjectFromACsvFile_HoldsTheDescribedAttributesAndTheFilesRespondents()
        {
            // ID and Fit come first; the five columns after them hold each row's utilities.
            string[] header = { "ID", "Fit", "Brand A", "Brand B", "Low", "High", "None" };
            string csv = Path.Combine(folder, "Study.csv");
            // Commas separate the fields, which matches the invariant culture handed to
            // CreateAsync.
            File.WriteAllLines(csv, new[] { string.Join(",", header), "3,0.5,0.75,-0.75,1,-1,0.2", "4,0.25,-0.5,0.5,2,-2,0" });
            // The columns as the user describes them in the app's CSV dialog.
            var columns = new CSVAttributeModelViewModel(header, () => { });
            // The indices count from the Brand A column, so 2, 3 and 4 are Low, High and None; the
            // assert below, Low and High as the second attribute's levels, bears this out.
            columns.Variables[2].Attribute = 2;
            columns.Variables[3].Attribute = 2;
            columns.Variables[4].IsNone = true;

            // GetAttributeModel and HasNone carry the dialog's column mapping into the creator.
            CSVProjectCreator project = await CSVProjectCreator.CreateAsync(csv, CultureInfo.InvariantCulture, columns.GetAttributeModel(), columns.HasNone());

            // The project label is the file name without its .csv extension.
            Assert.Equal("Study", project.ProjectLabel);
            // Single both reads the one exercise and asserts that the new project holds exactly
            // one.
            IConjointExerciseInfo exercise = await project.GetExercise(project.ExerciseLabels.Single(), CancellationToken.None);
            Assert.Equal(new[] { "Low", "High" }, exercise.AttributeInfo[1].GetLevelLabels());
            Assert.True(exercise.NoneParameter);
            var run = await exercise.UtilityManager.GetRunAsync(exercise.UtilityManager.RunLabels.Single(), CancellationToken.None);
            Assert.Equal(new[] { "3", "4" }, await run.GetRespondentIdsAsync(CancellationToken.None));
            // Respondent 4's row without ID and Fit: both brand levels, both price levels and
            // None, in column order.
            Assert.Equal(new[] { -0.5, 0.5, 2, -2, 0 }, (await run.GetUtilitiesAsync("4", CancellationToken.None)).Utilities);
        }

        [Fact]
        public async Task NewProjectFromAnHbuFile_HoldsTheAttributesHandedInAndTheFilesRespondents()
        {
            string hbu = Path.Combine(folder, "Study.hbu");
            File.WriteAllText(hbu, Hbu);
            // The file's attributes as the new project dialog hands them in, labelled by the user.
            var attributes = new AttributeTable();
            // Two attributes of two levels each, as in the file; Price is continuous and takes
            // true where Brand takes false, and the exercise reports it as the price attribute.
            attributes.AddAttribute(new Attribute("Brand", VariableDataType.Categorical, AttributeRankOrder.None, false, new[] { new AttributeLevel("Brand A", 1), new AttributeLevel("Brand B", 2) }));
            attributes.AddAttribute(new Attribute("Price", VariableDataType.ContinuousReal, AttributeRankOrder.None, true, new[] { new AttributeLevel("Low", 10), new AttributeLevel("High", 20) }));

            HbuProjectCreator project = await HbuProjectCreator.CreateAsync(hbu, attributes);

            Assert.Equal("Study", project.ProjectLabel);
            IConjointExerciseInfo exercise = await project.GetExercise(project.ExerciseLabels.Single(), CancellationToken.None);
            Assert.Equal("Brand", exercise.AttributeInfo[0].Label);
            Assert.True(exercise.AttributeInfo[1].IsPrice);
            // Design Constraints and Conditional Pricing read and write these; a new project has none yet.
            Assert.Empty(exercise.DesignConstraintInfo.ProhibitionInfo);
            Assert.Empty(exercise.ConditionalPriceInfo);
            // The project holds a single run, made from the file's respondents.
            var run = await exercise.UtilityManager.GetRunAsync(exercise.UtilityManager.RunLabels.Single(), CancellationToken.None);
            Assert.Equal(new[] { "3", "4" }, await run.GetRespondentIdsAsync(CancellationToken.None));
            // Three utilities per respondent, two brand part-worths and one linear price with no
            // None, unchanged by the labels handed in.
            Assert.Equal(new[] { -0.5, 0.5, -2 }, (await run.GetUtilitiesAsync("4", CancellationToken.None)).Utilities);
        }

        [Fact]
        public void OldProjectExerciseWithoutScenarios_UpgradesAsOpenDoesToAnExerciseWithoutScenarios()
        {
            // A v101 exercise whose scenario list is missing, upgraded through the casts that Open chains.
            var old = new SimArchiveProjectInfo_v101.SimArchiveExerciseInfo { Label = "Exercise", ConditionalPriceInfo = new ConditionalPriceInfo_pre150() };

            // The casts apply innermost first: v101 to v120, then to v130, v140 and v150, each an
            // explicit conversion between the archive versions' exercise types.
            var upgraded = (SimArchiveProjectInfo_v150.SimArchiveExerciseInfo)(SimArchiveProjectInfo_v140.SimArchiveExerciseInfo)(SimArchiveProjectInfo_v130.SimArchiveExerciseInfo)(SimArchiveProjectInfo_v120.SimArchiveExerciseInfo)old;

            Assert.Equal("Exercise", upgraded.Label);
            // Scenarios stays null through every step instead of becoming an empty list, while the
            // label carries over.
            Assert.Null(upgraded.Scenarios);
        }
    }
}

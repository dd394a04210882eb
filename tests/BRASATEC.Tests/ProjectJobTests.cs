using System;
using System.IO;
using System.Threading.Tasks;
using BRASATEC.Analysis.Utilities.Providers.Individual.Binary;
using BRASATEC.Analysis.Utilities.Providers.Individual.Hbu;
using BRASATEC.Data;
using BRASATEC.Data.Conjoint;
using BRASATEC.Files.Archive;
using Xunit;
using Attribute = BRASATEC.Data.Conjoint.Attribute;

namespace BRASATEC.Tests
{
    /// <summary>
    /// The engine's part of the app's project jobs: a utility run added to a project archive and a
    /// project made from a CSV of utilities with an attribute entered as continuous.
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
            folder = Path.Combine(Path.GetTempPath(), "brasatec-jobs-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        [Fact]
        public async Task UtilityRunAddedToAProjectArchive_IsReadBackAfterTheArchiveIsSavedAndOpened()
        {
            string hbu = Path.Combine(folder, "added.hbu");
            File.WriteAllText(hbu, Hbu);
            string sim = Path.Combine(folder, "study.sim");

            // As the archive's run manager adds a run: a binary run file, put in the archive as
            // the run's member.
            using (var imported = new LegacyUtilityFileDataProvider(hbu))
            using (var archive = BRASATECArchive.Create(sim))
            {
                string runfile = Path.Combine(folder, "run.tmp");
                await BinaryFileIndividualUtilitiesProvider.CreateAsync(runfile, imported);
                archive.AddFile(runfile, "added.bin");
                archive.Save();
            }

            using (var archive = BRASATECArchive.Open(sim))
            using (var run = new BinaryFileIndividualUtilitiesProvider(archive.GetWorkingPath("added.bin")))
            {
                Assert.Equal(new[] { "3", "4" }, await run.GetRespondentIdsAsync());
                Assert.Equal(new[] { -0.5, 0.5, -2 }, (await run.GetUtilitiesAsync("4")).Utilities);
                Assert.False(run.ContainsNoneParameter);
                Assert.Equal(new[] { AttributeCodingMethod.Categorical, AttributeCodingMethod.Linear }, run.Model.AttributeCodingMethods);
            }
        }

        [Fact]
        public void CsvProjectAttributeEnteredAsContinuous_KeepsOneUtilityPerColumnOfTheFile()
        {
            // The new project's attributes: a weight entered as continuous, valued by its levels;
            // the CSV file gives it one part-worth column per level.
            var attributes = new AttributeModel();
            attributes.AddAttribute(new Attribute("Weight", VariableDataType.ContinuousReal, AttributeRankOrder.None, false,
                new[] { new AttributeLevel("1 kg", 1), new AttributeLevel("2 kg", 2), new AttributeLevel("5 kg", 5) }));
            Assert.Equal(1, attributes.UtilityCount);

            attributes.SetAttributeCodingMethod(0, AttributeCodingMethod.Categorical);

            Assert.Equal(3, attributes.UtilityCount);
            Assert.Equal(VariableDataType.ContinuousReal, attributes[0].VariableType);
        }
    }
}

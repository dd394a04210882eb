/*
 * Checks that .hbu utility files and CSV files read as the project expects. It covers the .hbu
 * provider's model, None flag and respondent cases, a copy written by the legacy writer that reads
 * back the same, and the CSV reader's splitting by culture. Each test instance makes its own
 * temporary folder in the constructor and deletes it, with everything in it, in Dispose, so files
 * written by a test go with it.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BRASATEC.Analysis.Utilities.Providers.Individual.Hbu;
using BRASATEC.Data.Conjoint;
using BRASATEC.Files.Readers.Csv;
using BRASATEC.Files.Writers.Conjoint.LegacyHbu;
using Xunit;

namespace BRASATEC.Tests
{
    /// <summary>
    /// The files a project is made from: .hbu utility files and CSV files.
    /// </summary>
    public class ProjectFilesTests : IDisposable
    {
        // Two attributes: a categorical brand of three levels and a linear price of two levels,
        // with the None utility last; two respondents.
        private const string Hbu =
            "2 1 5 0\n" +
            "3 2\n" +
            "Categorical Linear\n" +
            "1 1 Brand A\n" +
            "1 2 Brand B\n" +
            "1 3 Brand C\n" +
            "2 1 Low\n" +
            "2 2 High\n" +
            "7 0.75 5 1\n" +
            "1.5 -0.5 -1 -0.25 0.1\n" +
            "12 0.5 5 1\n" +
            "-1 0.5\n" +
            "0.5 0.125 -2\n";

        /// <summary>
        /// A fresh name for each instance; xUnit builds one instance per test, so tests do not
        /// share files.
        /// </summary>
        private readonly string folder;

        public ProjectFilesTests()
        {
            folder = Path.Combine(Path.GetTempPath(), "brasatec-files-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            // The true flag deletes recursively, taking the .hbu, copy and CSV files written
            // inside.
            Directory.Delete(folder, true);
        }

        private string WriteHbu()
        {
            // Each call rewrites study.hbu from the Hbu constant, so every test starts from the
            // same content.
            string file = Path.Combine(folder, "study.hbu");
            File.WriteAllText(file, Hbu);
            return file;
        }

        private static string[] LevelLabels(IAttributeModel model, int attribute)
        {
            // Labels of levels 0 to count - 1 of one attribute, as an array that Assert.Equal can
            // compare.
            return Enumerable.Range(0, model.GetAttributeLevelCount(attribute)).Select(l => model.GetAttributeLevelLabel(attribute, l)).ToArray();
        }

        [Fact]
        public async Task HbuFile_ReadsItsModelAndCases()
        {
            using (var provider = new LegacyUtilityFileDataProvider(WriteHbu()))
            {
                IAttributeModel model = provider.Model;
                // The file carries no attribute names, and the reader gives them the labels
                // Attribute1 and Attribute2.
                Assert.Equal(new[] { "Attribute1", "Attribute2" }, new[] { model[0].Label, model[1].Label });
                Assert.Equal(new[] { AttributeCodingMethod.Categorical, AttributeCodingMethod.Linear }, model.AttributeCodingMethods);
                Assert.Equal(new[] { "Brand A", "Brand B", "Brand C" }, LevelLabels(model, 0));
                Assert.True(provider.ContainsNoneParameter);
                // Five utilities: three brand part-worths, one for the linear price and the None
                // utility, as the constant's comment describes.
                Assert.Equal(5, provider.UtilityCount);
                // IDs come back as strings, in file order.
                Assert.Equal(new[] { "7", "12" }, await provider.GetRespondentIdsAsync());

                // The second case runs over two lines.
                var respondent = await provider.GetUtilitiesAsync("12");
                // The five values are read across the line break: -1 and 0.5 from the first line,
                // then 0.5, 0.125 and -2 from the next.
                Assert.Equal(0.5, respondent.Fit);
                Assert.Equal(new[] { -1, 0.5, 0.5, 0.125, -2 }, respondent.Utilities);
            }
        }

        [Fact]
        public async Task LegacyUtilityFileWriter_WritesAFileThatReadsBack()
        {
            string copy = Path.Combine(folder, "copy.hbu");
            using (var provider = new LegacyUtilityFileDataProvider(WriteHbu()))
            {
                using (var writer = new LegacyUtilityFileWriter(copy))
                {
                    // The header goes first, from the source model and None flag, then one
                    // respondent per ID in the source order.
                    writer.WriteHeader(provider.Model, provider.ContainsNoneParameter);
                    foreach (string id in await provider.GetRespondentIdsAsync())
                    {
                        var record = await provider.GetUtilitiesAsync(id);
                        // int.Parse requires every ID read back to be an integer string; "7" and
                        // "12" are.
                        writer.WriteRespondent(ID: int.Parse(id), Fit: record.Fit, hasNoneParameter: provider.ContainsNoneParameter, utilities: record.Utilities);
                    }
                }

                // The writer's using block has already closed copy.hbu, so the reread sees the
                // finished file.
                using (var reread = new LegacyUtilityFileDataProvider(copy))
                {
                    Assert.Equal(provider.Model.AttributeCodingMethods, reread.Model.AttributeCodingMethods);
                    // The comparison covers the coding methods, attribute 1's level labels (Low,
                    // High) and respondent 7's utilities and fit.
                    Assert.Equal(LevelLabels(provider.Model, 1), LevelLabels(reread.Model, 1));
                    var expected = await provider.GetUtilitiesAsync("7");
                    var actual = await reread.GetUtilitiesAsync("7");
                    Assert.Equal(expected.Utilities, actual.Utilities);
                    Assert.Equal(0.75, actual.Fit);
                }
            }
        }

        [Fact]
        public void CsvFileReader_SplitsOnTheCulturesSeparatorAndKeepsQuotedFieldsWhole()
        {
            // German separates lists with ';', since its decimal separator is ','.
            var culture = new CultureInfo("de-DE");
            string file = Path.Combine(folder, "utilities.csv");
            File.WriteAllText(file, "ID;Fit;\"Brand; A\"\r\n1;0,5;\"say \"\"hi\"\"\"\r\n");

            // With de-DE the reader splits fields on ';'.
            using (var reader = new CsvFileReader(file, false, culture))
            {
                // The quoted "Brand; A" keeps its ';' and loses its surrounding quotes.
                Assert.Equal(new[] { "ID", "Fit", "Brand; A" }, reader.ReadRecord());
                // Inside quotes a doubled quote reads as one quote character, and "0,5" stays
                // text.
                Assert.Equal(new[] { "1", "0,5", "say \"hi\"" }, reader.ReadRecord());
                // Line is 2 after the second record.
                Assert.Equal(2, reader.Line);
                // Past the last record ReadRecord returns null rather than throwing.
                Assert.Null(reader.ReadRecord());
            }
        }
    }
}

using System;
using System.Globalization;
using System.IO;
using System.Linq;
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Data.Conjoint;
using BRASATEC.Data.Simulation;
using ScenarioOption = BRASATEC.Analysis.Simulation.ScenarioOption;

namespace BRASATEC.Tests
{
    /// <summary>
    /// What the simulation tests share: utilities written as the program's CSV provider reads
    /// them, and scenarios of products P1, P2, ...
    /// </summary>
    internal static class TestStudy
    {
        /// <summary>
        /// Writes a row per respondent (ID, a fit of 0.5, one column per utility) and opens the
        /// file with every attribute of the table coded one utility per level.
        /// </summary>
        public static RandomCSVUtilityProvider OpenUtilities(string path, double[][] rows, IAttributeInfo table, bool containsnone)
        {
            File.WriteAllLines(path, new[] { "ID,Fit," + string.Join(",", Enumerable.Range(1, rows[0].Length).Select(i => "U" + i)) }
                .Concat(rows.Select((r, i) => (i + 1) + ",0.5," + string.Join(",", r.Select(u => u.ToString(CultureInfo.InvariantCulture))))));

            RandomCSVUtilityProvider provider = RandomCSVUtilityProvider.Open(path, CultureInfo.InvariantCulture, null);
            AttributeModel model = AttributeModel.Create(table);
            for (int a = 0; a < model.AttributeCount; a++)
            {
                model.SetAttributeCodingMethod(a, AttributeCodingMethod.Categorical);
            }
            provider.AttributeModel = model;
            provider.ContainsNoneParameter = containsnone;
            return provider;
        }

        public static ConjointScenario CreateScenario(SimulationMethod method, bool includenone, params string[][] products)
        {
            var scenario = new ConjointScenario()
            {
                Label = "Scenario",
                IncludeNoneOption = includenone,
                Options = products.Select((p, i) => new ScenarioOption() { Label = "P" + (i + 1), Variables = p }).ToArray()
            };
            scenario.Settings.SimulationMethod = method;
            return scenario;
        }
    }

    /// <summary>
    /// The exercise that the simulation test classes run: a brand attribute with three levels, a
    /// second attribute with two, a None parameter, and three respondents whose part-worth
    /// utilities are read from a CSV file by the program's CSV provider.
    /// </summary>
    public abstract class ThreeRespondentStudy : IDisposable
    {
        // Columns: brand levels 1-3, attribute 2 levels 1-2, None.
        protected static readonly double[][] Utilities =
        {
            new[] { 1.0, 0.0, -1.0, 0.5, -0.5, 0.0 },
            new[] { -1.0, 0.5, 0.5, 0.0, 0.0, 0.2 },
            new[] { 0.0, 1.0, -1.0, 1.0, -1.0, -0.5 },
        };

        protected readonly string folder;
        protected readonly ConjointExerciseInfo exercise;
        protected readonly RandomCSVUtilityProvider utilities;

        protected ThreeRespondentStudy()
        {
            folder = Path.Combine(Path.GetTempPath(), "brasatec-study-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);

            AttributeTable table = AttributeTable.Create(new[] { 3, 2 });
            exercise = ConjointExerciseInfo.Create("Exercise", table, noneparameter: true);
            utilities = TestStudy.OpenUtilities(Path.Combine(folder, "utilities.csv"), Utilities, table, containsnone: true);
        }

        public void Dispose()
        {
            utilities.Dispose();
            Directory.Delete(folder, true);
        }
    }
}

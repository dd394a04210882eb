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
}

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BRASATEC.Analysis;
using BRASATEC.Analysis.Simulation;
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Data.Conjoint;
using BRASATEC.Forms.Simulator;
using BRASATEC.Shared.ReportGrid.Abstractions;

namespace BRASATEC.Data.Simulation
{
    internal static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        /// <param name="args">The project: the attribute table (XML) and the individual utilities (CSV).</param>
        [STAThread]
        static void Main(string[] args)
        {
            // Must run before any control is created, or the styles are not applied.
            System.Windows.Forms.Application.EnableVisualStyles();
            // Must be called before the first window is created, otherwise Windows Forms throws.
            System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);
            System.Windows.Forms.Application.Run(Program.Open(args[0], args[1], CultureInfo.CurrentCulture));
        }

        /// <summary>
        /// Opens a project in a simulator form whose events go to a conjoint scenario manager and
        /// the scenario analysis.
        /// </summary>
        /// <param name="strAttributeFile">The attribute table, as XmlSerializer&lt;AttributeTable&gt; writes it.</param>
        /// <param name="strUtilityFile">The individual utilities: ID, fit, then one column per level (and None last).</param>
        /// <param name="locale">Culture of the utility file and of the display.</param>
        internal static SimulatorForm Open(string strAttributeFile, string strUtilityFile, CultureInfo locale)
        {
            AttributeTable attributes = XmlSerializer<AttributeTable>.ReadFromString(File.ReadAllText(strAttributeFile));
            RandomCSVUtilityProvider utilities = RandomCSVUtilityProvider.Open(strUtilityFile, locale, null);
            utilities.AttributeModel = AttributeModel.Create(attributes);
            // A utility column beyond one per level is the None parameter.
            utilities.ContainsNoneParameter = (utilities.UtilityCount == attributes.GetCodedParameterCount(VariableCodingMethod.PartWorth, true, false) + 1);
            IConjointExerciseInfo exercise = ConjointExerciseInfo.Create(Path.GetFileNameWithoutExtension(strAttributeFile), attributes, utilities.ContainsNoneParameter);
            ConjointScenarioManager manager = new ConjointScenarioManager();

            SimulatorForm form = new SimulatorForm();
            form.Initialize(manager, locale);
            form.AddScenario += (type) => manager.AddScenario(new ConjointScenario() { Label = manager.SuggestLabel("") });
            form.DuplicateScenario += (type, label) =>
            {
                ConjointScenario scenario = manager.GetScenario<ConjointScenario>(label).Clone();
                scenario.Label = manager.SuggestLabel(label);
                manager.AddScenario(scenario);
            };
            form.EditScenario += (type, label) => Program.EditScenario(form, manager, label, attributes);
            form.RemoveScenario += (labels) =>
            {
                foreach (string label in labels)
                    manager.RemoveScenario(label);
            };
            form.SimulateScenario += (labels, report) => Program.Simulate(labels, report, manager, utilities, exercise, locale);
            form.SaveResultsClicked += (sender, e) => form.SaveResults(Path.GetDirectoryName(Path.GetFullPath(strUtilityFile)));
            return form;
        }

        /// <summary>
        /// Edits the products of a scenario in a dialog: a row per product, a column per attribute.
        /// Rows left empty are dropped.
        /// </summary>
        private static void EditScenario(IWin32Window owner, ConjointScenarioManager manager, string label, IAttributeInfo attributes)
        {
            ConjointScenario scenario = manager.GetScenario<ConjointScenario>(label);
            using (ScenarioSpecForm dialog = new ScenarioSpecForm(new AttributeTableDataProvider(attributes), label))
            {
                dialog.Values = scenario.Options.Select(o => o.Variables).ToArray();
                if (dialog.ShowDialog(owner) == DialogResult.OK)
                {
                    BRASATEC.Analysis.Simulation.ScenarioOption[] old = scenario.Options;
                    scenario.Options = dialog.Values.Where(v => v.Any(s => !string.IsNullOrEmpty(s))).Select((v, i) => new BRASATEC.Analysis.Simulation.ScenarioOption()
                    {
                        Label = (i < old.Length ? old[i].Label : string.Format("Product {0}", i + 1)),
                        Variables = v
                    }).ToArray();
                    manager.SetScenario(label, scenario);
                }
            }
        }

        /// <summary>
        /// Runs each scenario and writes its result on a tab of its own.
        /// </summary>
        /// <returns>True when every scenario was simulated.</returns>
        private static bool Simulate(IEnumerable<string> labels, IReportGrid report, ConjointScenarioManager manager, IUtilityDataProvider utilities, IConjointExerciseInfo exercise, CultureInfo locale)
        {
            bool bSuccess = true;
            report.BeginWriting(false);
            foreach (string label in labels)
            {
                ConjointScenario scenario = manager.GetScenario<ConjointScenario>(label);
                SimulationResult result = scenario.Run(utilities, scenario.Settings.Exponent, exercise, new SingleSegmentProvider(), new DefaultRespondentWeightingProvider(), locale);
                report.AddTab(label);
                Program.WriteResult(report, result, exercise, locale);
                bSuccess &= result.Success;
            }
            report.FinishedWriting();
            return bSuccess;
        }

        /// <summary>
        /// Writes the error of a failed result, or the warnings of a result and its table: a row
        /// per product with its share, with a column per run when the scenario holds ranges.
        /// </summary>
        private static void WriteResult(IReportGrid report, SimulationResult result, IConjointExerciseInfo exercise, CultureInfo locale)
        {
            if (!result.Success)
            {
                report.Write(result.ErrorMessage, ReportGridContentType.Text, null, ReportGridAlignment.Left, ReportGridCellStyles.AutoFit);
                report.LineFeed();
                return;
            }
            foreach (string warning in result.Warnings)
            {
                report.Write(warning, ReportGridContentType.Text);
                report.LineFeed();
            }

            string segment = result.SegmentLabels.First();
            int iRuns = result.SensitivityResultCount;
            double[][] aadShares = (iRuns == 0)
                ? new[] { result.GetSimulationObjectivesBySegment(segment) }
                : Enumerable.Range(0, iRuns).Select(r => result.GetSensitivityObjectivesBySegment(r, segment)).ToArray();

            report.Write("Product", ReportGridContentType.Text, null, ReportGridAlignment.Left, ReportGridCellStyles.BottomBorder | ReportGridCellStyles.AutoFit, null, ReportGridFontStyles.Bold);
            for (int r = 0; r < aadShares.Length; r++)
            {
                // A run is named by the values it gives to the varied attributes.
                string strTitle = (iRuns == 0) ? "Share" : string.Join(", ", result.GetSensitivityRunInfo(r).OptionVariableValues.Select(v => string.Format(locale, "{0} = {1}", exercise.AttributeInfo.GetAttributeLabel(v.Variable), v.Value)));
                report.Write(strTitle, ReportGridContentType.Text, null, ReportGridAlignment.Right, ReportGridCellStyles.BottomBorder | ReportGridCellStyles.AutoFit, null, ReportGridFontStyles.Bold);
            }
            report.LineFeed();

            string[] astrLabels = result.MainReportLabels.ToArray();
            for (int i = 0; i < astrLabels.Length; i++)
            {
                report.Write(astrLabels[i], ReportGridContentType.Text, null, ReportGridAlignment.Left, ReportGridCellStyles.AutoFit);
                foreach (double[] adShares in aadShares)
                    report.Write(adShares[i], ReportGridContentType.Number);
                report.LineFeed();
            }
        }
    }
}

/*
 * Writes the "Results Summary" tab of a report grid for the whole-sample simulation result, with
 * every figure read from the "Total@INTERNAL" segment of SimulationResult. The tab has these parts
 * in order: any warnings, respondent counts, a main table of objective values with standard errors
 * and confidence bounds, one table per netted share, and a product specification table. The
 * product table's rows come either from the scenario's options or from the solver's result. The
 * grid is filled strictly in call order, with each Write placing the next cell and each LineFeed
 * closing a row. Columns therefore line up only because every data row writes the same number of
 * cells, in the same order, as its header row.
 */
using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;
using BRASATEC.Analysis.Simulation.Conjoint.Core;
using BRASATEC.Data.Conjoint;
using BRASATEC.Desktop.Wpf.Extensions;
using BRASATEC.Shared.ReportGrid.Abstractions;
using System;
using System.Linq;
using System.Windows.Media;
using BRASATEC.Analysis.Mathematics;
using BRASATEC.Analysis.Mathematics.Abstractions;
using BRASATEC.Analysis.Mathematics.Statistics;
using BRASATEC.Extensions.Core;
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Analysis.Simulation;
using BRASATEC.Analysis.Utilities.Abstractions;
using BRASATEC.Analysis;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    internal partial class ScenarioViewModel
    {
        /// <summary>
        /// Builds the whole summary tab in one pass. `utilityType` decides whether respondent
        /// counts appear. `objective` drives cell formatting, column titles, confidence limits and
        /// which results are fetched. `attinfo` supplies the attribute labels, and its Count sets
        /// how many specification columns each option row gets.
        /// </summary>
        private void UnsegmentedSummaryTab(IReportGrid report,
            IConjointScenario scenario, IAttributeTable attinfo, UtilityType utilityType,
            ObjectiveFunction objective)
        {
            // One style, from the objective and simulation method, is used for every numeric
            // value, error and bound cell, so all of them are formatted alike.
            ReportGridContentType CommonCellStyle = objective.ToCellStyle(scenario.Settings.SimulationMethod);
            // The confidence level comes from the project's "ConfidenceInterval" setting, with
            // 0.95 passed as the default. The converted value provides the two bound column labels
            // and is also passed to every interval calculation, so the headers and numbers always
            // use the same level.
            ConfidenceIntervalPercentage confidenceIntervalPercentage = _project.AdditionalSettings
                .GetValueAsType("ConfidenceInterval", 0.95).ToConfidenceIntervalPercentage();
            // These limits depend on the objective and simulation method. Every FromStandardError
            // call below receives them.
            var (lowerCIBound, upperCIBound) = objective.GetConfidenceIntervalBounds(scenario.Settings.SimulationMethod);

            report.AddTab("Results Summary");

            // Warnings may be null. Comparing to true makes a null collection count as "no
            // warnings" instead of throwing.
            if (SimulationResult.Warnings?.Any() == true)
            {
                // Distinct writes repeated warning text only once. Each warning gets its own dark
                // red row, and the extra LineFeed after the loop leaves a blank row before the
                // heading.
                foreach (var warning in SimulationResult.Warnings.Distinct())
                {
                    report.Write(warning, ReportGridContentType.None, null, ReportGridAlignment.Left,
                        ReportGridCellStyles.None, null, ReportGridFontStyles.None, Colors.DarkRed.ToDrawingColor());
                    report.LineFeed();
                }
                report.LineFeed();
            }

            // Simulation Results section
            report.Write("Simulation Results",
                ReportGridContentType.None, null, ReportGridAlignment.Left,
                ReportGridCellStyles.None, 24, ReportGridFontStyles.Bold, null);

            // Respondent counts are shown only for individual utilities.
            if (utilityType == UtilityType.Individual)
            {
                // This LineFeed moves off the heading row so the label and count share a fresh
                // row.
                report.LineFeed();
                report.Write("Respondent Count",
                    ReportGridContentType.None, null, ReportGridAlignment.Right,
                    ReportGridCellStyles.CircumscribeCell, null, ReportGridFontStyles.None, null);
                // "Total@INTERNAL" is the whole-sample key that every lookup in this method uses.
                // A different key here would mix segments into the summary.
                report.Write(SimulationResult.SegmentCounts["Total@INTERNAL"],
                    ReportGridContentType.None, null, ReportGridAlignment.Right,
                    ReportGridCellStyles.None, null, ReportGridFontStyles.None, null);

                // Weighted total and effective sample size rows appear only when respondent
                // weights were used.
                if (SimulationResult.UsingRespondentWeights)
                {
                    report.LineFeed();
                    report.Write("Weighted Respondent Total",
                        ReportGridContentType.None, null, ReportGridAlignment.Right,
                        ReportGridCellStyles.CircumscribeCell, null, ReportGridFontStyles.None, null);
                    report.Write(SimulationResult.SegmentWeights["Total@INTERNAL"],
                        ReportGridContentType.None, null, ReportGridAlignment.Right,
                        ReportGridCellStyles.None, null, ReportGridFontStyles.None, null);
                    report.LineFeed();
                    report.Write("Effective Sample Size",
                        ReportGridContentType.None, null, ReportGridAlignment.Right,
                        ReportGridCellStyles.CircumscribeCell, null, ReportGridFontStyles.None, null);
                    // SegmentESS is read again at every confidence interval below, whether or not
                    // this row was shown.
                    report.Write(SimulationResult.SegmentESS["Total@INTERNAL"],
                        ReportGridContentType.None, null, ReportGridAlignment.Right,
                        ReportGridCellStyles.None, null, ReportGridFontStyles.None, null);
                }
            }

            // Two line feeds end the last count row and leave one blank row before the table.
            report.LineFeed(2);
            // Col headers
            report.Write("Label",
                ReportGridContentType.None, null, ReportGridAlignment.Left,
                ReportGridCellStyles.CircumscribeCell | ReportGridCellStyles.StartNewCellGroup,
                null, ReportGridFontStyles.Bold, null, null);
            // The header has five columns. Each row below must write exactly five cells: the
            // label, the value, then either the error and two bounds or three "N/A" cells.
            report.Write(objective.ToReportTitle(scenario.Settings.SimulationMethod, true),
                ReportGridContentType.None, null, ReportGridAlignment.Left,
                ReportGridCellStyles.CircumscribeCell | ReportGridCellStyles.StartNewCellGroup,
                null, ReportGridFontStyles.Bold, null, null);
            report.Write("Std Error",
                ReportGridContentType.None, null, ReportGridAlignment.Left,
                ReportGridCellStyles.CircumscribeCell | ReportGridCellStyles.StartNewCellGroup,
                null, ReportGridFontStyles.Bold, null, null);
            report.Write(confidenceIntervalPercentage.GetLowerCILabel(),
                ReportGridContentType.None, null, ReportGridAlignment.Left,
                ReportGridCellStyles.CircumscribeCell | ReportGridCellStyles.StartNewCellGroup,
                null, ReportGridFontStyles.Bold, null, null);
            report.Write(confidenceIntervalPercentage.GetUpperCILabel(),
                ReportGridContentType.None, null, ReportGridAlignment.Left,
                ReportGridCellStyles.CircumscribeCell | ReportGridCellStyles.StartNewCellGroup,
                null, ReportGridFontStyles.Bold, null, null);
            report.LineFeed();

            // Add standard report data
            var simMainReportLabels = SimulationResult.MainReportLabels.AsArray();
            // Results are indexed in parallel with the labels, so result i belongs to label i.
            var simulationMainReportResults = SimulationResult.GetSimulationResultsBySegment("Total@INTERNAL", objective);

            #region Main Report Grid

            // The index walks the labels. A skipped row still advances i, which keeps every later
            // result paired with its own label.
            for (int i = 0; i < simMainReportLabels.Length; i++)
            {
                // For revenue, cost and profit objectives, the row whose label equals NoneLabel is
                // left out of the table.
                if (objective.IsOneOf(ObjectiveFunction.Revenue, ObjectiveFunction.Cost,
                        ObjectiveFunction.Profit) && simMainReportLabels[i] == SimulationResult.NoneLabel)
                    continue;

                report.Write(simMainReportLabels[i],
                    ReportGridContentType.None, null, ReportGridAlignment.Right,
                    ReportGridCellStyles.CircumscribeCell, null, ReportGridFontStyles.None, null);
                report.Write(simulationMainReportResults[i].Value,
                    CommonCellStyle, null, ReportGridAlignment.Right,
                    ReportGridCellStyles.None, null, ReportGridFontStyles.None, null);

                // Error columns are filled only when the segment has more than one respondent and
                // Error is not double.Epsilon, a value treated here as "no error available". A
                // single-respondent run, for example, shows three "N/A" cells on every row.
                if (SimulationResult.SegmentCounts["Total@INTERNAL"] > 1 && simulationMainReportResults[i].Error != double.Epsilon)
                {
                    report.Write(simulationMainReportResults[i].Error,
                        CommonCellStyle, null, ReportGridAlignment.Right,
                        ReportGridCellStyles.None, null, ReportGridFontStyles.None, null);

                    // The interval is built from the value and its standard error, with the
                    // effective sample size as n. It uses a Student's t critical value for the
                    // configured level and is passed the limits from above.
                    var ci = ConfidenceIntervalFunctions.FromStandardError(
                        simulationMainReportResults[i].Value, simulationMainReportResults[i].Error,
                        SimulationResult.SegmentESS["Total@INTERNAL"], confidenceIntervalPercentage,
                        CriticalValueTable.StudentsT, lowerCIBound, upperCIBound);

                    report.Write(ci.LowerBound,
                        CommonCellStyle, null, ReportGridAlignment.Right,
                        ReportGridCellStyles.None, null, ReportGridFontStyles.None, null);
                    report.Write(ci.UpperBound,
                        CommonCellStyle, null, ReportGridAlignment.Right,
                        ReportGridCellStyles.None, null, ReportGridFontStyles.None, null);
                }
                else
                {
                    // Three placeholders stand in for error, lower and upper so the row keeps all
                    // five columns.
                    report.Write("N/A", ReportGridContentType.None, null,
                        ReportGridAlignment.Right, ReportGridCellStyles.None,
                        null, ReportGridFontStyles.None, null);
                    report.Write("N/A", ReportGridContentType.None, null,
                        ReportGridAlignment.Right, ReportGridCellStyles.None,
                        null, ReportGridFontStyles.None, null);
                    report.Write("N/A", ReportGridContentType.None, null,
                        ReportGridAlignment.Right, ReportGridCellStyles.None,
                        null, ReportGridFontStyles.None, null);
                }

                report.LineFeed();
            }

            #endregion

            #region Netting Report Grid

            // Blank rows separate the main table from what follows. They are written even when no
            // netted tables appear.
            report.LineFeed(2);
            // Netted shares are written only when netting variables exist and the method is
            // neither purchase likelihood nor total utility.
            if (scenario.Settings.NettedShareVariables.Count > 0 &&
                scenario.Settings.SimulationMethod != SimulationMethod.PurchaseLikelihood &&
                scenario.Settings.SimulationMethod != SimulationMethod.TotalUtility)
            {
                // Add netting report results
                foreach (var nettingVariableName in SimulationResult.NettedShareLabels)
                {
                    // Variables to be netted
                    var nettingList = scenario.Settings.NettedShareVariables[nettingVariableName];
                    // This overload takes the netting list and returns results in list order. Its
                    // index i therefore pairs with nettingList[i] in the rows below.
                    var simulationNettedResults = SimulationResult.GetSimulationResultsBySegment("Total@INTERNAL", objective, nettingList);

                    // The title starts its own cell group in the first column of the netted table.
                    report.Write("Netted Share: " + nettingVariableName,
                        ReportGridContentType.None, null, ReportGridAlignment.Left,
                        ReportGridCellStyles.StartNewCellGroup, null, ReportGridFontStyles.Bold, null);

                    // Four empty cell groups pad the title row out to the table's five columns.
                    for (int i = 0; i < 4; i++)
                    {
                        report.Write(string.Empty, ReportGridContentType.None, null,
                            ReportGridAlignment.Left, ReportGridCellStyles.StartNewCellGroup, null,
                            ReportGridFontStyles.None, null);
                    }
                    // This line feed ends the padded title row before the column headers.
                    report.LineFeed();

                    // Col headers
                    report.Write("Label",
                        ReportGridContentType.None, null, ReportGridAlignment.Left,
                        ReportGridCellStyles.CircumscribeCell | ReportGridCellStyles.StartNewCellGroup,
                        null, ReportGridFontStyles.Bold, null, null);
                    // These headers repeat the main table's five columns, so each netted row again
                    // needs exactly five cells.
                    report.Write(objective.ToReportTitle(scenario.Settings.SimulationMethod, true),
                        ReportGridContentType.None, null, ReportGridAlignment.Left,
                        ReportGridCellStyles.CircumscribeCell | ReportGridCellStyles.StartNewCellGroup,
                        null, ReportGridFontStyles.Bold, null, null);
                    report.Write("Std Error",
                        ReportGridContentType.None, null, ReportGridAlignment.Left,
                        ReportGridCellStyles.CircumscribeCell | ReportGridCellStyles.StartNewCellGroup,
                        null, ReportGridFontStyles.Bold, null, null);
                    report.Write(confidenceIntervalPercentage.GetLowerCILabel(),
                        ReportGridContentType.None, null, ReportGridAlignment.Left,
                        ReportGridCellStyles.CircumscribeCell | ReportGridCellStyles.StartNewCellGroup,
                        null, ReportGridFontStyles.Bold, null, null);
                    report.Write(confidenceIntervalPercentage.GetUpperCILabel(),
                        ReportGridContentType.None, null, ReportGridAlignment.Left,
                        ReportGridCellStyles.CircumscribeCell | ReportGridCellStyles.StartNewCellGroup,
                        null, ReportGridFontStyles.Bold, null, null);
                    // This line feed ends the header row before the netted rows begin.
                    report.LineFeed();

                    // One row per netted variable, labelled with the variable itself. The rows use
                    // the same respondent-count and double.Epsilon rule as the main table.
                    for (int i = 0; i < nettingList.Length; i++)
                    {
                        report.Write(nettingList[i],
                            ReportGridContentType.None, null, ReportGridAlignment.Right,
                            ReportGridCellStyles.CircumscribeCell, null, ReportGridFontStyles.None, null);
                        report.Write(simulationNettedResults[i].Value,
                            CommonCellStyle, null, ReportGridAlignment.Right,
                            ReportGridCellStyles.None, null, ReportGridFontStyles.None, null);

                        // The same test as in the main table decides between real error and bound
                        // cells and three "N/A" cells.
                        if (SimulationResult.SegmentCounts["Total@INTERNAL"] > 1 && simulationNettedResults[i].Error != double.Epsilon)
                        {
                            report.Write(simulationNettedResults[i].Error,
                                CommonCellStyle, null, ReportGridAlignment.Right,
                                ReportGridCellStyles.None, null, ReportGridFontStyles.None, null);

                            // As above, the interval uses the whole-sample effective sample size,
                            // the configured level and the same limits.
                            var ci = ConfidenceIntervalFunctions.FromStandardError(
                                simulationNettedResults[i].Value, simulationNettedResults[i].Error,
                                SimulationResult.SegmentESS["Total@INTERNAL"], confidenceIntervalPercentage,
                                CriticalValueTable.StudentsT, lowerCIBound, upperCIBound);

                            report.Write(ci.LowerBound,
                                CommonCellStyle, null, ReportGridAlignment.Right,
                                ReportGridCellStyles.None, null, ReportGridFontStyles.None, null);
                            report.Write(ci.UpperBound,
                                CommonCellStyle, null, ReportGridAlignment.Right,
                                ReportGridCellStyles.None, null, ReportGridFontStyles.None, null);
                        }
                        else
                        {
                            // These placeholders keep every netted row at five cells.
                            report.Write("N/A", ReportGridContentType.None, null,
                                ReportGridAlignment.Right, ReportGridCellStyles.None,
                                null, ReportGridFontStyles.None, null);
                            report.Write("N/A", ReportGridContentType.None, null,
                                ReportGridAlignment.Right, ReportGridCellStyles.None,
                                null, ReportGridFontStyles.None, null);
                            report.Write("N/A", ReportGridContentType.None, null,
                                ReportGridAlignment.Right, ReportGridCellStyles.None,
                                null, ReportGridFontStyles.None, null);
                        }

                        // This line feed ends one netted variable's row.
                        report.LineFeed();
                    }
                    // A blank row separates one netted table from the next.
                    report.LineFeed();
                }
                // This closes the netted section with another blank row.
                report.LineFeed();
            }

            #endregion

            #region Variables Report Grid

            // The specification section starts with a bold title on its own row, followed by a
            // header row.
            report.Write("Product Specifications",
                ReportGridContentType.None, null, ReportGridAlignment.Left,
                ReportGridCellStyles.CircumscribeCell, null, ReportGridFontStyles.Bold, null);
            report.LineFeed();
            // The header has a "Label" column, then one bold column per attribute, in attinfo
            // order.
            report.Write("Label", ReportGridContentType.None, null,
                ReportGridAlignment.Left, ReportGridCellStyles.CircumscribeCell |
                ReportGridCellStyles.StartNewCellGroup, null, ReportGridFontStyles.Bold, null);
            for (int i = 0; i < attinfo.Count; i++)
            {
                // The header has one column per attribute, so option[i] below must use the same
                // attribute index to line up.
                report.Write(attinfo[i].Label, ReportGridContentType.None, null,
                    ReportGridAlignment.Left, ReportGridCellStyles.CircumscribeCell |
                    ReportGridCellStyles.StartNewCellGroup, null, ReportGridFontStyles.Bold,
                    null);
            }
            // This line feed ends the specification header row.
            report.LineFeed();

            // Add data bars (simulations or interpolated solver profiles)
            if (SimulationResult.ResultType == "Simulation")
            {
                // For a plain simulation, each option row shows its stored level for every
                // attribute.
                foreach (var option in scenario.Options)
                {
                    report.Write(option.Label,
                        ReportGridContentType.None, null, ReportGridAlignment.Right,
                        ReportGridCellStyles.CircumscribeCell, null, ReportGridFontStyles.None,
                        null);

                    for (int i = 0; i < attinfo.Count; i++)
                    {
                        // option[i] is indexed by attribute position, matching the header column
                        // i.
                        report.Write(option[i],
                            ReportGridContentType.None, null, ReportGridAlignment.Left,
                            ReportGridCellStyles.None, null, ReportGridFontStyles.None, null);
                    }
                    // This line feed ends one option's specification row.
                    report.LineFeed();
                }
            }
            else if (SimulationResult.ResultType == "Solver")
            {
                // Distinct second items of the interpolated option variables are collected.
                // Contains(j) below checks these values against the attribute index.
                var gridPointValues = SimulationResult.OptionVariablesWithInterpolatedValues
                    .Select(x => x.Item2).Distinct().ToList();
                // This fixed opaque colour marks the single cell that holds the solver's value.
                Color SolverRowFontColor = Color.FromArgb(255, 79, 129, 189);
                // The options are read by index because i has to be compared with the solver's
                // product index.
                for (int i = 0; i < scenario.Options.Count(); i++)
                {
                    var option = scenario.Options[i];
                    // Each option row in the solver case is labelled the same way as in the
                    // simulation case.
                    report.Write(option.Label, ReportGridContentType.None, null,
                        ReportGridAlignment.Right, ReportGridCellStyles.CircumscribeCell,
                        null, ReportGridFontStyles.None, null);

                    for (int j = 0; j < attinfo.Count; j++)
                    {
                        // Only the cell where the row is the solver's product and the column is
                        // the solver's attribute shows SolverValue, in bold and in the highlight
                        // colour. Every other cell shows the option's stored level.
                        if (i == SimulationResult.SolverProduct && j == SimulationResult.SolverAttribute)
                        {
                            // FormatLevelValue also receives whether this attribute index appears
                            // among the collected grid point values.
                            report.Write(FormatLevelValue(attinfo, j, SimulationResult.SolverValue, gridPointValues.Contains(j)),
                                ReportGridContentType.None, null, ReportGridAlignment.Left,
                                ReportGridCellStyles.None, null, ReportGridFontStyles.Bold,
                                SolverRowFontColor.ToDrawingColor());
                        }
                        else
                        {
                            // Cells away from the solver's cell show the option's stored level in
                            // plain style.
                            report.Write(option[j], ReportGridContentType.None, null,
                                ReportGridAlignment.Left, ReportGridCellStyles.None, null,
                                ReportGridFontStyles.None, null);
                        }
                    }
                    // This line feed ends one option row in the solver layout.
                    report.LineFeed();
                }
            }

            #endregion
        }
    }
}

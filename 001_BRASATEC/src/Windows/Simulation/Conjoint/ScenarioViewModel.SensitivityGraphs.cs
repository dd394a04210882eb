/*
 * Builds line-chart series from a conjoint scenario's sensitivity runs, and picks the report
 * method that matches the scenario's search algorithm. BasicSensitivityGraphs turns every
 * sensitivity run into items of option, varied attribute and value, then groups them by attribute.
 * For each objective and segment it adds one line series per product and one per netted share,
 * keyed by attribute label, objective title and segment label. The finished dictionary goes to
 * ResultGraphsViewModel.CreateSensitivity and replaces ResultGraphs. It reads SimulationResult and
 * _project settings shared across the partial class, so SimulationResult must already hold
 * results.
 */
using Infragistics.Controls.Charts;
using Infragistics.Windows.DataPresenter;
using Microsoft.Win32;
using Prism.Mvvm;
using BRASATEC.Analysis.Mathematics.Abstractions;
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;
using BRASATEC.Analysis.Simulation.Conjoint.Core;
using BRASATEC.Analysis.Simulation.Conjoint.CurrencyTransformations;
using BRASATEC.Analysis.Simulation.Conjoint.PricingMaximization;
using BRASATEC.Analysis.Simulation.Conjoint.PricingMaximization.Abstractions;
using BRASATEC.Analysis.Simulation.Conjoint.PricingSimulation.Abstractions;
using BRASATEC.Analysis.Simulation.Conjoint.Searching.Abstractions;
using BRASATEC.Analysis.Simulation.Conjoint.Searching.SearchVector;
using BRASATEC.Analysis.Simulation.Conjoint.Searching.Solver;
using BRASATEC.Analysis.Utilities.Abstractions;
using BRASATEC.Analysis.Utilities.Providers.Individual.Hbu;
using BRASATEC.Analysis.Utilities.UtilityConversion.Abstractions;
using BRASATEC.Data.Conjoint.Attributes.Abstractions;
using BRASATEC.Desktop.Application.Abstractions;
using BRASATEC.Desktop.Application.Abstractions.MessageBox;
using BRASATEC.Desktop.Data.CSVUtilities;
using BRASATEC.Desktop.Data.Demographics;
using BRASATEC.Desktop.Data.Segmentation;
using BRASATEC.Desktop.Diagnostics.CoreUtilities;
using BRASATEC.Desktop.NotificationBanners;
using BRASATEC.Desktop.Progress;
using BRASATEC.Desktop.ReportGrid.Infragistics;
using BRASATEC.Desktop.ReportGridConverter.Abstractions;
using BRASATEC.Desktop.ReportGridConverter.ExcelReport;
using BRASATEC.Desktop.ReportGridConverter.PngReport;
using BRASATEC.Desktop.ReportGridConverter.SpssReport;
using BRASATEC.Extensions.Core;
using BRASATEC.Files.Readers.Conjoint.LegacyVal;
using BRASATEC.Files.Readers.Csv;
using BRASATEC.Files.Writers.Conjoint.LegacyHbu;
using BRASATEC.Shared.Progress.Abstractions;
using BRASATEC.Shared.ReportGrid.Abstractions;
using BRASATEC.Shared.SpecializedDictionaries;
using BRASATEC.Shared.TupleTable;
using BRASATEC.Shared.UniqueLabelManager;
using BRASATEC.Shared.UniqueLabelManager.NumberedTemplateLabelProvider;
using BRASATEC.Web.Shared.Response.Abstractions;
using BRASATEC.Windows.Data.Demographics.Trimming;
using BRASATEC.Windows.Licensing;
using BRASATEC.Windows.Progress;
using BRASATEC.Windows.Simulation.Conjoint.Progress;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.IO.Compression;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Policy;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using RG = BRASATEC.Shared.ReportGrid;
namespace BRASATEC.Windows.Simulation.Conjoint
{
    partial class ScenarioViewModel : BindableBase
    {
        private void BasicSensitivityGraphs(IConjointScenario scenario, IAttributeTable attinfo)
        {
            // Every objective listed here gets its own chart for each attribute and segment.
            var objectives = SimulationResult.ReportObjectives;
            var culture = GlobalApplicationProperties.AppSettings.CurrentCulture;
            // The currency locale falls back to "en-US". If the stored value is null or empty, the
            // application's current culture is kept instead.
            string currencyLocale = _project.AdditionalSettings.GetValueAsType("CurrencyLocale", "en-US");
            if (!string.IsNullOrEmpty(currencyLocale))
                culture = new CultureInfo(currencyLocale);
            // Precision is 1 unless the project's additional settings contain a "Precision" entry.
            int precision = 1; if (_project.AdditionalSettings.ContainsKey("Precision")) precision = _project.AdditionalSettings.GetValueAsType<int>("Precision");

            var segmentcount = SimulationResult.SegmentLabels.Count();
            string[] sglabels = SimulationResult.SegmentLabels.ToArray();
            // The internal "Other@INTERNAL" segment is dropped only when its count is zero.
            // Otherwise it is charted like any other segment.
            if (sglabels.Contains("Other@INTERNAL") && SimulationResult.SegmentCounts["Other@INTERNAL"] == 0)
                sglabels = sglabels.Where(l => l != "Other@INTERNAL").ToArray(); ;

            var nets = new List<string>();
            // Netted shares are optional, and a null label set simply yields no net series.
            if (SimulationResult.NettedShareLabels is not null) nets.AddRange(SimulationResult.NettedShareLabels);

            var items = new List<SensitivityRunItem>();

            // Each run adds one item per option and variable value it sets. Every item carries the
            // run ID, so results for that point can be looked up later.
            for (int i = 0; i < SimulationResult.SensitivityResultCount; i++)
            {
                var info = SimulationResult.GetSensitivityRunInfo(i);
                foreach (var x in info.OptionVariableValues)
                {
                    items.Add(new SensitivityRunItem
                    {
                        RunID = info.ID,
                        Product = x.Option,
                        Attribute = x.Variable,
                        Value = x.Value,
                        IsProhibited = info.ProhibitedConcepts?.Contains(x.Option) ?? false
                    });
                }
            }
            // Series collections are keyed by three strings: attribute label, objective title and
            // fixed segment label.
            var dicSeries = new MultiKeyDictionary<string, ObservableCollection<CategoricalChartSeries>>(3);
            foreach (var grp in items.GroupBy(x => x.Attribute).OrderBy(g => g.Key))
            {
                var att = grp.Key;
                // Products are option indices, sorted ascending. vals is the sorted set of
                // distinct values seen for this attribute across all products.
                var prods = grp.Select(x => x.Product).Distinct().OrderBy(p => p).ToArray();
                var vals = grp.Select(x => x.Value).Distinct().OrderBy(v => v).ToArray();
                var dicNetsToReport = new Dictionary<string, int[]>();
                foreach (var net in nets)
                {
                    // A net is charted for this attribute only if at least one of its member
                    // options was varied here. Members are found by matching main report labels.
                    // Example: a net whose labels sit at indices 0 and 2, with prods [0, 1], is
                    // kept with indices {0}.
                    if (scenario.Settings.NettedShareVariables.ContainsKey(net))
                    {
                        var prodlabels = scenario.Settings.NettedShareVariables[net];
                        var netind = SimulationResult.MainReportLabels.IndicesOf(l => prodlabels.Contains(l)).ToArray();
                        if (netind.Any(i => prods.Contains(i)))
                        {
                            dicNetsToReport[net] = netind.Where(i => prods.Contains(i)).ToArray();

                        }
                    }
                }


                // singletable stays true only when every product and every reported net was run at
                // exactly the full sorted value set vals. Example: product 0 at {10,20,30} and
                // product 1 at {10,20} give vals {10,20,30}, so product 1 fails the check and
                // singletable becomes false.
                var singletable = true;
                foreach (var objective in objectives)
                {
                    foreach (var prod in prods)
                        singletable &= grp.Where(x => x.Product == prod).OrderBy(x => x.Value).Select(x => x.Value).CompareTo(vals);

                    // For a net, items at the same value are collapsed to the first one. This is
                    // the same grouping the net series uses below, so the check and the chart see
                    // identical x values.
                    foreach (var net in dicNetsToReport.Keys)
                        singletable &= grp.ToList().Where(x => dicNetsToReport[net].Select(y => (double)y).Contains(x.Product))
                            .GroupBy(x => x.Value)
                            .Select(x => x.First())
                            .OrderBy(x => x.Value).Select(x => x.Value)
                            .CompareTo(vals);

                }
                foreach (var objective in objectives)
                {
                    var name = objective.ToReportTitle(scenario.Settings.SimulationMethod, returnAbbreviations: true);
                    var optionlabels = SimulationResult.OptionLabels.ToArray();
                    // For objectives other than Share and ComparativeShare, the "None" label is
                    // removed before labels are looked up by product index.
                    if (objective != ObjectiveFunction.Share && objective != ObjectiveFunction.ComparativeShare)
                        optionlabels = optionlabels.Where(t => t != "None").ToArray();//backward compaitible!!!
                    // A fresh collection is created for every segment before any series are added.
                    // Each attribute, objective and segment therefore has a chart entry, even one
                    // left empty.
                    foreach (var segment in sglabels)
                        dicSeries[new[] { attinfo[att].Label, name, segment.FixSegmentLabel(sglabels) }] = new ObservableCollection<CategoricalChartSeries>();
                    foreach (var prod in prods)
                    {
                        // Ordering by value keeps each series' points aligned with its x values.
                        var data = grp.Where(x => x.Product == prod).OrderBy(x => x.Value).ToList();
                        // With a single table, the x values are passed as null. Otherwise each
                        // series carries its own values, because products differ in which values
                        // they were run at.
                        var displayvals = singletable ? null : data.Select(x => x.Value);
                        foreach (var segment in sglabels)
                        {
                            // Each point is the objective's result for this segment, attribute,
                            // run and product.
                            var values = data.Select(x => SimulationResult.GetSensitivityResult(objective, segment, att, x.RunID, prod));
                            dicSeries[new[] { attinfo[att].Label, name, segment.FixSegmentLabel(sglabels) }]
                                .Add(new CategoricalChartSeries()
                                {
                                    SeriesLabel = optionlabels[prod],
                                    Type = ChartType.Line,
                                    ValueType = objective.ToValueType(scenario.Settings.SimulationMethod, false),
                                    Source = new CategoricalChartDataCollection(displayvals, values, objective.ToValueType(scenario.Settings.SimulationMethod, true)),
                                    Precision = precision,
                                    Locale = culture
                                });
                        }
                    }
                    foreach (var net in dicNetsToReport.Keys)
                    {
                        // Net items are grouped by value exactly as in the singletable check, so
                        // there is one point per distinct value.
                        var data = grp.ToList().Where(x => dicNetsToReport[net].Select(y => (double)y).Contains(x.Product))
                            .GroupBy(x => x.Value)
                            .Select(x => x.First())
                            .OrderBy(x => x.Value).ToList();
                        // This follows the same rule as for products: the net's own x values are
                        // passed only when the attribute's runs do not share one value set.
                        var displayvals = singletable ? null : data.Select(x => x.Value);
                        foreach (var segment in sglabels)
                        {
                            // A net's value at each point is the net's own result, read from the
                            // run of the first item at that value, as the summary report does.
                            var values = data.Select(x => SimulationResult.Results[segment, x.RunID, net][objective].Value);
                            // Net series share the chart of their attribute, objective and segment
                            // with the product series. Their label is the net's name.
                            dicSeries[new[] { attinfo[att].Label, name, segment.FixSegmentLabel(sglabels) }]
                                .Add(new CategoricalChartSeries()
                                {
                                    SeriesLabel = net,
                                    Type = ChartType.Line,
                                    ValueType = objective.ToValueType(scenario.Settings.SimulationMethod, false),
                                    Source = new CategoricalChartDataCollection(displayvals, values, objective.ToValueType(scenario.Settings.SimulationMethod, true)),
                                    Precision = precision,
                                    Locale = culture
                                });
                        }
                    }
                }

            }
            // Every chart is built from the complete dictionary in one call, and the result is
            // assigned to ResultGraphs.
            ResultGraphs = ResultGraphsViewModel.CreateSensitivity(dicSeries);
        }


        /// <summary>
        /// The report is written through the method chosen by the scenario's search algorithm.
        /// attinfo and utilityType are passed on unchanged.
        /// </summary>
        private void GenerateSearchReport(IReportGrid report, IConjointScenario scenario, IAttributeTable attinfo, UtilityType utilityType)
        {
            // Each search algorithm has it's own reporting method so ensure there's a case for each.
            switch (scenario.Settings.SearchSettings.SearchAlgorithm)
            {
                // ShareOfChoice and Conceptable both use the exhaustive search report.
                case SearchAlgorithm.ShareOfChoice or SearchAlgorithm.Conceptable:
                    GenerateExhaustiveSearchReport(report, scenario, attinfo, utilityType);
                    break;
                // Grid search has its own report layout.
                case SearchAlgorithm.Grid:
                    GenerateGridSearchReport(report, scenario, attinfo, utilityType);
                    break;
                // Any algorithm without a case here stops report generation with an exception,
                // rather than producing an empty report.
                default:
                    throw new Exception("The search algorithm doesn't have a reporting method.");
            }
        }
    }
}

/*
 * Builds sensitivity line charts from the current simulation result and routes search reports to a
 * generator chosen by the search algorithm. BasicSensitivityGraphs flattens every sensitivity run
 * into per-product value items and groups them by attribute. For each attribute it decides whether
 * all products and reported nets share one value set, then builds one line series per product and
 * per reported net for every objective and segment. The series are collected in a three-part keyed
 * dictionary and handed to ResultGraphsViewModel.CreateSensitivity, which replaces ResultGraphs.
 */
using Microsoft.Win32;
using Prism.Mvvm;
using BRASATEC.Analysis.Segmentation;
using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;
using BRASATEC.Analysis.Simulation.Conjoint.Core;
using BRASATEC.Analysis.Utilities.Abstractions;
using BRASATEC.Analysis;
using BRASATEC.Analysis.Weighting;
using BRASATEC.Data.Conjoint;
using BRASATEC.Desktop.Application.Abstractions;
using BRASATEC.Desktop.Wpf.InfragisticsExtensions;
using BRASATEC.Extensions.Core;
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Analysis.Simulation;
using BRASATEC.Shared.ReportGrid.Abstractions;
using BRASATEC;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    internal partial class ScenarioViewModel : BindableBase
    {
        /// <summary>
        /// Needs SimulationResult to already hold sensitivity runs, segment labels and results,
        /// because every lookup below reads from it.
        /// </summary>
        private void BasicSensitivityGraphs(IConjointScenario scenario, IAttributeTable attinfo)
        {
            var ofs = SimulationResult.ReportObjectives;
            var locale = GlobalApplicationProperties.AppSettings.CurrentCulture;
            // A non-empty currency locale from the project settings overrides the application
            // culture for chart formatting; "en-US" is the default passed when the setting is
            // read.
            var currencylocal = _project.AdditionalSettings.GetValueAsType("CurrencyLocale", "en-US");
            if (!String.IsNullOrEmpty(currencylocal))
                locale = new CultureInfo(currencylocal);
            // Charts use one decimal place unless the project settings hold a "Precision" entry.
            int precision = 1;
            if (_project.AdditionalSettings.ContainsKey("Precision"))
                precision = _project.AdditionalSettings.GetValueAsType<int>("Precision");
            var totalsegments = SimulationResult.SegmentLabels.Count();
            var segmentlabels = SimulationResult.SegmentLabels.ToArray();
            // The internal "Other" segment is dropped only when it has zero respondents, so no
            // chart is built for an empty segment.
            if (segmentlabels.Contains("Other@INTERNAL") && SimulationResult.SegmentCounts["Other@INTERNAL"] == 0)
            {
                segmentlabels = segmentlabels.Where(l => l != "Other@INTERNAL").ToArray();
            }
            var netlabels = new List<String>();
            // A null NettedShareLabels leaves the list empty, so no net series are drawn.
            if (SimulationResult.NettedShareLabels != null)
                netlabels.AddRange(SimulationResult.NettedShareLabels);
            var sensitivitydata = new List<SensitivityRunItem>();
            // Each run contributes one item per option/variable/value triple, tagged with the run
            // ID so its result can be looked up later.
            for (int i = 0; i < this.SimulationResult.SensitivityResultCount; i++)
            {
                var srun = this.SimulationResult.GetSensitivityRunInfo(i);
                for (int j = 0; j < srun.OptionVariableValues.Length; j++)
                {
                    var sData = new SensitivityRunItem()
                    {
                        RunID = srun.ID,
                        Product = srun.OptionVariableValues[j].Option,
                        Attribute = srun.OptionVariableValues[j].Variable,
                        Value = srun.OptionVariableValues[j].Value,
                        IsProhibited = srun.ProhibitedConcepts?.Contains(srun.OptionVariableValues[j].Option) ?? false
                    };
                    sensitivitydata.Add(sData);
                }
            }
            // The keys are attribute label, objective report title and fixed segment label, in
            // that order.
            var dicSensitivityData = new MultikeyDictionary<string, ObservableCollection<CategoricalChartSeries>>(3);
            foreach (var sensAttData in sensitivitydata.GroupBy(x => x.Attribute).OrderBy(g => g.Key))
            {
                int att = sensAttData.Key;
                //get product indices
                var prods = sensAttData.Select(x => x.Product).Distinct().OrderBy(p => p).ToArray();
                //get attribute values
                var values = sensAttData.Select(x => x.Value).Distinct().OrderBy(v => v).ToArray();
                //determine which nets to report
                var dicNetsToReport = new Dictionary<string, int[]>();
                // A net is reported only if it is configured in the scenario settings and its
                // product labels resolve to at least one index past the main report options.
                foreach (var net in netlabels)
                {
                    if (scenario.Settings.NettedShareVariables.ContainsKey(net))
                    {
                        var prodlabels = scenario.Settings.NettedShareVariables[net];
                        // Get the absolute index. 
                        var absoluteNetIndex = SimulationResult.MainReportLabels.IndicesOf(l => prodlabels.Contains(l)).ToArray();
                        if (absoluteNetIndex.Any(i => i > SimulationResult.MainReportOptionCount - 1))
                        {
                            // Keeps indices from MainReportOptionCount minus the net count upward;
                            // with 10 options and 2 nets, indices 8 and above remain. These are
                            // matched against item product indices below.
                            dicNetsToReport[net] = absoluteNetIndex.Where(i => i >= (SimulationResult.MainReportOptionCount - SimulationResult.NettedShareLabels.Count())).ToArray();
                        }
                    }
                }
                // The flag stays true only if every product, and every reported net, was tested at
                // exactly the attribute's full sorted value set. For example, if product 0 uses
                // {1,2,3} and product 1 uses {1,3}, the flag becomes false.
                bool singletable = true; //flag to determine whether multiple-grids wll be needed
                foreach (var of in ofs)
                {
                    foreach (var prod in prods)
                    {
                        //check whether all prods have the same values
                        if (!sensAttData.Where(x => x.Product == prod).OrderBy(x => x.Value).Select(x => x.Value).CompareTo(values))
                        {
                            singletable = false;
                            break;
                        }
                    }
                    if (singletable)
                    {
                        //check nets
                        foreach (var net in dicNetsToReport.Keys)
                        {
                            if (!sensAttData.Where(x => dicNetsToReport[net].Contains(x.Product)).GroupBy(x => x.Value).Select(x => x.First()).OrderBy(x => x.Value).Select(x => x.Value).CompareTo(values))
                            {
                                singletable = false;
                                break;
                            }
                        }
                    }
                    // Stops at the first mismatch. The check does not depend on the objective, so
                    // after the first objective the result cannot change.
                    if (!singletable) break;
                }
                // process graphs
                foreach (var objective in ofs)
                {
                    // The title from this call becomes the middle key part and must match the keys
                    // created below.
                    string objTypeLabel = objective.ToReportTitle(scenario.Settings.SimulationMethod, true);
                    string[] optionlabels = SimulationResult.OptionLabels.ToArray();
                    // "None" is removed from the option labels for every objective except Share
                    // and Volume.
                    if (objective != ObjectiveFunction.Share && objective != ObjectiveFunction.Volume)
                        optionlabels = optionlabels.Where(t => t != "None").ToArray(); //remove "none" option from graphs
                    foreach (var segment in segmentlabels)
                    {
                        // Creates an empty collection for every segment first, so the Add calls
                        // below always find their key. The Add calls write to the same keys.
                        dicSensitivityData[new string[] { attinfo[att].Label, objTypeLabel, segment.FixSegmentLabel(segmentlabels) }] = new ObservableCollection<CategoricalChartSeries>();
                    }
                    foreach (var prod in prods)
                    {
                        // Sorting by value makes the series points follow the order of the
                        // category labels.
                        var allValues = sensAttData.Where(x => x.Product == prod).OrderBy(x => x.Value).ToList();
                        // Column labels depend on the single-table flag, so products with
                        // different value sets can get different categories.
                        var cats = GetSensitivityColumnLabels(allValues, attinfo, scenario, att, singletable);
                        foreach (var segment in segmentlabels)
                        {
                            // Each point is the objective's result for this product and segment
                            // in the run that set the value.
                            var valueData = allValues.Select(x => SimulationResult.Results[segment, x.RunID, optionlabels[prod]][objective].Value).ToArray();
                            dicSensitivityData[new string[] { attinfo[att].Label, objTypeLabel, segment.FixSegmentLabel(segmentlabels) }].Add(new CategoricalChartSeries()
                            {
                                SeriesLabel = optionlabels[prod],
                                Type = ChartType.Line,
                                ValueType = objective.ToValueType(scenario.Settings.SimulationMethod),
                                Source = new CategoricalChartDataCollection(objective.ToValueType(scenario.Settings.SimulationMethod, true), cats, valueData),
                                Precision = precision,
                                Locale = locale
                            });
                        }
                    }
                    foreach (var net in dicNetsToReport.Keys)
                    {
                        // Takes the items of every product in the net and keeps the first item for
                        // each distinct value. Each value then yields one point, read from that
                        // item's run.
                        var allValues = sensAttData.Where(x => dicNetsToReport[net].Contains(x.Product)).GroupBy(x => x.Value).Select(x => x.First()).OrderBy(x => x.Value).ToList();
                        var cats = GetSensitivityColumnLabels(allValues, attinfo, scenario, att, singletable);
                        foreach (var segment in segmentlabels)
                        {
                            // Net results are indexed by the net label instead of an option label.
                            var valueData = allValues.Select(x => SimulationResult.Results[segment, x.RunID, net][objective].Value).ToArray();
                            dicSensitivityData[new string[] { attinfo[att].Label, objTypeLabel, segment.FixSegmentLabel(segmentlabels) }].Add(new CategoricalChartSeries()
                            {
                                SeriesLabel = net,
                                Type = ChartType.Line,
                                ValueType = objective.ToValueType(scenario.Settings.SimulationMethod),
                                Source = new CategoricalChartDataCollection(objective.ToValueType(scenario.Settings.SimulationMethod, true), cats, valueData),
                                Precision = precision,
                                Locale = locale
                            });
                        }
                    }
                }
            }
            // Replaces the whole graph set rather than merging with earlier graphs.
            ResultGraphs = ResultGraphsViewModel.CreateSensitivity(dicSensitivityData);
        }

        /// Generate search report
        private void GenerateSearchReport(IReportGrid report, IConjointScenario scenario, IAttributeTable attinfo, UtilityType utilityType)
        {
            // Genetic search shares the exhaustive report layout.
            switch (scenario.Settings.SearchSettings.SearchAlgorithm)
            {
                case SearchAlgorithm.Genetic:
                case SearchAlgorithm.Exhaustive:
                    GenerateExhaustiveSearchReport(report, scenario, attinfo, utilityType);
                    break;
                // Grid search has its own report layout.
                case SearchAlgorithm.Grid:
                    GenerateGridSearchReport(report, scenario, attinfo, utilityType);
                    break;
                // Any other algorithm value throws, so a new SearchAlgorithm member needs a case
                // here before its report can be generated.
                default:
                    throw new Exception("The search algorithm doesn't have a reporting method.");
            }
        }
    }
}

/*
 * Validates the scenario being edited before it is simulated, gathers user-facing error and
 * warning messages, and decides whether a simulation may start or should start on its own.
 * SimulationPreCheck does the full check only when _needssimulationprecheck is set. Otherwise it
 * answers from the ScenarioErrors left by its last full run. A full run checks pricing setup,
 * attribute labels, product labels and levels, search and licensing rules, duplicate or
 * overlapping products and external-effect settings. It then publishes the results as observable
 * collections. CanSimulateScenario gates on that result and uses the _readytoautosimulate flag,
 * which only a full run sets, to launch at most one automatic simulation per successful check.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Prism.Commands;
using Prism.Mvvm;
using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;
using BRASATEC.Analysis.Simulation.Conjoint.Core;
using BRASATEC.Analysis.Simulation.Conjoint.SimulationScenarioHelpers;
using BRASATEC.Data.Conjoint;
using BRASATEC.Data.Conjoint.Attributes.Core.Extensions;
using BRASATEC.Desktop.Licensing.LicenseManager;
using BRASATEC.Desktop.Wpf.Application;
using BRASATEC.Desktop.Wpf.InfragisticsExtensions;
using BRASATEC.Application;
using BRASATEC.Extensions.Core;
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Analysis.Simulation;
using static BRASATEC.Analysis.Simulation.Conjoint.ScenarioOptionExtensions;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    partial class ScenarioViewModel : BindableBase
    {
        #region Private Methods

        /// <summary>
        /// Returns true when the check finds no errors; warnings are shown to the user but never
        /// make the result false.
        /// </summary>
        public bool SimulationPreCheck()
        {
            // When nothing has marked the scenario as needing a check, the answer comes from the
            // previous run's errors, and a null or empty list counts as passing.
            if (!_needssimulationprecheck)
            {
                return ScenarioErrors == null || ScenarioErrors.Count == 0;
            }
            // The flag is cleared before any checking, so later calls reuse this run's outcome
            // until the flag is set again.
            _needssimulationprecheck = false;
            using (var tt = new TraceTimer("Simulation Pre-Check", false))
            {
                UIServices.SetBusyState();
                // Concurrent bags are used because the Parallel.For bodies below add messages from
                // several threads at once; the bags keep no insertion order, so message order in
                // the published lists is not fixed.
                ConcurrentBag<string> errors = new ConcurrentBag<string>();
                ConcurrentBag<string> warnings = new ConcurrentBag<string>();
                // The pricing tables are validated only when the editable or read-only conditional
                // price info has at least one enabled price attribute.
                if (Exercise.ReadOnlyConditionalPriceInfo?.EnabledPriceAttributes?.Any() == true ||
                    Exercise.ConditionalPriceInfo?.EnabledPriceAttributes?.Any() == true)
                {
                    // The conditional pricing view model is built without being shown so its own
                    // validation can judge the tables; any non-blank ErrorText is reduced to one
                    // generic error message.
                    var win = ConditionalPricingViewModel.Create(Exercise, GlobalApplicationProperties.AppSettings.CurrentCulture, isreadonly: false);
                    win.CloseWindowSaveCommand.CanExecute(null); // force the validation
                    if (!string.IsNullOrWhiteSpace(win.ErrorText))
                    {
                        errors.Add($"A conditional pricing table has an error or is incomplete.");
                    }
                }
                // GetPriceAttributes may return null, in which case the default-level-value
                // warning is skipped entirely.
                var pas = Exercise.AttributeInfo.GetPriceAttributes();
                if (pas != null)
                {
                    if (pas.Any(a => a.AreLevelValuesDefaults()))
                    {
                        var names = new List<string>();
                        foreach (var pa in pas)
                        {
                            if (pa.AreLevelValuesDefaults())
                            {
                                var attributeIndex = Exercise.AttributeInfo.GetAttributeIndex(pa.Label);
                                // A price attribute with default level values is not reported if
                                // an enabled conditional price table targets its attribute index,
                                // in either the editable or the read-only price info. Only
                                // attributes matched by neither are named.
                                if (!(Exercise.ConditionalPriceInfo?.Any(t => t.Enabled && t.PriceAttribute == attributeIndex) == true))
                                {
                                    if (!(Exercise.ReadOnlyConditionalPriceInfo?.Any(t => t.Enabled && t.PriceAttribute == attributeIndex) == true))
                                    {
                                        names.Add(pa.Label);
                                    }
                                }
                            }
                        }
                        // All qualifying attribute names are joined into a single warning rather
                        // than one warning per attribute.
                        if (names.Any())
                        {
                            warnings.Add($"The following price attribute(s) have default level values: {string.Join(", ", names)}.  If this is intended, you may ignore this warning, otherwise, update level values to reflect the price amounts shown to respondents.");
                        }
                    }
                }
                // The result holds attribute indexes, which are used below to look up labels; one
                // index gives a singular message and two or more give one combined message.
                var ambiguous = Exercise.AttributeInfo.AttributesWithLabelValueAmbiguity(GlobalApplicationProperties.AppSettings.CurrentCulture);
                if (ambiguous.Count() == 1)
                {
                    var name = Exercise.AttributeInfo[ambiguous.First()].Label;
                    warnings.Add($"The attribute '{name}' has numeric labels that match the level value of a different level. To avoid ambiguity, level values should match the labels.");
                }
                else if (ambiguous.Count() > 1)
                {
                    var names = string.Join(", ", ambiguous.Select(x => Exercise.AttributeInfo[x].Label));
                    warnings.Add($"The following attributes have numeric labels that match the level value of a different level: {names}. To avoid ambiguity, level values should match the labels.");
                }
                // The scenario model is built from the editing rows, and most later checks work on
                // scenario.Options. The label check just below reads the raw Options rows instead.
                var scenario = ToScenario(AttributeInfo, false);
                if (scenario.Options.Length > 0)
                {
                    // Each editing row must carry a non-empty LABEL@INTERNAL value; products are
                    // numbered from 1 by their row position.
                    for (int i = 0; i < Options.Count; ++i)
                    {
                        var dd = Options[i];
                        if (!dd.ContainsKey("LABEL@INTERNAL") || dd["LABEL@INTERNAL"] == null ||
                            string.IsNullOrEmpty(dd["LABEL@INTERNAL"].ToString()))
                        {
                            errors.Add($"Product #{i + 1} does not have a label.");
                        }
                    }
                    try
                    {
                        bool bCheckForExtrapolation =
                            SelectedSimulationMethod == SimulationMethod.RandomizedFirstChoice;
                        Parallel.For(0, scenario.Options.Length, i =>
                        {
                            var option = scenario.Options[i];
                            // Matches the scenario option back to the editing row with the same
                            // label so that messages quote the row number the user sees. With no
                            // match, such as a blank label, it falls back to the option's own
                            // index. For example, an option at index 0 labelled like row index 3
                            // is reported as Product #4.
                            var idx = Options.IndexOf(v => v.ContainsKey("LABEL@INTERNAL")
                                && v["LABEL@INTERNAL"] != null && v["LABEL@INTERNAL"].Equals(option.Label));
                            idx = idx == -1 ? i : idx;
                            ++idx; // natural numbering
                            if (String.IsNullOrEmpty(option.Label))
                            {
                                // A per-product blank-label error is added only while at most two
                                // products have a blank label and at least one filled level. Above
                                // that count, the single summary error after the loop is used
                                // instead.
                                if (scenario.Options.Where(o => String.IsNullOrEmpty(o.Label) && o.Variables.Any(v => !String.IsNullOrEmpty(v))).Count() <= 2)
                                    errors.Add($"Product #{idx} does not have a label.");
                            }
                            // A product fails if it has fewer or more level entries than there are
                            // attributes, or if any entry is empty.
                            if (option.Variables.Length != AttributeInfo.Count
                                || option.Variables.Any(string.IsNullOrEmpty))
                            {
                                errors.Add(
                                    $"Product #{idx} contains an attribute with no level defined. If the attribute is not to include any level, please specify 'N/A'.");
                            }
                            // Extrapolation is checked only for Randomized First Choice. Products
                            // with any searched range are skipped. Attributes whose expression
                            // type is SOLVE and empty entries are also skipped.
                            if (bCheckForExtrapolation)
                            {
                                var ovs = option.ToOptionValues(Exercise, GlobalApplicationProperties.AppSettings.CurrentCulture, true).AsArray();
                                if (!ovs.Any(x => x.IsRange))
                                {
                                    for (int k = 0; k < AttributeInfo.Count; ++k)
                                    {
                                        if (ovs[k].ExpressionType != "SOLVE" && !string.IsNullOrEmpty(option.Variables[k]) && option.IsExtrapolated(k, Exercise, GlobalApplicationProperties.AppSettings.CurrentCulture))
                                        {
                                            errors.Add($"Product #{idx} has an extrapolated value for attribute '{AttributeInfo[k].Label}'.  Extrapolation is not permitted when running {SelectedSimulationMethod.ToDescription()}.");
                                        }
                                    }
                                }
                            }
                        });
                    }
                    catch (AggregateException ex)
                    {
                        if (ex.InnerExceptions != null)
                        {
                            foreach (var iex in ex.InnerExceptions)
                            {
                                errors.Add(iex.Message);
                            }
                        }
                        if (ex.InnerException != null)
                        {
                            errors.Add(ex.InnerException.Message);
                        }
                    }
                    catch (Exception ex)
                    {
                        errors.Add(ex.Message);
                    }
                    // Pairs with the per-product test inside the loop: more than two
                    // blank-labelled products that have any level produce this one summary error.
                    if (scenario.Options.Where(o => String.IsNullOrEmpty(o.Label) && o.Variables.Any(v => !String.IsNullOrEmpty(v))).Count() > 2)
                    {
                        errors.Add(string.Concat("Multiple products have blank labels."));
                    }
                    // Grouping by label and skipping each group's first item yields one entry per
                    // extra use. Labels A, A, A, B give two identical errors for A. Blank labels
                    // are excluded here because they are handled above.
                    foreach (var label in scenario.Options.Select(o => o.Label).GroupBy(s => s).Select(grp => grp.Skip(1)).SelectMany(s => s))
                    {
                        if (!String.IsNullOrEmpty(label))
                        {
                            errors.Add($"There are two or more products with the label '{label}'.");
                        }
                    }
                    if (SelectedSimulationMethod == SimulationMethod.RandomizedFirstChoice)
                    {
                        // This warning can be switched off through the
                        // ShowRFCAttributeCorrelatedErrorWarning setting, which defaults to on
                        // when absent.
                        if (Exercise.AdditionalSettings.GetValueAsType("ShowRFCAttributeCorrelatedErrorWarning", true))
                        {
                            // Special case where every attribute will use correlaged error.
                            if (Settings.RFCSettings.AttributesUsingCorrelatedError == null || Settings.RFCSettings.AttributesUsingCorrelatedError.CompareTo(Enumerable.Range(0, AttributeInfo.Count)))
                            {
                                warnings.Add($"Randomized First Choice is set to apply correlated error for all attributes, which may lead to poor results for price attributes.  Please visit the RFC settings to change which attributes have correlated error applied.");
                            }
                        }
                        // The threshold is one product when the exercise has a none parameter and
                        // two otherwise. Either way, Randomized First Choice would then compare
                        // only two alternatives.
                        if (scenario.Options.Count() <= (Exercise.NoneParameter ? 1 : 2))
                        {
                            warnings.Add($"When simulating just two alternatives (including the none option), Randomized First Choice provides no special benefit.  Use the faster Share of Preference instead.");
                        }
                        // Exactly two attributes with one of them marked as price means the study
                        // is one attribute plus price.
                        if (Exercise.AttributeInfo.Count == 2)
                        {
                            if (AttributeInfo[0].IsPrice || AttributeInfo[1].IsPrice)
                            {
                                warnings.Add($"For studies involving just one attribute and Price, Randomized First Choice provides no special benefit.  Use the faster Share of Preference instead.");
                            }
                        }
                    }
                    try
                    {
                        // Each product's option values are computed once here and reused by the
                        // search, licensing, duplicate and overlap checks. Any exception during
                        // conversion is caught below as a single error.
                        ScenarioOptionValue[][] optionvalues = scenario.Options.Select(s => s.ToOptionValues(Exercise, GlobalApplicationProperties.AppSettings.CurrentCulture, true).ToArray()).ToArray();
                        // All search and licensing checks apply only when some product has a
                        // searched range and the algorithm is not Sensitivity.
                        if (optionvalues.Any(o => o.Any(v => v.IsRange)) && scenario.Settings.SearchSettings.SearchAlgorithm != SearchAlgorithm.Sensitivity)
                        {
                            // The license passes on the listed license sizes. Otherwise, for a
                            // SimulatorArchive project, the client license result must be one of
                            // the listed codes.
                            bool licensingcheck = GlobalApplicationProperties.LicenseManager.GetLicenseSize(LicensingConstants.SimulatorProductID).IsOneOf(new[] { "Advanced", "Academic", "Academic Research" });
                            if (!licensingcheck)
                            {
                                var clientproject = _project as SimulatorArchive;
                                if (clientproject != null)
                                {
                                    licensingcheck = ClientSimulatorLicensingHelpers.VerifyClientLicense(clientproject).IsOneOf(new[] { 4, 2, 3 });
                                }
                            }
                            if (!licensingcheck)
                            {
                                errors.Add("This scenario requires an Advanced license, which is not currently available.");
                            }
                            // Willingness To Pay gets only a performance warning here. Every other
                            // search algorithm gets the static-product, objective and
                            // combination-count checks.
                            if (scenario.Settings.SearchSettings.SearchAlgorithm != SearchAlgorithm.WillingnessToPay)
                            {
                                // Counts products that have no searched range. Zero means every
                                // product is searched, which some simulation methods reject unless
                                // a none option can serve as the static alternative.
                                if (optionvalues.Count(o => o.All(v => !v.IsRange)) == 0)
                                {
                                    if (scenario.Settings.SimulationMethod.RequiresStaticOption(Exercise.NoneParameter && IncludeNoneOption))
                                    {
                                        errors.Add($"{scenario.Settings.SimulationMethod.ToDescription()} requires that there be at least one non-searched product (or a none option) when performing an optimization search.");
                                    }
                                }
                                if (!SelectedSimulationMethod.AllowsPricing() && scenario.Settings.SearchSettings.Objectives.ContainsAny(new[] { ObjectiveFunction.Revenue, ObjectiveFunction.Profit }))
                                {
                                    errors.Add($"{scenario.Settings.SimulationMethod.ToDescription()} does not allow Revenue or Profit as an objective in an optimization search.");
                                }
                                // Exhaustive search is capped at one billion combinations. Above
                                // one million, for example 2,000,000, it only warns. A
                                // non-positive count is reported with the same error as one over
                                // the cap.
                                int maxcombinations = Convert.ToInt32(1E9);
                                if (scenario.Settings.SearchSettings.SearchAlgorithm == SearchAlgorithm.Exhaustive)
                                {
                                    var combinations = CalculateSampleSize(optionvalues);
                                    if (combinations <= 0 || combinations > maxcombinations)
                                    {
                                        errors.Add($"The number of possible combinations is {combinations:N0}.\u00A0 Exhaustive cannot handle more than {maxcombinations:N0} combinations.");
                                    }
                                    else if (combinations > 1E6)
                                    {
                                        warnings.Add($"The number of possible combinations is {combinations:N0}.\u00A0 You might consider using a faster search algorithm than Exhaustive, such as Grid or Genetic.");
                                    }
                                }
                                if (scenario.Settings.SearchSettings.SearchAlgorithm == SearchAlgorithm.Genetic)
                                {
                                    // A Genetic search needs at least as many possible solutions
                                    // as its population size. For example, 50 combinations with a
                                    // population of 100 is an error.
                                    var combinations = CalculateSampleSize(optionvalues);
                                    if (combinations < scenario.Settings.SearchSettings.PopulationSize)
                                    {
                                        errors.Add($"The number of possible solutions is {combinations:N0}, which is less than the Genetic population size ({scenario.Settings.SearchSettings.PopulationSize}).\u00A0 Please switch to the Exhaustive algorithm.");
                                    }
                                }
                            }
                            else
                            {
                                if (SelectedSimulationMethod == SimulationMethod.RandomizedFirstChoice)
                                {
                                    warnings.Add("When estimating Willingness To Pay using Randomized First Choice, you may experience slow performance. Use the faster Share of Preference instead.");
                                }
                            }
                            // The algorithm decides whether objectives are required, and a null
                            // objective array is treated the same as an empty one.
                            if (scenario.Settings.SearchSettings.SearchAlgorithm.RequiresObjective())
                            {
                                if (scenario.Settings.SearchSettings.Objectives == null || scenario.Settings.SearchSettings.Objectives.Length == 0)
                                {
                                    errors.Add("At least one objective must be selected for optimization searches. Please visit the search settings to add objectives.");
                                }
                            }
                        }
                        // This runs whether or not any product has a searched range, because
                        // Willingness to Pay needs a price attribute in any case.
                        if (scenario.Settings.SearchSettings.SearchAlgorithm == SearchAlgorithm.WillingnessToPay)
                        {
                            var pas2 = Exercise.AttributeInfo.Attributes.Where(a => a.IsPrice);
                            if (!pas2.Any())
                            {
                                errors.Add("There must be at least one price attribute to run Willingness to Pay. Set price attributes in the Attribute Info settings window.");
                            }
                        }
                        ConcurrentBag<string> duplicatewarnings = new ConcurrentBag<string>();
                        // Compares every product with each later one. The loop over i stops before
                        // the last index because the last product is covered as k. Each i breaks
                        // at its first identical match, so three identical products yield the
                        // pairs 1–2 and 2–3 only.
                        Parallel.For(0, optionvalues.Length - 1, i =>
                        {
                            for (int k = i + 1; k < optionvalues.Length; ++k)
                            {
                                var bAllsame = optionvalues[i].ContainsAll(() => optionvalues[k], SimulationSearchScenarioHelpers.ScenarioOptionValueEqualityComparer);
                                if (bAllsame)
                                {
                                    duplicatewarnings.Add($"Products #{i + 1} and #{k + 1} appear to be identical.");
                                    break;
                                }
                            }
                        });
                        if (scenario.Settings.SearchSettings.SearchAlgorithm != SearchAlgorithm.WillingnessToPay)
                        {
                            // Tests each pair for overlap attribute by attribute. A fixed value
                            // acts as an interval from that value to itself, and a missing bound
                            // is open-ended. Two products overlap when every attribute's intervals
                            // intersect, both are ranges or both are fixed, and the expression
                            // types match. For example, 10–20 and 15–30 give min 15 and max 20, so
                            // they overlap. Identical products satisfy this too and can be
                            // reported by both loops.
                            Parallel.For(0, optionvalues.Length - 1, i =>
                            {
                                for (int k = i + 1; k < optionvalues.Length; ++k)
                                {
                                    bool bAllsame = true;
                                    for (int j = 0; j < AttributeInfo.Count; ++j)
                                    {
                                        var a = optionvalues[i][j];
                                        var b = optionvalues[k][j];
                                        double min = Math.Max(a.LowerBound ?? a.Value ?? Double.MinValue, b.LowerBound ?? b.Value ?? Double.MinValue);
                                        double max = Math.Min(a.UpperBound ?? a.Value ?? Double.MaxValue, b.UpperBound ?? b.Value ?? Double.MaxValue);
                                        // The exclusive-or treats a range compared with a fixed
                                        // value as non-overlapping, even when the fixed value lies
                                        // inside the range.
                                        if (max < min || a.IsRange ^ b.IsRange || optionvalues[i][j].ExpressionType != optionvalues[k][j].ExpressionType)
                                        {
                                            bAllsame = false;
                                            break;
                                        }
                                    }
                                    if (bAllsame)
                                    {
                                        duplicatewarnings.Add($"Products #{i + 1} and #{k + 1} appear to have overlapping definitions.");
                                        break;
                                    }
                                }
                            });
                        }
                        Trace.WriteLine($@"duplicate product warning count: {duplicatewarnings.Count()}");
                        foreach (var str in duplicatewarnings.OrderBy(s => s))
                        {
                            warnings.Add(str);
                        }
                    }
                    catch (Exception ex)
                    {
                        errors.Add(ex.Message);
                    }
                    // Enabled multistore or product-awareness settings must have data behind them;
                    // each missing set of data is a separate error.
                    if (scenario.Settings.ExternalEffectsSettings.UseMultistore)
                    {
                        if (!scenario.Settings.ExternalEffectsSettings.MultiStoreSettings.HasInfo)
                            errors.Add("This scenario is set to use multistore simulations, however the multistore settings have not been set.  Please visit the multistore settings to configure store probabilities.");
                    }
                    if (scenario.Settings.ExternalEffectsSettings.UseProductAwareness)
                    {
                        if (scenario.Settings.ExternalEffectsSettings.RespondentProductAwareness == null || !scenario.Settings.ExternalEffectsSettings.RespondentProductAwareness.Any())
                            errors.Add("This scenario is set to use product awareness, however there is no awareness information.  Please visit the awareness settings to add awareness information.");
                    }
                }
                else
                {
                    // An empty scenario skips every other product check and is reported only as
                    // this error.
                    errors.Add("No products have been added.");
                }
                // Empty results are published as null rather than empty collections. The derived
                // ShowErrorsAndWarnings and FirstError properties are then notified too, so their
                // bindings refresh.
                ScenarioErrors = errors.Any() ? new System.Collections.ObjectModel.ObservableCollection<string>(errors) : null;
                RaisePropertyChanged(nameof(ScenarioErrors));
                ScenarioWarnings = warnings.Any() ? new System.Collections.ObjectModel.ObservableCollection<string>(warnings) : null;
                RaisePropertyChanged(nameof(ScenarioWarnings));
                RaisePropertyChanged(nameof(ShowErrorsAndWarnings));
                RaisePropertyChanged(nameof(FirstError));
                tt.Finish();
                // Only a full run sets this flag, which CanSimulateScenario reads and clears.
                // Cached answers therefore never trigger another automatic simulation.
                _readytoautosimulate = ScenarioErrors == null || !ScenarioErrors.Any();
                return ScenarioErrors == null || !ScenarioErrors.Any();
            }
        }

        /// <summary>
        /// Decides whether a simulation may run. The suppression and UI checks come first, so while
        /// either blocks, the pending pre-check is not consumed. The method returns true even when
        /// it has just started an automatic run.
        /// </summary>
        private bool CanSimulateScenario(SimulationRunInfo simulationRunInfo)
        {
            if (_suppressprecheck)
            {
                return false;
            }
            if (HasUIProblem)
            {
                return false;
            }
            if (!SimulationPreCheck())
            {
                return false;
            }
            // The flag is cleared before simulating, so one successful pre-check starts at most
            // one automatic run even if this method is queried repeatedly.
            if (_readytoautosimulate)
            {
                _readytoautosimulate = false;
                if (AutoSimulate)
                {
                    // Auto-simulation also needs a selected utility run and must not happen while
                    // a project is loading. SimulateScenarioAsync is called without waiting for
                    // it, so this method returns straight away.
                    if (!String.IsNullOrEmpty(simulationRunInfo?.SelectedUtilityRun) && !RuntimeServices.HasFlag("loadingproject"))
                    {
                        SimulateScenarioAsync(simulationRunInfo);
                    }
                }
            }
            return true;
        }
        #endregion
    }
}

/*
 * Runs a conjoint market simulation for a scenario. Run first checks that the utilities match the
 * merged attribute model. It then converts each option into per-attribute option values and
 * chooses a path: a plain simulation when no cell holds a range, otherwise sensitivity,
 * willingness-to-pay or search, depending on the scenario's search algorithm. SimulationAnalysis
 * and SensitivityAnalysis both check candidates against the design constraints and collect
 * warnings. SensitivityAnalysis moves range cells away from their defaults and adds one
 * sensitivity result per simulated candidate. SearchAnalysis builds a base matrix in which range
 * cells are NaN and passes it, with the range map, to a SearchController. Run turns any exception
 * from these paths into a failed SimulationResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BRASATEC;
using BRASATEC.Data;
using BRASATEC.Data.Conjoint;
using BRASATEC.Application;
using System.Globalization;
using System.Threading.Tasks;

namespace BRASATEC.Analysis.Simulation.Conjoint
{
    public static partial class ScenarioAnalysis
    {
        /// <summary>
        /// Set to one billion. Because it is a public const, its value is copied into any assembly
        /// that references it at that assembly's compile time, so a change only reaches those
        /// callers after they are rebuilt.
        /// </summary>
        public const int MaxExhaustiveSearchCombinations = 1000000000;

        /// <summary>
        /// Simulates the scenario, or runs its sensitivity analysis or search when a cell holds a
        /// range; a search runs at most maxdegreeofparallelism tasks at once (-1 sets no limit).
        /// </summary>
        public static SimulationResult Run(this IConjointScenario scenario, 
            IUtilityDataProvider utilities,
            double exponent,
            IConjointExerciseInfo exercise, 
            ISegmentationProvider segments,
            IRespondentWeightingProvider weighting,
            CultureInfo locale,
            IProgressMeter progress = null,
            IUserInteraction userinteraction = null,
            int maxdegreeofparallelism = -1)
        {
            // Everything below runs inside this try. Any exception, including a cancellation
            // raised by SensitivityAnalysis or an error a simulator reports, comes back as
            // SimulationResult.Fail carrying only the exception's message rather than propagating.
            try
            {
                // The merged model combines the exercise's attribute info with the model carried
                // by the utility provider, and all later constraint and method setup uses it.
                IUtilityAttributeModelProvider utilmodel = utilities as IUtilityAttributeModelProvider;
                IAttributeModel model = AttributeTableExtensions.MergeModels(exercise.AttributeInfo, utilmodel.GetAttributeModel());
                // The utilities must line up one-to-one with the effects-coded parameters of the
                // merged model, counting shared utility bases and the none parameter as the
                // exercise defines them; otherwise utilities could not be mapped onto attribute
                // levels.
                if (utilities.UtilityCount != model.GetCodedParameterCount(VariableCodingMethod.Effects, sharedutilbasetocase: true, nonelevelid: exercise.NoneParameter))
                {
                    throw new Exception("The utility count does not match the attribute table.");
                }

                // An empty scenario is rejected here, before any option values are built or any
                // simulator is created.
                if (scenario.Options.Count() == 0)
                {
                    throw new Exception("The scenario has no defined options or products.");
                }

                // Rows follow the scenario's option order and each row holds that option's values.
                // The analysis methods index this as [option][attribute], and the row position is
                // also the option index reported in the results.
                ScenarioOptionValue[][] optionvalues =
                    scenario.Options.Select(s => s.ToOptionValues(exercise, locale, false).ToArray()).ToArray();

                // A single range cell anywhere in the scenario moves the run off the plain
                // simulation path. Any search algorithm other than Sensitivity or WillingnessToPay
                // falls through to SearchAnalysis.
                if (optionvalues.Any(o => o.Any(v => v.IsRange)))
                {
                    if (scenario.Settings.SearchSettings.SearchAlgorithm == SearchAlgorithm.Sensitivity)
                    {
                        // The pricing info is passed with an as-cast, so it arrives as null when
                        // it does not implement IPricingEvaluator; the analysis methods check for
                        // null before calling Reset.
                        return ScenarioAnalysis.SensitivityAnalysis(scenario, optionvalues, utilities, model, exponent, exercise, exercise.PricingInfo as IPricingEvaluator, segments, weighting, locale, progress);
                    }
                    else if (scenario.Settings.SearchSettings.SearchAlgorithm == SearchAlgorithm.WillingnessToPay)
                    {
                        // Unlike the other paths, this call passes no pricing evaluator and no
                        // user interaction.
                        return ScenarioAnalysis.WillingnessToPayAnalysis(scenario, optionvalues, utilities, model, exponent, exercise, segments, weighting, locale, progress);
                    }
                    else
                    {
                        // Only the search path receives the user interaction and the parallelism
                        // limit.
                        return ScenarioAnalysis.SearchAnalysis(scenario, optionvalues, utilities, model, exponent, exercise, exercise.PricingInfo as IPricingEvaluator, segments, weighting, locale, progress, userinteraction, maxdegreeofparallelism);

                    }
                }
                else
                {
                    return ScenarioAnalysis.SimulationAnalysis(scenario, optionvalues, utilities, model, exponent, exercise, exercise.PricingInfo as IPricingEvaluator, segments, weighting, locale, progress);
                }
            }

            catch (Exception ex)
            {
                // Only the message reaches the caller, so the error text is all that describes the
                // failure.
                return SimulationResult.Fail(ex.Message);
            }
        }

        /// <summary>
        /// Simulates a scenario in which every cell is fixed, once. Before simulating it applies
        /// both prohibition checks, which either fail the run or queue a warning.
        /// </summary>
        private static SimulationResult SimulationAnalysis(IConjointScenario scenario,
            ScenarioOptionValue[][] optionvalues,
            IUtilityDataProvider utilities,
            IAttributeModel model,
            double exponent,
            IConjointExerciseInfo exercise,
            IPricingEvaluator pricingeval,
            ISegmentationProvider segments,
            IRespondentWeightingProvider weighting,
            CultureInfo locale,
            IProgressMeter progress)
        {

            #region CONSTRUCT RESULTS OBJECT
            // The simulation method is built from the scenario's settings and the merged model,
            // and it is passed to whichever simulator runs below.
            ISimulationMethod method = SimulationMethodFactory.Create(scenario.Settings.SimulationMethod, exercise, model, scenario.IncludeNoneOption, scenario.Settings);
            SimulationResult results = SimulationResult.Create("Simulation");
            // The netted share info comes from the scenario and is handed both to the results
            // initializer and to the simulator, so the two work from the same netting definition.
            INettedShareInfo netshareinfo = NettedShareInfoConverter.CreateInfo(scenario);
            results.InitializeScenarioProperties(utilities, exercise, scenario, netshareinfo, locale);

            // The pricing evaluator is reset with the exercise before any simulation output passes
            // through it in SetSimulationResults.
            if (pricingeval != null)
            {
                pricingeval.Reset(exercise);
            }
            
            DesignConstraintsManager designconstraints = DesignConstraintsManager.Create(exercise, model);
            #endregion

            #region CHECK PROHIBITIONS
            // Each cell's nullable Value is unwrapped directly. This path is reached only when no
            // cell is a range, and a cell without a value would throw InvalidOperationException,
            // which Run turns into a failure.
            double[][] options = new double[optionvalues.Length][];

            for (int j = 0; j < optionvalues.Length; j++)
            {
                options[j] = optionvalues[j].Select(v => v.Value.Value).ToArray();
            }

            // Warnings are held here and attached only after a successful simulation, so a run
            // that fails or throws carries none of them.
            List<string> warnings = new List<string>();

            // The two checks are independent. ViolatesAltSpecRules tests the questionnaire design
            // rules, and IsProhibited tests the simulator-setting prohibitions. With
            // ShowErrorForProhibitions left at its default of false, a scenario that breaks both
            // still simulates and gets two warnings.
            if (designconstraints.ViolatesAltSpecRules(options))
            {
                if (exercise.AdditionalSettings.GetValueAsType<bool>("ShowErrorForProhibitions", defaultvalue: false))
                {
                    return SimulationResult.Fail("The scenario cannot be simulated because it contains one or more prohibited combinations from the questionnaire design.");
                }
                else
                {
                    warnings.Add("Warning: This scenario contains one or more prohibited combinations from the questionnaire design.");
                }
            }

            if (designconstraints.IsProhibited(options))
            {
                if (exercise.AdditionalSettings.GetValueAsType<bool>("ShowErrorForProhibitions", defaultvalue: false))
                {
                    return SimulationResult.Fail("The scenario cannot be simulated because it contains one or more prohibited combinations from the simulator settings.");
                }
                else
                {
                    warnings.Add("Warning: This scenario contains one or more prohibited combinations from the simulator settings.");
                }
            }
            #endregion

            #region RUN SIMULATION
            // Individual utilities get segmentation, weighting, individual-result saving and
            // progress reporting; aggregate utilities get none of these. Any other utility type
            // throws, and Run reports it as a failure.
            switch (utilities.UtilityType)
            {
                case UtilityType.Individual:
                    results.SetSimulationResults(Simulator.Simulate(
                        options,
                        utilities: (IIndividualUtilities)utilities,
                        attributes: exercise.AttributeInfo,
                        includenone: scenario.IncludeNoneOption,
                        exponent: exponent,
                        method: method,
                        exercise: exercise,
                        segments: segments,
                        weighting: weighting,
                        saveindividualresults: scenario.Settings.SaveIndividualResults,
                        netshareinfo: netshareinfo,
                        progress: progress),
                        exercise, locale, pricingeval);
                    break;
                case UtilityType.Aggregate:
                    results.SetSimulationResults(Simulator.Simulate(
                        options,
                        utilities: (IAggregateUtilities)utilities,
                        attributes: exercise.AttributeInfo,
                        includenone: scenario.IncludeNoneOption,
                        exponent: exponent,
                        method: method,
                        exercise: exercise,
                        netshareinfo: netshareinfo),
                        exercise, locale, pricingeval);
                    break;

                default:
                    throw new Exception("No simulator exists for this type of utilities.");
            }
            #endregion

            // Warnings are added after the simulation results have been set, and Finish is called
            // last, just before the result is returned.
            results.AddWarnings(warnings);
            results.Finish();
            return results;
        }

        /// <summary>
        /// Starts every range cell at its default, then varies range cells according to the
        /// sensitivity method. Each candidate is simulated, and its output is added to one result
        /// together with the changed cells and any violated constraints.
        /// </summary>
        private static SimulationResult SensitivityAnalysis(IConjointScenario scenario,
            ScenarioOptionValue[][] optionvalues,
            IUtilityDataProvider utilities,
            IAttributeModel model,
            double exponent,
            IConjointExerciseInfo exercise,
            IPricingEvaluator pricingeval,
            ISegmentationProvider segments,
            IRespondentWeightingProvider weighting,
            CultureInfo locale,
            IProgressMeter progress)
        {
            #region PROGRESS METER
            // The visual progress display is turned off and cancelling is turned on. The End call
            // in the finally block always pairs with this Begin.
            if (progress != null)
            {
                progress.EnableVisualProgress(false);
                progress.EnableCancel(true);
                progress.Begin();
            }
            #endregion

            #region CONSTRUCT RESULTS OBJECT
            ISimulationMethod method = SimulationMethodFactory.Create(scenario.Settings.SimulationMethod, exercise, model, scenario.IncludeNoneOption, scenario.Settings);
            SimulationResult results = SimulationResult.Create("Sensitivity");
            INettedShareInfo netshareinfo = NettedShareInfoConverter.CreateInfo(scenario);
            results.InitializeScenarioProperties(utilities, exercise, scenario, netshareinfo, locale);

            // The pricing evaluator is reset once, before any sensitivity result is added, and is
            // then shared by every AddSensitivityResult call.
            if (pricingeval != null)
            {
                pricingeval.Reset(exercise);
            }

            DesignConstraintsManager designconstraints = DesignConstraintsManager.Create(exercise, model);
            #endregion

            // On any exception the partly filled result is disposed and the exception is rethrown
            // to Run. Progress is ended in every case.
            try
            {
                #region PARAMETERS
                // One simulator instance is created here and reused for every candidate scenario
                // in all three methods.
                Simulator sim = Simulator.CreateSimulator(exercise);
                // Maps each range cell, keyed by its option and attribute indices, to its option
                // value. Every sensitivity method draws its candidate values from this map.
                MultikeyDictionary<int, ScenarioOptionValue> dicDynamicFields = new MultikeyDictionary<int, ScenarioOptionValue>(2);

                // Fixed cells keep their value and range cells take their default. For example, a
                // range 10..30 with default 20 at option 1, attribute 2 gives baseoptions[1][2] =
                // 20 and a map entry {1, 2}. One range cell without a default aborts the whole
                // analysis.
                double[][] baseoptions = new double[optionvalues.Length][];
                for (int i = 0; i < scenario.Options.Count; i++)
                {
                    baseoptions[i] = new double[optionvalues[i].Length];
                    for (int j = 0; j < optionvalues[i].Length; j++)
                    {
                        if (optionvalues[i][j].IsRange)
                        {
                            if (optionvalues[i][j].Default.HasValue)
                            {
                                baseoptions[i][j] = optionvalues[i][j].Default.Value;
                                dicDynamicFields[new int[] { i, j }] = optionvalues[i][j];
                            }
                            else
                            {
                                throw new Exception("No default value has been specified for a sensitivity search field.");
                            }
                        }
                        else
                        {
                            baseoptions[i][j] = optionvalues[i][j].Value.Value;
                        }
                    }
                }
                #endregion

                // These flags record whether any candidate was skipped or simulated despite a
                // violation. Each one adds a single warning at the end, however many candidates
                // triggered it.
                bool excluded, includedwithwarning;
                excluded = false;
                includedwithwarning = false;

                #region ANALYSIS
                switch (scenario.Settings.SearchSettings.SensitivityMethod)
                {
                    // Varies one range cell at a time while every other cell stays at its base
                    // value. The copy is made once per field, and each value overwrites the same
                    // cell, so the next field starts again from the untouched base.
                    case SensitivityMethod.Sequential:
                        foreach (int[] field in dicDynamicFields.Keys)
                        {
                            int option = field[0];
                            int attribute = field[1];
                            ScenarioOptionValue choice = dicDynamicFields[field];
                            double[][] options = baseoptions.Copy();

                            foreach (double value in choice.Values)
                            {
                                // Cancellation is checked before each candidate. The thrown
                                // OperationCanceledException disposes the results and reaches Run
                                // as a failure.
                                if (progress != null && progress.CheckForCancel())
                                {
                                    throw new OperationCanceledException("The simulation was canceled.");
                                }
                                options[option][attribute] = value;
                                // Collects the indices returned by both constraint checks for this
                                // candidate. The same list is stored with the candidate's result
                                // when the candidate is simulated.
                                List<int> violated = new List<int>();

                                violated.AddRange(designconstraints.AnyProhibited(options));
                                violated.AddRange(designconstraints.FindAltSpecViolators(options));

                                // If ExcludeProhibitionsFromSearch is set, a violating candidate
                                // is skipped; otherwise it is simulated and later flagged with a
                                // warning.
                                if (violated.Count() > 0)
                                {
                                    if (designconstraints.ExcludeProhibitionsFromSearch)
                                    {
                                        excluded = true;
                                        continue;
                                    }
                                    else
                                    {
                                        includedwithwarning = true;
                                    }
                                }

                                switch (utilities.UtilityType)
                                {
                                    case UtilityType.Individual:

                                        // Per-respondent output is not saved and no progress meter
                                        // is passed, so the outer meter alone tracks the run. A
                                        // fresh netted share info is built for each call.
                                        using (SimulatorOutput result = sim.Simulate(options, (IIndividualUtilities)utilities, exercise.AttributeInfo, scenario.IncludeNoneOption, exponent, method, segments, weighting, false, NettedShareInfoConverter.CreateInfo(scenario), null))
                                        {
                                            if (!result.Success)
                                            {
                                                throw new Exception(result.ErrorMessage);
                                            }

                                            // The tuple list records only the cell varied in this
                                            // pass, for example (option 1, attribute 2, value 30),
                                            // so each result shows which change produced it.
                                            OptionVariableValueTupleList additionaldata =
                                                new OptionVariableValueTupleList();

                                            additionaldata.AddOrReplace(option, attribute, value);

                                            results.AddSensitivityResult(result, exercise, additionaldata, violated, locale, pricingeval);
                                        }

                                        break;

                                    case UtilityType.Aggregate:

                                        // Aggregate utilities are simulated without segments,
                                        // weighting or progress, as in the plain simulation path.
                                        using (SimulatorOutput result = sim.Simulate(options, (IAggregateUtilities)utilities, exercise.AttributeInfo, scenario.IncludeNoneOption, exponent, method, NettedShareInfoConverter.CreateInfo(scenario)))
                                        {
                                            if (!result.Success)
                                            {
                                                throw new Exception(result.ErrorMessage);
                                            }

                                            OptionVariableValueTupleList additionaldata =
                                             new OptionVariableValueTupleList();

                                            additionaldata.AddOrReplace(option, attribute, value);

                                            results.AddSensitivityResult(result, exercise, additionaldata, violated, locale, pricingeval);
                                        }

                                        break;
                                    default:
                                        throw new Exception("No simulator exists for this type of utilities");
                                }
                            }
                        }
                        break;

                    // Works one attribute column at a time and sets every option that has a range
                    // in that column to the same value together. Other columns stay at their base
                    // values.
                    case SensitivityMethod.Parallel:

                        int j = 0;

                        while (j < baseoptions.ColumnCount())
                        {
                            // Finds the options, in ascending order, that have a range in column
                            // j. If none do, both arrays are empty and the column produces no
                            // candidates.
                            int[] prodindices = dicDynamicFields.Keys.Where(k => k[1] == j).Select(k => k[0]).OrderBy(o => o).ToArray();
                            ScenarioOptionValue[] values = dicDynamicFields.Keys.Where(k => k[1] == j).Select(k => dicDynamicFields[k]).ToArray();
                            List<double> valuelist = new List<double>();

                            foreach (ScenarioOptionValue value in values)
                            {
                                valuelist.AddRange(value.Values);
                            }

                            // The candidate values are the sorted, distinct union of those ranges.
                            // For example, ranges {1,2,3} at option 0 and {2,4} at option 2 give
                            // 1, 2, 3 and 4, and each value is written to both options.
                            valuelist = valuelist.Distinct().OrderBy(d => d).ToList();

                            // Copied once per column. Each value overwrites the same cells, so
                            // earlier values do not leak into later candidates.
                            double[][] options = baseoptions.Copy();

                            foreach (double value in valuelist)
                            {
                                if (progress != null && progress.CheckForCancel())
                                {
                                    throw new OperationCanceledException("The simulation was canceled.");
                                }

                                foreach (int i in prodindices)
                                {
                                    options[i][j] = value;
                                }

                                List<int> violated = new List<int>();

                                violated.AddRange(designconstraints.AnyProhibited(options));
                                violated.AddRange(designconstraints.FindAltSpecViolators(options));

                                if (violated.Count() > 0)
                                {
                                    if (designconstraints.ExcludeProhibitionsFromSearch)
                                    {
                                        excluded = true;
                                        continue;
                                    }
                                    else
                                    {
                                        includedwithwarning = true;
                                    }
                                }

                                switch (utilities.UtilityType)
                                {
                                    case UtilityType.Individual:

                                        using (SimulatorOutput result = sim.Simulate(options, (IIndividualUtilities)utilities, exercise.AttributeInfo, scenario.IncludeNoneOption, exponent, method, segments, weighting, false, NettedShareInfoConverter.CreateInfo(scenario), null))
                                        {
                                            if (!result.Success)
                                            {
                                                throw new Exception(result.ErrorMessage);
                                            }

                                            OptionVariableValueTupleList additionaldata =
                                           new OptionVariableValueTupleList();

                                            // Every option changed in this column is recorded with
                                            // the shared value.
                                            foreach (int i in prodindices)
                                            {
                                                additionaldata.AddOrReplace(i, j, value);
                                            }

                                            results.AddSensitivityResult(result, exercise, additionaldata, violated, locale, pricingeval);
                                        }

                                        break;

                                    case UtilityType.Aggregate:

                                        using (SimulatorOutput result = sim.Simulate(options, (IAggregateUtilities)utilities, exercise.AttributeInfo, scenario.IncludeNoneOption, exponent, method, NettedShareInfoConverter.CreateInfo(scenario)))
                                        {
                                            if (!result.Success)
                                            {
                                                throw new Exception(result.ErrorMessage);
                                            }

                                            OptionVariableValueTupleList additionaldata =
                                           new OptionVariableValueTupleList();

                                            foreach (int i in prodindices)
                                            {
                                                additionaldata.AddOrReplace(i, j, value);
                                            }

                                            results.AddSensitivityResult(result, exercise, additionaldata, violated, locale, pricingeval);

                                        }

                                        break;

                                    default:

                                        throw new Exception("No simulator exists for this type of utilities");

                                }
                            }

                            j++;
                        }
                        break;

                    // Counts the distinct options and distinct attributes among the range cells to
                    // choose between the two exhaustive layouts.
                    case SensitivityMethod.Exhaustive:
                        int productcount = dicDynamicFields.Keys.Select(x => x[0]).Distinct().Count();
                        int variablecount = dicDynamicFields.Keys.Select(x => x[1]).Distinct().Count();

                        // The single-product case is tested first, so a lone range cell also goes
                        // down this branch.
                        if (productcount == 1) //one product many variables, all combinations of 1 product;
                        {
                            int option = dicDynamicFields.Keys.Select(x => x[0]).Distinct().Single();

                            int[] variables = dicDynamicFields.Keys.Select(x => x[1]).Distinct().OrderBy(i => i).ToArray();

                            // Builds one value list per column: a range column gets its full range
                            // and a fixed column gets its base value. For example, {1,2} in column
                            // 0, a fixed column 1 and {5,6,7} in column 2 give 2 × 1 × 3 = 6
                            // points.
                            double[][] searchpoints = new double[baseoptions.ColumnCount()][];

                            for (int column = 0; column < baseoptions.ColumnCount(); column++)
                            {
                                if (variables.Contains(column))
                                {
                                    searchpoints[column] = dicDynamicFields[new int[] { option, column }].Values.ToArray();
                                }
                                else
                                {
                                    searchpoints[column] = new double[] { baseoptions[option][column] };
                                }
                            }

                            foreach (double[] point in CombinationEnumerator<double>.Create(searchpoints).GetCombinations())
                            {
                                if (progress != null && progress.CheckForCancel())
                                {
                                    throw new OperationCanceledException("The simulation was canceled.");
                                }

                                double[][] options = baseoptions.Copy();
                                // Replaces the whole row of the varied option with the point, so
                                // every column, fixed or ranged, comes from the enumerated
                                // combination.
                                options[option] = point;
                                // Keeps only the entries at range columns, in ascending column
                                // order, so index i lines up with variables[i] when the tuples are
                                // recorded.
                                double[] dynamicvariables = point.Where((x, i) => variables.Contains(i)).ToArray();

                                List<int> violated = new List<int>();

                                violated.AddRange(designconstraints.AnyProhibited(options));
                                violated.AddRange(designconstraints.FindAltSpecViolators(options));

                                if (violated.Count() > 0)
                                {
                                    if (designconstraints.ExcludeProhibitionsFromSearch)
                                    {
                                        excluded = true;
                                        continue;
                                    }
                                    else
                                    {
                                        includedwithwarning = true;
                                    }
                                }

                                switch (utilities.UtilityType)
                                {
                                    case UtilityType.Individual:
                                        using (SimulatorOutput result = sim.Simulate(options, (IIndividualUtilities)utilities, exercise.AttributeInfo, scenario.IncludeNoneOption, exponent, method, segments, weighting, false, NettedShareInfoConverter.CreateInfo(scenario), null))
                                        {
                                            if (!result.Success)
                                            {
                                                throw new Exception(result.ErrorMessage);
                                            }

                                            OptionVariableValueTupleList additionaldata =
                                            new OptionVariableValueTupleList();

                                            for (int i = 0; i < variables.Length; i++)
                                            {
                                                additionaldata.AddOrReplace(option, variables[i], dynamicvariables[i]);
                                            }

                                            results.AddSensitivityResult(result, exercise, additionaldata, violated, locale, pricingeval);
                                        }
                                        break;

                                    case UtilityType.Aggregate:

                                        using (SimulatorOutput result = sim.Simulate(options, (IAggregateUtilities)utilities, exercise.AttributeInfo, scenario.IncludeNoneOption, exponent, method, NettedShareInfoConverter.CreateInfo(scenario)))
                                        {
                                            if (!result.Success)
                                            {
                                                throw new Exception(result.ErrorMessage);
                                            }

                                            OptionVariableValueTupleList additionaldata =
                                            new OptionVariableValueTupleList();

                                            for (int i = 0; i < variables.Length; i++)
                                            {
                                                additionaldata.AddOrReplace(option, variables[i], dynamicvariables[i]);
                                            }

                                            results.AddSensitivityResult(result, exercise, additionaldata, violated, locale, pricingeval);
                                        }

                                        break;

                                    default:

                                        throw new Exception("No simulator exists for this type of utilities");

                                }
                            }
                        }
                        else if (variablecount == 1) //one variable, many products
                        {
                            // Here options holds the ascending indices of the options that have a
                            // range in the single varied attribute; it is not a matrix.
                            int[] options = dicDynamicFields.Keys.Select(x => x[0]).Distinct().OrderBy(i => i).ToArray();
                            int variable = dicDynamicFields.Keys.Select(x => x[1]).Distinct().Single();

                            // One value list per option row: options with a range get their range
                            // and the others keep their base value. For example, with three
                            // options and ranges of size 2 and 3 at options 0 and 2, there are 6
                            // points.
                            double[][] searchpoints = new double[baseoptions.RowCount()][];

                            for (int i = 0; i < baseoptions.RowCount(); i++)
                            {
                                if (options.Contains(i))
                                {
                                    searchpoints[i] = dicDynamicFields[new int[] { i, variable }].Values.ToArray();
                                }
                                else
                                {
                                    searchpoints[i] = new double[] { baseoptions[i][variable] };
                                }
                            }

                            foreach (double[] point in CombinationEnumerator<double>.Create(searchpoints).GetCombinations())
                            {
                                if (progress != null && progress.CheckForCancel())
                                {
                                    throw new OperationCanceledException("The simulation was canceled.");
                                }

                                double[][] testoptions = baseoptions.Copy();
                                // Writes point[i] into the varied column of every row. Rows
                                // without a range receive their own base value back.
                                for (int i = 0; i < baseoptions.RowCount(); i++)
                                {
                                    testoptions[i][variable] = point[i];
                                }

                                // Keeps the values of the ranged options in ascending option
                                // order, so that they line up with options[i] when the tuples are
                                // recorded.
                                double[] dynamicvariables = point.Where((x, i) => options.Contains(i)).ToArray();

                                List<int> violated = designconstraints.AnyProhibited(testoptions).ToList();
                                violated.AddRange(designconstraints.AnyProhibited(testoptions));
                                violated.AddRange(designconstraints.FindAltSpecViolators(testoptions));

                                if (violated.Count() > 0)
                                {
                                    if (designconstraints.ExcludeProhibitionsFromSearch)
                                    {
                                        excluded = true;
                                        continue;
                                    }
                                    else
                                    {
                                        includedwithwarning = true;
                                    }
                                }

                                switch (utilities.UtilityType)
                                {
                                    case UtilityType.Individual:
                                        using (SimulatorOutput result = sim.Simulate(testoptions, (IIndividualUtilities)utilities, exercise.AttributeInfo, scenario.IncludeNoneOption, exponent, method, segments, weighting, false, NettedShareInfoConverter.CreateInfo(scenario), null))
                                        {
                                            if (!result.Success)
                                            {
                                                throw new Exception(result.ErrorMessage);
                                            }

                                            OptionVariableValueTupleList additionaldata =
                                            new OptionVariableValueTupleList();

                                            for (int i = 0; i < options.Length; i++)
                                            {
                                                additionaldata.AddOrReplace(options[i], variable, dynamicvariables[i]);
                                            }

                                            results.AddSensitivityResult(result, exercise, additionaldata, violated, locale, pricingeval);
                                        }
                                        break;

                                    case UtilityType.Aggregate:

                                        using (SimulatorOutput result = sim.Simulate(testoptions, (IAggregateUtilities)utilities, exercise.AttributeInfo, scenario.IncludeNoneOption, exponent, method, NettedShareInfoConverter.CreateInfo(scenario)))
                                        {
                                            if (!result.Success)
                                            {
                                                throw new Exception(result.ErrorMessage);
                                            }

                                            OptionVariableValueTupleList additionaldata =
                                            new OptionVariableValueTupleList();

                                            for (int i = 0; i < options.Length; i++)
                                            {
                                                additionaldata.AddOrReplace(options[i], variable, dynamicvariables[i]);
                                            }

                                            results.AddSensitivityResult(result, exercise, additionaldata, violated, locale, pricingeval);
                                        }

                                        break;

                                    default:

                                        throw new Exception("No simulator exists for this type of utilities");

                                }
                            }
                        }
                        else
                        {
                            // Reached when the range cells span more than one option and more than
                            // one attribute.
                            throw new Exception("Exhaustive sensitivity can only operate a single product (with multiple attributes or a single attribute (with multiple products).");
                        }

                        break;
                }

                // Each warning is added once after all candidates have been processed.
                if (includedwithwarning)
                {
                    results.AddWarnings(new[] { "Warning: The results contain combinations with one or more prohibitions." });
                }

                if (excluded)
                {
                    results.AddWarnings(new[] { "Warning: Some results contained prohibited combinations and have been automatically filtered out." });
                }

                #endregion

                // If every candidate was excluded as prohibited, or no cell produced a candidate,
                // nothing was added and the analysis fails instead of returning an empty result.
                if (results.SensitivityResultCount == 0)
                {
                    throw new Exception("There were no sensitivity results.  This may be the result of every result having a prohibited combination.  Please check the scenario and prohibitions.");
                }

                results.Finish();

                return results;
            }
            catch
            {
                // Disposes the partly built result before rethrowing; the caller then gets only a
                // failed result, built from the exception message.
                if (results != null)
                {
                    results.Dispose();
                }
                throw;
            }
            finally
            {
                // End runs after success, failure or cancellation, matching the Begin call made at
                // the start.
                if (progress != null)
                {
                    progress.End();
                }
            }
        }

        /// <summary>
        /// Splits the scenario into fixed cells and range cells and delegates the search itself to
        /// a SearchController built from these inputs.
        /// </summary>
        private static SimulationResult SearchAnalysis(IConjointScenario scenario,
           ScenarioOptionValue[][] optionvalues,
           IUtilityDataProvider utilities,
           IAttributeModel model,
           double exponent,
           IConjointExerciseInfo exercise,
           IPricingEvaluator pricingevaluator,
           ISegmentationProvider segments,
           IRespondentWeightingProvider weighting,
           CultureInfo locale,
           IProgressMeter progress,
           IUserInteraction userinteraction,
           int maxdegreeofparallelism)
        {
            Simulator sim = Simulator.CreateSimulator(exercise);

            MultikeyDictionary<int, ScenarioOptionValue> dicDynamicFields = new MultikeyDictionary<int, ScenarioOptionValue>(2);
            // The matrix is sized from the row and column counts of the option values and filled
            // with NaN.
            double[][] baseoptions = CollectionExtensions.AllocateMatrix<double>(optionvalues.RowCount(), optionvalues.ColumnCount());
            // Range cells stay NaN because, unlike in sensitivity analysis, no default is written
            // into them. Only fixed cells get a number in the loop below.
            CollectionExtensions.Initialize<double>(baseoptions, double.NaN);

            for (int i = 0; i < optionvalues.RowCount(); i++)
            {
                for (int j = 0; j < optionvalues.ColumnCount(); j++)
                {
                    if (optionvalues[i][j].IsRange)
                    {
                        // This uses the two-index form of the indexer, while SensitivityAnalysis
                        // keys the same dictionary type with an int array.
                        dicDynamicFields[i, j] = optionvalues[i][j];
                    }
                    else
                    {
                        baseoptions[i][j] = optionvalues[i][j].Value.Value;
                    }
                }
            }

            // The utilities are passed with an as-cast to IIndividualUtilities, so a provider that
            // does not implement that interface arrives as null.
            SearchController search = SearchController.Create(sim,
                scenario,
                utilities as IIndividualUtilities,
                model,
                scenario.IncludeNoneOption,
                exercise,
                pricingevaluator,
                exponent,
                segments,
                weighting,
                baseoptions,
                dicDynamicFields,
                NettedShareInfoConverter.CreateInfo(scenario),
                locale,
                progress,
                userinteraction,
                maxdegreeofparallelism);

            // Whatever the controller returns or throws goes straight back to Run, which converts
            // exceptions into a failed result.
            return search.Run();
        }

        private partial class SearchController
        {
            private Simulator sim;
            private IConjointScenario scenario;
            private ConjointScenarioSettings settings;
            private IIndividualUtilities utilities;
            private BRASATEC.Data.Conjoint.IAttributeModel model;
            /// <summary>
            /// Starts as true when the controller is constructed.
            /// </summary>
            private bool includenone = true;
            /// <summary>
            /// Starts at 1 when the controller is constructed.
            /// </summary>
            private double exponent = 1;
            private IConjointExerciseInfo exercise;
            private IPricingEvaluator pricingevaluator;
            private ScenarioAnalysis.DesignConstraintsManager designconstraints;
            private ISegmentationProvider segments;
            private IRespondentWeightingProvider weighting;
            /// <summary>
            /// Starts as the invariant culture when the controller is constructed.
            /// </summary>
            private CultureInfo locale = CultureInfo.InvariantCulture;
            private INettedShareInfo netshareinfo;
            private IProgressMeter progress;
            /// <summary>
            /// For ParallelOptions, a MaxDegreeOfParallelism of -1 means no limit, the same
            /// convention as the maxdegreeofparallelism parameter of Run.
            /// </summary>
            private ParallelOptions paralleloptions;
            private double[][] baseoptions;
            private MultikeyDictionary<int, ScenarioOptionValue> dynamicfields;
            private int[] dynamicproducts;
            private int[] scoredproducts;

            /// <summary>
            /// These four dictionaries are keyed by objective function and start empty.
            /// </summary>
            private Dictionary<ObjectiveFunction, double> perunitminimums = new Dictionary<ObjectiveFunction, double>();
            private Dictionary<ObjectiveFunction, double> perunitmaximums = new Dictionary<ObjectiveFunction, double>();
            private Dictionary<ObjectiveFunction, double> totalminimums = new Dictionary<ObjectiveFunction, double>();
            private Dictionary<ObjectiveFunction, double> totalmaximums = new Dictionary<ObjectiveFunction, double>();
            private SearchEngineSettings.ObjectiveLimit[] perunitlimits;
            private SearchEngineSettings.ObjectiveLimit[] totallimits;
            private int[] priceattributes;
            private bool haspricetables;
            private int[] continuousattributes;

            private AlternativeSpecificModifierHandler AlternativeSpecificModifier;
            private ValidationPreSimCheckHandler ValidationPreSimCheck;
            private ValidationPostSimCheckHandler ValidationPostSimCheck;
            private TargetedValidationPreSimCheckHandler TargetedValidationPreSimCheck;
            private TargetedValidationPostSimCheckHandler TargetedValidationPostSimCheck;
            private ScoringHandler ToScore;
            private TargetedScoringHandler TargetedToScore;

            /// <summary>
            /// The private constructor means instances come only from inside the class, for example
            /// through the static Create that SearchAnalysis calls.
            /// </summary>
            private SearchController()
            { }
        }
    }
}

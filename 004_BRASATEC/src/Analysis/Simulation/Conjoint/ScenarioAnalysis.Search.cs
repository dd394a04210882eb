/*
 * Builds and runs the optimizing search over a conjoint scenario's dynamic options. A static
 * factory turns the scenario's search settings into parsed limits, index lists and chosen scoring
 * and validation delegates, and Run dispatches to an exhaustive, grid (hill-climbing) or genetic
 * search. All three searches treat each candidate with the same steps: build an option set from
 * level indices, run the pre-simulation check, apply the alternative-specific modifier, evaluate,
 * run the post-simulation check, then score. Each search builds its own SimulationResult, reports
 * progress and cancellation through the optional meter, and turns exceptions into a failed result.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Globalization;
using BRASATEC.Analysis;
using BRASATEC.Analysis.Simulation;
using BRASATEC.Application;
using BRASATEC.Data;
using BRASATEC.Data.Conjoint;

namespace BRASATEC.Analysis.Simulation.Conjoint
{
    public static partial class ScenarioAnalysis
    {
        private partial class SearchController
        {
            /// <summary>
            /// Create fills the fields the search methods read, so a controller must come from here
            /// before Run is called. Limit strings are parsed with the given locale, and a limit
            /// that is not a number throws here rather than partway through a search.
            /// </summary>
            public static SearchController Create(Simulator sim, IConjointScenario scenario, IIndividualUtilities utilities,
                                                  IAttributeModel model, bool includenone, IConjointExerciseInfo exercise,
                                                  IPricingEvaluator pricingevaluator, double exponent,
                                                  ISegmentationProvider segments, IRespondentWeightingProvider weighting,
                                                  double[][] baseoptions, MultikeyDictionary<int, ScenarioOptionValue> dynamicfields,
                                                  INettedShareInfo netshareinfo, CultureInfo locale, IProgressMeter progress, IUserInteraction userinteraction,
                                                  int maxdegreeofparallelism)
            {
                // As in Simulator.Simulate, a run without segments has the whole sample as its one
                // segment.
                var controller = new SearchController() { sim = sim, scenario = scenario, settings = scenario.Settings, utilities = utilities,
                                                          model = model, includenone = includenone, exercise = exercise,
                                                          pricingevaluator = pricingevaluator, exponent = exponent,
                                                          segments = segments ?? new SingleSegmentProvider(), weighting = weighting, netshareinfo = netshareinfo, locale = locale,
                                                          progress = progress, baseoptions = baseoptions, dynamicfields = dynamicfields,
                                                          paralleloptions = new ParallelOptions { MaxDegreeOfParallelism = maxdegreeofparallelism } };
                // The constraints must exist before the validation below, which picks the modifier
                // according to whether they hold alternative-specific rules.
                controller.designconstraints = DesignConstraintsManager.Create(exercise, model);

                /********************/
                /**** Validation ****/
                /********************/
                if (controller.designconstraints.HasAlternativeSpecificRules)
                {
                    // With alternative-specific rules present, each candidate option set is passed
                    // by reference to the modifier, which may change it and returns false to drop
                    // the candidate.
                    controller.AlternativeSpecificModifier = controller.AlternativeSpecificModifierImpl;
                }
                else
                {
                    // Without such rules the modifier leaves the option set untouched and accepts
                    // every candidate, so the search loops need no separate branch for this case.
                    controller.AlternativeSpecificModifier = (ref double[][] x) => { return true; };
                }

                // The first key of each dynamic field is an option index; the distinct indices,
                // sorted ascending, are the options the search can change. For example, keys
                // (2,0), (0,1) and (2,3) give [0, 2].
                controller.dynamicproducts = controller.dynamicfields.Keys.Select(k => k[0]).Distinct().OrderBy(x => x).ToArray();
                // Static options named in the settings are scored alongside the dynamic ones even
                // though the search never changes them.
                if (controller.settings.SearchSettings.IncludedStaticOptions != null && controller.settings.SearchSettings.IncludedStaticOptions.Count() > 0)
                {
                    var prods = controller.dynamicproducts.ToList();
                    foreach (var label in controller.settings.SearchSettings.IncludedStaticOptions)
                    {
                        // Options are matched by label; a label with no matching option gives -1
                        // and is skipped without error.
                        var index = controller.scenario.Options.IndexOf(o => o.Label == label);
                        if (index != -1)
                        {
                            prods.Add(index);
                        }
                    }
                    // Distinct keeps an option that is both dynamic and listed as static from
                    // being scored twice, and sorting keeps the ascending order. Example: dynamic
                    // [0, 2] plus a static label found at index 1 gives [0, 1, 2].
                    controller.scoredproducts = prods.Distinct().OrderBy(x => x).ToArray();
                }
                else
                {
                    // With no static options listed, both fields refer to the same array.
                    controller.scoredproducts = controller.dynamicproducts;
                }

                // Only limits with at least one bound filled in are kept; a limit with both bounds
                // blank has no effect on the search.
                controller.perunitlimits = controller.settings.SearchSettings.ObjectiveLimits.Where(o => o.PerUnit
                                                                                                         && (!string.IsNullOrWhiteSpace(o.Minimum)
                                                                                                             || !string.IsNullOrWhiteSpace(o.Maximum))).ToArray();
                foreach (var limit in controller.perunitlimits)
                {
                    if (!string.IsNullOrWhiteSpace(limit.Minimum))
                    {
                        controller.perunitminimums[limit.Objective] = limit.Minimum.ToDoubleOrError(controller.locale, "The minimum value could not be converted to a number.");
                    }
                    if (!string.IsNullOrWhiteSpace(limit.Maximum))
                    {
                        controller.perunitmaximums[limit.Objective] = limit.Maximum.ToDoubleOrError(controller.locale, "The maximum value could not be converted to a number.");
                    }
                }

                // Total limits are gathered the same way as the per-unit ones above, into their
                // own minimum and maximum maps.
                controller.totallimits= controller.settings.SearchSettings.ObjectiveLimits.Where(o => !o.PerUnit 
                                                                                                      && (!string.IsNullOrWhiteSpace(o.Minimum) 
                                                                                                          || !string.IsNullOrWhiteSpace(o.Maximum))).ToArray();
                foreach(var limit in controller.totallimits)
                {
                    if (!string.IsNullOrWhiteSpace(limit.Minimum))
                    {
                        controller.totalminimums[limit.Objective] = limit.Minimum.ToDoubleOrError(controller.locale, "The minimum value could not be converted to a number.");
                    }
                    if (!string.IsNullOrWhiteSpace(limit.Maximum))
                    {
                        controller.totalmaximums[limit.Objective] = limit.Maximum.ToDoubleOrError(controller.locale, "The maximum value could not be converted to a number.");
                    }
                }
                // Collects the indices of the attributes the exercise marks as price, in ascending
                // order.
                var pa = new List<int>();
                for (var c = 0; c < controller.exercise.AttributeInfo.AttributeCount; c++)
                {
                    if (controller.exercise.AttributeInfo.GetAttributeIsPrice(c))
                    {
                        pa.Add(c);
                    }
                }
                controller.priceattributes = pa.ToArray();

                // Without a pricing evaluator haspricetables keeps its default value.
                if (controller.pricingevaluator != null)
                {
                    controller.haspricetables = controller.pricingevaluator.HasIncrementalPricingTables;
                }

                // Only a run whose sole objective is share uses the share-only score; any other
                // objective, or more than one, is scored through the pricing path. The targeted
                // variants get the same methods.
                if (controller.settings.SearchSettings.Objectives.Count() == 1 && controller.settings.SearchSettings.Objectives.Single() == ObjectiveFunction.Share)
                {
                    controller.ToScore = controller.SimpleShareScore;
                    controller.TargetedToScore = controller.SimpleShareScore;
                }
                else
                {
                    controller.ToScore = controller.PricingScore;
                    controller.TargetedToScore = controller.PricingScore;
                }

                // Without a pricing evaluator the no-pricing pre-check is used; the targeted form
                // takes a second argument, which this wrapper ignores so both branches assign the
                // same delegate shape.
                if(controller.pricingevaluator == null)
                {
                    controller.ValidationPreSimCheck = controller.ValidationPreCheckNoPricing;
                    controller.TargetedValidationPreSimCheck = (x,d) => { return controller.ValidationPreCheckNoPricing(x); };
                }
                else
                {
                    controller.ValidationPreSimCheck = controller.ValidationPreCheckFull;
                    controller.TargetedValidationPreSimCheck = controller.ValidationPreCheckFull;
                }
                // The post-simulation check is the same whether or not a pricing evaluator is
                // present.
                controller.ValidationPostSimCheck = controller.ValidationPostCheckPricing;
                controller.TargetedValidationPostSimCheck = controller.ValidationPostCheckPricing;

                // Model attributes of continuous integer or continuous real type are recorded by
                // index.
                var continuousattrs = new List<int>();
                for (var y = 0; y < controller.model.AttributeCount; y++)
                {
                    if (controller.model.GetAttributeVariableType(y).IsOneOf(VariableDataType.ContinuousInteger, VariableDataType.ContinuousReal))
                    {
                        continuousattrs.Add(y);
                    }
                }
                controller.continuousattributes = continuousattrs.ToArray();
                
                return controller;
            }

            /// <summary>
            /// Genetic search with one objective goes to the single-objective variant and with
            /// several to the multiple-objective one. Any exception, including the one for an
            /// unknown algorithm, comes back as a failed result carrying its message, so callers
            /// check the result instead of catching.
            /// </summary>
            public SimulationResult Run()
            {
                try
                {
                    switch (settings.SearchSettings.SearchAlgorithm)
                    {
                        case SearchAlgorithm.Exhaustive:
                            return this.ExhaustiveSearch();
                        case SearchAlgorithm.Grid:
                            return this.GridSearch();
                        case SearchAlgorithm.Genetic:
                            if (this.settings.SearchSettings.Objectives.Count() == 1)
                            {
                                return this.GeneticSearchSingleObjective();
                            }
                            else
                            {
                                return this.GeneticSearchMultipleObjective();
                            }
                        default:
                            throw new Exception("Unknown search algorithm");
                    }
                }
                catch (Exception e)
                {
                    return SimulationResult.Fail(e.Message);
                }
            }

            private SimulationResult ExhaustiveSearch()
            {
                // The start time feeds the elapsed and remaining-time estimates in the progress
                // text.
                var dt_start = DateTime.Now;
                var output = SimulationResult.Create("Search");
                var nettedshareinfo = NettedShareInfoConverter.CreateInfo(this.scenario);
                output.InitializeScenarioProperties(this.utilities, this.exercise, this.scenario, nettedshareinfo, this.locale);
                // The evaluator, when present, is reset with the exercise before any candidate is
                // evaluated.
                this.pricingevaluator?.Reset(this.exercise);

                try
                {
                    // Each entry of count_dims is the number of levels of one search variable, and
                    // the total is their product: counts {3, 4, 5} give 60 combinations.
                    var count_dims = GetVariableCounts();
                    var combinations_total = CombinationEnumerator<int>.GetTotalCombinations(count_dims);
                    // The total comes back as a double, so an overflowing product shows up as
                    // infinity; the cap of one billion also keeps the count below int.MaxValue for
                    // the Convert.ToInt32 below.
                    if (double.IsPositiveInfinity(combinations_total) || combinations_total > 1000000000)
                    {
                        throw new Exception($"The number of possible combinations exceeds {MaxExhaustiveSearchCombinations:N0}.  Another search method is suggested.");
                    }
                    output.InitializeSearchResults(Convert.ToInt32(combinations_total), this.segments.SegmentLabels);
                    // All combinations are materialized up front so the parallel loop can index
                    // them by position; on large spaces this list is where memory can run out,
                    // which the OutOfMemoryException handler below reports.
                    var combinations = CombinationEnumerator<int>.Create(count_dims).GetCombinations().ToList();

                    if (this.progress != null)
                    {
                        this.progress.EnableVisualProgress(true);
                        this.progress.EnableCancel(true);
                        this.progress.SetParameters(0, combinations.Count(), 1);
                        this.progress.Begin();
                    }

                    var completed = 0;
                    // Iterations run in parallel up to the configured degree; each builds its own
                    // option set and translation map, so candidates share no working state, and
                    // each result is added to output under its combination index c.
                    var results = Parallel.For(0, combinations.Count(), this.paralleloptions, (c, loopstate) =>
                    {
                        // After Break, iterations beyond the breaking index are skipped here,
                        // while those already running finish.
                        if (loopstate.ShouldExitCurrentIteration)
                        {
                            return;
                        }

                        var comboseeds = combinations[c];
                        var xlats = new MultikeyDictionary<int, double>();
                        var optionset = this.ToOptionSet(comboseeds, ref xlats);

                        // The short-circuit order matters: the modifier runs only on sets that
                        // passed the pre-check, and the simulation only on sets both accept. A
                        // candidate failing any step is not added, so the result count can be
                        // lower than the total.
                        if (this.ValidationPreSimCheck(optionset) && AlternativeSpecificModifier(ref optionset))
                        {
                            var result = this.Evaluate(optionset);
                            if (this.ValidationPostSimCheck(optionset, result))
                            {
                                var result_scores = this.ToScore(optionset, result);
                                // The changes describe how this option set differs, and are stored
                                // with the result for display next to its scores.
                                var changes = OptionSetDifferences(optionset);
                                output.AddSearchResult(c, result, this.exercise, changes, result_scores, this.locale, this.pricingevaluator);
                            }
                        }

                        if (this.progress != null)
                        {
                            // The counter is shared by all iterations, hence the interlocked
                            // increment; it counts every visited combination, valid or not.
                            Interlocked.Increment(ref completed);
                            if (this.progress.CheckForCancel())
                            {
                                // Break marks the loop as not completed, which is what the check
                                // after the loop reads to decide on the cancel warning.
                                loopstate.Break();
                            }
                            var elapsed = DateTime.Now - dt_start;
                            // For the first ten seconds only the count is shown; after that the
                            // rate gives a time estimate. Example: 500 done after 20 seconds is 25
                            // per second, so with 2,000 in all the remaining 1,500 take 60
                            // seconds.
                            if (elapsed.TotalSeconds > 10)
                            {
                                var rate = completed / elapsed.TotalSeconds;
                                var remaining = (double)(combinations.Count() - completed) / rate;
                                this.progress.SetPosition(completed, $"Iteration {completed}/{combinations.Count()}, " +
                                                                     $"{TimeSpan.FromSeconds(elapsed.TotalSeconds).ToFriendlyTimeString()} elapsed, " +
                                                                     $"{TimeSpan.FromSeconds(remaining).ToFriendlyTimeString()} remaining");
                            }
                            else
                            {
                                this.progress.SetPosition(completed, $"Iteration {completed}/{combinations.Count()}");
                            }
                        }
                    });
                    
                    // IsCompleted is false only after a Break from cancel; a canceled run with
                    // results keeps them with a warning, and a canceled run with none returns its
                    // empty output without a warning or error.
                    if (!results.IsCompleted)
                    {
                        if (output.SearchResultCount > 0)
                        {
                            output.AddWarnings("The search was canceled before completion.  The results below may not be optimal.");
                        }
                    }
                    else
                    {
                        // A full run that kept nothing is an error, since every candidate was
                        // rejected by one of the checks.
                        if (output.SearchResultCount == 0)
                        {
                            throw new Exception("The search resulted in no results being included.  It may be that all results were excluded due to limits set on the objectives, or that the price tables resulted in extrapolated values for price.");
                        }
                    }
                }
                catch (AggregateException ex)
                {
                    // Exceptions thrown inside the parallel loop arrive wrapped in this one;
                    // messages repeated by many iterations are collapsed to one line each.
                    var exceptions = ex.InnerExceptions.Select(x => x.Message).Distinct().ToList();
                    Trace.WriteLine(string.Join("\n", exceptions.ToArray()));
                    return SimulationResult.Fail(string.Join("\n", exceptions.ToArray()));
                }
                catch(OutOfMemoryException oom)
                {
                    Trace.WriteLine(oom.Message + "\n" + oom.StackTrace);
                    return SimulationResult.Fail("The system could not allocate enough memory to run the search.  Please try another algorithm such as Grid or Genetic.");
                }
                catch (Exception e)
                {
                    Trace.WriteLine(e.Message + "\n" + e.StackTrace);
                    return SimulationResult.Fail(e.Message);
                }
                finally
                {
                    // The meter is ended on every exit path, including the failure returns in the
                    // handlers above.
                    if(this.progress != null)
                    {
                        this.progress.End();
                    }
                }

                // Reached only when no exception was caught.
                output.Finish();
                return output;
            }

            /// <summary>
            /// Runs independent hill climbs from random starting combinations in parallel and lists
            /// the distinct end points; only a single objective is accepted because each step
            /// compares one total score.
            /// </summary>
            private SimulationResult GridSearch()
            {
                var objectives = settings.SearchSettings.Objectives;
                // Each hill-climbing step compares the single "Total@INTERNAL" score, so only one objective
                // can be ranked.
                if(objectives.Count() > 1)
                {
                    throw new Exception("Grid search does not support multiple objective functions.");
                }

                var dt_start = DateTime.Now;
                var output = SimulationResult.Create("Search");
                var nettedshareinfo = NettedShareInfoConverter.CreateInfo(this.scenario);
                output.InitializeScenarioProperties(this.utilities, this.exercise, this.scenario, nettedshareinfo, this.locale);
                // The number of results is not known in advance, so -1 is passed as the count.
                output.InitializeSearchResults(-1, this.segments.SegmentLabels);
                this.pricingevaluator?.Reset(this.exercise);

                // Each replication is one climb; a climb stops after maxiterations passes even if
                // it is still improving.
                var replicationcount = this.settings.SearchSettings.GridReplications;
                var maxiterations = 25;

                try
                {
                    var count_dims = GetVariableCounts();                    
                    var completed = 0;

                    if(this.progress != null)
                    {
                        this.progress.EnableVisualProgress(true);
                        this.progress.EnableCancel(true);
                        this.progress.SetParameters(0, replicationcount, 1);
                        this.progress.Begin();
                    }

                    // Keys are combination arrays compared by content, so replications ending on
                    // the same combination share one entry, and TryAdd keeps the scores of
                    // whichever stored it first.
                    var solutions = new ConcurrentDictionary<int[], Dictionary<string, double[]>>(new Int32ArrayComparer());

                    // Higher scores win by default; a cost objective reverses the test so lower
                    // wins. The test is strict, so a tie never replaces the current best.
                    Func<double, double, bool> scorecomparetest = (score1, score2) => { return score1 > score2; };
                    if (objectives[0] == ObjectiveFunction.Cost)
                    {
                        scorecomparetest = (score1, score2) => { return score1 < score2; };
                    }

                    var results = Parallel.For(0, replicationcount, this.paralleloptions, (r, loopstate) =>
                    {
                        // Each replication's random source depends only on its index, so its start
                        // and its dimension orders differ from the other replications' and are the
                        // same on every run.
                        var random = new Random(1701 + r);
                        var start = GenerateRandomSeedCombo(count_dims, random);
                        var startoptionset = this.ToOptionSet(start);
                        // The start already passed the pre-simulation check; it is modified and
                        // scored as the combinations of the climb are, and one that fails the
                        // modifier or the post-simulation check has no score, so any valid
                        // combination beats it.
                        var startmodified = this.AlternativeSpecificModifier(ref startoptionset);
                        var startoutput = this.Evaluate(startoptionset);
                        var startscore = startmodified && this.ValidationPostSimCheck(startoptionset, startoutput) ? this.ToScore(startoptionset, startoutput) : null;

                        var bestcombo = (int[])start.Clone();

                        for (var i = 0; i < maxiterations; i++)
                        {
                            //Generate a random sequence for each pass
                            var improved = false;
                            // The dimension order of each pass is drawn from the replication's own
                            // random source.
                            var sequence = random.GenerateRandomSequence(count_dims.Length);
                            foreach (var d in sequence)
                            {
                                if (this.progress != null && this.progress.CheckForCancel())
                                {
                                    loopstate.Break();
                                }

                                // One dimension is varied at a time: every level of d is tried
                                // while the other dimensions stay at the current best, and an
                                // accepted level becomes the base for later dimensions. Example
                                // with counts {3, 2}: from best [1, 0] and d = 0 the candidates
                                // are [0, 0], [1, 0] and [2, 0].
                                var dimcombo = bestcombo.Copy();
                                for (var v = 0; v < count_dims[d]; v++)
                                {
                                    dimcombo[d] = v;
                                    var optionset = this.ToOptionSet(dimcombo);
                                    if (this.ValidationPreSimCheck(optionset))
                                    {
                                        if(this.AlternativeSpecificModifier(ref optionset))
                                        {
                                            var simoutput = this.Evaluate(optionset);
                                            if (this.ValidationPostSimCheck(optionset, simoutput))
                                            {
                                                var score = this.ToScore(optionset, simoutput);
                                                // A start without a valid score is replaced by the
                                                // first valid candidate; after that only a strictly
                                                // better Total@INTERNAL score is accepted, and the
                                                // combination is copied so later trials in this
                                                // dimension do not alter it.
                                                if (startscore == null || scorecomparetest(score["Total@INTERNAL"][0], startscore["Total@INTERNAL"][0]))
                                                {
                                                    improved = true;
                                                    startscore = score;
                                                    bestcombo = dimcombo.Copy();
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            // A pass that changes nothing has reached a local optimum, and further
                            // passes would only repeat the same candidates.
                            if (!improved)
                            {
                                break;
                            }

                            if (this.progress != null)
                            {
                                if (this.progress.CheckForCancel())
                                {
                                    loopstate.Break();
                                }
                                var elapsed = DateTime.Now - dt_start;
                                // The rate needs at least one finished replication; with zero it
                                // would be zero and the remaining-time division would be
                                // meaningless.
                                if (elapsed.TotalSeconds > 10 && completed > 0)
                                {
                                    var rate = completed / elapsed.TotalSeconds;
                                    var remaining = (double)(replicationcount - completed) / rate;
                                    this.progress.SetPosition(completed, $"Replication {completed}/{replicationcount}, " +
                                                                         $"{TimeSpan.FromSeconds(remaining).ToFriendlyTimeString()} remaining");
                                }
                                else
                                {
                                    this.progress.SetPosition(completed, $"Replication {completed}/{replicationcount}");
                                }
                            }
                        }

                        // A replication whose climb never found a valid score adds nothing to the
                        // solutions.
                        Interlocked.Increment(ref completed);
                        if (startscore != null)
                        {
                            solutions.TryAdd(bestcombo, startscore);
                        }
                    });

                    var soln_index = 0;
                    // Each end point is rebuilt and simulated again to get its output, but is
                    // listed with the scores stored during its climb.
                    foreach (var solution in solutions.Keys.Distinct(new Int32ArrayComparer()))
                    {
                        var xlat = new MultikeyDictionary<int, double>();
                        var optionset = this.ToOptionSet(solution, ref xlat);
                        // The return value is ignored: each stored combination already passed this
                        // modifier during the climb, and this call only reapplies it to the
                        // rebuilt option set.
                        AlternativeSpecificModifier(ref optionset);
                        var changes = OptionSetDifferences(optionset);
                        output.AddSearchResult(soln_index++, this.Evaluate(optionset), this.exercise, changes, solutions[solution],
                                               this.locale, this.pricingevaluator);
                    }

                    // Cancellation is handled as in the exhaustive search; a completed run also
                    // gets a note that the result comes from a local search.
                    if (!results.IsCompleted)
                    {
                        if (output.SearchResultCount > 0)
                        {
                            output.AddWarnings("The search was canceled before completion.  The results below may not be optimal.");
                        }
                    }
                    else
                    {
                        if (output.SearchResultCount == 0)
                        {
                            throw new Exception("The search resulted in no results being included.  It may be that all results were excluded due to limits set on the objectives, or that the price tables resulted in extrapolated values for price.");
                        }
                        // The [BLACK] prefix is part of the warning text as passed to the output.
                        output.AddWarnings("[BLACK]These results are based on a non-exhaustive search that does not guarantee the global optimum solution.");
                    }
                }
                catch (AggregateException ex)
                {
                    var exceptions = ex.InnerExceptions.Select(x => x.Message).Distinct().ToList();
                    Trace.WriteLine(string.Join("\n", exceptions.ToArray()));
                    return SimulationResult.Fail(string.Join("\n", exceptions.ToArray()));
                }
                catch (Exception e)
                {
                    Trace.WriteLine(e.Message + "\n" + e.StackTrace);
                    return SimulationResult.Fail(e.Message);
                }
                finally
                {
                    if(this.progress != null)
                    {
                        this.progress.End();
                    }
                }

                output.Finish();
                return output;
            }

            /// <summary>
            /// Evolves a population of organisms over generations, keeping PopulationSize members
            /// after each cull, and stops on convergence, cancel or MaxGenerations; the final
            /// population becomes the listed results.
            /// </summary>
            private SimulationResult GeneticSearchSingleObjective()
            {
                var dt_start = DateTime.Now;
                var output = SimulationResult.Create("Search");
                var nettedshareinfo = NettedShareInfoConverter.CreateInfo(this.scenario);
                output.InitializeScenarioProperties(this.utilities, this.exercise, this.scenario, nettedshareinfo, this.locale);
                this.pricingevaluator?.Reset(this.exercise);

                try
                {
                    var possibilities = CombinationEnumerator<int>.GetTotalCombinations(GetVariableCounts());
                    // A space smaller than one population is rejected with a message pointing to
                    // the exhaustive search, which can cover it completely.
                    if (possibilities < settings.SearchSettings.PopulationSize)
                    {
                        throw new Exception($"The total number of possible solutions is {possibilities}.  Using the Exhaustive algorithm will produce results more quickly.");
                    }

                    if (this.progress != null)
                    {
                        this.progress.EnableVisualProgress(true);
                        this.progress.EnableCancel(true);
                        this.progress.SetParameters(0, this.settings.SearchSettings.MaxGenerations, 1);
                        this.progress.Begin();
                    }

                    output.InitializeSearchResults(this.settings.SearchSettings.PopulationSize, this.segments.SegmentLabels);
                    var rndseed = this.settings.SearchSettings.RandomSeed;
                    // A seed of zero means none was chosen, so one is taken from the clock in the
                    // range 1 to 10,000; the seed used is stored in the summary so the run can be
                    // repeated by entering it.
                    if (rndseed == 0)
                    {
                        var now = DateTime.Now;
                        rndseed = Convert.ToInt32(now.Ticks % 10000) + 1;
                    }
                    output.SummaryInfo["Random Seed"] = rndseed;
                    var random = new Random(rndseed);

                    if (this.progress != null)
                    {
                        this.progress.SetPosition(0, "Creating the initial population, please wait...");
                    }
                    // The initial population is built and scored before the loop so the starting
                    // best score is known.
                    var population = GetInitialPopulation<SingleObjectiveOrganism>(this.settings.SearchSettings.PopulationSize, random, ref output).ToList();
                    EvaluateOrganismsSingleObjective(ref population);
                    // Organisms without an evaluation count as the worst possible score, never the best.
                    Func<double> maxscorefunc = () => { return population.Select(o => o.Evaluation ?? double.NegativeInfinity).Max(); };
                    Func<double, double, bool> scoreimproved = (newscore, oldscore) => { return newscore > oldscore; };
                    if (settings.SearchSettings.Objectives.Single() == ObjectiveFunction.Cost)
                    {
                        maxscorefunc = () => { return population.Select(o => o.Evaluation ?? double.PositiveInfinity).Min(); };
                        scoreimproved = (newscore, oldscore) => { return newscore < oldscore; };
                    }
                    // maxscore holds the best score so far, which for a cost objective is the
                    // lowest one.
                    var maxscore = maxscorefunc();

                    var convergence_counter = 0;
                    Trace.WriteLine($"initialpopulationscore {maxscore}");

                    for (var generation = 0; generation < this.settings.SearchSettings.MaxGenerations; generation++)
                    {
                        // Each generation selects parents, breeds and mutates offspring, scores
                        // them, merges the new ones into the population, then culls it back to
                        // PopulationSize.
                        var parents = SelectParentsSingleObjective(population, random).AsList();
                        var offspring = GenerateOffspring<SingleObjectiveOrganism>(parents, random).AsList();

                        MutateOffspring<SingleObjectiveOrganism>(ref offspring, random);

                        //Get the scores for the offspring
                        EvaluateOrganismsSingleObjective(ref offspring);

                        foreach (var child in offspring)
                        {
                            // Avoid an organism imposter (getting multiple entries that are ScenarioScoreEqual to each other)
                            // The 2nd argument to Contains is what is passed to the equality comparer object
                            if (!population.Contains(child, child))
                            {
                                population.Add(child);
                            }
                        }

                        //Trim the population
                        CullPopulationSingleObjective(ref population, settings.SearchSettings.PopulationSize);
                        // The best score is read after culling, from the members that survived.
                        var newmaxscore = maxscorefunc();

                        Trace.WriteLine($"newpopulationscore {newmaxscore}");

                        // Any strict improvement resets the convergence count; stagnant
                        // generations are counted only from MinGenerations on.
                        if (scoreimproved(newmaxscore, maxscore))
                        {
                            convergence_counter = 0;
                            maxscore = newmaxscore;
                        }
                        else if(generation >= this.settings.SearchSettings.MinGenerations)
                        {
                            convergence_counter++;
                        }

                        // The strict test means ConvergenceGenerations + 1 stagnant generations in
                        // a row end the search: with ConvergenceGenerations = 5, MinGenerations =
                        // 10 and no improvement from generation 10 on, the search stops after
                        // generation index 15 and reports 16 generations.
                        if (convergence_counter > this.settings.SearchSettings.ConvergenceGenerations)
                        {
                            output.AddWarnings("[BLACK]Genetic search is a heuristic approach that finds either a near-optimal or the optimal solution.");
                            output.AddWarnings("[BLACK]You may be able to find a better solution with different settings (e.g. replications/generations, starting seed, etc.). To guarantee an optimal solution, use the exhaustive search method.");
                            Trace.WriteLine($"Genetic converged after {generation + 1} generations");
                            output.SummaryInfo["Generations before convergence"] = generation + 1;
                            break;
                        }

                        if (this.progress != null)
                        {
                            if (this.progress.CheckForCancel())
                            {
                                // A cancel leaves the loop with the current population kept as the
                                // result, and unlike the other searches adds no warning.
                                break;
                            }
                            // The remaining-time estimate works as in the other searches, counted
                            // in generations instead of iterations.
                            var count_gen = generation + 1;
                            var elapsed = DateTime.Now - dt_start;
                            if (elapsed.TotalSeconds > 10 && count_gen > 0)
                            {
                                var rate = count_gen / elapsed.TotalSeconds;
                                var remaining = (double)(this.settings.SearchSettings.MaxGenerations - count_gen) / rate;
                                this.progress.SetPosition(count_gen, $"Generation {count_gen}/{this.settings.SearchSettings.MaxGenerations}, " +
                                                             $"{TimeSpan.FromSeconds(remaining).ToFriendlyTimeString()} remaining");
                            }
                            else
                            {
                                this.progress.SetPosition(count_gen, $"Generation {count_gen}/{this.settings.SearchSettings.MaxGenerations}");
                            }
                        }
                    }

                    if (this.progress != null)
                    {
                        this.progress.SetPosition(100, "Finished, please wait...");
                    }

                    var index = 0;
                    // Every member of the final population is listed in population order,
                    // including one that fails a check: it is passed with a null output when the
                    // pre-check fails, or with null scores when the post-check fails.
                    foreach (var solution in population)
                    {
                        var xlat = new MultikeyDictionary<int, double>();
                        var optionset = OrganismToOptionSet(solution, ref xlat);
                        Dictionary<string, double[]> result_scores = null;
                        SimulatorOutput result = null;
                        if (ValidationPreSimCheck(optionset))
                        {
                            // The modifier runs before scoring, as in the evaluation of the
                            // organisms, so the scores and the listed changes share one option set.
                            AlternativeSpecificModifier(ref optionset);
                            result = this.Evaluate(optionset);
                            if (ValidationPostSimCheck(optionset, result))
                            {
                                result_scores = this.ToScore(optionset, result);
                            }
                        }
                        var changes = OptionSetDifferences(optionset);
                        output.AddSearchResult(index++, result, this.exercise, changes, result_scores, this.locale, this.pricingevaluator);
                    }

                    // An empty result set is an error here as in the other searches.
                    if (output.SearchResultCount == 0)
                    {
                        throw new Exception("The search resulted in no results being included.  It may be that all results were excluded due to limits set on the objectives, or that the price tables resulted in extrapolated values for price.");
                    }
                }
                catch (AggregateException ex)
                {
                    // Exceptions wrapped by parallel work are reported as in the other searches,
                    // one line per distinct message.
                    var exceptions = ex.InnerExceptions.Select(x => x.Message).Distinct().ToList();
                    Trace.WriteLine(string.Join("\n", exceptions.ToArray()));
                    return SimulationResult.Fail(string.Join("\n", exceptions.ToArray()));
                }
                catch (Exception e)
                {
                    Trace.WriteLine(e.Message + "\n" + e.StackTrace);
                    return SimulationResult.Fail(e.Message);
                }
                finally
                {
                    if (this.progress != null)
                    {
                        this.progress.End();
                    }
                }

                output.Finish();
                return output;
            }
        }
    }
}

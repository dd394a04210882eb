/*
 * Runs a multi-objective genetic search over scenario option sets and supplies the helpers that
 * searches share. The genetic loop builds and evaluates a random population, then each generation
 * selects parents, breeds and mutates offspring, merges new organisms, re-evaluates and culls back
 * to the population size. It stops on hypervolume stagnation, on cancel or at the generation cap.
 * The helpers turn index combos into full option sets and reprice dynamic products from price
 * tables, check option sets against prohibitions, per-unit and total limits and price
 * extrapolation, and score simulated shares. All of them read the controller's shared fields, such
 * as baseoptions, dynamicfields, dynamicproducts, priceattributes, settings and pricingevaluator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;

using BRASATEC;
using BRASATEC.Data;
using BRASATEC.Data.Conjoint;
using BRASATEC.Application;

/// <summary>
/// This namespace provides the methods for the Scenario to conduct all aspects of scenario analysis
/// </summary>
namespace BRASATEC.Analysis.Simulation.Conjoint
{
    public static partial class ScenarioAnalysis
    {
        private partial class SearchController
        {
            #region private setup methods

            /// <summary>
            /// Performs optimization analysis using a genetic algorithm.
            /// </summary>
            /// <returns></returns>
            private SimulationResult GeneticSearchMultipleObjective()
            {
                // Used only to estimate the remaining time shown in the progress messages.
                var starttime = DateTime.Now;

                SimulationResult simResult = SimulationResult.Create("Search");

                INettedShareInfo info = NettedShareInfoConverter.CreateInfo(scenario);
                simResult.InitializeScenarioProperties(utilities, exercise, scenario, info, locale);

                // The null-conditional call skips the reset when no pricing evaluator is set.
                pricingevaluator?.Reset(exercise);

                try
                {
                    // Counts the solutions that the dynamic field value counts allow. When there
                    // are fewer than the population size, the thrown exception is caught below and
                    // returned as a failed result carrying this message.
                    double possibles = Application.CombinationEnumerator<int>.GetTotalCombinations(GetVariableCounts());
                    if (possibles < settings.SearchSettings.PopulationSize) { throw new Exception(string.Format("The total number of possible solutions is {0}.  Using the Exhaustive algorithm will produce results more quickly.", possibles)); }

                    // The progress range runs from 0 to MaxGenerations in steps of 1, so each
                    // generation moves it by one.
                    if (progress != null) { progress.EnableVisualProgress(true); progress.EnableCancel(true); progress.SetParameters(0, settings.SearchSettings.MaxGenerations, 1); progress.Begin(); }

                    simResult.InitializeSearchResults(settings.SearchSettings.PopulationSize, segments.SegmentLabels);

                    // The objectives are set on MultiObjectiveEvaluation before any organism is
                    // evaluated.
                    MultiObjectiveEvaluation.SetObjectives(settings.SearchSettings.Objectives);

                    int seed = settings.SearchSettings.RandomSeed;
                    // A seed of 0 means the seed is taken from the clock. Ticks % 10000 falls in
                    // 0..9999, and adding 1 gives 1..10000, so the chosen seed is never 0. It is
                    // stored in SummaryInfo so a run can be repeated by entering it.
                    if (seed == 0) { seed = Convert.ToInt32(DateTime.Now.Ticks % 10000) + 1; }
                    simResult.SummaryInfo["Random Seed"] = seed;
                    var rnd = new Random(seed);

                    if (progress != null) { progress.SetPosition(0, "Creating the initial population, please wait..."); }

                    var population = GetInitialPopulation<MultiObjectiveOrganism>(settings.SearchSettings.PopulationSize, rnd, ref simResult).ToList();
                    EvaluateOrganismsMultipleObjectives(ref population);

                    Trace.WriteLine("Initial population created and evaluated");
                    HyperVolumeCalculator hvc = new HyperVolumeCalculator(settings.SearchSettings.Objectives);
                    // Starting at Int32.MinValue makes besthypervolume times a factor of at least
                    // 1 a large negative number. The first real hypervolume therefore counts as an
                    // improvement.
                    double besthypervolume = Int32.MinValue;
                    var generationswithoutimprovement = 0;
                    // ConvergenceImprovementPercent is added to 1 as a fraction. With 0.01 the
                    // factor is 1.01, so a best of 200 needs a new hypervolume above 202 to reset
                    // the stagnation counter.
                    var minimumimprovementrequired = (1 + settings.SearchSettings.ConvergenceImprovementPercent);

                    for (var i = 0; i < settings.SearchSettings.MaxGenerations; ++i)
                    {
                        Trace.WriteLine($"Generation {i} selection");
                        var parents = SelectParentsMultipleObjectives(population, rnd).AsList();
                        Trace.WriteLine($"Generation {i} offspring");
                        var offspring = GenerateOffspring<MultiObjectiveOrganism>(parents, rnd).AsList();
                        Trace.WriteLine($"Generation {i} mutation");
                        MutateOffspring<MultiObjectiveOrganism>(ref offspring, rnd);
                        Trace.WriteLine($"Generation {i} merge");
                        // The organism is its own equality comparer here, so duplicates of
                        // existing organisms are dropped. The population grows by at most the
                        // offspring count before the cull.
                        foreach (var o in offspring) { if (!population.Contains(o, o)) { population.Add(o); } }
                        Trace.WriteLine($"Generation {i} post-merge evaluation");
                        // The whole merged population is evaluated again, not just the new
                        // offspring.
                        EvaluateOrganismsMultipleObjectives(ref population);
                        Trace.WriteLine($"Generation {i} cull");
                        // Cuts the merged population back down to PopulationSize.
                        CullPopulationMultipleObjectives(ref population, settings.SearchSettings.PopulationSize);
                        Trace.WriteLine($"Generation {i} finished");

                        // Before MinGenerations the stagnation counter stays at 0, so the
                        // convergence exit below cannot fire.
                        if (i >= settings.SearchSettings.MinGenerations)
                        {
                            //Check for convergence
                            var newhypervolume = hvc.Compute(population);
                            if (newhypervolume > besthypervolume * minimumimprovementrequired)
                            {
                                //We found a better population
                                generationswithoutimprovement = 0;
                                besthypervolume = newhypervolume;
                            }
                            else
                            {
                                generationswithoutimprovement++;
                            }
                            Trace.WriteLine($"newhypervolume {newhypervolume}; besthypervolume {besthypervolume}; generationswithoutimprovement {generationswithoutimprovement}");
                        }

                        // Stops once the counter exceeds ConvergenceGenerations. With 5, the sixth
                        // generation in a row without improvement ends the search. The heuristic
                        // warnings are added only on this path; a cancel or the generation cap
                        // adds none.
                        if (generationswithoutimprovement > settings.SearchSettings.ConvergenceGenerations)
                        {
                            simResult.AddWarnings(new string[] { "[BLACK]Genetic search is a heuristic approach that finds either a near-optimal or the optimal solution." });
                            simResult.AddWarnings(new string[] { "[BLACK]You may be able to find a better solution with different settings (e.g. replications/generations, starting seed, etc.). To guarantee an optimal solution, use the exhaustive search method." });
                            Trace.WriteLine($"Genetic converged after {i + 1} generations");
                            simResult.SummaryInfo["Generations before convergence"] = i + 1;
                            break;
                        }

                        if (progress != null)
                        {
                            // On cancel the loop breaks and the current population is still
                            // reported below.
                            if (progress.CheckForCancel()) { break; }
                            var pos = i + 1;
                            var elapsed = DateTime.Now - starttime;
                            // A time estimate is shown only after 10 seconds. For example, 20
                            // generations in 40 s gives a rate of 0.5 per second; with 100
                            // maximum, 80 / 0.5 = 160 s remaining.
                            if (elapsed.TotalSeconds > 10 && pos > 0)
                            {
                                var rate = pos / elapsed.TotalSeconds;
                                var remaining = (settings.SearchSettings.MaxGenerations - pos) / rate;
                                progress.SetPosition(pos, string.Format("Generation {0}/{1}, {2} remaining", pos, settings.SearchSettings.MaxGenerations, TimeSpan.FromSeconds(remaining).ToFriendlyTimeString()));
                            }
                            else
                            {
                                progress.SetPosition(pos, string.Format("Generation {0}/{1}", pos, settings.SearchSettings.MaxGenerations));
                            }
                        }
                    }

                    if (progress != null) { progress.SetPosition(100, "Finished, please wait..."); }

                    int rowindex = 0;
                    foreach (var p in population)
                    {
                        MultikeyDictionary<int, double> pricedictionary = new MultikeyDictionary<int, double>();
                        // Converts each surviving organism back into a full option set, filling
                        // pricedictionary with any table prices.
                        var optionset = OrganismToOptionSet(p, ref pricedictionary);

                        Dictionary<string, double[]> scores = null;
                        SimulatorOutput result = null;
                        // Repeats the same checks, modifier and simulation used when the organisms
                        // were evaluated, so the reported figures match. When a check fails,
                        // result or scores stay null but the row is still passed to
                        // AddSearchResult.
                        if (ValidationPreSimCheck(optionset))
                        {
                            // set the alternative specific attributes as appropriate - done before simulation, as when the organisms were evaluated
                            AlternativeSpecificModifier(ref optionset);
                            // needed for hierarchical models for limits and market share evaluation (share expanded attributes)
                            result = Evaluate(optionset);
                            if (ValidationPostSimCheck(optionset, result))
                            {
                                scores = ToScore(optionset, result);
                            }
                        }

                        // Records only the cells that differ from baseoptions.
                        OptionVariableValueTupleList options = OptionSetDifferences(optionset);
                        simResult.AddSearchResult(rowindex++, result, exercise, options, scores, locale, pricingevaluator);
                    }

                    // Thrown inside the try, so it becomes a failed result with this message.
                    if (simResult.SearchResultCount == 0) { throw new Exception("The search resulted in no results being included.  It may be that all results were excluded due to limits set on the objectives, or that the price tables resulted in extrapolated values for price."); }

                    // The mean crowding distance over the final population is reported as a
                    // summary figure.
                    simResult.SummaryInfo["Average Crowding Distance"] = population.Select(o => o.Evaluation.CrowdingDistance).Average();
                }
                catch (AggregateException ex)
                {
                    // Parallel failures can repeat one message, so distinct messages are joined
                    // with newlines.
                    var msgs = ex.InnerExceptions.Select(x => x.Message).Distinct().ToList();
                    Trace.WriteLine(string.Join("\n", msgs.ToArray()));
                    return SimulationResult.Fail(string.Join("\n", msgs.ToArray()));
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex.Message + "\n" + ex.StackTrace);
                    return SimulationResult.Fail(ex.Message);
                }
                finally { if (progress != null) { progress.End(); } }

                // Finish is reached only when no exception was caught.
                simResult.Finish();
                return simResult;
            }

            private bool AlternativeSpecificModifierImpl(ref double[][] optionset)
            {
                // Applies the design constraints' alternative-specific rules to the option set in
                // place through the ref parameter, and returns their boolean result.
                return designconstraints.ApplyAlternativeSpecificRules(ref optionset);
            }

            /// <summary>
            /// applies specific rules to filter out alternatives from being considered in the solution set
            /// </summary>
            /// <param name="optionset"></param>
            /// <returns></returns>
            private bool ValidationPreCheckNoPricing(double[][] optionset)
            {
                // Passes unless the set is prohibited and prohibitions are excluded from the
                // search. No limit or price checks run here.
                return !designconstraints.IsProhibited(optionset) || !designconstraints.ExcludeProhibitionsFromSearch;
            }

            private bool ValidationPreCheckFull(double[][] optionset)
            {
                // Checks every dynamic product.
                return ValidationPreCheckFull(optionset, dynamicproducts);
            }

            private bool ValidationPreCheckFull(double[][] optionset, params int[] dynamics)
            {
                // A prohibited set is refused only when prohibitions are excluded; otherwise it
                // goes through the per-unit limit and price extrapolation checks like any other.
                if (designconstraints.IsProhibited(optionset) && designconstraints.ExcludeProhibitionsFromSearch) { return false; }
                // The gate tests perunitlimits, but the checks read perunitminimums and
                // perunitmaximums. Each product is priced alone, without a market size, giving
                // per-unit cost and revenue. Any breach by any product rejects the whole set. For
                // example, a Profit minimum of 5 with revenue 12 and cost 8 fails, since 4 < 5. A
                // Share objective throws here.
                if (perunitlimits.Count() > 0)
                {
                    foreach(var p in dynamics)
                    {
                        double[] option = optionset[p];
                        double cost = 0;
                        double revenue = 0;
                        pricingevaluator.EvaluateSingle(option, exercise, false, locale, ref cost, ref revenue);

                        foreach (ObjectiveFunction objective in perunitminimums.Keys)
                        {
                            switch (objective)
                            {
                                case ObjectiveFunction.Revenue: if (revenue < perunitminimums[objective]) { return false; } break;
                                case ObjectiveFunction.Profit: if (revenue - cost < perunitminimums[objective]) { return false; } break;
                                case ObjectiveFunction.Cost: if (cost < perunitminimums[objective]) { return false; } break;
                                default: throw new Exception("Invalid objective for per-unit limits");
                            }
                        }
                        foreach (ObjectiveFunction objective in perunitmaximums.Keys)
                        {
                            switch (objective)
                            {
                                case ObjectiveFunction.Revenue: if (revenue > perunitmaximums[objective]) { return false; } break;
                                case ObjectiveFunction.Profit: if (revenue - cost > perunitmaximums[objective]) { return false; } break;
                                case ObjectiveFunction.Cost: if (cost > perunitmaximums[objective]) { return false; } break;
                                default: throw new Exception("Invalid objective for per-unit limits");
                            }
                        }
                    }
                }

                // Runs only when price attributes exist and price tables are present. The set is
                // rejected if any price attribute of any dynamic product counts as extrapolated
                // against that attribute's model level values.
                if (priceattributes.Count() > 0 && haspricetables)
                {
                    foreach (var p in dynamics)
                    {
                        double[] option = optionset[p];
                        foreach (var attribute in priceattributes)
                        {
                            if (LevelValues.IsExtrapolatedValue(option[attribute], model.GetAttributeLevelValues(attribute, false)))
                            {
                                // the price is extrapolated - return false for exclusion from the scenario set
                                return false;
                            }
                        }
                    }
                }

                return true;
            }

            private bool ValidationPostCheckPricing(double[][] optionset, SimulatorOutput result)
            {
                // Checks every dynamic product.
                return ValidationPostCheckPricing(optionset, result, dynamicproducts);
            }

            private bool ValidationPostCheckPricing(double[][] optionset, SimulatorOutput result, params int[] dynamics)
            {
                if (totallimits.Count() > 0)
                {
                    foreach(int p in dynamics)
                    {
                        // When the simulation method allows pricing, market size is the product's
                        // share in the "Total@INTERNAL" segment; otherwise it is 1.0. Totals scale
                        // per-unit figures by both sizes: a per-unit cost of 2 with a total market
                        // of 1000 and a share of 0.25 gives 500. A Share limit compares the share
                        // itself.
                        double marketsize = settings.SimulationMethod.AllowsPricing() ? result.SharesBySegment["Total@INTERNAL"].Shares[p] : 1.0;
                        double totalmarketsize = pricingevaluator.EvaluateMarketSize(locale);

                        double[] option = optionset[p];
                        double percost = 0;
                        double perrevenue = 0;
                        pricingevaluator.EvaluateSingle(option, marketsize, exercise, false, locale, ref percost, ref perrevenue);
                        double cost = percost * totalmarketsize * marketsize;
                        double revenue = perrevenue * totalmarketsize * marketsize;

                        foreach (ObjectiveFunction objective in totalminimums.Keys)
                        {
                            switch (objective)
                            {
                                case ObjectiveFunction.Share: if (marketsize < totalminimums[objective]) { return false; } break;
                                case ObjectiveFunction.Revenue: if (revenue < totalminimums[objective]) { return false; } break;
                                case ObjectiveFunction.Profit: if (revenue - cost < totalminimums[objective]) { return false; } break;
                                case ObjectiveFunction.Cost: if (cost < totalminimums[objective]) { return false; } break;
                                default: throw new Exception("Invalid objective for limits");
                            }
                        }
                        foreach (ObjectiveFunction objective in totalmaximums.Keys)
                        {
                            switch (objective)
                            {
                                case ObjectiveFunction.Share: if (marketsize > totalmaximums[objective]) { return false; } break;
                                case ObjectiveFunction.Revenue: if (revenue > totalmaximums[objective]) { return false; } break;
                                case ObjectiveFunction.Profit: if (revenue - cost > totalmaximums[objective]) { return false; } break;
                                case ObjectiveFunction.Cost: if (cost > totalmaximums[objective]) { return false; } break;
                                default: throw new Exception("Invalid objective for limits");
                            }
                        }
                    }
                }

                return true;
            }

            /// <summary>
            /// Scores the option set
            /// </summary>
            /// <param name="optionset">The option set to score.</param>
            /// <param name="result">The simulator result.</param>
            /// <returns></returns>
            private Dictionary<string, double[]> SimpleShareScore(double[][] optionset, SimulatorOutput result)
            {
                // Sums the shares of every product in scoredproducts.
                return SimpleShareScore(optionset, result, scoredproducts);
            }

            private Dictionary<string, double[]> SimpleShareScore(double[][] optionset, SimulatorOutput result, params int[] productstoscore)
            {
                Dictionary<string, double[]> fitnessvaluesbysegment = new Dictionary<string, double[]>();
                foreach (string kvp in result.SharesBySegment.Keys)
                {
                    // Shares are filtered by product index. With shares [0.2, 0.3, 0.5] and
                    // products {0, 2}, a segment scores a one-element array holding 0.7.
                    fitnessvaluesbysegment[kvp] = new double[1] { result.SharesBySegment[kvp].Shares.Where((double y, int i) => productstoscore.Contains(i)).Sum() };
                }
                return fitnessvaluesbysegment;
            }

            private Dictionary<string, double[]> PricingScore(double[][] optionset, SimulatorOutput result)
            {
                // Scores every product in scoredproducts.
                return PricingScore(optionset, result, scoredproducts);
            }

            /// <summary>
            /// Builds one score per objective for each segment, in the order of the objectives in
            /// the settings, summed over the scored products. Share adds the segment share only.
            /// Cost, Revenue and Profit are scaled by share and total market size: revenue 10 at
            /// share 0.1 with a market of 1000 adds 1000. Other objectives add 0. Unlike the
            /// total-limit check, the shares here come from each segment rather than from
            /// Total@INTERNAL.
            /// </summary>
            private Dictionary<string, double[]> PricingScore(double[][] optionset, SimulatorOutput result, params int[] productstoscore)
            {
                var objectives = settings.SearchSettings.Objectives;
                Dictionary<string, double[]> scores = new Dictionary<string, double[]>();
                double totalmarketsize = pricingevaluator.EvaluateMarketSize(locale);
                foreach (string kvp in result.SharesBySegment.Keys)
                {
                    double[] segmentscores = new double[objectives.Count()];
                    foreach (var p in productstoscore)
                    {
                        double marketsize = settings.SimulationMethod.AllowsPricing() ? result.SharesBySegment[kvp].Shares[p] : 1.0;
                        double[] option = optionset[p];
                        double cost = 0;
                        double revenue = 0;
                        pricingevaluator.EvaluateSingle(option, marketsize, exercise, false, locale, ref cost, ref revenue);
                        for (int i = 0; i < objectives.Count(); i++)
                        {
                            switch (objectives[i])
                            {
                                case ObjectiveFunction.Share: segmentscores[i] += marketsize; break;
                                case ObjectiveFunction.Cost: segmentscores[i] += cost * marketsize * totalmarketsize; break;
                                case ObjectiveFunction.Revenue: segmentscores[i] += revenue * marketsize * totalmarketsize; break;
                                case ObjectiveFunction.Profit: segmentscores[i] += (revenue - cost) * marketsize * totalmarketsize; break;
                                default: break;
                            }
                        }
                    }
                    scores[kvp] = segmentscores;
                }
                return scores;
            }

            /// <summary>
            /// This converts the option set back to its complete form
            /// </summary>
            /// <param name="combo"></param>
            /// <returns></returns>
            private double[][] ToOptionSet(int[] combo)
            {
                // The prices filled in by the overload are discarded.
                MultikeyDictionary<int, double> pricedictionary = new MultikeyDictionary<int, double>();
                return ToOptionSet(combo, ref pricedictionary);
            }

            /// <summary>
            /// This converts the option set back to its complete form
            /// </summary>
            /// <param name="combo"></param>
            /// <returns></returns>
            private double[][] ToOptionSet(int[] combo, ref MultikeyDictionary<int, double> pricevalues)
            {
                // combo holds one value index per dynamic field, in the order the dynamicfields
                // keys are enumerated. Each key is a product and attribute pair, so combo[0] = 2
                // puts the third value of the first field into that cell. GetVariableCounts relies
                // on the same enumeration order.
                double[][] optionset = baseoptions.Copy();
                int i = 0;
                foreach (int[] key in dynamicfields.Keys)
                {
                    var values = dynamicfields[key].Values.ToArray();
                    optionset[key[0]][key[1]] = values[combo[i++]];
                }

                // Price tables run after the combo values are placed, so a combo value in a
                // table-driven price attribute is overwritten. A table that targets a non-price
                // attribute throws. Each applied price is recorded in pricevalues under its
                // product and attribute.
                if (priceattributes.Count() > 0 && haspricetables)
                {
                    foreach (var p in dynamicproducts)
                    {
                        double[] option = optionset[p];
                        Dictionary<int, double> updatedvalues = pricingevaluator.EvaluatePrices(option, exercise, locale);
                        foreach(int key in updatedvalues.Keys)
                        {
                            if (!priceattributes.Contains(key)) { throw new Exception("The table is associated with an attribute which is not a price attribute."); }
                            optionset[p][key] = updatedvalues[key];
                            pricevalues[new int[] { p, key }] = updatedvalues[key];
                        }
                    }
                }

                return optionset;
            }

            /// <summary>
            /// Evaluates this instance.
            /// </summary>
            /// <returns></returns>
            private SimulatorOutput Evaluate(double[][] optionset)
            {
                // The simulation method is built on each call from the scenario settings. A failed
                // output becomes an exception, which the genetic search catches and turns into a
                // failed result.
                ISimulationMethod simmethod = SimulationMethodFactory.Create(scenario.Settings.SimulationMethod, exercise, model, scenario.IncludeNoneOption, scenario.Settings);
                SimulatorOutput output = sim.Simulate(optionset, utilities, model, includenone, exponent, simmethod, segments, weighting, false, netshareinfo, null);
                if (!output.Success) { throw new Exception(output.ErrorMessage); }
                return output;
            }

            private OptionVariableValueTupleList OptionSetDifferences(double[][] optionset)
            {
                var result = new OptionVariableValueTupleList();
                // Rows and columns follow the size of optionset, and baseoptions is read at the
                // same positions.
                for (int i = 0; i < optionset.RowCount(); i++)
                {
                    for (int j = 0; j < optionset.ColumnCount(); j++)
                    {
                        if (optionset[i][j] != baseoptions[i][j])
                        {
                            result.AddOrReplace(i, j, optionset[i][j]);
                        }
                    }
                }
                return result;
            }
            #endregion

            #region Common helper methods

            private int[] GetVariableCounts()
            {
                List<int> variables = new List<int>();
                // Gives one count per dynamic field, in the same order in which ToOptionSet reads
                // combo positions.
                foreach (ScenarioOptionValue values in dynamicfields.Values) { variables.Add(values.Values.Count()); }
                return variables.ToArray();
            }

            #endregion

            #region Genetic helper methods

            /// <summary>
            /// Draws each index uniformly from 0 up to its count minus 1, and redraws the whole
            /// combo until the pre-simulation check accepts it. The check on attempts comes before
            /// the increment, so at most 100 draws are tried before it throws.
            /// </summary>
            private int[] GenerateRandomSeedCombo(int[] varcounts, Random rand)
            {
                int[] seed = new int[varcounts.Length];
                int attempts = 0;
                do
                {
                    if (attempts == 100) { throw new Exception("Could not find a valid starting solution."); }
                    attempts++;
                    for (int i = 0; i < seed.Length; i++) { seed[i] = rand.Next(0, varcounts[i]); }
                } while (!ValidationPreSimCheck(ToOptionSet(seed)));
                return seed;
            }

            /// <summary>
            /// Chromosomes hold actual attribute values, not indexes, one per dynamic field in key
            /// order. A continuous attribute with an Increment, and any discrete attribute, picks
            /// one of the listed values. A continuous attribute without an Increment draws
            /// uniformly between the smallest and largest listed values.
            /// </summary>
            private T GetRandomOrganism<T>(Random rand) where T : OrganismBase, new()
            {
                T organism = new T();
                organism.Chromosomes = new double[dynamicfields.Count];
                int c = 0;
                foreach (int[] key in dynamicfields.Keys)
                {
                    int product = key[0];
                    int attribute = key[1];
                    double[] values = dynamicfields[key].Values.AsArray();
                    if (continuousattributes.Contains(attribute))
                    {
                        if (dynamicfields[key].Increment != null) { organism.Chromosomes[c] = values[rand.Next(values.Count())]; }
                        else
                        {
                            double range = values.Max() - values.Min();
                            // For values from 10 to 50 the range is 40, so a draw of 0.25 gives
                            // 20. The result need not be one of the listed values.
                            double value = rand.NextDouble() * range + values.Min(); // Not going to use quantization this way
                            organism.Chromosomes[c] = value;
                        }
                    }
                    else { organism.Chromosomes[c] =values[rand.Next(values.Length)]; }
                    c++;
                }

                return organism;
            }
            #endregion

            #region Clustering
            /// <summary>
            /// Tries k-means once, then re-clusters up to 10 more times while any group is empty,
            /// for at most 11 runs. After that it falls back to hierarchical clustering, which
            /// throws if it also leaves a group empty.
            /// </summary>
            private ISimpleClusterAlgorithm ComputeClusters(double[][] zcdiffs, int groupcount, Random rand)
            {
                SimpleKMeans kmeans = SimpleKMeans.Create(zcdiffs, groupcount, rand, paralleloptions);
                kmeans.Cluster();
                if (!kmeans.HasEmptyGroup) { return kmeans; }

                int attemptsallowed = 10;
                for (int counter = 0; counter < attemptsallowed; counter++)
                {
                    kmeans.Cluster();
                    if (!kmeans.HasEmptyGroup) { return kmeans; }
                }
                SimpleHierarchical hierarchical = SimpleHierarchical.Create(zcdiffs, groupcount, paralleloptions);
                hierarchical.Cluster();
                if (hierarchical.HasEmptyGroup) { throw new Exception("Hierarchical has an empty cluster. Inconceivable."); }
                return hierarchical;
            }
            #endregion
        }
    }
}

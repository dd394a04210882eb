/*
 * Supplies the helpers that a genetic search over product option sets uses, plus the default state
 * of a design constraints manager. Mutation replaces randomly chosen genes with values drawn from
 * each dynamic field's allowed values. Culling then drops unevaluated organisms and keeps the best
 * up to a size limit. Mask helpers strip or count excluded products. Mutation and the per-field
 * counts both walk the shared dynamicfields map in key order, so chromosome j corresponds to the
 * j-th key.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using BRASATEC.Data.Conjoint;
using BRASATEC.Application;
using System.Dynamic;

namespace BRASATEC.Analysis.Simulation.Conjoint
{
	public static partial class ScenarioAnalysis
    {

		private partial class SearchController
        {
            private delegate bool TargetedValidationPostSimCheckHandler(double[][] optionset, SimulatorOutput result, params int[] dynamics);

            private delegate bool TargetedValidationPreSimCheckHandler(double[][] optionset, params int[] dynamics);

            private delegate bool ValidationPostSimCheckHandler(double[][] optionset, SimulatorOutput result);

            private delegate bool ValidationPreSimCheckHandler(double[][] optionset);

            private delegate bool AlternativeSpecificModifierHandler(ref double[][] optionset);

            private delegate Dictionary<string, double[]> TargetedScoringHandler(double[][] optionset, SimulatorOutput result, params int[] productstoscore);

            private delegate Dictionary<string, double[]> ScoringHandler(double[][] optionset, SimulatorOutput result);

            /// <summary>
            /// Edits offspring in place, deciding gene by gene whether to mutate. The gene count
            /// comes from the first organism, so an empty list throws, and every organism needs at
            /// least that many chromosomes.
            /// </summary>
            private void MutateOffspring<T>(ref List<T> offspring, Random rand) where T : OrganismBase, new()
            {
                int[][] keys = dynamicfields.Keys.AsArray();
                int chromosomecount = offspring.First().Chromosomes.Count();
                for (int i = 0; i < offspring.Count(); i++)
                {
                    for (int j = 0; j < chromosomecount; j++)
                    {
                        // NextDouble lies in [0,1), so a rate of 0 never mutates and a rate of 1
                        // always does; with 0.1, about one gene in ten changes.
                        if (!(rand.NextDouble() < settings.SearchSettings.MutationRate))
                        {
                            continue;
                        }
                        // key[0] is the product index (see GetDynamicProductFieldCounts) and
                        // key[1] the attribute, which decides how a replacement value is drawn.
                        int[] key = keys[j];
                        int attribute = key[1];
                        double[] values = dynamicfields[key].Values.AsArray();
                        if (continuousattributes.Contains(attribute))
                        {
                            // With an increment, the value list already holds the allowed steps,
                            // so one is picked just as for a discrete attribute.
                            if (dynamicfields[key].Increment.HasValue)
                            {
                                offspring[i].Chromosomes[j] = values[rand.Next(values.Count())];
                            }
                            else
                            {
                                // Without an increment, the draw is uniform over [min, max): for
                                // values {2, 5, 8} the range is 6, and a draw of 0.25 gives 3.5.
                                double range = values.Max() - values.Min();
                                double value = (rand.NextDouble() * range) + values.Min();
                                offspring[i].Chromosomes[j] = value;
                            }
                        }
                        else
                        {
                            offspring[i].Chromosomes[j] = values[rand.Next(values.Length)];
                        }
                    }
                }
            }

            /// <summary>
            /// Replaces the list with organisms that have an evaluation, best first, capped at
            /// maxpopulationsize. Only the first objective sets the direction.
            /// </summary>
            private void CullPopulationSingleObjective(ref List<SingleObjectiveOrganism> population, int maxpopulationsize)
            {
                if (settings.SearchSettings.Objectives.First() == ObjectiveFunction.Cost)
                {
                    // Cost is minimised, so ascending order puts the cheapest first.
                    population = population.Where(o => o.Evaluation.HasValue).OrderBy(o => o.Evaluation).Take(maxpopulationsize).AsList();
                }
                else
                {
                    population = population.Where(o => o.Evaluation.HasValue).OrderByDescending(x => x.Evaluation).Take(maxpopulationsize).AsList();
                }
            }

            private void CullPopulationMultipleObjectives(ref List<MultiObjectiveOrganism> population, int maxpopulationsize)
            {
                // Drops null evaluations and keeps the highest by the evaluation's own ordering,
                // with no Cost special case.
                population = population.Where(o => o.Evaluation != null).OrderByDescending(o => o.Evaluation).Take(maxpopulationsize).AsList();
            }

            /// <summary>
            /// Strict comparison, so equal scores are never better; for 3 against 5, Cost returns
            /// true and any other objective false.
            /// </summary>
            internal static bool IsBetter<T>(double score1, double score2, ObjectiveFunction objective) where T : OrganismBase, new()
            {
                if (objective == ObjectiveFunction.Cost)
                {
                    return score1 < score2;
                }
                return score1 > score2;
            }

            /// <summary>
            /// Keeps rows whose index is not in the mask, in their original order; with four rows
            /// and mask {1, 3}, rows 0 and 2 remain. Mask indices beyond the rows change nothing.
            /// </summary>
            internal static double[][] RemoveMaskedProducts<T>(double[][] optionset, int[] mask) where T : OrganismBase, new()
            {
                List<double[]> list = new List<double[]>();
                for (int i = 0; i < optionset.RowCount(); i++)
                {
                    if (!mask.Contains(i))
                    {
                        list.Add(optionset[i]);
                    }
                }
                return list.ToArray();
            }

            /// <summary>
            /// Gives one entry per dynamic field, in key order. A field belonging to a masked
            /// product counts as 1, a single fixed choice; any other field counts its candidate
            /// values.
            /// </summary>
            private int[] GetDynamicProductFieldCounts<T>(int[] maskedproducts) where T : OrganismBase, new()
            {
                List<int> list = new List<int>();
                foreach (int[] key in dynamicfields.Keys)
                {
                    if (maskedproducts.Contains(key[0]))
                    {
                        list.Add(1);
                    }
                    else
                    {
                        list.Add(dynamicfields[key].Values.Count());
                    }
                }
                return list.ToArray();
            }

            /// <summary>
            /// Counts indices below notmasked that are not dynamic products; with notmasked 5 and
            /// dynamicproducts {1, 3} the result is 3.
            /// </summary>
            private int GetProductCountWithMask<T>(int notmasked) where T : OrganismBase, new()
            {
                int fixedproductcount = 0;
                for (int i = 0; i < notmasked; i++)
                {
                    if (!dynamicproducts.Contains(i))
                    {
                        fixedproductcount++;
                    }
                }
                return fixedproductcount;
            }
        }

		private partial class DesignConstraintsManager
        {
            private BRASATEC.Data.Conjoint.IAttributeInfo attinfo;
            private const int NA = 0;
            private const int AllLevels = -1;
			public HasViolationsHandler ViolatesAltSpecRules;
			public FindViolatorsHandler FindAltSpecViolators;
            public ApplyModificationHandler ApplyAlternativeSpecificRules;
            private List<AlternativeSpecificRule> altspecrules = new List<AlternativeSpecificRule>();
            private List<Tuple<int, double, int[]>> basicaltspectransforms;
            private List<Tuple<int, double, int>> advancedaltspectransforms;
            private List<IGrouping<int, Tuple<int, double, int>>> advancedaltspectransformgroups;
            private List<ProhibitedCombination> prohibitions = new List<ProhibitedCombination>();
            public HasViolationsHandler IsProhibited;
            public FindViolatorsHandler AnyProhibited;
            public bool ExcludeProhibitionsFromSearch { get; private set; } = true;
            /// <summary>
            /// Stores option sets by content through DoubleMatrixComparer, so equal matrices held
            /// in different arrays are treated as one entry; access goes through
            /// cachedoptionsetlock.
            /// </summary>
            private HashSet<double[][]> cachedoptionsets = new HashSet<double[][]>(new DoubleMatrixComparer());
            private object cachedoptionsetlock = new object();
            /// <summary>
            /// Gives every handler a harmless default, so callers can invoke them before any rules
            /// or prohibitions are loaded, without null checks.
            /// </summary>
            private DesignConstraintsManager()
            {
                //defaults: no prohibitions or alternative-specific rules
                ViolatesAltSpecRules = (double[][] options) => { return false; };
                FindAltSpecViolators = (double[][] options) => { return new int[0]; };
                IsProhibited = (double[][] options) => { return false; };
                AnyProhibited = (double[][] options) => { return new int[0]; };
            }
        }

	}
}

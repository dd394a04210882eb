/*
 * Builds and advances a genetic search over the dynamic fields of a conjoint scenario. Each
 * organism's chromosome array holds one value per dynamic field, in the enumeration order of
 * dynamicfields.Keys, and OrganismToOptionSet maps it back onto a copy of the base option sets.
 * GetInitialPopulation seeds the population from custom solutions, then respondent-targeted
 * solutions, then random organisms. The evaluation methods validate, simulate and score each
 * organism: as one value for a single objective, or as Pareto ranks plus crowding factors for
 * several. Parent selection then draws fitness-weighted pairs by roulette, and GenerateOffspring
 * crosses each pair into one child.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using BRASATEC.Analysis;
using BRASATEC.Data;
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Data.Conjoint;

namespace BRASATEC.Analysis.Simulation.Conjoint
{
  public static partial class ScenarioAnalysis
  {
    private partial class SearchController
    {
      /// <summary>
      /// Fills maxcount slots from three sources, each taking only the slots still free: valid
      /// custom solutions first, then respondent-targeted solutions, then random organisms. The
      /// returned list has exactly maxcount organisms, or the method throws. Warnings about
      /// rejected custom solutions go into simresult.
      /// </summary>
      private IEnumerable<T> GetInitialPopulation<T>(int maxcount, Random rand, ref SimulationResult simresult) where T : OrganismBase, new()
      {
        List<T> organisms = new List<T>();

        if (settings.SearchSettings.UseCustomInitialPopulation && settings.SearchSettings.CustomInitialPopulation != null)
        {
          int invalidcount = 0;
          // A custom solution is rejected when its entry count differs from the dynamic field
          // count, when a dynamic field key is missing, or when a value lies outside the min..max
          // of that field's allowed values. Each rejection raises invalidcount by one.
          foreach (MultikeyDictionary<int, double> solution in settings.SearchSettings.CustomInitialPopulation)
          {
            if (solution.Count != dynamicfields.Count)
            {
              invalidcount++;
              continue;
            }

            T org = new T();
            // Chromosome positions follow the enumeration order of dynamicfields.Keys, which is
            // the same order OrganismToOptionSet uses to read them back.
            org.Chromosomes = new double[dynamicfields.Count];
            int index = 0;
            foreach (int[] indexes in dynamicfields.Keys)
            {
              if (!solution.ContainsKey(indexes))
              {
                org = null;
                break;
              }

              // Only the range is checked, so a value between two allowed values passes. For
              // example, with allowed values 10, 20 and 30, a value of 15 is kept and 35 rejects
              // the solution.
              double[] vals = dynamicfields[indexes].Values.AsArray();

              if (solution[indexes] < vals.Min())
              {
                org = null;
                break;
              }

              if (solution[indexes] > vals.Max())
              {
                org = null;
                break;
              }

              org.Chromosomes[index] = solution[indexes];
              index++;
            }

            if (org != null)
            {
              // Valid solutions beyond maxcount are dropped without being counted as invalid.
              if (organisms.Count < maxcount)
              {
                organisms.Add(org);
              }
            }
            else
            {
              invalidcount++;
            }
          }

          // An invalidcount of one gives a singular warning and more than one gives a plural
          // warning; zero adds none.
          if (invalidcount == 1)
          {
            simresult.AddWarnings(new string[] { "A solution of the custom initial population was not valid and was removed." });
          }
          else if (invalidcount > 1)
          {
            simresult.AddWarnings(new string[] { "Some of the custom initial population solutions were not valid and were removed." });
          }
          Trace.WriteLine(string.Format("Organisms from customs: {0}", organisms.Count()));
        }

        if (settings.SearchSettings.UseTargetedInitialPopulation)
        {
          // Targeting fills only the slots left after the custom solutions. A single product can
          // yield 1000 organisms per respondent, so the targeted pool is cut to the slots left.
          int orgcount = maxcount - organisms.Count();

          ISimulator targetsim = Simulator.CreateSimulator(exercise);

          SimulationMethod selectedsimmethod = scenario.Settings.SimulationMethod;
          if (selectedsimmethod.IsOneOf(SimulationMethod.RandomizedFirstChoice, SimulationMethod.FirstChoice))
            selectedsimmethod = SimulationMethod.ShareOfPreference;

          ConjointScenarioSettings scenariosettings = scenario.Settings.Clone();
          scenariosettings.SoPSettings.UseProductLimit = false;
          scenariosettings.ExternalEffectsSettings.UseMultistore = false;
          scenariosettings.ExternalEffectsSettings.UseProductAwareness = false;
          scenariosettings.ExternalEffectsSettings.UseShareAdjustment = false;

          bool trimnoneparameter = utilities.ContainsNoneParameter && !includenone;

          // A single draw from the shared Random seeds all parallel workers, so the lambdas below
          // use only their own local Random instances.
          int parallelrandomseed = rand.Next();

          // Workers add to a thread-safe bag whose order depends on scheduling, which is why the
          // pool is sorted before it is used.
          ConcurrentBag<T> targetedpopulation = new ConcurrentBag<T>();

          // Single-product branch: each selected respondent gets a hill-climbing search for a
          // product whose rescaled utilities lie close to theirs.
          if (dynamicproducts.Count() == 1)
          {
            int[] varcounts = GetVariableCounts();
            // Respondents come from a random sequence of respondent indexes, limited to orgcount
            // entries.
            Parallel.ForEach(rand.GenerateRandomSequence(utilities.RespondentCount).Take(orgcount), paralleloptions, (r, state) =>
            {
              double[] responsediffs = UtilityConvert.Rescale( UtilityConversionType.NoRange, model, utilities.ContainsNoneParameter, utilities.GetRespondent(r).Utilities);
              double distance = 0;
              for (int i = 0; i < varcounts[0]; i++)
              {
                distance += Math.Pow(responsediffs[i], 2);
              }

              // bestdistance spans all 1000 restarts for this respondent. A restart therefore adds
              // an organism only if it beats every earlier restart, so later restarts add fewer.
              double bestdistance = double.MaxValue;

              for (int i = 0; i < 1000; i++)
              {
                T bestsolution = null;
                Random localrand = new Random(parallelrandomseed + r + i);
                // Each restart climbs from the base option sets. A mutation becomes the new
                // starting point only when it lowers the distance.
                double[][] randomsolution = baseoptions;
                for (int j = 0; j < 1000; j++)
                {
                  T mutatedsolution = GetMutatedOrganism<T>(randomsolution, localrand);
                  double[][] mutatedsolutionmatrix = OrganismToOptionSet(mutatedsolution);

                  // Mutations that fail the pre-simulation check still use up one of the 1000
                  // tries.
                  if (ValidationPreSimCheck(mutatedsolutionmatrix))
                  {
                    AlternativeSpecificModifier(ref mutatedsolutionmatrix);

                    double[] mutatedsolutiondiffs = UtilityConvert.Rescale( UtilityConversionType.NoRange, model, utilities.ContainsNoneParameter, UtilityCalculation.CalculateIndividualUtilities(model, mutatedsolutionmatrix));

                    distance = 0;
                    // The distance is the sum of squared differences over the first varcounts[0]
                    // rescaled utilities. For example, respondent (1, -1) against candidate (0.5,
                    // 0) gives 0.25 + 1 = 1.25.
                    for (int k = 0; k < varcounts[0]; k++)
                    {
                      distance += Math.Pow(responsediffs[k] - mutatedsolutiondiffs[k], 2);
                    }

                    if (distance < bestdistance)
                    {
                      bestsolution = mutatedsolution;
                      randomsolution = mutatedsolutionmatrix;
                      bestdistance = distance;
                    }
                  }
                }

                if (bestsolution != null)
                {
                  targetedpopulation.Add(bestsolution);
                }
              }
            }
            );
          }
          else
          {
            // Multi-product branch: respondents are clustered on zero-centered utilities into as
            // many groups as there are dynamic products, each cluster is matched to one product,
            // and organisms are built near members of each cluster.
            double[][] zcdiffs = new double[utilities.RespondentCount][];
            for (int resp = 0; resp < utilities.RespondentCount; resp++)
            {
              zcdiffs[resp] = UtilityConvert.Rescale(UtilityConversionType.ZeroCentered, model, utilities.ContainsNoneParameter, utilities.GetRespondent(resp).Utilities);
            }
            ISimpleClusterAlgorithm clusterer = ComputeClusters(zcdiffs, dynamicproducts.Count(), rand);

            double[][] clusters = clusterer.Clusters;

            int clustercount = clusters.Count();
            // productranking holds the products not yet assigned. Clusters choose in index order,
            // so earlier clusters get first pick.
            List<int> productranking = dynamicproducts.ToList();

            Dictionary<int, int> clustertoproduct = new Dictionary<int, int>();

            {
              var dummyindexhelper = FullDummyParameterIndexHelper.Create(model);

              for (int i = 0; i < clustercount; i++)
              {
                double[] utils = clusters[i];
                // When only one product is left, the current cluster takes it without ranking.
                if (productranking.Count() > 1)
                {
                  Dictionary<int, double> productranks = new Dictionary<int, double>();
                  foreach (int anotherproductindex in productranking)
                  {
                    double[] optionset = baseoptions[anotherproductindex];

                    // acc is a lazy query over {product, attribute} keys and is re-evaluated each
                    // time it is used.
                    var acc = dynamicfields.Keys.Where(k => k[0] == anotherproductindex); //get the dynamic fields tied to this product

                    double util = 0;
                    // A product's utility for the cluster center is a sum over attributes. A
                    // dynamic attribute adds the best utility reachable among its allowed values;
                    // a fixed attribute adds the utility of its base value.
                    for (int j = 0; j < model.AttributeCount; j++)
                    {
                      //if the attribute for this product is a dynamicfield, calculate the associated utility based on the optimized levels
                      if (acc.Any(k => k[1] == j))
                      {
                        var dield = acc.First(k => k[1] == j);//search list of array keys where attribute index matches current attribute index
                        var val = dynamicfields[dield];


                        //find maximum utility based on levels available
                        var possibleutils = new List<double>();
                        foreach (var amt in val.Values)
                        {

                          // The value becomes a 1-based level code. For in-range values, the
                          // rounded code selects a dummy column in the cluster center.
                          var code = LevelValues.ToLevelCode(amt, model.GetAttributeLevelValues(j));

                          if (!LevelValues.IsExtrapolatedValue(amt, model.GetAttributeLevelValues(j)))
                          {
                            int index = dummyindexhelper.GetIndex(j, Convert.ToInt32(code) - 1);
                            // An index of -1 means the helper has no column for that level, so the
                            // value adds no candidate.
                            if (index == -1)
                              continue;

                            possibleutils.Add(utils[index]);
                          }
                          else if (code < 1)
                          {
                            // Values below the first level extrapolate the slope between the first
                            // two levels. For example, levels worth 2 and 4 with code 0.5 give
                            // (4-2)*(0.5-1)+2 = 1.
                            double levelone = utils[dummyindexhelper.GetIndex(j, 0)];
                            double leveltwo = utils[dummyindexhelper.GetIndex(j, 1)];
                            possibleutils.Add(((leveltwo - levelone) * (code - 1)) + levelone);
                          }
                          else
                          {
                            // Values past the last level extrapolate the last slope. For example,
                            // 3 levels with the last worth 5, the next-to-last worth 3, and code
                            // 3.5 give (5-3)*(3.5-3)+5 = 6.
                            int count = model.GetAttributeLevelCount(j);
                            double lastlevel = utils[dummyindexhelper.GetIndex(j, count - 1)];
                            double nextlastlevel = utils[dummyindexhelper.GetIndex(j, count - 2)];
                            possibleutils.Add(((lastlevel - nextlastlevel) * (code - (count))) + lastlevel);
                          }
                        }

                        //add max utility
                        util += possibleutils.Max();
                        // The fixed-level path is skipped because this attribute's utility has
                        // already been added.
                        continue;
                      }

                      //if not a dynamic field, add hardcoded level utility
                      var tmp = optionset[j];
                      // Fixed attributes use the same level lookup and extrapolation as the
                      // dynamic branch, applied to the single base value.
                      var currentcode = LevelValues.ToLevelCode(tmp, model.GetAttributeLevelValues(j));

                      if (!LevelValues.IsExtrapolatedValue(tmp, model.GetAttributeLevelValues(j)))
                      {
                        int index = dummyindexhelper.GetIndex(j, Convert.ToInt32(currentcode) - 1);
                        if (index == -1)
                          continue;

                        util += utils[index];
                      }
                      else if (currentcode < 1)
                      {
                        double levelone = utils[dummyindexhelper.GetIndex(j, 0)];
                        double leveltwo = utils[dummyindexhelper.GetIndex(j, 1)];
                        util += ((leveltwo - levelone) * (currentcode - 1)) + levelone;
                      }
                      else
                      {
                        int count = model.GetAttributeLevelCount(j);
                        double lastlevel = utils[dummyindexhelper.GetIndex(j, count - 1)];
                        double nextlastlevel = utils[dummyindexhelper.GetIndex(j, count - 2)];
                        util += ((lastlevel - nextlastlevel) * (currentcode - count)) + lastlevel;
                      }
                    }
                    productranks[anotherproductindex] = util;
                  }

                  //get index of highest util product
                  var bestutil = productranks.Max(x => x.Value);
                  // Ties go to the first product in the dictionary's enumeration that has the top
                  // utility.
                  var closestindex = productranks.First(kv => kv.Value == bestutil).Key;//index

                  // The chosen product is then removed from the ranking, which keeps the
                  // cluster-to-product matching one-to-one.
                  clustertoproduct[i] = closestindex;

                  //remove product from ranking
                  productranking.Remove(closestindex);
                }
                else
                  clustertoproduct[i] = productranking.Single();
              }
            }


            // For each cluster, this collects its members and their distances from the center
            // divided by the largest distance, so the farthest member gets 1.
            int[][] membersineachgroup = new int[clustercount][];
            double[][] distancesineachgroup = new double[clustercount][];

            for (int g = 0; g < clustercount; g++)
            {
              membersineachgroup[g] = clusterer.GetMembersOfGroup(g);
              if (membersineachgroup[g].Count() > 0)
              {
                distancesineachgroup[g] = membersineachgroup[g].Select(i => clusterer.GetDistanceFromCenter(zcdiffs[i], g)).ToArray();
                double maxdistance = distancesineachgroup[g].Max();
                for (int m = 0; m < membersineachgroup[g].Count(); m++)
                {
                  distancesineachgroup[g][m] /= maxdistance;
                }
              }
              else
              {
                // Empty clusters get empty arrays, and slots assigned to them are skipped below.
                distancesineachgroup[g] = new double[0];
              }
            }

            // Slot i belongs to cluster i mod clustercount. For example, 7 slots over 3 clusters
            // give 3, 2 and 2 attempts. Each slot adds at most one organism.
            Parallel.For(0, orgcount, paralleloptions, (i, state) =>
            {

              int g = i % clustercount;
              int[] clustermembers = membersineachgroup[g];
              double[] distances = distancesineachgroup[g];

              // Skipped slots can leave the pool smaller than orgcount; the random fill below
              // covers the gap.
              if (clustermembers.Count() == 0)
                return;

              // Seeding with parallelrandomseed + i ties each slot's random choices to its index
              // rather than to thread scheduling.
              Random localrand = new Random(parallelrandomseed + i);
              // The first value of a random sequence is the threshold for walking the running sum
              // of normalized distances. The first member whose running sum reaches it becomes the
              // target; if no member reaches it, the slot adds nothing.
              double[] rnds = localrand.GenerateRandomSequence(2).Select(x => (double)x).ToArray();
              double distance = 0;
              for (int i2 = 0; i2 < clustermembers.Count(); i2++)
              {
                distance += distances[i2];
                if (distance >= rnds[0])
                {
                  Respondent resp = utilities.GetRespondent(clustermembers[i2]);
                  double[] respdiffs = UtilityConvert.Rescale( UtilityConversionType.ZeroCentered, model, utilities.ContainsNoneParameter, resp.Utilities);
                  int producttoevaluate = clustertoproduct[g];
                  double[] baseprodvalues = baseoptions[producttoevaluate];

                  double distancepriordate = double.MaxValue;
                  T bestsolution = null;
                  double[][] bestdiffs = null;
                  // Unlike the single-product search, all 1000 mutations start from the base
                  // values of the cluster's product. The one closest over model.UtilityCount
                  // zero-centered utilities is kept.
                  for (int i3 = 0; i3 < 1000; i3++)
                  {


                    T mutatedsolution = GetMutatedOrganism<T>(baseprodvalues, dynamicfields, localrand);
                    double[][] mutatedsolutionmatrix = OrganismToOptionSet(mutatedsolution);

                    if (ValidationPreSimCheck(mutatedsolutionmatrix))
                    {
                      AlternativeSpecificModifier(ref mutatedsolutionmatrix);

                      double[] mutatedmatrixutilities = UtilityConvert.Rescale( UtilityConversionType.ZeroCentered, model, utilities.ContainsNoneParameter, UtilityCalculation.CalculateIndividualUtilities(model, mutatedsolutionmatrix));

                      distance = 0;
                      for (int vi = 0; vi < model.UtilityCount; vi++)
                      {
                        distance += Math.Pow(respdiffs[vi] - mutatedmatrixutilities[vi], 2);
                      }

                      if (distance < distancepriordate)
                      {
                        bestsolution = mutatedsolution;
                        bestdiffs = mutatedsolutionmatrix;
                        distancepriordate = distance;
                      }
                    }
                  }

                  if (bestsolution != null)
                  {
                    targetedpopulation.Add(bestsolution);
                  }

                  // Only the first member that reaches the threshold is used.
                  break;
                }
              }
            });
          }

          List<T> organismpool = targetedpopulation.ToList();
          // Sorting with OrganismComparer decides which pooled organisms survive the Take below,
          // instead of leaving that to the bag's scheduling-dependent order.
          organismpool.Sort(new OrganismComparer());

          Trace.WriteLine(string.Format("Organisms from targeted: {0}", organismpool.Count()));
          for (int i = 0; i < organismpool.Count(); i++)
          {
            Trace.WriteLine(string.Format("{0},{1}", i + 1, organismpool[i].Chromosomes.FormatString()));
          }

          organisms.AddRange(organismpool.Take(orgcount));
        }

        // Random filling stops after 1000 + maxcount attempts or once the population is full. A
        // small solution space therefore ends in the exception below rather than looping.
        int maxloops = (1000 + maxcount);

        for (int i = 0; i < maxloops && organisms.Count() < maxcount; i++)
        {
          T org = GetRandomOrganism<T>(rand);
          // The organism itself serves as the equality comparer, so duplicates of organisms
          // already chosen are rejected.
          if (!organisms.Contains(org, org))
            organisms.Add(org);
        }

        // The population must have exactly maxcount members. Too few distinct solutions raise an
        // exception.
        if (organisms.Count() != maxcount)
          throw new Exception("Could not find enough distinct solutions to create the initial population.");

        return organisms;
      }

      /// <summary>
      /// Discards the price values that the other overload records.
      /// </summary>
      private double[][] OrganismToOptionSet(OrganismBase organism)
      {
        MultikeyDictionary<int, double> pricevalues = new MultikeyDictionary<int, double>();;
        return this.OrganismToOptionSet(organism, ref pricevalues);
      }

      /// <summary>
      /// Writes each chromosome into its {product, attribute} cell of the base option copy, in
      /// dynamicfields.Keys order. Price tables then overwrite the price attributes of each dynamic
      /// product, and every overwritten price is also stored in pricevalues under {product,
      /// attribute}.
      /// </summary>
      private double[][] OrganismToOptionSet(OrganismBase organism, ref MultikeyDictionary<int, double> pricevalues)
      {
        double[][] solution = baseoptions.Copy();

        int index = 0;
        foreach (int[] keys in this.dynamicfields.Keys)
        {
          solution[keys[0]][keys[1]] = organism.Chromosomes[index++];
        }

        // Pricing runs only when price attributes and price tables both exist. It runs after the
        // chromosomes are written because it reads the product's current values.
        if (this.priceattributes.Count() > 0 && this.haspricetables)
        {
          foreach (int prod in this.dynamicproducts)
          {
            double[] prices = solution[prod];
            Dictionary<int, double> priceresults = this.pricingevaluator.EvaluatePrices(prices, this.exercise, this.locale);

            foreach (int att in priceresults.Keys)
            {
              if (!this.priceattributes.Contains(att))
              {
                // A price-table result for a non-price attribute stops the whole conversion with
                // an exception.
                throw new Exception("The table is associated with an attribute which is not a price attribute.");
              }

              solution[prod][att] = priceresults[att];
              pricevalues[new int[] { prod, att }] = priceresults[att];
            }
          }
        }

        return solution;
      }

      #region "Private Functions"
      /// <summary>
      /// Organisms that fail the pre- or post-simulation check are not assigned an evaluation here.
      /// Parent selection later keeps only organisms whose Evaluation has a value.
      /// </summary>
      private void EvaluateOrganismsSingleObjective(ref List<SingleObjectiveOrganism> organisms)
      {
        foreach (SingleObjectiveOrganism org in organisms)
        {
          double[][] solution = OrganismToOptionSet(org);

          if (ValidationPreSimCheck(solution))
          {
            // The alternative-specific adjustment runs after the pre-check and before simulation,
            // so the pre-check sees the unadjusted option sets.
            AlternativeSpecificModifier(ref solution);
            SimulatorOutput results = Evaluate(solution);

            if (ValidationPostSimCheck(solution, results))
            {
              var objectives = ToScore(solution, results);
              // The Total@INTERNAL entry must hold exactly one score here, otherwise Single
              // throws.
              org.Evaluation = objectives["Total@INTERNAL"].Single();
            }
          }
        }
      }

      /// <summary>
      /// After scoring, evaluated organisms get a Pareto domination rank looked up by ID. Within
      /// each rank, each organism also gets crowding factors from the normalized score gaps to its
      /// neighbors.
      /// </summary>
      private void EvaluateOrganismsMultipleObjectives(ref List<MultiObjectiveOrganism> organisms)
      {
        foreach (MultiObjectiveOrganism org in organisms)
        {
          double[][] solution = OrganismToOptionSet(org);

          if (ValidationPreSimCheck(solution))
          {
            AlternativeSpecificModifier(ref solution);
            SimulatorOutput results = Evaluate(solution);

            if (ValidationPostSimCheck(solution, results))
            {
              var objectives = ToScore(solution, results);
              org.Evaluation = new MultiObjectiveEvaluation() { Scores = objectives["Total@INTERNAL"] };
            }
          }
        }

        // Only organisms scored above take part in ranking and crowding.
        var evaluatedorgs = organisms.Where(o => o.Evaluation != null);
        Dictionary<string, int> ranks = DominationRankCalculator.CalculateParetoStyle(evaluatedorgs, settings.SearchSettings.Objectives, paralleloptions.MaxDegreeOfParallelism);

        foreach (var organism in evaluatedorgs)
        {
          organism.Evaluation.Rank = ranks[organism.ID];
        }

        int objectivecount = settings.SearchSettings.Objectives.Count();

        foreach (var group in evaluatedorgs.GroupBy(o => o.Evaluation.Rank))
        {
          var comparer = new ObjectivesComparer(settings.SearchSettings.Objectives);
          // Within a rank, ObjectivesComparer sets the order, so adjacent entries are neighbors
          // for crowding.
          MultiObjectiveOrganism[] ordered = group.OrderBy(x => x.Evaluation.Scores, comparer).ToArray();

          double[][] scores = ordered.Select(x => x.Evaluation.Scores).ToArray(); //get the score, we'll work with this going forward
          double[][] transposed = scores.Transpose();
          // Each objective's column is shifted by its minimum, passed through Normalize, and
          // transposed back to one row per organism.
          double[] mins = transposed.Select(a => a.Min()).ToArray();
          double[][] ranges = transposed.Select((a, i) => a.Select(v => v - mins[i]).Normalize().ToArray()).ToArray().Transpose();

          // Each organism passes the gap to its previous and next neighbor, per objective, to
          // AddCrowdingDistanceFactor; the first and last pass only one side. For example,
          // single-objective values 0, 0.5 and 1 give the ends one gap of 0.5 and the middle two.
          for (int i = 0; i < ordered.Count(); i++)
          {
            if (i > 0)
            {
              for (int o = 0; o < objectivecount; o++)
              {
                ordered[i].Evaluation.AddCrowdingDistanceFactor(Math.Abs(ranges[i][o] - ranges[i - 1][o]));
              }
            }

            if (i < ordered.Count() - 1)
            {
              for (int o = 0; o < objectivecount; o++)
              {
                ordered[i].Evaluation.AddCrowdingDistanceFactor(Math.Abs(ranges[i + 1][o] - ranges[i][o]));
              }
            }
          }
        }
      }

      /// <summary>
      /// Roulette selection over evaluated organisms that returns organismcount / 2 pairs; for
      /// example, 7 evaluated organisms give 3 pairs.
      /// </summary>
      private IEnumerable<Tuple<SingleObjectiveOrganism, SingleObjectiveOrganism>> SelectParentsSingleObjective(List<SingleObjectiveOrganism> organisms, Random rand)
      {
        SingleObjectiveOrganism[] evaluatedorganisms = organisms.Where(o => o.Evaluation.HasValue).AsArray();

        if (evaluatedorganisms.Count() == 0)
          throw new Exception("All solutions in the population are invalid.  Please check the prohibitions or other design constraints.");

        int organismcount = evaluatedorganisms.Count();
        int matchcount = organismcount / 2;
        // When the first objective is Cost, lower evaluations get more weight.
        var iscost = settings.SearchSettings.Objectives.First() == ObjectiveFunction.Cost;
        double minevaluation = evaluatedorganisms.Min(x => (double)x.Evaluation);
        var matingprobabilitysum = 0.0;
        // For Cost, the weights are min/evaluation and the stored value is the reciprocal of their
        // sum; otherwise the weights are evaluation/min and the stored value is their sum. For
        // example, evaluations 2 and 4 give chances of 1/3 and 2/3, or 2/3 and 1/3 for Cost.
        if (iscost)
          matingprobabilitysum = 1.0 / evaluatedorganisms.Sum(x => minevaluation / (double)x.Evaluation);
        else
          matingprobabilitysum = evaluatedorganisms.Sum(x => (double)x.Evaluation / minevaluation);

        SingleObjectiveOrganism pick()
        {
          double pickprob = rand.NextDouble();

          for (int i = 0; i < organismcount; i++)
          {
            double evaluation = (double)evaluatedorganisms[i].Evaluation;
            if (iscost)
              pickprob -= (minevaluation / evaluation) * matingprobabilitysum;
            else
              pickprob -= (evaluation / minevaluation) / matingprobabilitysum;

            if (pickprob <= 0)
            {
              return evaluatedorganisms[i];
            }
          }

          // Reached only when rounding leaves pickprob just above zero after the last organism.
          return evaluatedorganisms.Last();
        }

        List<Tuple<SingleObjectiveOrganism, SingleObjectiveOrganism>> reproductionpairs = new List<Tuple<SingleObjectiveOrganism, SingleObjectiveOrganism>>();

        for (int i = 0; i < matchcount; i++)
        {
          SingleObjectiveOrganism organism1 = pick();
          SingleObjectiveOrganism organism2 = pick();

          // The second parent is redrawn until it differs from the first according to Equals.
          while (organism2.Equals(organism1))
          {
            organism2 = pick();
          }

          reproductionpairs.Add(new Tuple<SingleObjectiveOrganism, SingleObjectiveOrganism>(organism1, organism2));
        }

        return reproductionpairs;
      }

      private IEnumerable<Tuple<MultiObjectiveOrganism, MultiObjectiveOrganism>> SelectParentsMultipleObjectives(List<MultiObjectiveOrganism> organisms, Random rand)
      {
        MultiObjectiveOrganism[] evaluatedorganisms = organisms.Where(o => o.Evaluation != null).AsArray();

        if (evaluatedorganisms.Count() == 0)
          throw new Exception("All solutions in the population are invalid.  Please check the prohibitions or other design constraints.");

        int organismcount = evaluatedorganisms.Count();
        int matchcount = organismcount / 2;

        // Weights come from each evaluation's MatingProbability, and the draw is scaled by their
        // sum, so the weights need not add to one.
        var matingprobabilitysum = evaluatedorganisms.Sum(x => x.Evaluation.MatingProbability);

        MultiObjectiveOrganism pick()
        {
          double pickprob = rand.NextDouble() * matingprobabilitysum;

          for (int i = 0; i < organismcount; i++)
          {
            pickprob -= evaluatedorganisms[i].Evaluation.MatingProbability;
            if (pickprob <= 0)
            {
              return evaluatedorganisms[i];
            }
          }

          //this shouldn't happen
          return evaluatedorganisms.Last();
        }

        var reproductionpairs = new List<Tuple<MultiObjectiveOrganism, MultiObjectiveOrganism>>();

        for (int i = 0; i < matchcount; i++)
        {
          MultiObjectiveOrganism organism1 = pick();
          MultiObjectiveOrganism organism2 = pick();

          while (organism2.Equals(organism1))
          {
            organism2 = pick();
          }

          reproductionpairs.Add(new Tuple<MultiObjectiveOrganism, MultiObjectiveOrganism>(organism1, organism2));
        }

        return reproductionpairs;
      }

      /// <summary>
      /// Uniform crossover: each child starts from parent1's chromosome values and takes each gene
      /// from parent2 whenever NextDouble exceeds 0.5. Each pair yields exactly one child.
      /// </summary>
      private IEnumerable<T> GenerateOffspring<T>(IEnumerable<Tuple<T, T>> matches, Random rand)
        where T : OrganismBase, new()
      {
        List<T> offspring = new List<T>();

        foreach (Tuple<T, T> cupled in matches)
        {
          //crossover

          T parent1 = cupled.Item1;
          T parent2 = cupled.Item2;

          double[] chromosomes = parent1.Chromosomes.Copy();

          for (int i = 0; i < chromosomes.Length; i++)
          {
            if (rand.NextDouble() > .5)
            {
              chromosomes[i] = parent2.Chromosomes[i];
            }
          }

          offspring.Add(new T() { Chromosomes = chromosomes });
        }

        return offspring;
      }

      #endregion

    }
  }
}
